using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The menu scene, built in code: Bootstrap first, then the main menu with its screens, transitions and popups,
// MenuManager and the loading screen. Blank art; the named children and references the code looks up.
public static class MenuScene
{
    public static void Build()
    {
        GameObject root = new GameObject("Menu");
        root.SetActive(false);
        Bootstrap bootstrap = root.AddComponent<Bootstrap>();
        root.AddComponent<Utility>();
        root.AddComponent<KrInput>();
        root.AddComponent<MenuManager>();
        root.AddComponent<AudioManager>();
        root.AddComponent<SIFGameContext>();
        Transform templates = MenuViews.Node(root.transform, "templates", false).transform;
        GameObject cameraUI = MenuViews.Node(root.transform, "camera_ui");
        bootstrap.cameraUI = cameraUI.AddComponent<Camera>();
        cameraUI.AddComponent<AudioListener>();

        GameObject menuObject = MenuViews.Node(root.transform, "MainMenu", false);
        MainMenu mm = menuObject.AddComponent<MainMenu>();
        bootstrap.mainMenu = menuObject;
        mm.inputBlocker = MenuViews.Pic(menuObject.transform, "input_blocker", false);
        mm.logoCamera = MenuViews.Node(menuObject.transform, "logo_camera", false).AddComponent<Camera>();
        mm.shared = MenuViews.Node(menuObject.transform, "shared");
        mm.container = MenuViews.Node(menuObject.transform, "container");
        mm.topBanner = MenuViews.Pic(mm.container.transform, "top_banner");
        mm.bottomBanner = MenuViews.Pic(mm.container.transform, "bottom_banner");
        mm.mainMenu = MenuViews.Node(mm.container.transform, "mainMenu");
        Transform m = mm.mainMenu.transform;
        mm.mainRayShine = MenuViews.Pic(m, "main_rays").AddComponent<UIAlphaFader>();
        mm.modeRayShine = MenuViews.Pic(m, "mode_rays").AddComponent<UIAlphaFader>();
        mm.sparkleParticles = Part(m, "sparkles");

        mm.logo = Part(m, "logo");
        mm.logoImageTransition = Part(m, "logo_image", null, false);
        mm.logoRawImage = mm.logoImageTransition.gameObject.AddComponent<RawImage>();
        mm.playButton = Part(m, "btn_play", "PLAY");
        mm.myGameButton = Part(m, "btn_mygame", "MY GAME");
        mm.moreGamesButton = Part(m, "btn_moregames", "MORE GAMES");
        mm.optionsButton = Part(m, "btn_options", "OPTIONS");

        mm.modeSelectLogoTransition = Part(m, "modeselect_logo");
        mm.timeAttackTransition = Part(m, "btn_timeattack", "TIME ATTACK");
        mm.arcadeTransition = Part(m, "btn_arcade", "ARCADE");
        mm.arcadeState = States(mm.arcadeTransition.gameObject);
        mm.suddenDeathTransition = Part(m, "btn_suddendeath", "SUDDEN DEATH");
        mm.suddenDeathState = States(mm.suddenDeathTransition.gameObject);
        mm.trickTransition = Part(m, "btn_trick", "TRICK PRACTICE");
        mm.modeSelectBackTransition = Part(m, "btn_modeselect_back", "BACK");

        mm.optionsHeading = Part(m, "options_heading", "OPTIONS");
        mm.optionsLogo = Part(m, "options_logo");
        mm.optionsSound = Part(m, "btn_sound", "SOUND");
        mm.optionsSoundState = States(mm.optionsSound.gameObject);
        mm.optionsMusic = Part(m, "btn_music", "MUSIC");
        mm.optionsMusicState = States(mm.optionsMusic.gameObject);
        mm.optionsCredits = Part(m, "btn_credits", "CREDITS");
        mm.optionsVersionNumber = Part(m, "options_version");
        mm.optionsVersionNumberText = MenuViews.Label(mm.optionsVersionNumber.transform, "version", "");
        mm.optionsBack = Part(m, "btn_options_back", "BACK");

        mm.creditsHeading = Part(m, "credits_heading", "CREDITS");
        mm.creditsLogo = Part(m, "credits_logo");
        mm.creditsScreen = Part(m, "credits");
        SDKCredits credits = mm.creditsScreen.gameObject.AddComponent<SDKCredits>();
        credits.scrollRate = 0.1f;
        credits.entryParent = (RectTransform)MenuViews.Node(mm.creditsScreen.transform, "entries").transform;
        credits.objectTypes = new[] { CreditsType(templates, "heading"), CreditsType(templates, "body") };
        mm.creditsBack = Part(m, "btn_credits_back", "BACK");

        mm.myGameHeading = Part(m, "mygame_heading", "MY GAME");
        mm.myGameAchievements = Part(m, "btn_achievements", "ACHIEVEMENTS");
        mm.myGameLeaderboardsTimeAttack = Part(m, "btn_lb_timeattack", "TIME ATTACK LEADERBOARD");
        mm.myGameLeaderboardsSurvival = Part(m, "btn_lb_arcade", "ARCADE LEADERBOARD");
        mm.myGameLeaderboardsSuddenDeath = Part(m, "btn_lb_suddendeath", "SUDDEN DEATH LEADERBOARD");
        mm.myGameCloudSave = Part(m, "btn_cloudsave", "CLOUD SAVE");
        mm.myGameBack = Part(m, "btn_mygame_back", "BACK");

        mm.trickBibleTransition = Part(m, "trickbible");
        TrickBible(mm.trickBibleTransition.gameObject.AddComponent<TrickBibleUI>(), templates);
        mm.trickBibleBack = Part(m, "btn_trickbible_back", "BACK");

        mm.storeHeading = Part(m, "store_heading");
        mm.storeHeadingText = MenuViews.Label(mm.storeHeading.transform, "store_heading", "");
        mm.scrollTransition = Part(m, "store_scroll");
        mm.environmentMovable = MenuViews.Node(mm.scrollTransition.transform, "courts");
        mm.mascotMovable = MenuViews.Node(mm.scrollTransition.transform, "mascots");
        mm.ballMovable = MenuViews.Node(mm.scrollTransition.transform, "balls");
        mm.extrasMovable = MenuViews.Node(mm.scrollTransition.transform, "extras");
        mm.itemButtons = Part(m, "store_tabs");
        Transform tabs = mm.itemButtons.transform;
        mm.courtsButtonState = Tab(tabs, "COURTS", out mm.courtsAffordable, out mm.courtsNew);
        mm.mascotsButtonState = Tab(tabs, "MASCOTS", out mm.mascotsAffordable, out mm.mascotsNew);
        mm.ballsButtonState = Tab(tabs, "BALLS", out mm.ballsAffordable, out mm.ballsNew);
        mm.extrasButtonState = Tab(tabs, "EXTRAS", out mm.extrasAffordable, out mm.extrasNew);
        mm.storeCrownCounter = Part(m, "crown_counter");
        mm.storeCrownCount = MenuViews.Label(mm.storeCrownCounter.transform, "crowns", "0");
        mm.storeBuyCrowns = Part(m, "btn_buycrowns", "GET CROWNS");
        mm.restorePurchases = Part(m, "btn_restore", "RESTORE PURCHASES");
        mm.backButton = Part(m, "btn_store_back", "BACK");
        mm.playButton2 = Part(m, "btn_play2", "PLAY");
        mm.itemPrefab = ItemPrefab(templates);
        mm.environmentItems = new List<Item>();
        mm.ballItems = new List<Item>();
        mm.mascotItems = new List<Item>();
        mm.extrasItems = new List<Item>();

        Transform popups = MenuViews.Node(root.transform, "popups").transform;
        Transform panel;
        StoreBuyMenuUI buy = Popup<StoreBuyMenuUI>(popups, "store_buy", out panel);
        buy.heading = MenuViews.Label(panel, "heading", "");
        buy.itemContainer = MenuViews.Node(panel, "item");
        MenuViews.Label(buy.itemContainer.transform, "btn_buy", "BUY");
        buy.virtualBuyContainer = MenuViews.Pic(buy.itemContainer.transform, "crowns");
        buy.crownPrice = MenuViews.Label(buy.virtualBuyContainer.transform, "price", "");
        buy.realBuyText = MenuViews.Label(buy.itemContainer.transform, "real_price", "");
        buy.waitingContainer = MenuViews.Label(panel, "waiting", "PLEASE WAIT", false).gameObject;
        buy.closeButton = MenuViews.Label(panel, "btn_close", "CLOSE").gameObject;

        StoreBuyRentMenuUI rent = Popup<StoreBuyRentMenuUI>(popups, "store_buy_rent", out panel);
        rent.heading = MenuViews.Label(panel, "heading", "");
        rent.crownPrice = MenuViews.Label(MenuViews.Label(panel, "btn_buy", "BUY").transform, "price", "");
        rent.buyAffordable = MenuViews.Pic(panel, "affordable", false);
        MenuViews.Label(panel, "btn_rent", "RENT: WATCH A VIDEO");
        MenuViews.Label(panel, "btn_close", "CLOSE");

        StoreBuyCrownsMenuUI crowns = Popup<StoreBuyCrownsMenuUI>(popups, "store_buy_crowns", out panel);
        crowns.heading = MenuViews.Label(panel, "heading", "");
        crowns.itemContainer = MenuViews.Node(panel, "items").transform;
        crowns.waitingContainer = MenuViews.Label(panel, "waiting", "PLEASE WAIT", false).gameObject;
        crowns.closeButton = MenuViews.Label(panel, "btn_close", "CLOSE").gameObject;
        GameObject crownsItem = MenuViews.Pic(templates, "crowns_item");
        StoreCrownsPurchaseItemUI crownsItemUI = crownsItem.AddComponent<StoreCrownsPurchaseItemUI>();
        crownsItemUI.crownValue = MenuViews.Label(crownsItem.transform, "crowns", "");
        crownsItemUI.realPrice = MenuViews.Label(crownsItem.transform, "price", "");
        crownsItemUI.description = MenuViews.Label(crownsItem.transform, "description", "");
        crownsItemUI.bestDeal = MenuViews.Label(crownsItem.transform, "best_deal", "BEST DEAL", false).gameObject;
        crowns.itemPrefab = crownsItem;

        Popup<StoreNeedCrownsMenuUI>(popups, "store_need_crowns", out panel);
        MenuViews.Label(panel, "heading", "NOT ENOUGH CROWNS");
        MenuViews.Label(panel, "btn_get", "GET CROWNS");
        MenuViews.Label(panel, "btn_close", "CLOSE");
        StoreItemDescriptionMenuUI description = Popup<StoreItemDescriptionMenuUI>(popups, "store_item_description", out panel);
        description.heading = MenuViews.Label(panel, "heading", "");
        description.description = MenuViews.Label(panel, "description", "");
        MenuViews.Label(panel, "btn_close", "CLOSE");
        GenericConfirmationMenu confirmation = Popup<GenericConfirmationMenu>(popups, "confirmation", out panel);
        confirmation.description = MenuViews.Label(panel, "description", "");
        confirmation.confirmationButton = MenuViews.Pic(panel, "btn_confirm").AddComponent<Button>();
        confirmation.confirmationButtonText = MenuViews.Label(confirmation.confirmationButton.transform, "btn_confirm", "");
        confirmation.closeButton = MenuViews.Label(panel, "btn_close", "CLOSE").gameObject.AddComponent<Button>();
        Popup<GenericWaitMenuUI>(popups, "wait", out panel).description = MenuViews.Label(panel, "description", "");
        Popup<InformationPopupMenuUI>(popups, "information", out panel).description = MenuViews.Label(panel, "description", "");
        MenuViews.Label(panel, "btn_close", "CLOSE");
        InformationPopupMenuWithHeadingUI information = Popup<InformationPopupMenuWithHeadingUI>(popups, "information_heading", out panel);
        information.heading = MenuViews.Label(panel, "heading", "");
        information.description = MenuViews.Label(panel, "description", "");
        MenuViews.Label(panel, "btn_close", "CLOSE");

        GameObject loading = MenuViews.Pic(root.transform, "loading_screen", false);
        LoadingScreenTrickBible loadingScreen = loading.AddComponent<LoadingScreenTrickBible>();
        loadingScreen.rankHeading = MenuViews.Label(loading.transform, "rank", "");
        loadingScreen.trickContainer = MenuViews.Node(loading.transform, "tricks").transform;

        root.SetActive(true);
    }

