using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

// Profile, localisation, DLC packs, store and sign-in, each started the way the game starts them: through Bootstrap.
public class DataTests : IDisposable
{
    // Settings are static: leave them as a fresh start has them for the next test.
    public void Dispose()
    {
        Global.serverFolder = null;
        Global.currentLocS3Ver = 0;
        BillingService.Paid = false;
    }

    // The game's server folder with its pack index (and optional files).
    static string Server(string dir, string indexXml)
    {
        string server = Path.Combine(dir, "server");
        Directory.CreateDirectory(Path.Combine(server, "bundles", "Standalone"));
        File.WriteAllText(Path.Combine(server, "sdk_index.xml"), indexXml);
        Global.serverFolder = server;
        return server;
    }

    [Fact]
    public void FirstStartCreatesAndSavesANewProfile()
    {
        string dir = Fresh();
        Start();

        ProfileInstance profile = Profile.activeProfile;
        Assert.True(profile.localProfileIsNew);
        Assert.Equal(50, profile.CrownsCurrency);
        Assert.Equal(1, profile.GetItemCount("ball_standard"));
        Assert.Equal(1, profile.GetItemCount("court_alley"));
        Assert.Equal(1, profile.GetItemCount("mascot_entrance_robot_buy"));
        Assert.Equal("robot", profile.Mascot);
        Assert.True(File.Exists(Path.Combine(dir, "slamdunk.dat")));
    }

    [Fact]
    public void ProfileProgressOutlivesARestart()
    {
        Boot();
        ProfileInstance profile = Profile.activeProfile;
        profile.CrownsCurrency += 100;
        profile.CreateItem("ball_fire", 1);
        profile.SetHighScore(ModeHighScore.Survival, 1234);
        profile.IncreaseXp(300);
        profile.IncrementGestureCounts(Gesture.WINDMILL, 2);
        profile.SetNewTutorial(Gesture.REBOUND, true);
        profile.Save();

        Start();
        profile = Profile.activeProfile;
        Assert.False(profile.localProfileIsNew);
        Assert.Equal(150, profile.CrownsCurrency);
        Assert.Equal(1, profile.GetItemCount("ball_fire"));
        Assert.Equal(1234, profile.GetHighScore(ModeHighScore.Survival));
        Assert.Equal(0, profile.GetHighScore(ModeHighScore.TimeTrial));
        Assert.Equal(Rank.BENCHWARMER, profile.GetRank());
        Assert.Equal(300, profile.GetXp());
        Assert.Equal(2, profile.GetGestureCounts(Gesture.WINDMILL));
        Assert.True(profile.GetNewTutorial(Gesture.REBOUND));
        Assert.True(profile.GetTutorialUnlocked(Gesture.REBOUND));   // the trick of the rank reached
    }

