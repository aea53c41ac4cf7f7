// Trick practice: after the intro, sets up the trick chosen in the trick bible.
public class TrickTutorialMode : GameModeBase
{
    public override GAME_PHASE UpdateIntro(float delta_time)
    {
        GAME_PHASE phase = base.UpdateIntro(delta_time);
        if (phase == GAME_PHASE.PHASE_INTRO)
        {
            return phase;
        }
        SetupTrickTutorial(game_mode_user_params.tutorial_trick);
        return GAME_PHASE.PHASE_TRICK_TUTORIAL;
    }

    // A practised trick ends on the tutorial screen's own buttons (quit, replay): there are no results to go on to.
    public override GAME_PHASE OnTutorialTrickComplete()
    {
        hud.TrickComplete(tutorial_trick);
        tutorial_in_play = false;
        return GAME_PHASE.PHASE_TRICK_TUTORIAL;
    }
}