    // A screen part that its Transition shows and hides; it starts hidden. Its Image is its Graphic, unless it takes another.
    static Transition Part(Transform parent, string name, string text = null, bool image = true)
    {
        GameObject part = image ? MenuViews.Pic(parent, name, false) : MenuViews.Node(parent, name, false);
        if (text != null)
            MenuViews.Label(part.transform, name, text);
        Transition transition = part.AddComponent<Transition>();
        transition.targetObject = part;
        return transition;
    }

    static SpriteState States(GameObject button)
    {
        SpriteState states = button.AddComponent<SpriteState>();
        states.states = new Sprite[2];
        return states;
    }

    static SpriteState Tab(Transform parent, string text, out GameObject affordable, out GameObject isNew)
    {
        GameObject tab = MenuViews.Pic(parent, "tab_" + text.ToLower());
        MenuViews.Label(tab.transform, "tab_" + text.ToLower(), text);
        affordable = MenuViews.Pic(tab.transform, "affordable", false);
        isNew = MenuViews.Pic(tab.transform, "new", false);
        return States(tab);
    }

    // A popup: its script, a Menu and a Transition on one active object; the Transition shows its panel.
    static T Popup<T>(Transform parent, string name, out Transform panel) where T : MonoBehaviour
    {
        GameObject popup = MenuViews.Node(parent, name);
        T script = popup.AddComponent<T>();
        popup.AddComponent<Menu>();
        panel = MenuViews.Pic(popup.transform, "panel", false).transform;
        popup.AddComponent<Transition>().targetObject = panel.gameObject;
        return script;
    }

