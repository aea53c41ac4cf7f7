/*
 * While active, only bomb paths are dispatched, with the dispatcher's interval and set settings
 * changed and each bomb worth 10 points.
 */
using UnityEngine;

public class RobotMascot : Mascot
{
    public RobotMascot() : base()
    {
        description = "BONUS PTS FOR SWATTING BOMBS!";
    }

    public override void ActivateMascot(GameModeBase game_mode)
    {
        BallDispatcher dispatcher = game_mode.GetBallDispatcher();

        // Deregistering first leaves the bomb paths as the only registered ones.
        dispatcher.DeregisterAllPaths();

        var bomb_ball_paths = game_mode.GetBombBallPaths();

        dispatcher.ClearSet();
        dispatcher.RegisterBallPaths(bomb_ball_paths);
        dispatcher.SetBallInterval(0.2f, 0.4f);
        dispatcher.SetBallSetInterval(0.0f);
        dispatcher.SetBallSetLength(50.0f, 50.0f);
        game_mode.SetPointsPerBomb(10);
    }

    public override void DeactivateMascot(GameModeBase game_mode)
    {
        BallDispatcher dispatcher = game_mode.GetBallDispatcher();

        var standard_ball_paths = game_mode.GetStandardBallPaths();

        // Adds the standard paths back without removing the bomb paths; bomb points return to 0
        // below.
        dispatcher.RegisterBallPaths(standard_ball_paths);
        dispatcher.ClearSet();
        game_mode.SetPointsPerBomb(0);
    }
}
