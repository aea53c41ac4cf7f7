// Time Attack: the game runs against the HUD timer, set when play starts, and ends when it reaches zero.
public class TimeAttackMode : GameModeBase
{
    public float game_length = 60f;
    bool timer_set;

    public override GAME_PHASE UpdateGame(float delta_time)
    {
        GAME_PHASE phase = base.UpdateGame(delta_time);
        if (!timer_set)
        {
            timer_set = true;
            hud.SetTimer(game_length);
        }
        return hud.hud_timer.time > 0f ? phase : EndGame();
    }
}
