/*
 * Triples the hangtime multiplier while active and sets it back to 1 on deactivation.
 */
using UnityEngine;

public class OctopusMascot : Mascot
{
    private bool owns_hangtime = false;

    public OctopusMascot() : base()
    {
        description = "HONEYDIP MULTIPLIER!";
    }

    public override void ActivateMascot(GameModeBase game_mode)
    {
        game_mode.SetHangtimeMultiplier(3.0f);
    }

    public override void DeactivateMascot(GameModeBase game_mode)
    { 
        game_mode.SetHangtimeMultiplier(1.0f);
    }
}
