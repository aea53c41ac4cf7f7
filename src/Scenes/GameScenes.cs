using UnityEngine.SceneManagement;

// The game's two scenes, built in code (they stand where Unity's scene files would be).
public static class GameScenes
{
    public static void Register()
    {
        SceneManager.RegisterScene("Menu", MenuScene.Build);
        SceneManager.RegisterScene("InGameUI", InGameUIScene.Build);
    }
}
