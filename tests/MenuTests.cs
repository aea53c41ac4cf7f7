using System.Linq;
using MelriLor.Advertising;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

// The menu scene's jobs, each from the handler a scene button calls, in the menu booted the way the game boots.
public class MenuTests
{
    static bool Open(MonoBehaviour popup) => popup.GetComponent<Transition>().targetObject.activeSelf;
    static int Stack => Engine.FindLive<MenuManager>().First().StackCount;

    static ProfileInstance Saved()
    {
        ProfileInstance saved = new ProfileInstance();
        saved.Load();
        return saved;
    }

    // The store (item select), opened by choosing Time Attack.
    static MainMenu Store(bool online = false)
    {
        MainMenu menu = Boot(online);
        menu.OnSelect();
        menu.OnModeSelected((int)GameMode.PHASE_TIMER_MODE);
        return menu;
    }

    static Item Card(System.Collections.Generic.List<Item> items, string id) => items.First(i => i.Id == id);

    [Fact]
    public void TheMainMenuOpensModeSelectOptionsAndMyGameAndComesBack()
    {
        MainMenu menu = Boot();
        menu.OnSelect();
        Assert.Equal(MainMenu.State.ModeSelect, menu.state);
        Assert.True(menu.timeAttackTransition.targetObject.activeSelf);
        Assert.False(menu.playButton.targetObject.activeSelf);
        Assert.True(menu.sparkleParticles.targetObject.activeSelf);
        menu.OnModeSelectBack();
        menu.OnOptions();
        Assert.True(menu.optionsSound.targetObject.activeSelf);
        Assert.Equal(Application.version, menu.optionsVersionNumberText.text);
        menu.OnOptionsBack();
        menu.OnMyGame();
        Assert.True(menu.myGameCloudSave.targetObject.activeSelf);
        menu.OnMyGameBack();
        Assert.Equal(MainMenu.State.Main, menu.state);
        Assert.True(menu.playButton.targetObject.activeSelf);
        Assert.False(menu.myGameCloudSave.targetObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MoreGamesNeedsTheInternetAndComesBackToTheMainMenu()
    {
        MainMenu menu = Boot();
        menu.OnMoreGames();
        Assert.Equal(Tr("UNAVAILABLE_OFFLINE"), InformationPopupMenuUI.instance.description.text);
        InformationPopupMenuUI.instance.ClosePressed();

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        menu.OnMoreGames();
        Run(0.1f);
        Assert.False(menu.inputBlocker.activeSelf);
        Assert.True(menu.playButton.targetObject.activeSelf);
        Assert.Equal(0, Stack);
    }

    [Fact]
    public void EscapeOnTheMainMenuAsksToQuit()
    {
        Boot();
        Input.PressKey(KeyCode.Escape);
        Engine.Step(0.02f);
        GenericConfirmationMenu confirmation = GenericConfirmationMenu.instance;
        Assert.True(Open(confirmation));
        Assert.Equal(Tr("EXITGAME_PROMPT"), confirmation.description.text);
        confirmation.confirmationButton.onClick.Invoke();
        Assert.True(Application.quitRequested);
        Application.quitRequested = false;
        Assert.False(Open(confirmation));
    }

    [Fact]
    public void BackButtonsWaitWhileAPopupIsOpen()
    {
        MainMenu menu = Boot();
        menu.OnSelect();
        menu.OnModeSelected((int)GameMode.PHASE_SURVIVAL_MODE);
        Assert.Equal(1, Stack);
        menu.OnModeSelectBack();
        Assert.Equal(MainMenu.State.ModeSelect, menu.state);
        InformationPopupMenuWithHeadingUI.instance.ClosePressed();
        Assert.Equal(0, Stack);
        Assert.False(Open(InformationPopupMenuWithHeadingUI.instance));
        menu.OnModeSelectBack();
        Assert.Equal(MainMenu.State.Main, menu.state);
    }

    [Fact]
    public void LockedModesShowTheirPopupUntilTheProfileUnlocksThem()
    {
        MainMenu menu = Boot();
        menu.OnSelect();
        menu.OnModeSelected((int)GameMode.PHASE_SUDDEN_DEATH_MODE);
        Assert.Equal(Tr("SUDDENDEATH_LOCKED_TITLE"), InformationPopupMenuWithHeadingUI.instance.heading.text);
        InformationPopupMenuWithHeadingUI.instance.ClosePressed();
        Assert.Equal(MainMenu.State.ModeSelect, menu.state);

        Profile.activeProfile.SurvivalUnlocked = true;
        Profile.activeProfile.SuddenDeathUnlocked = true;
        menu.OnModeSelectBack();
        menu.OnSelect();
        menu.OnModeSelected((int)GameMode.PHASE_SURVIVAL_MODE);
        Assert.Equal(0, Stack);
        Assert.Equal(MainMenu.State.ItemSelect, menu.state);
        Assert.Equal(GameMode.PHASE_SURVIVAL_MODE, SIFGameContext.instance.game_mode_user_params.game_mode);
    }

    [Fact]
    public void TrickPracticeOpensTheTrickBibleWithTheUnlockedTricks()
    {
        MainMenu menu = Boot();
        Profile.activeProfile.SetTutorialUnlocked(Gesture.AIR_GORDON, true);
        menu.OnSelect();
        menu.OnModeSelected((int)GameMode.PHASE_TRICK_TUTORIAL);
        Assert.Equal(MainMenu.State.TrickBible, menu.state);
        TrickBibleTrickUI[] tricks = menu.trickBibleTransition.GetComponentsInChildren<TrickBibleTrickUI>();
        Assert.Equal(12, tricks.Length);
        // named as the game's trick popups name them
        Assert.Equal(new[] { Tr("TRICK_HEIRJORDAN") }, tricks.Where(t => t.icon.gameObject.activeSelf).Select(t => t.text.text));
        Assert.True(tricks.Where(t => t.text.text != Tr("TRICK_HEIRJORDAN")).All(t => t.hole.gameObject.activeSelf));
    }

    [Fact]
    public void TheStoreShowsTheFourCategoriesOfSelectXml()
    {
        MainMenu menu = Store();
        Assert.Equal(MainMenu.State.ItemSelect, menu.state);
        Assert.Equal(new[] { "alley", "beach", "rooftop" }, menu.environmentItems.Select(i => i.Id));
        Assert.Equal(new[] { "standard", "fire", "gold" }, menu.ballItems.Select(i => i.Id));
        Assert.Equal(new[] { "robot", "turtle", "octopus", "tornado", "hippo", "eagle", "chameleon" }, menu.mascotItems.Select(i => i.Id));
        Assert.Equal(new[] { "noads", "unlockall", "facebook" }, menu.extrasItems.Select(i => i.Id));
        Assert.True(menu.mascotMovable.activeSelf);
        Assert.Equal(Tr("STORE_CATEGORY_DESCRIPTION0"), menu.storeHeadingText.text);
        Assert.Equal(Tr("CARDSTATE_SELECTED"), Card(menu.mascotItems, "robot").buttonText.text);

        menu.OnCourts();
        Assert.True(menu.environmentMovable.activeSelf);
        Assert.False(menu.mascotMovable.activeSelf);
        Assert.Equal(Tr("STORE_CATEGORY_DESCRIPTION1"), menu.storeHeadingText.text);
        menu.OnBalls();
        Assert.Equal(Tr("STORE_CATEGORY_DESCRIPTION2"), menu.storeHeadingText.text);
        menu.OnExtras();
        Assert.True(menu.extrasMovable.activeSelf);
        Assert.Equal(1, Profile.activeProfile.GetItemCount("noads_seen"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnOwnedItemIsEquippedAndSaved()
    {
        MainMenu menu = Store();
        Profile.activeProfile.CreateItem("ball_fire", 1);
        menu.RefreshAllItemStates();
        Card(menu.ballItems, "fire").OnSelected();
        Assert.Equal("fire", Profile.activeProfile.Ball);
        Assert.Equal("fire", Saved().Ball);
        Assert.Equal(Tr("CARDSTATE_SELECTED"), Card(menu.ballItems, "fire").buttonText.text);
        Assert.Equal(0, Stack);
    }

    [Fact]
    public void ACourtBoughtWithCrownsIsOwnedEquippedAndSaved()
    {
        MainMenu menu = Store();
        Profile.activeProfile.CrownsCurrency = 1000;
        Card(menu.environmentItems, "beach").OnSelected();
        Assert.True(Open(StoreBuyMenuUI.instance));
        Assert.Equal("750", StoreBuyMenuUI.instance.crownPrice.text);

        StoreBuyMenuUI.instance.BuyPressed();
        Assert.Equal(250, Profile.activeProfile.CrownsCurrency);
        Assert.Equal("250", menu.storeCrownCount.text);
        ProfileInstance saved = Saved();
        Assert.Equal(1, saved.GetItemCount("court_beach"));
        Assert.Equal("beach", saved.Environment);
        Assert.Equal(250, saved.CrownsCurrency);
        Assert.Equal(0, Stack);
    }

    [Fact]
    public void AMascotIsBoughtWithCrownsOrRentedThroughAWatchedVideo()
    {
        MainMenu menu = Store(online: true);
        Profile.activeProfile.CrownsCurrency = 2000;
        Card(menu.mascotItems, "turtle").OnSelected();
        Assert.True(StoreBuyRentMenuUI.instance.buyAffordable.activeSelf);
        StoreBuyRentMenuUI.instance.BuyPressed();
        Assert.Equal(500, Profile.activeProfile.CrownsCurrency);
        Assert.Equal(1, Saved().GetItemCount("mascot_entrance_turtle_buy"));
        Assert.Equal("turtle", Profile.activeProfile.Mascot);

        Card(menu.mascotItems, "octopus").OnSelected();
        StoreBuyRentMenuUI.instance.RentPressed();
        Assert.Equal(Tr("FEATURE_UNAVAILABLE"), InformationPopupMenuUI.instance.description.text);
        InformationPopupMenuUI.instance.ClosePressed();
        StoreBuyRentMenuUI.instance.ClosePressed();
        Assert.Equal(0, Stack);

        Advertising.RewardVideo("DefaultRewardedVideo", "", 1);
        Assert.Equal(3, Saved().GetItemCount("mascot_entrance_octopus_rent"));
        Assert.Equal("octopus", Profile.activeProfile.Mascot);
        Assert.Equal(Tr("CARDSTATE_USES") + 3, Card(menu.mascotItems, "octopus").buttonText.text);
    }

    [Fact]
    public void NotEnoughCrownsLeadsToTheCrownsScreenWhereAPurchaseFails()
    {
        MainMenu menu = Store();
        Card(menu.environmentItems, "rooftop").OnSelected();
        StoreBuyMenuUI.instance.BuyPressed();
        Assert.Equal(50, Profile.activeProfile.CrownsCurrency);
        Assert.True(Open(StoreNeedCrownsMenuUI.instance));

        StoreNeedCrownsMenuUI.instance.BuyCrownsPressed();
        Assert.True(Open(StoreBuyCrownsMenuUI.instance));
        StoreCrownsPurchaseItemUI[] packs = StoreBuyCrownsMenuUI.instance.itemContainer.GetComponentsInChildren<StoreCrownsPurchaseItemUI>();
        Assert.Equal(new[] { "$0.99", "$1.99", "$4.99" }, packs.Select(p => p.realPrice.text));
        Assert.Equal(new[] { false, false, true }, packs.Select(p => p.bestDeal.activeSelf));
        packs[0].ButtonPressed();
        Assert.Equal(Tr("PURCHASE_FAILED"), InformationPopupMenuUI.instance.description.text);
        Assert.Equal(50, Profile.activeProfile.CrownsCurrency);
    }

    [Fact]
    public void AnExtraShowsItsPriceABuyFailsUnpaidALinkOpensAndARestoreFindsNothing()
    {
        MainMenu menu = Store(online: true);
        menu.OnExtras();
        Assert.Equal("$1.99", Card(menu.extrasItems, "noads").buttonText.text);
        Assert.Equal(Tr("CARD_STATE_LINK"), Card(menu.extrasItems, "facebook").buttonText.text);
        Assert.Contains("OpenURL: https://www.facebook.com/SlamDunkKing", Log(Card(menu.extrasItems, "facebook").OnSelected));

        Card(menu.extrasItems, "noads").OnSelected();
        Assert.True(StoreBuyMenuUI.instance.realBuyText.gameObject.activeSelf);
        Assert.Equal("$1.99", StoreBuyMenuUI.instance.realBuyText.text);
        StoreBuyMenuUI.instance.BuyPressed();
        Assert.Equal(Tr("PURCHASE_FAILED"), InformationPopupMenuUI.instance.description.text);
        Assert.False(Profile.activeProfile.AdsDisabled);
        InformationPopupMenuUI.instance.ClosePressed();
        StoreBuyMenuUI.instance.ClosePressed();

        menu.OnRestorePurchases();
        Assert.Equal(Tr("STORE_RESTORED"), InformationPopupMenuUI.instance.description.text);
        Assert.False(Profile.activeProfile.UnlockAll);
        Assert.Equal(1, Stack);
    }

    [Fact]
    public void SoundAndMusicTogglesAreSavedInTheProfile()
    {
        MainMenu menu = Boot();
        menu.OnOptions();
        menu.OnSoundEffects();
        Assert.Equal(0, menu.optionsSoundState.State);
        Assert.False(Saved().SFXState);
        menu.OnMusic();
        Assert.False(Saved().MusicState);
        menu.OnMusic();
        Assert.Equal(1, menu.optionsMusicState.State);
        Assert.True(Saved().MusicState);
    }

    [Fact]
    public void TheCreditsScrollAndReturnToOptionsByThemselves()
    {
        MainMenu menu = Boot();
        menu.OnOptions();
        menu.OnCredits();
        Assert.Equal(MainMenu.State.Credits, menu.state);
        Text[] lines = menu.creditsScreen.GetComponentsInChildren<Text>();
        Assert.Contains(lines, line => line.text == "SLAM DUNK KING");
        Run(11f);
        Assert.Equal(MainMenu.State.Options, menu.state);
        Assert.False(menu.creditsScreen.targetObject.activeSelf);
        Assert.True(menu.optionsSound.targetObject.activeSelf);
    }

    [Fact]
    public void MyGameAsksToSignInAndTheSignInStaysSignedOut()
    {
        MainMenu menu = Boot(online: true);
        menu.OnMyGame();
        GenericConfirmationMenu confirmation = GenericConfirmationMenu.instance;
        foreach (System.Action pressed in new System.Action[] { menu.OnAchievementsPressed, menu.OnLeaderboardTimeAttackPressed,
            menu.OnLeaderboardArcadePressed, menu.OnLeaderboardSuddenDeathPressed, menu.SelectSaveGamePressed })
        {
            pressed();
            Assert.True(Open(confirmation));
            Assert.Equal(Tr("GPGS_MUST_SIGN_IN_DESC"), confirmation.description.text);
            confirmation.closeButton.onClick.Invoke();
            Assert.Equal(0, Stack);
        }

        menu.OnAchievementsPressed();
        confirmation.confirmationButton.onClick.Invoke();
        Run(0.1f);
        Assert.Equal(0, Stack);
        Assert.False(SocialManager.instance.authenticated);
        Assert.False(Saved().GPGSSignInAccepted);
        Assert.Empty(Engine.Errors);
    }
}
