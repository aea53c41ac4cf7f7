using UnityEngine;

// The game's frame time for effects.
public static class GameTime
{
    public static float DeltaTime
    {
        get { return Time.deltaTime; }
    }
}
