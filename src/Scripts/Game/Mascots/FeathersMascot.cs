/*
 * While active for 5 s, replaces normal play with crown balls. Activation empties the dispatcher
 * and the field and shows the crown HUD, updates spawn a bronze crown ball every 0.35 s, and
 * deactivation restores standard and bomb paths.
 */
using UnityEngine;

public class FeathersMascot : Mascot
{
    const float CROWN_BALL_INTERVAL = 0.35f;

    float time_til_next_spawn   = 0.0f;

    public FeathersMascot() : base()
    {
        description = "DUNK THOSE CROWNS!";
        duration = 5.0f;
    }

    public override void ActivateMascot(GameModeBase game_mode)
    {
        // Zero makes the first crown ball spawn on the first Update.
        time_til_next_spawn = 0.0f;
        game_mode.GetBallDispatcher().DeregisterAllPaths();
        game_mode.GetBallDispatcher().ClearSet();
        game_mode.RemoveAllBalls();
        game_mode.hud.SetCrownsVisible(true);
        game_mode.hud.SetCoinDoublerVisible(Profile.activeProfile.CoinDoubler);
    }

    public override void Update(GameModeBase game_mode, float delta_time)
    {
        time_til_next_spawn -= delta_time;

        if (time_til_next_spawn <= 0.0f)
        {
            game_mode.SpawnRandomCrownBall(OvertimeTier.BRONZE);
            // The timer is reset to the full interval rather than carried over, so a long frame
            // spawns one ball, not several.
            time_til_next_spawn = CROWN_BALL_INTERVAL;
        }
    }

    public override void DeactivateMascot(GameModeBase game_mode)
    {
        game_mode.GetBallDispatcher().RegisterBallPaths(game_mode.GetStandardBallPaths());
        game_mode.GetBallDispatcher().RegisterBallPaths(game_mode.GetBombBallPaths());
        game_mode.hud.SetCrownsVisible(false);
        game_mode.hud.SetCoinDoublerVisible(false);
    }
}
