using GooglePlayGames;
using UnityEngine;

// The game's wrapper over Google Play Games: sign-in, achievements and leaderboards.
public class SocialManager
{
    public static SocialManager instance = new SocialManager();

    public const string ACHIEVEMENT_1 = "ACHIEVEMENT_1";
    public const string ACHIEVEMENT_2 = "ACHIEVEMENT_2";
    public const string ACHIEVEMENT_3 = "ACHIEVEMENT_3";
    public const string ACHIEVEMENT_4 = "ACHIEVEMENT_4";
    public const string ACHIEVEMENT_5 = "ACHIEVEMENT_5";
    public const string ACHIEVEMENT_6 = "ACHIEVEMENT_6";
    public const string ACHIEVEMENT_8 = "ACHIEVEMENT_8";
    public const string ACHIEVEMENT_9 = "ACHIEVEMENT_9";
    public const string ACHIEVEMENT_10 = "ACHIEVEMENT_10";
    public const string ACHIEVEMENT_11 = "ACHIEVEMENT_11";
    public const string ACHIEVEMENT_12 = "ACHIEVEMENT_12";
    public const string ACHIEVEMENT_13 = "ACHIEVEMENT_13";
    public const string ACHIEVEMENT_14 = "ACHIEVEMENT_14";
    public const string ACHIEVEMENT_15 = "ACHIEVEMENT_15";
    public const string ACHIEVEMENT_17 = "ACHIEVEMENT_17";
    public const string ACHIEVEMENT_18 = "ACHIEVEMENT_18";
    public const string ACHIEVEMENT_20 = "ACHIEVEMENT_20";

    public const string LEADERBOARD_TIME_ATTACK = "LEADERBOARD_TIME_ATTACK";
    public const string LEADERBOARD_SURVIVAL = "LEADERBOARD_SURVIVAL";
    public const string LEADERBOARD_SUDDEN_DEATH = "LEADERBOARD_SUDDEN_DEATH";

    public bool initialised = true;
    public bool authenticating = false;
    public bool authenticated = false;

    public void GPGSAuthenticate()
    {
        authenticating = true;
        PlayGamesPlatform.Instance.Authenticate(success =>
        {
            authenticated = success;
            authenticating = false;
            Debug.Log("SocialManager: " + (success ? "signed in" : "not signed in"));
        });
    }

    public void GPGS_SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
        authenticated = false;
    }

    public void AwardAchievement(string a_achievementId)
    {
        if (!Global.GameState.achievements_enabled) return;

        if (!authenticated)
        {
            Debug.Log("SocialManager: not signed in, achievement " + a_achievementId + " not reported");
            return;
        }
        PlayGamesPlatform.Instance.ReportProgress(a_achievementId, 100.0, success => { });
    }

    public void SetHighScore(int a_score, string a_leaderboardId)
    {
        if (!authenticated)
        {
            Debug.Log("SocialManager: not signed in, score " + a_score + " for " + a_leaderboardId + " not reported");
            return;
        }
        PlayGamesPlatform.Instance.ReportScore(a_score, a_leaderboardId, success => { });
    }
}
