using System.IO;
using UnityEngine;
using MelriLor.Analytics;

// Game-wide settings and state shared by the menus, the game and the DLC/localisation loaders.
public static class Global
{
    public static string prefix = "sdk_";
    public static bool usingAssetBundles = true;
    public static bool isAndroid = false;
    public static bool isEditor = false;

    // The game's server: a folder on this machine (default StreamingAssets/server; the host may set another).
    public static string serverFolder;

    public static string currentBall;
    public static string currentEnvironment;
    public static string currentMascot;
    public static string currentExtra;
    public static AssetBundle currentAssetBundle;

    public static float currentLocS3Ver;
    public static float currentGamS3Ver;
    public static float currentAchS3Ver;
    public static float currentNotS3Ver;
    public static float currentCohS3Ver;
    public static float currentRedS3Ver;

    public static class GameState
    {
        public static bool localization_enabled = true;
        public static bool achievements_enabled = true;
        public static bool isSubscribed = false;
        public static int totalSubscriptionSeconds = 0;
    }

    public static class Spec
    {
        public static bool LowSpec = false;
    }

    public static void Log(string a_text)
    {
        Debug.Log(a_text);
    }

    public static string GetCachePath()
    {
        return Path.Combine(Application.persistentDataPath, "cache");
    }

    public static string GetPackagePath()
    {
        return Application.streamingAssetsPath;
    }

    public static string GetPlatformName()
    {
        return "Standalone";
    }

    public static string GetS3Path()
    {
        return "file://" + Path.GetFullPath(serverFolder ?? Path.Combine(Application.streamingAssetsPath, "server"));
    }

    // Counts t down to zero; true on the frame it runs out.
    public static bool CountDown(ref float t)
    {
        if (t <= 0f) return false;
        t -= Time.deltaTime;
        if (t > 0f) return false;
        t = 0f;
        return true;
    }

    public static void AddCommonSegmentationParameters(AnalyticEvent a_event)
    {
        ProfileInstance profile = Profile.activeProfile;
        a_event.AddInt("GamesStarted", profile.GamesStarted);
        a_event.AddInt("SessionsPlayed", profile.SessionsPlayed);
        a_event.AddInt("DaysPlayed", profile.DaysPlayed);
        a_event.AddInt("PurchasesMade", profile.PurchasesMade);
        a_event.AddFloat("PurchasesTotalValue", profile.PurchasesTotalValue);
        a_event.AddInt("Rank", (int)profile.GetRank());
        a_event.AddString("FirstTimePlayed", profile.FirstTimePlayed);
    }
}