    [Fact]
    public void AnOlderProfileFileIsUpgradedAndKept()
    {
        string dir = Fresh();
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(dir, "slamdunk.dat"))))
        {
            writer.Write("SDK".ToCharArray());
            writer.Write((byte)2);
            writer.Write(0.5f);     // sfx, music, vo volumes
            writer.Write(0.25f);
            writer.Write(1f);
            writer.Write(false);    // dev test mode
            writer.Write(DateTime.UtcNow.ToBinary());
            writer.Write(1f);       // localisation version
        }

        Start();
        Assert.Equal(9, File.ReadAllBytes(Path.Combine(dir, "slamdunk.dat"))[3]);

        Start();
        Assert.False(Profile.activeProfile.localProfileIsNew);
        Assert.Equal(0.5f, Profile.activeProfile.SFXVolume);
        Assert.Equal(0.25f, Profile.activeProfile.MusicVolume);
    }

    [Fact]
    public void AProfileOfAnUnknownVersionIsKeptAsideAndReplacedByANewOne()
    {
        string dir = Fresh();
        byte[] unknown = { (byte)'S', (byte)'D', (byte)'K', 10 };
        File.WriteAllBytes(Path.Combine(dir, "slamdunk.dat"), unknown);

        Start();
        Assert.True(Profile.activeProfile.localProfileIsNew);
        Assert.Equal(1, Profile.activeProfile.GetItemCount("court_alley"));
        Assert.Equal(unknown, File.ReadAllBytes(Path.Combine(dir, "slamdunk.dat.bak")));
    }

    // A save from before the last mascots and tricks came loads with room for them all.
    [Fact]
    public void ASaveWithFewerMascotsAndTricksLoadsWithRoomForThemAll()
    {
        Boot();
        foreach (string name in new[] { "mascot_power_used", "new_tutorials", "unlocked_tutorials" })
            typeof(ProfileInstance).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Profile.activeProfile, new bool[2]);
        foreach (string name in new[] { "mascot_uses", "gesture_counts" })
            typeof(ProfileInstance).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Profile.activeProfile, new int[2]);
        Profile.activeProfile.Save(true, false);

        Start();
        Assert.False(Profile.activeProfile.localProfileIsNew);
        Assert.False(Profile.activeProfile.HasActivatedAMascot());
        Assert.Equal(0, Profile.activeProfile.GetGestureCounts(Gesture.BALL_SWITCH));
        Assert.False(Profile.activeProfile.GetTutorialUnlocked(Gesture.BALL_SWITCH));
    }

    [Fact]
    public void ARankUpIsAnnouncedBeforeItIsTakenAndCapsTheXp()
    {
        Boot();
        ProfileInstance profile = Profile.activeProfile;
        RankUnlockInfo announced = null;
        Rank rankWhenAnnounced = Rank.NUM_RANKS;
        profile.OnRankIncreased.AddListener(info => { announced = info; rankWhenAnnounced = profile.GetRank(); });

        profile.IncreaseXp(5000);

        Assert.Equal(Rank.BENCHWARMER, announced.rank);
        Assert.Equal(Rank.ROOKIE, rankWhenAnnounced);
        Assert.Equal(Rank.BENCHWARMER, profile.GetRank());   // one rank per game
        Assert.Equal(250 + (600 - 250) * 3 / 4, profile.GetXp());
    }

    [Fact]
    public void TranslateGivesEnglishTextAndTranslatesALoadedScene()
    {
        Boot();
        Assert.Equal("PLEASE WAIT...", Tr("STORE_WAIT_TXT"));
        Assert.Equal("NO SUCH KEY", Tr("NO SUCH KEY"));

        UnityEngine.SceneManagement.SceneManager.RegisterScene("LocTest", () =>
        {
            Text text = new GameObject("label").AddComponent<Text>();
            text.transform.SetParent(new GameObject("LocTest").transform);
            text.text = "SIGN_IN";
        });
        Bootstrap.Instance.SceneManager.LoadScene("LocTest");
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        Assert.Equal("SIGN IN", Engine.FindLive<Text>().Single(t => t.name == "label").text);
    }

    [Fact]
    public void ANewerLocalisationIsFetchedFromTheServerAndCached()
    {
        string dir = Fresh();
        string server = Server(dir, "<Dlc Version=\"2\"><loc s3ver=\"2\"/><Packs/></Dlc>");
        File.WriteAllText(Path.Combine(server, "sdk_localization.xml"),
            "<localization version=\"2\"><loc key=\"SERVER_ONLY\" en=\"From the server\"/></localization>");

        Start(online: true);
        Assert.Equal("From the server", Tr("SERVER_ONLY"));
        Assert.Equal(2f, Profile.CurrentLocLocalVer);
        Assert.True(File.Exists(Path.Combine(Global.GetCachePath(), "sdk_localization.xml")));
    }

    [Fact]
    public void PacksAreFilteredDownloadedIntoTheCacheAndRegistered()
    {
        string dir = Fresh();
        string server = Server(dir, "<Dlc Version=\"2\"><Packs>" +
            "<Pack Id=\"dlc_court\" Version=\"3\" Url=\"bundles/{Platform}/dlc_court.bundle\" MustHave=\"true\"/>" +
            "<Pack Id=\"for_newer_app\" AppVersion=\"99.0\" Url=\"bundles/{Platform}/newer.bundle\"/>" +
            "<Pack Id=\"category_a\" Category=\"A\" Url=\"bundles/{Platform}/a.bundle\"/>" +
            "</Packs></Dlc>");
        File.WriteAllBytes(Path.Combine(server, "bundles", "Standalone", "dlc_court.bundle"), new byte[10001]);

        Start(online: true);
        Assert.Equal(new[] { "dlc_court" }, Dlc.PrepIndexPacks.Keys);
        Assert.True(File.Exists(Path.Combine(Global.GetCachePath(), "dlc_court.bundle", "3")));
        Assert.NotNull(AssetLoader.GetBundle("dlc_court"));
        Assert.Equal(PACK_STATUS.READY, Dlc.GetPackStatus("dlc_court").Status);
    }

    [Fact]
    public void AShortDownloadIsRejectedAndReportedUnavailable()
    {
        string dir = Fresh();
        string server = Server(dir, "<Dlc Version=\"2\"><Packs>" +
            "<Pack Id=\"dlc_broken\" Url=\"bundles/{Platform}/dlc_broken.bundle\" MustHave=\"true\"/></Packs></Dlc>");
        File.WriteAllBytes(Path.Combine(server, "bundles", "Standalone", "dlc_broken.bundle"), new byte[100]);

        Start(online: true);
        Assert.Equal(PACK_STATUS.NOT_AVAILABLE, Dlc.GetPackStatus("dlc_broken").Status);
        Assert.False(AssetLoader.IsBundleLoaded("dlc_broken"));
        Assert.False(Directory.Exists(Path.Combine(Global.GetCachePath(), "dlc_broken.bundle")));
    }

    [Fact]
    public void TheShippedPacksLoadAndTheServerPackIsDownloaded()
    {
        Boot();
        Assert.Equal(PACK_STATUS.READY, Dlc.GetPackStatus("BuiltIn").Status);
        Assert.NotNull(AssetLoader.GetBundle("alley"));
        Assert.Equal(PACK_STATUS.READY, Dlc.GetPackStatus("rooftop").Status);
        Assert.True(File.Exists(Path.Combine(Global.GetCachePath(), "rooftop.bundle", "1")));
    }

    [Fact]
    public void TheCatalogueComesFromItsDataAndAPurchaseEndsUnpaid()
    {
        Boot();
        StoreManager store = StoreManager.Instance;
        Assert.True(store.StoreReady);
        Assert.Equal(new[] { "CrownsSmall", "CrownsMedium", "CrownsLarge" }, store.Catalogue.Products.Where(p => p.Consumable).Select(p => p.Identifier));
        Assert.Equal("1500", store.Catalogue["CrownsMedium"].Properties["count_regular"]);
        Assert.Null(store.Catalogue["NoSuchProduct"]);

        string failure = null;
        Action<string> failed = message => failure = message;
        StoreManager.PurchaseFailed += failed;
        store.PurchaseProduct(store.Catalogue["NoAds"]);
        StoreManager.PurchaseFailed -= failed;

        Assert.NotNull(failure);
        Assert.False(store.Catalogue["NoAds"].Purchased);
    }

    [Fact]
    public void APaidPurchaseIsKeptAcrossARestart()
    {
        Boot();
        BillingService.Paid = true;
        Transaction transaction = null;
        Action<Transaction> succeeded = t => transaction = t;
        StoreManager.PurchaseSucceeded += succeeded;
        StoreManager.Instance.PurchaseProduct(StoreManager.Instance.Catalogue["UnlockAll"]);
        StoreManager.PurchaseSucceeded -= succeeded;
        Assert.Equal("UnlockAll", transaction.ProductIdentifier);

        Start();
        Assert.True(StoreManager.Instance.Catalogue["UnlockAll"].Purchased);
        Assert.False(StoreManager.Instance.Catalogue["NoAds"].Purchased);
    }

    [Fact]
    public void AchievementsAndLeaderboardsReportNotSignedIn()
    {
        Boot();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            SocialManager.instance.GPGSAuthenticate();
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_5);
            SocialManager.instance.SetHighScore(100, SocialManager.LEADERBOARD_TIME_ATTACK);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.False(SocialManager.instance.authenticating);
        Assert.False(SocialManager.instance.authenticated);
        Assert.Equal(3, log.ToString().Split("not signed in").Length - 1);
    }
}
