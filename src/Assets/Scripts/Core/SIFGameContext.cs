using UnityEngine;

// Carries the menu's choices into the game scene (lives in the menu scene, which stays loaded).
public class SIFGameContext : MonoBehaviour
{
    public static SIFGameContext instance;

    public GameModeUserParams game_mode_user_params = new GameModeUserParams();

    void Awake()
    {
        instance = this;
    }

    public float GetDunkScoreMultiplier()
    {
        return 1f;
    }
}
