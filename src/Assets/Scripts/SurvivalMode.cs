using UnityEngine;

// Arcade (max_fouls 3) and Sudden Death (max_fouls 1): each standard ball dropped during the game is a foul on the
// HUD, and the game ends at the last one.
public class SurvivalMode : GameModeBase
{
    public int max_fouls = 3;
    int fouls;

    public override void ResetForNewGame()
    {
        base.ResetForNewGame();
        fouls = 0;
        hud.fouls_root.SetActive(true);
        hud.SetMaxFouls(max_fouls);
        hud.SetFouls(fouls);
    }

    public override void BallDropped(GameObject ball, BallState ball_state, float x, float y)
    {
        if (curr_phase == GAME_PHASE.PHASE_GAME && ball_state.type == BallType.STANDARD_BALL && !ball_state.ball_scored)
        {
            hud.SetFouls(++fouls);
        }
        base.BallDropped(ball, ball_state, x, y);
    }

    public override GAME_PHASE UpdateGame(float delta_time)
    {
        GAME_PHASE phase = base.UpdateGame(delta_time);
        return fouls < max_fouls ? phase : EndGame();
    }
}
