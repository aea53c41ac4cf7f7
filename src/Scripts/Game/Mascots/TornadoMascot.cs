/*
 * For 15 s only standard ball paths are registered; deactivation registers the bomb paths again
 * alongside them.
 */
using UnityEngine;

public class TornadoMascot : Mascot
{
    public TornadoMascot() : base()
    {
        description = "NO BOMBS!";
        duration = 15.0f;
    }

    public override void ActivateMascot(GameModeBase game_mode)
    {
        BallDispatcher dispatcher = game_mode.GetBallDispatcher();
        var standard_ball_paths = game_mode.GetStandardBallPaths();

        // Deregistering before registering drops the bomb paths, leaving only the standard ones.
        dispatcher.DeregisterAllPaths();
        dispatcher.RegisterBallPaths(standard_ball_paths);
        dispatcher.ClearSet();
    }

    public override void DeactivateMascot(GameModeBase game_mode)
    {
        BallDispatcher dispatcher = game_mode.GetBallDispatcher();
        var bomb_ball_paths = game_mode.GetBombBallPaths();
        dispatcher.RegisterBallPaths(bomb_ball_paths);
    }
}