    static CreditsObjectType CreditsType(Transform templates, string fontName)
    {
        CreditsObjectType type = new CreditsObjectType();
        type.fontName = fontName;
        type.prefab = MenuViews.Label(templates, "credits_" + fontName, "").gameObject;
        return type;
    }

    static void TrickBible(TrickBibleUI bible, Transform templates)
    {
        GameObject trick = MenuViews.Node(templates, "trick");
        TrickBibleTrickUI ui = trick.AddComponent<TrickBibleTrickUI>();
        ui.text = MenuViews.Label(trick.transform, "name", "");
        ui.icon = MenuViews.Pic(trick.transform, "icon").GetComponent<Image>();
        ui.hole = MenuViews.Pic(trick.transform, "hole").GetComponent<Image>();
        ui.button = MenuViews.Label(trick.transform, "btn_play", "PLAY").gameObject.AddComponent<Button>();
        bible.trickPrefab = trick;
        bible.tricks = new TrickBibleInfo[(int)Gesture.NUM_GESTURES];
        // each row is named with the key of the game's trick popup (GameModeBase.InitGestures), in Gesture order
        string[] names = { "TRICK_WINDMILL", "TRICK_HONEYPOT", "TRICK_REBOUND", "TRICK_CORKSCREW", "TRICK_HEIRJORDAN", "TRICK_ALLEYOOP",
            "TRICK_SUPERMAN", "TRICK_TOMAHAWK", "TRICK_BOTTOMSUP", "TRICK_ROCKTHECRADLE", "TRICK_DOUBLECLUTCH", "TRICK_SWITCHUP" };
        for (Gesture g = Gesture.WINDMILL; g < Gesture.NUM_GESTURES; g++)
        {
            TrickBibleInfo info = new TrickBibleInfo();
            info.translation = names[(int)g];
            info.gesture = g;
            bible.tricks[(int)g] = info;
        }
    }

    static GameObject ItemPrefab(Transform templates)
    {
        GameObject card = MenuViews.Pic(templates, "item");
        Item item = card.AddComponent<Item>();
        item.image = card.GetComponent<Image>();
        item.backgroundState = States(MenuViews.Pic(card.transform, "background"));
        item.thumbnail = MenuViews.Pic(card.transform, "thumbnail").GetComponent<Image>();
        item.title = MenuViews.Label(card.transform, "title", "");
        item.detail = MenuViews.Label(card.transform, "detail", "");
        item.buttonColor = MenuViews.Pic(card.transform, "button").GetComponent<Image>();
        item.buttonText = MenuViews.Label(item.buttonColor.transform, "button", "");
        item.priceContainer = MenuViews.Pic(card.transform, "price");
        item.crownPrice = MenuViews.Label(item.priceContainer.transform, "crowns", "");
        item.infoButton = MenuViews.Label(card.transform, "btn_info", "INFO").gameObject;
        item.affordable = MenuViews.Pic(card.transform, "affordable", false);
        item.newIcon = MenuViews.Label(card.transform, "new", "NEW", false).gameObject;
        item.unlocked = MenuViews.Label(card.transform, "unlocked", "UNLOCKED!", false).gameObject;
        return card;
    }
}
