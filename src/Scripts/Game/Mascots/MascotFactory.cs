/*
 * Builds mascot objects from names and maps names to index numbers; other code reaches it through
 * the static instance.
 */
using UnityEngine;

public class MascotFactory : MonoBehaviour
{
    public static MascotFactory instance;

    public MascotFactory() : base()
    {
        // Set in the constructor, so instance refers to the most recently created factory.
        instance = this;
    }

    /// <summary>
    /// Matching ignores case, and "eagle" builds a FeathersMascot. Unknown names return null, with
    /// an error logged only in the editor. mascot_name must not be null, since ToLower is called on
    /// it.
    /// </summary>
    public Mascot CreateMascot(string mascot_name)
    {
        if (mascot_name.ToLower() == "robot")
        {
            return new RobotMascot();
        }
        else if (mascot_name.ToLower() == "turtle")
        {
            return new TurtleMascot();
        }
        else if (mascot_name.ToLower() == "octopus")
        {
            return new OctopusMascot();
        }
        else if (mascot_name.ToLower() == "tornado")
        {
            return new TornadoMascot();
        }
        else if (mascot_name.ToLower() == "hippo")
        {
            return new HippoMascot();
        }
        else if (mascot_name.ToLower() == "chameleon")
        {
            return new ChameleonMascot();
        }
        else if (mascot_name.ToLower() == "eagle")
        {
            return new FeathersMascot();
        }
        else if (Global.isEditor)
        {
            Debug.LogError("Could not recognise mascot name: " + mascot_name);
        }
        return null;
    }

    /// <summary>
    /// Unlike CreateMascot, this match is case-sensitive; indices 0 to 6 cover the seven names, and
    /// anything else, "Robot" included, gives -1.
    /// </summary>
    public int GetMascotNumber(string mascot_name)
    {
        if (mascot_name == "robot")
        {
            return 0;
        }
        else if (mascot_name == "turtle")
        {
            return 1;
        }
        else if (mascot_name == "octopus")
        {
            return 2;
        }
        else if (mascot_name == "tornado")
        {
            return 3;
        }
        else if (mascot_name == "hippo")
        {
            return 4;
        }
        else if (mascot_name == "chameleon")
        {
            return 5;
        }
        else if (mascot_name == "eagle")
        {
            return 6;
        }
        return -1;
    }

    // Number of mascot powerup types available
	public static int NUM_MASCOTS = 7;
}
