/*
 * Holds one player's saved game profile and keeps it both in a versioned binary file in the app's
 * persistent data folder and in a Google Play Games saved game. The profile covers settings,
 * statistics, unlocks, currency, items, XP and rank, tutorial flags and achievement progress.
 * Setters mark the profile dirty, and Save writes only when it is dirty or forced, and only after
 * Load has run. Load reads the local file or builds a default profile. The Android coroutines
 * either commit ToStream's bytes to the cloud or read the cloud copy into LoadFromCloud, which
 * parses it into a second instance and merges it, mostly keeping the larger or true value of each
 * field. Gameplay calls update counters, award achievements through SocialManager and raise rank
 * along a ladder read from a text resource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

using UnityEngine;
public class ProfileInstance
{
    /// <summary>
    /// Used both as the local file name under the persistent data path and as the saved-game name
    /// opened on Google Play Games.
    /// </summary>
    public static readonly string fileName = "slamdunk.dat";
    /// <summary>
    /// Resources path of a comma-separated text asset; InitialiseRankLadder skips its first line
    /// and reads one rank per later line.
    /// </summary>
    private const string PLAYER_RANK_FILE = "definitions/player_rank";

    /// <summary>
    /// Set by SetDirty from almost every mutator. Cleared only after a successful local write in
    /// Save, so a failed write leaves it set and the next Save tries again.
    /// </summary>
    bool dirty = false;
    /// <summary>
    /// Serialized in the version 1 block but not read elsewhere in this class.
    /// </summary>
    bool devTestMode = false;
    /// <summary>
    /// Gate for Save: it stays false until Load has either read a file or built a new profile, so
    /// nothing is written over a file that has not been read.
    /// </summary>
    bool profileHasLoaded = false;
    /// <summary>
    /// Stamped with UTC time in Save. LoadFromCloud compares it against the cloud copy's value to
    /// decide whether to merge.
    /// </summary>
    DateTime lastSaveDateTime;
    /// <summary>
    /// Written as the single version byte after the three-byte header. FromStream needs a matching
    /// case for every value this can take.
    /// </summary>
    readonly int version = 9;

    float currentLocLocalVer = 1.0f;

    /// <summary>
    /// The three record dates hold GetDateAsInt values, year in the high bits, then month, then
    /// day. Because of that packing, comparing them as ints follows calendar order, which Merge
    /// relies on when it takes the maximum.
    /// </summary>
    int timer_mode_date = 0;
    int sudden_death_date = 0;
    int survival_date = 0;
    int balls_dunked = 0;
    int bombs_swatted = 0;
    float total_hangtime = 0f;
    bool tutorial_completed = false;
    bool ads_disabled = false;
    bool coin_doubler = false;
    bool unlock_all = false;
    bool overtime_played = false;
    /// <summary>
    /// Bit mask of calendar months seen, with bit n set for month n (1 to 12), maintained by
    /// RecordMonth.
    /// </summary>
    int months_played = 0;
    /// <summary>
    /// Packed date from GetDateAsInt; 0 means StoreLastPlayed has never run.
    /// </summary>
    int last_day_played = 0;
    int consecutive_days_played = 0;
    bool survival_unlocked = false;
    bool sudden_death_unlocked = false;
    bool survival_played = false;
    bool sudden_death_played = false;
    bool free_crowns_awarded = false;
    bool facebook_liked = false;
    bool friends_invited = false;
    int longest_combo = 0;
    int highest_combo_score = 0;
    int backboards_smashed = 0;
    int crowns_earned = 0;
    /// <summary>
    /// A new profile starts with 50 crowns. Changes through the CrownsCurrency setter also feed
    /// CrownsEarned and CrownsSpent.
    /// </summary>
    int crowns_currency = 50;
    int games_played = 0;
    int timer_seconds_played = 0;
    int survival_seconds_played = 0;
    int sudden_death_seconds_played = 0;
    int purchases_made = 0;
    bool openFeintProfileMigrated = false;
    int games_started = 0;
    float purchases_total_value = 0f;
    float time_in_menus = 0f;
    int sessions_played = 0;
    int days_played = 0;
    int crowns_spent = 0;
    /// <summary>
    /// Defaults to true so a fresh profile is still due its first Google Play Games sign-in prompt;
    /// Load sets the same value explicitly when it creates a profile.
    /// </summary>
    bool gpgs_first_prompt = true;
    bool gpgs_sign_in_accepted = false;

    //Player rank
    int total_xp = 0;
    /// <summary>
    /// Index into rank_ladder. CheckForRankIncrease moves it up one step at a time and never moves
    /// it past Rank.KING.
    /// </summary>
    Rank current_rank = 0;

    Dictionary<string, int> achievement_bonuses = new Dictionary<string, int>();
    /// <summary>
    /// One entry per rank, filled from the resource file by line position. A blank line in the file
    /// leaves its slot null, which Validate checks for.
    /// </summary>
    RankUnlockInfo[] rank_ladder = new RankUnlockInfo[(int)Rank.NUM_RANKS];
    /// <summary>
    /// Invoked with the newly reached rank's info before current_rank is updated, so a listener
    /// that calls GetRank still sees the previous rank.
    /// </summary>
    public RankUnlockInfoEvent OnRankIncreased = new RankUnlockInfoEvent();

    //Tutorials
    int[] gesture_counts = new int[(int)Gesture.NUM_GESTURES];
    /// <summary>
    /// Per-gesture flags indexed by the Gesture value. The tutorial accessors ignore
    /// Gesture.INVALID_GESTURE rather than index with it.
    /// </summary>
    bool[] new_tutorials = new bool[(int)Gesture.NUM_GESTURES];
    bool[] unlocked_tutorials = new bool[(int)Gesture.NUM_GESTURES];

    //Store categories
    bool[] new_category_content = new bool[4];

    //Mascot powers used
    bool[] mascot_power_used = new bool[MascotFactory.NUM_MASCOTS];
    /// <summary>
    /// Indexed by the number MascotFactory gives for the current mascot name. FromStreamV3 may
    /// replace it with a longer array if the file holds more entries.
    /// </summary>
    int[] mascot_uses = new int[MascotFactory.NUM_MASCOTS];

    /// <summary>
    /// Indexed by ModeHighScore. The saved file may enlarge it, but loading never shrinks it below
    /// three entries.
    /// </summary>
    int[] highScores = new int[3];

    /// <summary>
    /// Unordered list searched by name. CreateItem and Merge keep names unique by updating an
    /// existing entry instead of adding a second one.
    /// </summary>
    List<ProfileItem> items = new List<ProfileItem>();

    float sfxVolume = 0.375f;
    float musicVolume = 0.15f;
    float voVolume = 1f;

    bool musicState = true;
    bool sfxState = true;

    string mascot = "robot";
    string environment = "alley";
    string ball = "standard";

    /// <summary>
    /// Set on Profile.activeProfile by Android_ShowSaveGameSelectionUI and cleared from the
    /// selection callback, which is what ends that coroutine's wait.
    /// </summary>
    public bool waitingForiCloud = false;  // Waiting for iCloud operation to finish (e.g. initialize, available, load game data)
    public bool profileReadyForUse = false;

    /// <summary>
    /// Set when Load has to build a fresh profile and cleared when Save starts a cloud save. While
    /// it is true, LoadFromCloud merges the cloud copy whatever its timestamp.
    /// </summary>
    public bool localProfileIsNew = false;

    /// <summary>
    /// Persisted from format version 6 on and set when a cloud copy is merged. Until then,
    /// LoadFromCloud merges even an older cloud copy.
    /// </summary>
    bool syncedFromCloud = false;
    string firstTimePlayed = string.Empty;

    /// <summary>
    /// Only builds the rank ladder; nothing is read from disk until LoadLocal or Load is called.
    /// LoadFromCloud also builds a temporary instance through this constructor to parse cloud
    /// bytes.
    /// </summary>
    public ProfileInstance()
    {
        Utility.Log("Profile", "Loading the profile");
        Initialise();
    }

    void Initialise()
    {
        // Reads the rank resource through Resources.Load, so the instance has to be created where
        // Unity's resource loading is available.
        InitialiseRankLadder();
        InitialiseAchievementBonuses();
    }

    /** Load the profile from local storage
    */
    public void LoadLocal()
    {
        // Load has to run first so openFeintProfileMigrated holds the value from the file rather
        // than its default.
        Load();

        if (!openFeintProfileMigrated)
        {
            MigrateOpenFeintProfile();

            // Not forced and not sent to the cloud, so the local file is rewritten only if
            // something marked the profile dirty.
            Save(false, false);
        }
    }

    bool MigrateOpenFeintProfile()
    {
        return true;
    }

    /// <summary>
    /// Sets the count of an existing item with the same name rather than adding a duplicate, so
    /// calling it for an owned item overwrites its count. FromStreamV3 relies on this while
    /// rebuilding the list.
    /// </summary>
    public ProfileItem CreateItem(string name, int count)
    {
        foreach (ProfileItem item in items)
        {
            if (item.name == name)
            {
                item.count = count;
                SetDirty();
                return item;
            }
        }

        ProfileItem newItem = new ProfileItem();
        newItem.name = name;
        newItem.count = count;
        items.Add(newItem);
        SetDirty();
        return newItem;
    }

    /// <summary>
    /// Adds a signed delta to an item's count, first creating the item with count 0 if the name is
    /// absent. For example, ModifyItem("x", -2) on a missing item leaves a new item at -2, because
    /// no lower bound is applied.
    /// </summary>
    public void ModifyItem(string name, int modification)
    {
        foreach (ProfileItem item in items)
        {
            if (item.name == name)
            {
                item.count += modification;
                SetDirty();
                return;
            }
        }
        ProfileItem newItem = CreateItem(name, 0);
        if (newItem != null)
        {
            newItem.count += modification;
            SetDirty();
        }
    }

    /// <summary>
    /// Returns 0 for names not in the list, so callers cannot tell an absent item from one with a
    /// zero count.
    /// </summary>
    public int GetItemCount(string name)
    {
        foreach (ProfileItem item in items)
        {
            if (item.name == name)
            {
                return item.count;
            }
        }
        return 0;
    }

    //--------- Properties ---------//

    public bool GPGSSignInAccepted {
        get { return gpgs_sign_in_accepted; }
        // Like every setter in this class, this one returns early when the value is unchanged, so
        // writing the same value does not mark the profile dirty or cause a later save.
        set { if (gpgs_sign_in_accepted == value) return; gpgs_sign_in_accepted = value; SetDirty(); }
    }

    public bool GPGSFirstPrompt {
        get { return gpgs_first_prompt; }
        set { if (gpgs_first_prompt == value) return; gpgs_first_prompt = value; SetDirty(); }
    }

    public int TimerModeDate
    {
        get { return timer_mode_date; }
        set { if (timer_mode_date == value) return; timer_mode_date = value; SetDirty(); }
    }

    public int SuddenDeathDate
    {
        get { return sudden_death_date; }
        set { if (sudden_death_date == value) return; sudden_death_date = value; SetDirty(); }
    }

    public bool SyncedFromCloud {
        get { return syncedFromCloud; }
        set { if (syncedFromCloud == value) return; syncedFromCloud = value; SetDirty(); }
    }

    public string FirstTimePlayed {
        get { return firstTimePlayed; }
        set { if (firstTimePlayed == value) return; firstTimePlayed = value; SetDirty(); }
    }

    public int SurvivalDate
    {
        get { return survival_date; }
        set { if (survival_date == value) return; survival_date = value; SetDirty(); }
    }

    public int BallsDunked
    {
        get { return balls_dunked; }
        set { if (balls_dunked == value) return; balls_dunked = value; SetDirty(); }
    }

    public int BombsSwatted
    {
        get { return bombs_swatted; }
        set { if (bombs_swatted == value) return; bombs_swatted = value; SetDirty(); }
    }

    public float TotalHangtime
    {
        get { return total_hangtime; }
        set { if (total_hangtime == value) return; total_hangtime = value; SetDirty(); }
    }

    public bool TutorialCompleted
    {
        get { return tutorial_completed; }
        set { if (tutorial_completed == value) return; tutorial_completed = value; SetDirty(); }
    }

    public bool AdsDisabled
    {
        get { return ads_disabled; }
        set { if (ads_disabled == value) return; ads_disabled = value; SetDirty(); }
    }

    public bool CoinDoubler
    {
        get { return coin_doubler; }
        set { if (coin_doubler == value) return; coin_doubler = value; SetDirty(); }
    }

    public bool UnlockAll
    {
        get { return unlock_all; }
        set { if (unlock_all == value) return; unlock_all = value; SetDirty(); }
    }

    public bool OvertimePlayed
    {
        get { return overtime_played; }
        set { if (overtime_played == value) return; overtime_played = value; SetDirty(); }
    }

    public int MonthsPlayed
    {
        get { return months_played; }
        set { if (months_played == value) return; months_played = value; SetDirty(); }
    }

    public int LastDayPlayed
    {
        get { return last_day_played; }
        set { if (last_day_played == value) return; last_day_played = value; SetDirty(); }
    }

    public int ConsecutiveDaysPlayed
    {
        get { return consecutive_days_played; }
        set { if (consecutive_days_played == value) return; consecutive_days_played = value; SetDirty(); }
    }

    public bool SurvivalUnlocked
    {
        get { return survival_unlocked; }
        set { if (survival_unlocked == value) return; survival_unlocked = value; SetDirty(); }
    }

    public bool SuddenDeathUnlocked
    {
        get { return sudden_death_unlocked; }
        set { if (sudden_death_unlocked == value) return; sudden_death_unlocked = value; SetDirty(); }
    }

    public bool SurvivalPlayed
    {
        get { return survival_played; }
        set { if (survival_played == value) return; survival_played = value; SetDirty(); }
    }

    public bool SuddenDeathPlayed
    {
        get { return sudden_death_played; }
        set { if (sudden_death_played == value) return; sudden_death_played = value; SetDirty(); }
    }

    public bool FreeCrownsAwarded
    {
        get { return free_crowns_awarded; }
        set { if (free_crowns_awarded == value) return; free_crowns_awarded = value; SetDirty(); }
    }

    public bool FacebookLiked
    {
        get { return facebook_liked; }
        set { if (facebook_liked == value) return; facebook_liked = value; SetDirty(); }
    }

    public bool FriendsInvited
    {
        get { return friends_invited; }
        set { if (friends_invited == value) return; friends_invited = value; SetDirty(); }
    }

    public int LongestCombo
    {
        get { return longest_combo; }
        set { if (longest_combo == value) return; longest_combo = value; SetDirty(); }
    }

    public int HighestComboScore
    {
        get { return highest_combo_score; }
        set { if (highest_combo_score == value) return; highest_combo_score = value; SetDirty(); }
    }

    public int BackboardsSmashed
    {
        get { return backboards_smashed; }
        set { if (backboards_smashed == value) return; backboards_smashed = value; SetDirty(); }
    }

    public int CrownsEarned
    {
        get { return crowns_earned; }
        set { if (crowns_earned == value) return; crowns_earned = value; SetDirty(); }
    }

    /// <summary>
    /// Besides storing the balance, it splits each change into earned or spent totals. For example,
    /// 50 to 80 adds 30 to CrownsEarned and 0 to CrownsSpent, and 80 to 60 adds 20 to CrownsSpent.
    /// Writing the private field directly, as loading and Merge do, bypasses this bookkeeping.
    /// </summary>
    public int CrownsCurrency
    {
        get { return crowns_currency; }
        set
        {
            if (crowns_currency == value)
                return;

            int previous = crowns_currency;
            // Goes through the CrownsEarned and CrownsSpent properties so those totals are marked
            // dirty too.
            CrownsEarned += Mathf.Max(0, value - previous);
            CrownsSpent += Mathf.Abs(Mathf.Min(0, value - previous));
            
            crowns_currency = value;
            SetDirty();
        }
    }

    public int GamesPlayed
    {
        get { return games_played; }
        set { if (games_played == value) return; games_played = value; SetDirty(); }
    }

    public int TimerSecondsPlayed
    {
        get { return timer_seconds_played; }
        set { if (timer_seconds_played == value) return; timer_seconds_played = value; SetDirty(); }
    }

    public int SurvivalSecondsPlayed
    {
        get { return survival_seconds_played; }
        set { if (survival_seconds_played == value) return; survival_seconds_played = value; SetDirty(); }
    }

    public int SuddenDeathSecondsPlayed
    {
        get { return sudden_death_seconds_played; }
        set { if (sudden_death_seconds_played == value) return; sudden_death_seconds_played = value; SetDirty(); }
    }

    public int PurchasesMade
    {
        get { return purchases_made; }
        set { if (purchases_made == value) return; purchases_made = value; SetDirty(); }
    }

    public string Mascot
    {
        get { return mascot; }
        set { if (mascot == value) return; mascot = value; SetDirty(); }
    }

    public string Environment
    {
        get { return environment; }
        set { if (environment == value) return; environment = value; SetDirty(); }
    }

    public string Ball
    {
        get { return ball; }
        set { if (ball == value) return; ball = value; SetDirty(); }
    }

    public bool IsDirty
    {
        get { return dirty; }
    }

    public float SFXVolume
    {
        get { return sfxVolume; }
        set { if (sfxVolume == value) return; sfxVolume = value; SetDirty(); }
    }

    public float MusicVolume
    {
        get { return musicVolume; }
        set { if (musicVolume == value) return; musicVolume = value; SetDirty(); }
    }

    public float VOVolume
    {
        get { return voVolume; }
        set { if (voVolume == value) return; voVolume = value; SetDirty(); }
    }

    public bool MusicState
    {
        get { return musicState; }
        set { if (musicState == value) return; musicState = value; SetDirty(); }
    }

    public bool SFXState
    {
        get { return sfxState; }
        set { if (sfxState == value) return; sfxState = value; SetDirty(); }
    }

    public bool DevTestMode
    {
        get { return devTestMode; }
        set { if (devTestMode == value) return; devTestMode = value; SetDirty(); }
    }

    public DateTime LastSaveDateTime
    {
        get { return lastSaveDateTime; }
        set { if (lastSaveDateTime == value) return; lastSaveDateTime = value; SetDirty(); }
    }

    public float CurrentLocLocalVer
    {
        get { return currentLocLocalVer; }
        set { if (currentLocLocalVer == value) return; currentLocLocalVer = value; SetDirty(); }
    }

    void InitialiseRankLadder()
    {
        // Throws if the resource is missing, because textAsset.text is read without a null check.
        // This happens in the constructor, so no profile can be created without the file.
        TextAsset textAsset = Resources.Load(PLAYER_RANK_FILE) as TextAsset;
        string text = textAsset.text;
        string[] lines = text.Split('\n');        
        int lineCount = lines.Length;
        // Starts at index 1 to skip the header row. Each later row fills the slot for rank i-1, so
        // row order in the file defines rank order.
        for (int i = 1; i < lineCount; i++)
        {
            // Skips the empty string left after a trailing newline; this check handles only a line
            // that is completely empty.
            if (lines[i] == string.Empty) continue;

            string[] fields = lines[i].Split(',');
            string name = fields[0];
            int xp;
            // A field that fails to parse leaves its value at 0, so a malformed row gives a rank
            // that needs 0 XP, gives no bonus and maps to gesture 0.
            int.TryParse(fields[1], out xp);
            int crown_bonus;
            int.TryParse(fields[2], out crown_bonus);
            int gestureInt;
            int.TryParse(fields[3], out gestureInt);

            RankUnlockInfo info = new RankUnlockInfo();
            info.required_xp = xp;
            info.crown_bonus = crown_bonus;
            info.gesture = (Gesture)gestureInt;
            info.rank = (Rank)(i-1);
            info.rank_name = name;
            rank_ladder[i-1] = info;
        }
    }

    void InitialiseAchievementBonuses()
    {
    }

    /// <summary>
    /// Keeps the best trick count and best score seen, each on its own, so the two records may come
    /// from different combos. Marks the profile dirty even when neither value changes.
    /// </summary>
    public void ComboFinished(int tricks, int score)
    {
        longest_combo = Mathf.Max(longest_combo, tricks);
        highest_combo_score = Mathf.Max(highest_combo_score, score);
        SetDirty();
    }

    public bool GetNewTutorial(Gesture gesture)
    {
        if (gesture == Gesture.INVALID_GESTURE)
            return false;

        return new_tutorials[(int)gesture];
    }

    public void SetNewTutorial(Gesture gesture, bool new_tutorial)
    {
        if (gesture == Gesture.INVALID_GESTURE)
            return;

        new_tutorials[(int)gesture] = new_tutorial;
        SetDirty();
    }

    public bool GetTutorialUnlocked(Gesture gesture)
    {
        if (gesture == Gesture.INVALID_GESTURE)
            return false;

        return unlocked_tutorials[(int)gesture];
    }

    public void SetTutorialUnlocked(Gesture gesture, bool unlocked)
    {
        if (gesture == Gesture.INVALID_GESTURE)
            return;

        unlocked_tutorials[(int)gesture] = unlocked;
        SetDirty();
    }

    /// <summary>
    /// Counts only the first NUM_GESTURES slots, even if loading left the array longer.
    /// </summary>
    public int GetNumNewTutorials()
    {
        int ret = 0;
        for (int i =0; i < (int)Gesture.NUM_GESTURES; i++)
        {
            if (new_tutorials[i])
                ret++;
        }
        return ret;
    }

    /// <summary>
    /// Linear search for the first rank whose unlock gesture matches; returns Rank.NUM_RANKS as a
    /// "no rank" marker when none does.
    /// </summary>
    Rank GetGestureRank(Gesture gesture)
    {
        for (int i = 0; i < (int)Rank.NUM_RANKS; i++)
        {
            if (rank_ladder[i].gesture == gesture)
                return (Rank)i;
        }
        return Rank.NUM_RANKS;
    }

    /// <summary>
    /// Unlike the tutorial accessors, these two index directly with the enum value and do not
    /// screen out Gesture.INVALID_GESTURE.
    /// </summary>
    public int GetGestureCounts(Gesture gesture)
    {
        return gesture_counts[(int)gesture];
    }

    public void IncrementGestureCounts(Gesture gesture, int amount)
    {
        gesture_counts[(int)gesture] += amount;
        SetDirty();
    }

    //--------- Player rank ---------//

    public void IncreaseXp(int xp)
    {
        // XP is added in full here, and CheckForRankIncrease may then cap it if the addition
        // crosses the next rank's threshold.
        total_xp += xp;
        SetDirty();
        CheckForRankIncrease();
    }

    /// <summary>
    /// Moves up at most one rank per call. Because LimitXPIncrease then caps XP below the following
    /// threshold, one large gain can never skip a rank.
    /// </summary>
    void CheckForRankIncrease()
    {
        if (current_rank == Rank.KING) return;

        Rank nextRank = (Rank)((int)(current_rank) + 1);
        // Relies on every rank up to KING having a ladder entry; a null slot here would throw when
        // required_xp is read.
        RankUnlockInfo info = rank_ladder[(int)nextRank];

        if (total_xp >= info.required_xp)
        {
            // Capping happens before listeners are told, so they already see the reduced XP total
            // through GetXp.
            LimitXPIncrease(info);

            OnRankIncreased.Invoke(info);
            current_rank = nextRank;
            SetDirty();
        }
    }

    /// <summary>
    /// Caps XP at three quarters of the way from the new rank's threshold to the next one. For
    /// example, with the new rank at 100 XP and the next at 300, the gap is 200, the cap is 100 +
    /// 150 = 250, and 400 XP becomes 250. No cap applies once KING is reached.
    /// </summary>
    void LimitXPIncrease(RankUnlockInfo info)
    {
        if (info.rank == Rank.KING) return;

        RankUnlockInfo nextRankInfo = rank_ladder[(int)(info.rank) + 1];
        int xpIncrease = nextRankInfo.required_xp - info.required_xp;
        int maxXpIncrease = xpIncrease * 3 / 4;
        total_xp = Mathf.Min(total_xp, info.required_xp + maxXpIncrease);
        SetDirty();
    }

    //--------- High scores ---------//

    public void SetHighScore(ModeHighScore score_name, int score)
    {
        // Stores the score without comparing it to the current record, so callers decide whether
        // the new value is a high score.
        int prev_high_score = highScores[(int)score_name];
        int prev_high_score_date = 0;

        if (score_name == ModeHighScore.TimeTrial)
        {
            prev_high_score_date = timer_mode_date;
        }
        else if (score_name == ModeHighScore.Survival)
        {
            prev_high_score_date = survival_date;
        }
        else if (score_name == ModeHighScore.SuddenDeath)
        {
            prev_high_score_date = sudden_death_date;
        }

        highScores[(int)score_name] = score;

        int date = GetDateAsInt();
        // Compares the mode's previous record date with today, so setting a second record in the
        // same mode on the same day awards this achievement.
        if (prev_high_score_date == date)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_9);
        }

        // The mode's date is stamped only when a record already existed, so a first-ever score
        // leaves the date at 0. CheckAllHighScores then looks for all three modes stamped with the
        // same day.
        if (prev_high_score > 0)
        {
            if (score_name == ModeHighScore.TimeTrial)
                timer_mode_date = date;
            else if (score_name == ModeHighScore.Survival)
                survival_date = date;
            else if (score_name == ModeHighScore.SuddenDeath)
                sudden_death_date = date;

            CheckAllHighScores();
        }
        SetDirty();

        // The profile was just marked dirty, so this always writes the file locally and then
        // starts a cloud save.
        Save(false, true);
    }

    public int GetHighScore(ModeHighScore score_name)
    {
        return highScores[(int)score_name];
    }


    /// <summary>
    /// Returns at the first mascot whose power has not been used, so the achievement is awarded
    /// only once all NUM_MASCOTS powers have been used at least once.
    /// </summary>
    void CheckMascotPowers()
    {
        for (int i = 0; i < MascotFactory.NUM_MASCOTS; i++)
        {
            if (!mascot_power_used[i])
                return;
        }

        SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_15);
    }

    /// <summary>
    /// The int overloads take a mode-select index and know only the Sudden Death Easy and Survival
    /// entries. Any other index counts as unlocked and played, and setting it only marks the
    /// profile dirty.
    /// </summary>
    bool IsGameModeUnlocked(int game_mode_index)
    {
        if (game_mode_index == (int)ModeSelectIndex.SuddenDeathEasy)
        {
            return sudden_death_unlocked;
        }
        else if (game_mode_index == (int)ModeSelectIndex.Survival)
        {
            return survival_unlocked;
        }

        return true;
    }

    void UnlockGameMode(int game_mode_index)
    {
        if (game_mode_index == (int)ModeSelectIndex.SuddenDeathEasy)
        {
            sudden_death_unlocked = true;
        }
        else if (game_mode_index == (int)ModeSelectIndex.Survival)
        {
            survival_unlocked = true;
        }

        SetDirty();
    }

    bool HasPlayedGameMode(int game_mode_index)
    {
        if (game_mode_index == (int)ModeSelectIndex.SuddenDeathEasy)
        {
            return sudden_death_played;
        }
        else if (game_mode_index == (int)ModeSelectIndex.Survival)
        {
            return survival_played;
        }

        return true;
    }

    void SetGameModePlayed(int game_mode_index)
    {
        if (game_mode_index == (int)ModeSelectIndex.SuddenDeathEasy)
        {
            sudden_death_played = true;
        }
        else if (game_mode_index == (int)ModeSelectIndex.Survival)
        {
            survival_played = true;
        }

        SetDirty();
    }


    //--------- Mascot Powers ---------//

    public void MascotUsed(int uses)
    {
        // Looks up the index by the currently selected mascot name, so the uses are credited to
        // whichever mascot is active when this is called.
        int number = MascotFactory.instance.GetMascotNumber(mascot);

        // The achievement check runs only the first time each mascot's power is used, not on every
        // use.
        if (!mascot_power_used[number])
        {
            mascot_power_used[number] = true;
            CheckMascotPowers();
        }

        mascot_uses[number] += uses;
        SetDirty();
    }

    public bool HasActivatedAMascot()
    {
        int len = MascotFactory.NUM_MASCOTS;
        for (int i = 0; i < len; i++)
        {
            if (mascot_power_used[i])
                return true;
        }
        return false;
    }

    //--------- Store Categories ---------//

    void SetNewCategoryContent(int category_number, bool new_content)
    {
        new_category_content[category_number] = new_content;
        SetDirty();
    }

    bool GetNewCategoryContent(int category_number)
    {
        return new_category_content[category_number];
    }

    //--------- Achievements ---------//

    int GetBitsSet(int bitstring, int search_length)
    {
        int bits_set = 0;
        for (int i = 0; i < search_length; i++)
        {
            if ((bitstring & (1 << i)) != 0)
            {
                bits_set++;
            }
        }

        return bits_set;
    }

    public void RecordMonth()
    {
        DateTime date = DateTime.Today;
        int month = date.Month;

        // Month runs from 1 to 12, so bits 1 to 12 are used and bit 0 is never set; a search
        // length of 13 covers them all.
        int new_months_played = months_played | (1 << month);
        // The achievement is considered only when this call adds a new month. For example, a mask
        // with months 1 and 5 set, plus month 9, gives three distinct months and awards it.
        if (new_months_played != months_played)
        {
            if (GetBitsSet(new_months_played, 13) >= 3)
            {
                SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_10);
            }
        }

        months_played = new_months_played;
        SetDirty();
    }

    /// <summary>
    /// Packs the local date as year &lt;&lt; 16, month &lt;&lt; 8, day. Month and day each fit in 8
    /// bits, so ints compare in calendar order and GetDateFromInt can unpack them.
    /// </summary>
    public int GetDateAsInt()
    {
        DateTime today = DateTime.Today;
        return (today.Year << 16) + (today.Month << 8) + today.Day;
    }

    public DateTime GetDateFromInt(int intDate)
    {
        // Inverse of GetDateAsInt. A value of 0 would give year 0, month 0 and day 0, which
        // DateTime rejects, so callers must only pass real stamps.
        return new DateTime(intDate >> 16, (intDate & 0xFF00) >> 8, (intDate & 0xFF));
    }

    /// <summary>
    /// True only when day2 is the calendar day right after day1: the next day of the same year, or
    /// 1 January after the last day (365 or 366) of day1's year.
    /// </summary>
    bool IsNextDay(DateTime day1, DateTime day2)
    {
        int day1DayCount = day1.DayOfYear;
        int day2DayCount = day2.DayOfYear;

        if (day2DayCount == day1DayCount + 1 && day2.Year == day1.Year)
        {
            return true;
        }
        else if (day2DayCount == 1 && day2.Year == day1.Year + 1)
        {
            int dayCount = DateTime.IsLeapYear(day1.Year) ? 366 : 365;
            if (day1DayCount == dayCount)
            {
                return true;
            }
        }

        return false;
    }

    public void CheckAllHighScores()
    {
        // A zero date means no Time Trial record has been stamped yet; without this check, three
        // unstamped modes would count as matching.
        if (timer_mode_date == 0) return;

        if (timer_mode_date == survival_date && timer_mode_date == sudden_death_date)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_14);
        }
    }

    /// <summary>
    /// Truncates fractional seconds toward zero, so 59.9 adds 59. Other modes add nothing but still
    /// mark the profile dirty.
    /// </summary>
    public void SetTimePlayed(GameMode mode, float t)
    {
        if (mode == GameMode.PHASE_TIMER_MODE)
        {
            timer_seconds_played += (int)t;
        }
        else if (mode == GameMode.PHASE_SURVIVAL_MODE)
        {
            survival_seconds_played += (int)t;
        }
        else if (mode == GameMode.PHASE_SUDDEN_DEATH_MODE)
        {
            sudden_death_seconds_played += (int)t;
        }

        SetDirty();
    }

    public void StoreLastPlayed()
    {
        int dateAsInt = GetDateAsInt();
        // On the very first call the streak starts at 1 for today, and the check below then finds
        // the same date, so nothing is saved.
        if (last_day_played == 0)
        {
            last_day_played = dateAsInt;
            consecutive_days_played = 1;
        }

        // Runs at most once per calendar day: once last_day_played equals today, later calls
        // change nothing.
        if (dateAsInt != last_day_played)
        {
            DateTime savedDate = GetDateFromInt(last_day_played);
            // A gap of more than one day, or a clock that went backwards, resets the streak to 1.
            // Each consecutive day from the fifth onward requests the achievement again.
            if (IsNextDay(savedDate, DateTime.Today))
            {
                consecutive_days_played++;
                if (consecutive_days_played >= 5)
                {
                    SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_3);
                }
            }
            else
            {
                consecutive_days_played = 1;
            }

            last_day_played = dateAsInt;
            SetDirty();

            Save(false, true);
        }
    }

    /// <summary>
    /// GameMode overloads of the mode-select versions above. Modes other than Sudden Death and
    /// Survival count as already played.
    /// </summary>
    public bool HasPlayedGameMode(GameMode game_mode)
    {

        if (game_mode == GameMode.PHASE_SUDDEN_DEATH_MODE)
        {
            return sudden_death_played;
        }
        else if (game_mode == GameMode.PHASE_SURVIVAL_MODE)
        {
            return survival_played;
        }
        return true;
    }

    public void SetGameModePlayed(GameMode game_mode)
    {
        if (game_mode == GameMode.PHASE_SUDDEN_DEATH_MODE)
        {
            sudden_death_played = true;
        }
        else if (game_mode == GameMode.PHASE_SURVIVAL_MODE)
        {
            survival_played = true;
        }

        SetDirty();
    }

    public Rank GetRank() { return current_rank; }
    public int GetXp() { return total_xp; }
    /// <summary>
    /// Can return null for a rank whose line was blank in the resource file.
    /// </summary>
    public RankUnlockInfo GetRankInfo(Rank rank) { return rank_ladder[(int)rank]; }

    public void SetDirty()
    {
        dirty = true;
    }

    private string GetFileName()
    {
        // Unity's persistent data path survives app updates. Both Load and Save use this single
        // path.
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    /**
    * Loads data saved on the cloud
    */
    public void LoadFromCloud(byte[] bytes)
    {
        // Any failure while parsing or merging is logged and swallowed, so a corrupt cloud copy
        // leaves the local profile as it was. Null input does nothing.
        try
        {
            if (bytes != null)
            {
                Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: cloud file read as " + bytes.Length + " bytes");
                using (MemoryStream ms = new MemoryStream())
                {
                    Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: before filestream write");
                    ms.Write(bytes, 0, bytes.Length);
                    Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: after filestream write");
                    ms.Flush();

                    Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: after filestream flush");
                    Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: stream size is " + ms.Length + " bytes");

                    ms.Seek(0, SeekOrigin.Begin);
                    // Parsing into a separate instance means a partial read cannot corrupt this
                    // profile; only Merge writes into this instance.
                    ProfileInstance cloudProfile = new ProfileInstance();
                    cloudProfile.FromStream(ms);

                    Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: after FromStream(filestream)");

                    // Merges when the local profile was just created, has never taken a cloud
                    // copy, or is older than the cloud save by timestamp. Otherwise the cloud data
                    // is ignored.
                    if (localProfileIsNew || !SyncedFromCloud || DateTime.Compare(cloudProfile.lastSaveDateTime, lastSaveDateTime) > 0)
                    {
                        Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: cloud file newer than local file or local profile is new, so merging..");
                        // Set before Merge so this flag is part of the dirty state the next Save
                        // writes.
                        SyncedFromCloud = true;

                        Merge(cloudProfile);
                    }
                }
                Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud: cloud file read");
            }
        }
        catch (Exception e)
        {
            Utility.Log("Profile", "Profile.activeProfile.LoadFromCloud Failed to load profile from " + fileName + "\n" + e.Message);
        }
    }

	/// <summary>
	/// Coroutine that uploads the profile as a Google Play Games saved game; it does nothing unless
	/// SocialManager reports an authenticated player. Playtime comes from GetTotalSecondsPlayed,
	/// which is what the UseLongestPlaytime conflict strategy compares.
	/// </summary>
	public IEnumerator Android_SaveGame(Texture2D savedImage)
	{
		Utility.Log("Profile", "Profile.activeProfile.Android_SaveGame: before authenticated check");

		if (!SocialManager.instance.authenticated)
			yield break;

		Utility.Log("Profile", "Profile.activeProfile.Android_SaveGame: before total playtime calculation");
		TimeSpan totalPlaytime = new TimeSpan (0, 0, GetTotalSecondsPlayed ());

		byte[] savedData = null;

		try {
			using (MemoryStream ms = new MemoryStream()) {
				Utility.Log("Profile", "Profile.activeProfile.Android_SaveGame: before toStream");
				// Passing false makes ToStream flush instead of closing its writer, so the
				// MemoryStream stays open for ToArray.
				ToStream (ms, false);
				Utility.Log("Profile", "Profile.activeProfile.Android_SaveGame: after toStream");

				Utility.Log("Profile", "Profile.activeProfile.Android_SaveGame: before ReadStreamFully");
				Utility.Log("Profile", "Profile.activeProfile.ReadStreamFully: " + ms.Length + " bytes in input stream");

				savedData = ms.ToArray ();

				Utility.Log("Profile", "Profile.activeProfile.Android_SaveGame: after ReadStreamFully");

				if(savedData != null)
				{
					Utility.Log ("Profile", "Profile.activeProfile.Android_SaveGame: " + savedData.Length + " bytes read from file stream");
					Utility.Log ("Profile", "Profile.activeProfile.SaveToCloud: file saved to cloud");
				}
				else
				{
					yield break;
				}
			}
		}
		catch (Exception e) {
			Utility.Log ("Profile", "Profile.activeProfile.Android_SaveGame Failed to save profile - " + e.Message);
		}

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		ISavedGameMetadata game = null;
		bool gameOpened = false;

		// The callback only records the result and raises a flag; the coroutine polls that flag
		// with WaitUntil instead of continuing inside the callback.
		Action<SavedGameRequestStatus, ISavedGameMetadata> OnOpen = ((status, openedGame) => {

			if (status == SavedGameRequestStatus.Success)
			{
				game = openedGame;
			}

			gameOpened = true;
		});

		// Any conflict between cloud versions is resolved automatically by keeping the one with
		// the longer recorded playtime.
		savedGameClient.OpenWithAutomaticConflictResolution(
			fileName,
			DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseLongestPlaytime,
			OnOpen);

		// Wait until game is opened or failed
		yield return new WaitUntil(() => gameOpened);

		// A failed open leaves game null and ends the coroutine without writing.
		if (game == null)
			yield break;

		SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder ();

		builder = builder
			.WithUpdatedPlayedTime (totalPlaytime)
				.WithUpdatedDescription ("Saved game at " + DateTime.Now);

		// The cover image is optional; without a texture only the playtime and description are
		// updated.
		if (savedImage != null) {

			byte[] pngData = savedImage.EncodeToPNG();
			builder = builder.WithUpdatedPngCoverImage(pngData);
		}

		SavedGameMetadataUpdate updatedMetadata = builder.Build ();

		// commit the update to the cloud
		bool writeComplete = false;

		Action<SavedGameRequestStatus, ISavedGameMetadata> OnWrite = ((status, gameWritten) => {

			writeComplete = true;
		});

		// The write callback sets the completion flag whatever status it reports, so the coroutine
		// finishes on success and failure alike.
		savedGameClient.CommitUpdate (game, updatedMetadata, savedData, OnWrite);

		yield return new WaitUntil (() => writeComplete);
	}

	/// <summary>
	/// Coroutine that opens the same saved game as Android_SaveGame, reads its bytes and passes
	/// them to LoadFromCloud only on a successful read. It needs an authenticated player and
	/// otherwise returns at once.
	/// </summary>
	public IEnumerator Android_LoadGameData()
	{
		if (!SocialManager.instance.authenticated)
			yield break;

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		bool gameOpened = false;
		ISavedGameMetadata game = null;

		Action<SavedGameRequestStatus, ISavedGameMetadata> OnOpen = ((status, openedGame) => {

			if(status == SavedGameRequestStatus.Success)
			{
				game = openedGame;
			}

			gameOpened = true;
		});

		savedGameClient.OpenWithAutomaticConflictResolution(
			fileName,
			DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseLongestPlaytime,
			OnOpen);

		yield return new WaitUntil (() => gameOpened);

		if (game == null)
			yield break;

		bool readComplete = false;

		Action<SavedGameRequestStatus, byte[]> OnRead = ((status, data) => {

			if(status == SavedGameRequestStatus.Success)
			{
				LoadFromCloud(data);
			}

			readComplete = true;
		});

		savedGameClient.ReadBinaryData (game, OnRead);

		yield return new WaitUntil (() => readComplete);
	}

	/// <summary>
	/// Shows the Play Games picker for up to five saves, with creating and deleting both disabled.
	/// It waits until the picker closes, and a selection only starts a separate load coroutine on
	/// Bootstrap.
	/// </summary>
	public IEnumerator Android_ShowSaveGameSelectionUI()
	{
		if (!SocialManager.instance.authenticated)
			yield break;

		// The flag is set on the shared active profile rather than this instance, and the callback
		// clears it on any outcome; that clearing is what ends the wait below.
		Profile.activeProfile.waitingForiCloud = true;

		uint maxNumToDisplay = 5;
		bool allowCreateNew = false;
		bool allowDelete = false;

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

		savedGameClient.ShowSelectSavedGameUI ("Select saved game", maxNumToDisplay, allowCreateNew, allowDelete, ((status, game) => {

			if(status == SelectUIStatus.SavedGameSelected)
			{
				Bootstrap.Instance.StartCoroutine(Android_LoadGameData());
			}
			// Cleared even when the player cancels, so the coroutine never hangs once the picker
			// closes.
			Profile.activeProfile.waitingForiCloud = false;
		}));

		yield return new WaitUntil (() => !Profile.activeProfile.waitingForiCloud);
	}

	/// <summary>
	/// Leaves the profile ready to save. A readable file is loaded as is; a missing or unreadable
	/// file leads to a fresh default profile that is written locally at once. The create flag is
	/// cleared only after FromStream returns without throwing.
	/// </summary>
	public void Load()
    {
        bool create = true;
        string filename = GetFileName();
        if (File.Exists(filename))
        {
            try
            {
                Utility.Log("Profile", "Loading profile from " + filename);                
                using (FileStream fs = File.Open(filename, FileMode.Open))
                {
                    FromStream(fs);
                    // A file without the three-byte header is read as nothing but still counts as
                    // loaded, so the defaults below are not applied to it.
                    create = false;
                }
                Utility.Log("Profile", "Loaded profile from " + filename);

                profileHasLoaded = true;
            }
            catch (Exception e)
            {
                Utility.Log("Profile", "Failed to load profile from " + filename + "\n" + e.Message);
                // the new profile below is saved over this file: keep the unreadable one beside it
                try
                {
                    File.Copy(filename, filename + ".bak", true);
                }
                catch (Exception copyError)
                {
                    Utility.Log("Profile", "Failed to keep " + filename + " - " + copyError.Message);
                }
            }
        }

        if (create)
        {
            // Marks the profile as new so the first cloud read replaces its defaults with whatever
            // the cloud holds.
            localProfileIsNew = true;
            Utility.Log("Profile", "Profile.activeProfile.Load: Making new profile");

            // Default starter items, matching the ball, court and mascot selected below.
            CreateItem("ball_standard", 1);

            CreateItem("court_alley", 1);

            CreateItem("mascot_entrance_robot_buy", 1);
            Ball = "standard";
            Mascot = "robot";
            Environment = "alley";

            GPGSFirstPrompt = true;
            GPGSSignInAccepted = false;

            FirstTimePlayed = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

            // Has to be set before Save, which returns early while it is false.
            profileHasLoaded = true;
            // Forced so the new profile reaches disk even if nothing marked it dirty. The cloud is
            // skipped, which keeps localProfileIsNew true for a later cloud read.
            Save(true, false);

        }
    }

    /*
     * Stream a file 
    */
    public byte[] ReadStreamFully(Stream input)
    {
        Utility.Log("Profile", "Profile.activeProfile.ReadStreamFully: " + input.Length + " bytes in input stream");
        try
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                Utility.Log("Profile", "Profile.activeProfile.ReadStreamFully: " + ms.Length + " bytes read from file stream");
                return ms.ToArray();
            }
        }
        catch (Exception e)
        {
            Utility.Log("Profile", "Profile.activeProfile.ReadStreamFully: Failed to read - " + e.Message);
        }
        return null;
    }

    public void SaveToCloud()
    {
        // Only starts the coroutine; the upload finishes later, and any failure is not reported
        // back to the caller.
        Bootstrap.Instance.StartCoroutine(Android_SaveGame(Bootstrap.Instance.androidSaveGameTexture));
    }

    /// <summary>
    /// By default it writes only when the profile is dirty and then also starts a cloud save.
    /// a_force writes even when nothing changed. The cloud step runs even if the local write
    /// failed.
    /// </summary>
    public void Save(bool a_force = false, bool a_saveToCloud = true)
    {
        // we don't allow save until Load() has been done anyway
        if (!profileHasLoaded) return;

        if (!a_force && !dirty)
            return;

        // Setting it through the property marks the profile dirty, which the successful write
        // below clears again. The time is in UTC so the comparison in LoadFromCloud does not
        // depend on the device's time zone.
        LastSaveDateTime = DateTime.UtcNow;

        string filename = GetFileName();
        try
        {
            // File.Create truncates any existing file, so a write that fails partway leaves a
            // damaged profile that the next Load will back up and replace.
            using (FileStream fs = File.Create(filename))
            {
                ToStream(fs);
                Utility.Log("Profile", "Profile.activeProfile.Save: file saved locally");
            }
            dirty = false;
			Utility.Log("Profile", "Profile Saved");
        }
        catch (Exception e)
        {
            Utility.Log("Profile", "Profile Failed to save profile to " + filename + " - " + e.Message);
        }

        if (a_saveToCloud)
        {
            // Cleared as soon as a cloud save is started, so LoadFromCloud stops merging
            // unconditionally even if the upload later fails.
            localProfileIsNew = false;
            SaveToCloud();
        }
    }


    /// <summary>
    /// Checks the three-byte header, then reads the version byte and chains to the matching reader.
    /// A header mismatch reads nothing and does not throw, while an unknown version throws
    /// NotSupportedException. Disposing the BinaryReader also closes the stream it was given.
    /// </summary>
    private void FromStream(Stream a_stream)
    {
        using (BinaryReader reader = new BinaryReader(a_stream))
        {
           Utility.Log("Profile", "Profile.activeProfile.FromStream: beginning binaryreader");
            bool isValidFile = (reader.ReadByte() == (byte)'S');
            isValidFile = isValidFile && (reader.ReadByte() == (byte)'D');
            isValidFile = isValidFile && (reader.ReadByte() == (byte)'K');
            if (isValidFile)
            {
                int version = reader.ReadByte();
                // Each FromStreamVn first calls the reader for version n-1 and then reads only the
                // fields added in version n, so older files load and fields added later keep their
                // in-memory defaults.
                switch (version)
                {
                    case 1: FromStreamV1(reader); break;
                    case 2: FromStreamV2(reader); break;
                    case 3: FromStreamV3(reader); break;
                    case 4: FromStreamV4(reader); break;
                    case 5: FromStreamV5(reader); break;
                    case 6: FromStreamV6(reader); break;
                    case 7: FromStreamV7(reader); break;
                    case 8: FromStreamV8(reader); break;
                    case 9: FromStreamV9(reader); break;
                    default: throw new System.NotSupportedException("Unsupported profile version " + version);
                }
            }
        }

        // Runs after every parse, so rank-based tutorial unlocks are restored whatever the file
        // held.
        Validate();
    }

    private void FromStreamV1(BinaryReader a_reader)
    {
        sfxVolume = a_reader.ReadSingle();
        musicVolume = a_reader.ReadSingle();
        voVolume = a_reader.ReadSingle();

        devTestMode = a_reader.ReadBoolean();

        Int64 tickCount = a_reader.ReadInt64();
        // Restores the value written with DateTime.ToBinary, keeping its UTC or local kind.
        lastSaveDateTime = DateTime.FromBinary(tickCount);
    }

    private void FromStreamV2(BinaryReader a_reader)
    {
        FromStreamV1(a_reader);

        currentLocLocalVer = a_reader.ReadSingle();
    }

    private void FromStreamV3(BinaryReader a_reader)
    {
        FromStreamV2(a_reader);

        timer_mode_date = a_reader.ReadInt32();
        sudden_death_date = a_reader.ReadInt32();
        survival_date = a_reader.ReadInt32();
        balls_dunked = a_reader.ReadInt32();
        bombs_swatted = a_reader.ReadInt32();
        total_hangtime = a_reader.ReadSingle();
        tutorial_completed = a_reader.ReadBoolean();
        ads_disabled = a_reader.ReadBoolean();
        coin_doubler = a_reader.ReadBoolean();
        overtime_played = a_reader.ReadBoolean();
        int count = a_reader.ReadInt32();
        // Every array is sized to at least its current constant, so a file saved with fewer
        // mascots, gestures or scores still leaves room for all of them, while a longer file keeps
        // its extra entries.
        mascot_power_used = new bool[Math.Max(count, MascotFactory.NUM_MASCOTS)];
        for (int i = 0; i < count; i++)
        {
            mascot_power_used[i] = a_reader.ReadBoolean();
        }
        count = a_reader.ReadInt32();
        mascot_uses = new int[Math.Max(count, MascotFactory.NUM_MASCOTS)];
        for (int i = 0; i < count; i++)
        {
            mascot_uses[i] = a_reader.ReadInt32();
        }

        months_played = a_reader.ReadInt32();
        last_day_played = a_reader.ReadInt32();
        consecutive_days_played = a_reader.ReadInt32();
        survival_unlocked = a_reader.ReadBoolean();
        sudden_death_unlocked = a_reader.ReadBoolean();
        survival_played = a_reader.ReadBoolean();
        sudden_death_played = a_reader.ReadBoolean();
        free_crowns_awarded = a_reader.ReadBoolean();
        facebook_liked = a_reader.ReadBoolean();
        friends_invited = a_reader.ReadBoolean();
        longest_combo = a_reader.ReadInt32();
        highest_combo_score = a_reader.ReadInt32();
        backboards_smashed = a_reader.ReadInt32();
        crowns_earned = a_reader.ReadInt32();

        games_played = a_reader.ReadInt32();
        timer_seconds_played = a_reader.ReadInt32();
        survival_seconds_played = a_reader.ReadInt32();
        sudden_death_seconds_played = a_reader.ReadInt32();
        purchases_made = a_reader.ReadInt32();
        mascot = a_reader.ReadString();
        environment = a_reader.ReadString();
        ball = a_reader.ReadString();
        count = a_reader.ReadInt32();
        highScores = new int[Math.Max(count, 3)];
        for (int i = 0; i < count; i++)
        {
            highScores[i] = a_reader.ReadInt32();
        }
        openFeintProfileMigrated = a_reader.ReadBoolean();
        count = a_reader.ReadInt32();
        // Clearing before re-adding means the loaded list replaces the default one. Because
        // CreateItem is used, a repeated name in the file ends with the later count.
        items.Clear();
        for (int i = 0; i < count; i++)
        {
            CreateItem(a_reader.ReadString(), a_reader.ReadInt32());
        }
        total_xp = a_reader.ReadInt32();
        // Cast straight from the stored int without a range check.
        current_rank = (Rank)(a_reader.ReadInt32());
        count = a_reader.ReadInt32();
        gesture_counts = new int[Math.Max(count, (int)Gesture.NUM_GESTURES)];
        for (int i = 0; i < count; i++)
        {
            gesture_counts[i] = a_reader.ReadInt32();
        }
        count = a_reader.ReadInt32();
        new_tutorials = new bool[Math.Max(count, (int)Gesture.NUM_GESTURES)];
        for (int i = 0; i < count; i++)
        {
            new_tutorials[i] = a_reader.ReadBoolean();
        }
        count = a_reader.ReadInt32();
        unlocked_tutorials = new bool[Math.Max(count, (int)Gesture.NUM_GESTURES)];
        for (int i = 0; i < count; i++)
        {
            unlocked_tutorials[i] = a_reader.ReadBoolean();
        }
        count = a_reader.ReadInt32();
        new_category_content = new bool[Math.Max(count, 4)];
        for (int i = 0; i < count; i++)
        {
            new_category_content[i] = a_reader.ReadBoolean();
        }
        crowns_currency = a_reader.ReadInt32();
    }

    private void FromStreamV4(BinaryReader a_reader)
    {
        FromStreamV3(a_reader);

        musicState = a_reader.ReadBoolean();
        sfxState = a_reader.ReadBoolean();
    }

    private void FromStreamV5(BinaryReader a_reader)
    {
        FromStreamV4(a_reader);

        games_started = a_reader.ReadInt32();
        purchases_total_value = a_reader.ReadSingle();
        time_in_menus = a_reader.ReadSingle();
        sessions_played = a_reader.ReadInt32();
        days_played = a_reader.ReadInt32();
        crowns_spent = a_reader.ReadInt32();
    }

    private void FromStreamV6(BinaryReader a_reader)
    {
        FromStreamV5(a_reader);
        syncedFromCloud = a_reader.ReadBoolean();
    }

    private void FromStreamV7(BinaryReader a_reader)
    {
        FromStreamV6(a_reader);
        firstTimePlayed = a_reader.ReadString();
    }

    private void FromStreamV8(BinaryReader a_reader)
    {
        FromStreamV7(a_reader);

        unlock_all = a_reader.ReadBoolean();
    }

    private void FromStreamV9(BinaryReader a_reader)
    {
        FromStreamV8(a_reader);

        gpgs_first_prompt = a_reader.ReadBoolean();
        gpgs_sign_in_accepted = a_reader.ReadBoolean();
    }

    /// <summary>
    /// Writes the three-byte header, the version byte, then each version's block in order. Readers
    /// consume fields strictly in this order, so any new data goes after the version 9 block
    /// together with a higher version value and a new chained reader. closeWriter false flushes
    /// only, leaving a MemoryStream open for the caller.
    /// </summary>
    private void ToStream(Stream a_stream, bool closeWriter = true)
    {
        BinaryWriter writer = new BinaryWriter(a_stream);

        writer.Write((byte)'S');
        writer.Write((byte)'D');
        writer.Write((byte)'K');

        #region Version 1 Data

        writer.Write((byte)version);

        writer.Write(sfxVolume);
        writer.Write(musicVolume);
        writer.Write(voVolume);

        writer.Write(devTestMode);

        writer.Write(lastSaveDateTime.ToBinary());

        #endregion

        #region Version 2 Data

        writer.Write(currentLocLocalVer);

        #endregion

        #region Version 3 Data

        writer.Write(timer_mode_date);
        writer.Write(sudden_death_date);
        writer.Write(survival_date);
        writer.Write(balls_dunked);
        writer.Write(bombs_swatted);
        writer.Write(total_hangtime);
        writer.Write(tutorial_completed);
        writer.Write(ads_disabled);
        writer.Write(coin_doubler);
        writer.Write(overtime_played);
        writer.Write(mascot_power_used.Length);
        for (int i = 0; i < mascot_power_used.Length; i++)
        {
            writer.Write(mascot_power_used[i]);
        }
        writer.Write(mascot_uses.Length);
        for (int i = 0; i < mascot_uses.Length; i++)
        {
            writer.Write(mascot_uses[i]);
        }
        writer.Write(months_played);
        writer.Write(last_day_played);
        writer.Write(consecutive_days_played);
        writer.Write(survival_unlocked);
        writer.Write(sudden_death_unlocked);
        writer.Write(survival_played);
        writer.Write(sudden_death_played);
        writer.Write(free_crowns_awarded);
        writer.Write(facebook_liked);
        writer.Write(friends_invited);
        writer.Write(longest_combo);
        writer.Write(highest_combo_score);
        writer.Write(backboards_smashed);
        writer.Write(crowns_earned);

        writer.Write(games_played);
        writer.Write(timer_seconds_played);
        writer.Write(survival_seconds_played);
        writer.Write(sudden_death_seconds_played);
        writer.Write(purchases_made);
        // BinaryWriter writes strings with a length prefix, which BinaryReader.ReadString in
        // FromStreamV3 expects.
        writer.Write(mascot);
        writer.Write(environment);
        writer.Write(ball);
        writer.Write(highScores.Length);
        for (int i = 0; i < highScores.Length; i++)
        {
            writer.Write(highScores[i]);
        }
        writer.Write(openFeintProfileMigrated);

        // Each item is written as its name followed by its count, matching the pairs FromStreamV3
        // rebuilds with CreateItem.
        writer.Write(items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            writer.Write(items[i].name);
            writer.Write(items[i].count);
        }
        writer.Write(total_xp);
        writer.Write((int)current_rank);
        writer.Write(gesture_counts.Length);
        for (int i = 0; i < gesture_counts.Length; i++)
        {
            writer.Write(gesture_counts[i]);
        }
        writer.Write(new_tutorials.Length);
        for (int i = 0; i < new_tutorials.Length; i++)
        {
            writer.Write(new_tutorials[i]);
        }
        writer.Write(unlocked_tutorials.Length);
        for (int i = 0; i < unlocked_tutorials.Length; i++)
        {
            writer.Write(unlocked_tutorials[i]);
        }
        writer.Write(new_category_content.Length);
        for (int i = 0; i < new_category_content.Length; i++)
        {
            writer.Write(new_category_content[i]);
        }

        writer.Write(crowns_currency);

        #endregion

        #region Version 4 Data

        writer.Write(musicState);
        writer.Write(sfxState);

        #endregion

        #region Version 5 Data

        writer.Write(games_started);
        writer.Write(purchases_total_value);
        writer.Write(time_in_menus);
        writer.Write(sessions_played);
        writer.Write(days_played);
        writer.Write(crowns_spent);

        #endregion

        #region Version 6 Data

        writer.Write(syncedFromCloud);

        #endregion

        #region Version 7 Data

        writer.Write(firstTimePlayed);

        #endregion

        #region Version 8 Data

        writer.Write(unlock_all);

        #endregion

        #region Version 9 Data

        writer.Write(gpgs_first_prompt);
        writer.Write(gpgs_sign_in_accepted);

        #endregion

        if (closeWriter)
        {
            // Closing the writer also closes the file stream, which the using block in Save
            // disposes again.
            writer.Close();
        }
        else
        {
            writer.Flush();
        }


    }

    /// <summary>
    /// Folds another profile into this one. Counters and dates take the larger value, flags are
    /// ORed, and items are united with the larger count per name. The new-tutorial,
    /// unlocked-tutorial and store-category flags are copied from the other profile. Arrays are
    /// combined only where both have an index.
    /// </summary>
    public void Merge(ProfileInstance other)
    {
        // Keeps the later of the two save times, so after a merge this profile's timestamp is at
        // least as new as the cloud copy's.
        lastSaveDateTime = DateTime.Compare(lastSaveDateTime, other.lastSaveDateTime) > 0 ? lastSaveDateTime : other.lastSaveDateTime;
        currentLocLocalVer = Mathf.Max(currentLocLocalVer, other.currentLocLocalVer);

        timer_mode_date = Mathf.Max(timer_mode_date, other.timer_mode_date);
        sudden_death_date = Mathf.Max(sudden_death_date, other.sudden_death_date);
        survival_date = Mathf.Max(survival_date, other.survival_date);
        balls_dunked = Mathf.Max(balls_dunked, other.balls_dunked);
        bombs_swatted = Mathf.Max(bombs_swatted, other.bombs_swatted);
        total_hangtime = Mathf.Max(total_hangtime, other.total_hangtime);
        tutorial_completed = tutorial_completed || other.tutorial_completed;
        ads_disabled = ads_disabled || other.ads_disabled;
        coin_doubler = coin_doubler || other.coin_doubler;
        overtime_played = overtime_played || other.overtime_played;
        for (int i = 0; i < mascot_power_used.Length; i++)
        {
            if (i < other.mascot_power_used.Length)
            {
                mascot_power_used[i] = mascot_power_used[i] || other.mascot_power_used[i];
            }
        }
        for (int i = 0; i < mascot_uses.Length; i++)
        {
            if (i < other.mascot_uses.Length)
            {
                mascot_uses[i] = Mathf.Max(mascot_uses[i], other.mascot_uses[i]);
            }
        }
        months_played = Mathf.Max(months_played, other.months_played);
        last_day_played = Mathf.Max(last_day_played, other.last_day_played);
        consecutive_days_played = Mathf.Max(consecutive_days_played, other.consecutive_days_played);
        survival_unlocked = survival_unlocked || other.survival_unlocked;
        sudden_death_unlocked = sudden_death_unlocked || other.sudden_death_unlocked;
        survival_played = survival_played || other.survival_played;
        sudden_death_played = sudden_death_played || other.sudden_death_played;
        free_crowns_awarded = free_crowns_awarded || other.free_crowns_awarded;
        facebook_liked = facebook_liked || other.facebook_liked;
        friends_invited = friends_invited || other.friends_invited;
        longest_combo = Mathf.Max(longest_combo, other.longest_combo);
        highest_combo_score = Mathf.Max(highest_combo_score, other.highest_combo_score);
        backboards_smashed = Mathf.Max(backboards_smashed, other.backboards_smashed);
        crowns_earned = Mathf.Max(crowns_earned, other.crowns_earned);

        games_played = Mathf.Max(games_played, other.games_played);
        timer_seconds_played = Mathf.Max(timer_seconds_played, other.timer_seconds_played);
        survival_seconds_played = Mathf.Max(survival_seconds_played, other.survival_seconds_played);
        sudden_death_seconds_played = Mathf.Max(sudden_death_seconds_played, other.sudden_death_seconds_played);
        purchases_made = Mathf.Max(purchases_made, other.purchases_made);
        for (int i = 0; i < highScores.Length; i++)
        {
            if (i < other.highScores.Length)
            {
                highScores[i] = Mathf.Max(highScores[i], other.highScores[i]);
            }
        }
        openFeintProfileMigrated = openFeintProfileMigrated || other.openFeintProfileMigrated;

        for (int i = 0; i < other.items.Count; i++)
        {
            bool found = false;
            for (int j = 0; j < items.Count; j++)
            {
                if (items[j].name == other.items[i].name)
                {
                    found = true;
                    items[j].count = Mathf.Max(items[j].count, other.items[i].count);
                    break;
                }
            }
            if (!found)
            {
                ProfileItem newItem = new ProfileItem();
                newItem.name = other.items[i].name;
                newItem.count = other.items[i].count;
                items.Add(newItem);
            }
        }

        total_xp = Mathf.Max(total_xp, other.total_xp);
        // Rank and XP are each maximized independently, so the result can pair one profile's rank
        // with the other's XP.
        current_rank = (Rank)(Mathf.Max((int)current_rank, (int)other.current_rank));

        for (int i = 0; i < gesture_counts.Length; i++)
        {
            if (i < other.gesture_counts.Length)
            {
                gesture_counts[i] = Mathf.Max(gesture_counts[i], other.gesture_counts[i]);
            }
        }
        for (int i = 0; i < new_tutorials.Length; i++)
        {
            if (i < other.new_tutorials.Length)
            {
                new_tutorials[i] = other.new_tutorials[i];
            }
        }
        for (int i = 0; i < unlocked_tutorials.Length; i++)
        {
            if (i < other.unlocked_tutorials.Length)
            {
                unlocked_tutorials[i] = other.unlocked_tutorials[i];
            }
        }
        for (int i = 0; i < new_category_content.Length; i++)
        {
            if (i < other.new_category_content.Length)
            {
                new_category_content[i] = other.new_category_content[i];
            }
        }

        // Writing the field directly bypasses the CrownsCurrency setter, so taking the larger
        // balance does not add to the earned or spent totals; those are merged by maximum instead.
        crowns_currency = Mathf.Max(crowns_currency, other.crowns_currency);

        games_started = Mathf.Max(games_started, other.games_started);
        purchases_total_value = Mathf.Max(purchases_total_value, other.purchases_total_value);
        time_in_menus = Mathf.Max(time_in_menus, other.time_in_menus);
        sessions_played = Mathf.Max(sessions_played, other.sessions_played);
        days_played = Mathf.Max(days_played, other.days_played);
        crowns_spent = Mathf.Max(crowns_spent, other.crowns_spent);

        // Re-applies rank-based tutorial unlocks, since the copied unlocked_tutorials flags came
        // from the other profile.
        Validate();

        // Marks the merged result for the next Save; nothing is written here.
        SetDirty();
    }

    /// <summary>
    /// Adds up the seconds of the three timed modes; Android_SaveGame reports this as the saved
    /// game's playtime.
    /// </summary>
    public int GetTotalSecondsPlayed()
    {
        return timer_seconds_played + survival_seconds_played + sudden_death_seconds_played;
    }

    public int GamesStarted
    {
        get { return games_started; }
        set { if (games_started == value) return; games_started = value; SetDirty(); }
    }

    
    public float PurchasesTotalValue
    {
        get { return purchases_total_value; }
        set { if (purchases_total_value == value) return; purchases_total_value = value; SetDirty(); }
    }

    public float TimeInMenus
    {
        get { return time_in_menus; }
        set { if (time_in_menus == value) return; time_in_menus = value; SetDirty(); }
    }

    public int SessionsPlayed
    {
        get { return sessions_played; }
        set { if (sessions_played == value) return; sessions_played = value; SetDirty(); }
    }

    public int DaysPlayed
    {
        get { return days_played; }
        set { if (days_played == value) return; days_played = value; SetDirty(); }
    }

    public int CrownsSpent
    {
        get { return crowns_spent; }
        set { if (crowns_spent == value) return; crowns_spent = value; SetDirty(); }
    }

    /// <summary>
    /// Unlocks the tutorial gesture of every rank from the first up to and including the current
    /// one. Ranks with no ladder entry are skipped, and INVALID_GESTURE entries are ignored by
    /// SetTutorialUnlocked.
    /// </summary>
    public void Validate()
    {
        //Make sure the player has all tutorials unlocked for ranks that they've passed.
        for (int i = 0; i <= (int)current_rank; i++)
        {
            RankUnlockInfo info = GetRankInfo((Rank)i);
            if (info != null) {
                SetTutorialUnlocked(info.gesture, true);
            }
        }
    }
}
