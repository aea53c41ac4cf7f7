/*
 * Stands in for one of six other mascots, chosen at random. It forwards activation, updates and
 * deactivation to that mascot and copies its description, and picks a new one after each
 * deactivation.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChameleonMascot : Mascot
{
    int current_mascot;
    List<Mascot> mascots = new List<Mascot>();

    public ChameleonMascot() : base()
    {
        mascots.Add(MascotFactory.instance.CreateMascot("robot"));
        mascots.Add(MascotFactory.instance.CreateMascot("turtle"));
        mascots.Add(MascotFactory.instance.CreateMascot("octopus"));
        mascots.Add(MascotFactory.instance.CreateMascot("tornado"));
        mascots.Add(MascotFactory.instance.CreateMascot("hippo"));
		mascots.Add(MascotFactory.instance.CreateMascot("eagle"));

        // Random.Range with int bounds excludes the upper bound, so this picks an index from 0 to
        // 5.
        current_mascot = Random.Range(0, mascots.Count);
        description = mascots[current_mascot].GetDescription();
    }

    public override void ActivateMascot(GameModeBase game_mode)
    {
        mascots[current_mascot].ActivateMascot(game_mode);
    }

    public override void DeactivateMascot(GameModeBase game_mode)
    {
        // Deactivates the current mascot before picking the next, so the mascot that was activated
        // is the one that gets deactivated.
        mascots[current_mascot].DeactivateMascot(game_mode);
        current_mascot = Random.Range(0, mascots.Count);
        description = mascots[current_mascot].GetDescription();
    }

    public override void Update(GameModeBase game_mode, float delta_time)
    {
        mascots[current_mascot].Update(game_mode, delta_time);
    }

    ~ChameleonMascot()
    {
        mascots.Clear();
    }
}
