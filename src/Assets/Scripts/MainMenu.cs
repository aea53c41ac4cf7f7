/*
 * Runs the game's main menu scene: it switches between the main, mode select, options, credits, my
 * game, trick bible and item store screens by turning groups of Transition objects on and off, and
 * records the current screen in `state`. The store is rebuilt from the Select.xml resource each
 * time it opens. Select entries become Item cards, and purchases, rentals, restores and rewarded
 * videos write into Profile.activeProfile. Update polls two countdowns: `timer` first shows the
 * main screen, and `loadGame` frees menu resources and loads the InGameUI scene. Hide and
 * ReturnFromIngame pair up around gameplay, and analytics session events, banner ads,
 * cross-promotion and Play Games sign-in hang off the same screen changes.
 */
using MelriLor.Analytics;
using MelriLor.CrossPromo;
using MelriLor.Store;
using MelriLor.Advertising;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml.Serialization;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using MelriLor.Build;
using MelriLor.Core;
using Application = UnityEngine.Application;

/// <summary>
/// One controller per scene, reached through Instance. Most public On* methods have no callers
/// here; they hide one screen's Transitions and show another's, disabling the old screen before
/// enabling the new one.
/// </summary>
public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Store category tabs; SetButtonState switches on these to pick a tab's sprite state, card
    /// container and heading text.
    /// </summary>
    enum StoreButtons { Courts, Balls, Mascots, Extras };
    /// <summary>
    /// Card containers, one per category. InitializeSlider parents the Item cards under them, and
    /// SetButtonState shows only the selected tab's container.
    /// </summary>
    public GameObject environmentMovable;
    public GameObject ballMovable;
    public GameObject mascotMovable;
    public GameObject extrasMovable;
    public RectTransform scrollArea;
    public GameObject container;
    public GameObject mainMenu;
    public GameObject shared;
    public Transition playButton;
    public Transition myGameButton;
    public Transition moreGamesButton;
    public Transition optionsButton;
    public Transition logo;
    public Transition itemButtons;
    /// <summary>
    /// Tab button sprite states: 1 marks the selected tab and 0 the others, as set by
    /// SetButtonState.
    /// </summary>
    public SpriteState mascotsButtonState;
    public SpriteState courtsButtonState;
    public SpriteState ballsButtonState;
    public SpriteState extrasButtonState;
    /// <summary>
    /// Category badges. UpdateNewAffordableButtons turns one on when at least one card in that
    /// category has its own affordable marker active.
    /// </summary>
    public GameObject mascotsAffordable;
    public GameObject courtsAffordable;
    public GameObject ballsAffordable;
    public GameObject extrasAffordable;
    /// <summary>
    /// Category "new" badges, set by UpdateNewAffordableButtons from each card's newIcon in the
    /// same way as the affordable badges.
    /// </summary>
    public GameObject mascotsNew;
    public GameObject courtsNew;
    public GameObject ballsNew;
    public GameObject extrasNew;
    public Transition scrollTransition;
    public Transition backButton;
    public Transition playButton2;
    public Transition trickBibleTransition;
    public Transition trickBibleBack;
    public Transition timeAttackTransition;
    public Transition arcadeTransition;
    public Transition suddenDeathTransition;
    public Transition trickTransition;
    public Transition modeSelectBackTransition;
    public Transition modeSelectLogoTransition;
    public Transition optionsSound;
    public Transition optionsMusic;
    public Transition optionsCredits;
    public Transition optionsBack;
    public Transition optionsHeading;
    public Transition optionsLogo;
    public SpriteState optionsSoundState;
    public SpriteState optionsMusicState;
    public Transition optionsVersionNumber;
    public Text optionsVersionNumberText;
    public Transition creditsBack;
    public Transition creditsHeading;
    public Transition creditsLogo;
    public Transition creditsScreen;
    public Transition storeHeading;
    public Text storeHeadingText;
    public Transition storeBuyCrowns;
    public Transition storeCrownCounter;
    public Text storeCrownCount;
    public Transition myGameHeading;
    public Transition myGameAchievements;
    public Transition myGameLeaderboardsiOS;
    public Transition myGameLeaderboardsTimeAttack;
    public Transition myGameLeaderboardsSurvival;
    public Transition myGameLeaderboardsSuddenDeath;
    public Transition myGameCloudSave;
    public Transition myGameBack;
    public Transition restorePurchases;
    /// <summary>
    /// Shared by the main, mode select, options, my game and trick bible screens. Each Enable* call
    /// sets it directly, so the old screen must be switched off before the new one is switched on,
    /// or the particles end up hidden.
    /// </summary>
    public Transition sparkleParticles;
    public UIAlphaFader mainRayShine;
    public UIAlphaFader modeRayShine;
    /// <summary>
    /// Mode lock sprites: EnableModeSelectMenu sets 1 when the profile has unlocked the mode.
    /// OnModeSelected refuses the mode while the value is 0.
    /// </summary>
    public SpriteState arcadeState;
    public SpriteState suddenDeathState;
    public GameObject itemPrefab;
    /// <summary>
    /// Rebuilt by InitializeSlider whenever the store opens. Each card's index is its position
    /// within its XML category and is the key OnSelect searches by.
    /// </summary>
    public List<Item> environmentItems;
    public List<Item> ballItems;
    public List<Item> mascotItems;
    public List<Item> extrasItems;
    /// <summary>
    /// Filled from Utility.GetColor in OnEnable.
    /// </summary>
    Color buttonDisabledColor;
    Color buttonEnabledColor;
    /// <summary>
    /// Matches a `&lt;select version="..."&gt;` root holding four arrays (`&lt;courts&gt;`,
    /// `&lt;balls&gt;`, `&lt;mascots&gt;`, `&lt;extras&gt;`) of `&lt;item&gt;` elements.
    /// EnableItemSelectMenuCoroutine deserializes it from Select.xml.
    /// </summary>
    [XmlRoot("select")]
    public class SelectConfig
    {
        [XmlAttribute("version")]
        public float version;
        [XmlArray("courts")]
        [XmlArrayItem("item")]
        public List<Select> courts = new List<Select>();
        [XmlArray("balls")]
        [XmlArrayItem("item")]
        public List<Select> balls = new List<Select>();
        [XmlArray("mascots")]
        [XmlArrayItem("item")]
        public List<Select> mascots = new List<Select>();
        [XmlArray("extras")]
        [XmlArrayItem("item")]
        public List<Select> extras = new List<Select>();
    }

    /// <summary>
    /// One store entry. `type` is what OnSelect switches on ("env", "bal", "mas", "ext"), and `id`
    /// is built into profile keys such as "mascot_entrance_&lt;id&gt;_buy". For extras, `linkURL`
    /// is opened when `storeProductId` is empty.
    /// </summary>
    public class Select
    {
        [XmlAttribute("id")]
        public string id;
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("type")]
        public string type;
        [XmlAttribute("vis")]
        public bool vis;
        [XmlAttribute("buyPrice")]
        public int buyPrice;
        [XmlAttribute("rentPrice")]
        public int rentPrice;
        [XmlAttribute("infoHeadingTranslation")]
        public string infoHeadingTranslation;
        [XmlAttribute("infoDetailTranslation")]
        public string infoDetailTranslation;
        [XmlAttribute("cardDetailTranslation")]
        public string cardDetailTranslation;
        [XmlAttribute("linkURL")]
        public string linkURL;
        [XmlAttribute("storeProductId")]
        public string storeProductId;
    }

    /// <summary>
    /// Shown by EnableMainMenu and hidden while the item store is open.
    /// </summary>
    public GameObject topBanner;
    public GameObject bottomBanner;
    /// <summary>
    /// Active while a rewarded video or the more-games web view is up, so menu buttons underneath
    /// can't be pressed.
    /// </summary>
    public GameObject inputBlocker;
    /// <summary>
    /// Fade rate passed to UIAlphaFaderState when the ray shine fades from 0 to 1 on enable or from
    /// 1 to 0 on disable.
    /// </summary>
    const float raysFadeRate = 2.0f;
    /// <summary>
    /// `None` is used only as the "no override" value of stateToReturnTo. It is never assigned to
    /// `state` here.
    /// </summary>
    public enum State
    {
        Main,
        ModeSelect,
        MyGame,
        MoreGames,
        Options,
        TrickBible,
        Credits,
        ItemSelect,
        None
    }
    /// <summary>
    /// Set outside this class. ReturnFromIngame uses it once to pick the screen and then resets it
    /// to None.
    /// </summary>
    public State stateToReturnTo = State.None;
    /// <summary>
    /// Kept between ShowMoreGames calls so a page that is already loaded and not closed is shown
    /// again without reloading.
    /// </summary>
    WebView moregames_webview = null;

    /// <summary>
    /// The card whose rewarded video was last started. ShowRewardVideoCoroutine stores it so
    /// RewardedVideoRewarded can grant the rental to it.
    /// </summary>
    Item rewardItem = null;

    /// <summary>
    /// Renders the logo into logoRenderTexture, which logoRawImage displays. SetupLogo and
    /// CleanupLogo own the texture's lifetime.
    /// </summary>
    public Camera logoCamera;
    RenderTexture logoRenderTexture;
    public RawImage logoRawImage;
    public Transition logoImageTransition;

    public SelectConfig selectConfig;
    /// <summary>
    /// Seconds until the InGameUI scene loads. OnPlay and TrickButtonPressed set it to 0.4 and
    /// Update feeds it to Global.CountDown.
    /// </summary>
    float loadGame;
    /// <summary>
    /// OnEnable sets this to 0.01, so the main screen is enabled from Update instead of inside
    /// OnEnable.
    /// </summary>
    float timer = 1.0f;
    public static MainMenu m_instance;
    public static MainMenu Instance { get { return m_instance; } }
    /// <summary>
    /// Current screen, written by every Enable*(true) call and read by Update, ResumeCrossPromo and
    /// ReturnFromIngame.
    /// </summary>
    public State state;

    /// <summary>
    /// A second MainMenu destroys only its own component. The event subscriptions below still run
    /// for it.
    /// </summary>
    void Awake() 
    {
        Utility.RegisterLog("MainMenu");

        //Check if instance already exists
        if (m_instance == null)
            
            //if not, set instance to this
            m_instance = this;
        
        //Otherwise destroy this component
        else
            Destroy(this);    
        
        // Update removes this handler before loading InGameUI and ReturnFromIngame adds it back,
        // so one subscription stays live per menu visit.
        MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;

        MelriLor.Advertising.Advertising.RewardedVideoRewarded += RewardedVideoRewarded;
    }

    /// <summary>
    /// Creates one screen-sized render texture with a 24-bit depth buffer for the logo camera. The
    /// early return keeps repeated EnableMainMenu calls from allocating more textures.
    /// </summary>
    void SetupLogo()
    {
        if ( logoRenderTexture != null )
            return;

        logoCamera.gameObject.SetActive(true);
        
        //Create render texture
        logoRenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        
        //Assign it to the cameras target texture 
        logoCamera.targetTexture = logoRenderTexture;

        //Assign it to the raw image
        logoRawImage.texture = logoRenderTexture;
    }

    /// <summary>
    /// Reverses SetupLogo: it destroys the texture and detaches it from both the camera and the raw
    /// image. Update calls it just before the gameplay scene loads.
    /// </summary>
    void CleanupLogo()
    {
        if ( logoRenderTexture == null )
            return;

        Destroy(logoRenderTexture);
        logoRenderTexture = null;
        logoCamera.targetTexture = null;
        logoCamera.gameObject.SetActive(false);
        logoRawImage.texture = null;
    }

    /// <summary>
    /// Sends the cold-boot session event once per boot, shows the menu roots and reapplies the
    /// saved sound and music switches to the mixer.
    /// </summary>
    void OnEnable()
    {
        // IsColdBoot is cleared right away, so re-enabling the menu later does not send a second
        // cold-boot "Session Start".
        if (Bootstrap.Instance.IsColdBoot)
        {
            Bootstrap.Instance.IsColdBoot = false;

            MelriLor.Analytics.AnalyticEvent analyticEvent = new MelriLor.Analytics.AnalyticEvent("Session Start");
            analyticEvent.AddString("Coldboot", "true");
            analyticEvent.AddFloat("Boottime", Bootstrap.Instance.TimeSinceBoot());
            analyticEvent.Send();

        }
        // The main screen itself is enabled on a later frame by Update when this countdown fires.
        timer = 0.01f;
        container.SetActive(true);
        mainMenu.SetActive(true);
        shared.SetActive(true);

        // The UI camera's listener is on only while the menu is visible. Hide turns it off again
        // before gameplay.
        Bootstrap.Instance.cameraUI.GetComponent<AudioListener>().enabled = true;

        Utility.Instance.GetColor("A37D7DFF", out buttonDisabledColor);
        Utility.Instance.GetColor("FFFFFFFF", out buttonEnabledColor);

        // The profile flag is mapped to sprite state 1 or 0. ChangeAudioVolume then applies it to
        // the mixer, writes the flag back and saves.
        if (Profile.activeProfile.SFXState)
            optionsSoundState.State = 1;
        else
            optionsSoundState.State = 0;

        ChangeAudioVolume(optionsSoundState.State, false);

        if (Profile.activeProfile.MusicState)
            optionsMusicState.State = 1;
        else
            optionsMusicState.State = 0;

        ChangeAudioVolume(optionsMusicState.State, true);

        Profile.activeProfile.RecordMonth(); //once a month collect misc info
    }

    /// <summary>
    /// Shows the bottom banner ten seconds after EnableMainMenu starts it. Each EnableMainMenu call
    /// with ads allowed starts its own delay.
    /// </summary>
    IEnumerator LoadBannerAd()
    {
        yield return new WaitForSeconds(10);
        Singleton<AdvertisingManager>.Instance.ShowBanner(MelriLor.Advertising.Banner.AdPosition.Bottom, MelriLor.Advertising.Banner.AdSize.Size_320x50, "banner_MainMenu");
    }

    void OnDisable()
    {
        Singleton<AdvertisingManager>.Instance.HideBanner();
    }

    /// <summary>
    /// Counterpart of ReturnFromIngame: hides the menu roots, turns off the UI camera's listener
    /// and pauses cross-promotion while gameplay runs.
    /// </summary>
    public void Hide()
    {
        container.SetActive(false);
        mainMenu.SetActive(false);
        shared.SetActive(false);
        Bootstrap.Instance.cameraUI.GetComponent<AudioListener>().enabled = false;
        Singleton<CrossPromo>.Instance.Pause();
    }

    /// <summary>
    /// Restores menu state after gameplay: resets time scale to 1, saves the profile, restarts menu
    /// music, reapplies the audio switches and re-adds the pause handler removed before the scene
    /// load.
    /// </summary>
    public void ReturnFromIngame()
    {
        Time.timeScale = 1;
        Profile.activeProfile.Save();

        AudioManager.PlayMusic("Music_MainMenu");

        container.SetActive(true);
        mainMenu.SetActive(true);
        shared.SetActive(true);
        Bootstrap.Instance.cameraUI.GetComponent<AudioListener>().enabled = true;

        if (Profile.activeProfile.SFXState) optionsSoundState.State = 1;
        else optionsSoundState.State = 0;

        ChangeAudioVolume(optionsSoundState.State, false);

        if (Profile.activeProfile.MusicState) optionsMusicState.State = 1;
        else optionsMusicState.State = 0;

        ChangeAudioVolume(optionsMusicState.State, true);

        MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;

        // An explicit override wins over `state`. For example, an override of ItemSelect reopens
        // the store directly.
        if (stateToReturnTo != State.None)
        {
            switch (stateToReturnTo)
            {
                case State.Main:
                    EnableMainMenu(true);
                    break;
                case State.Credits:
                    break;
                case State.ItemSelect:
                    EnableItemSelectMenu(true);
                    break;
                case State.ModeSelect:
                    EnableModeSelectMenu(true);
                    break;
                case State.MoreGames:
                    EnableMainMenu(true);
                    break;
                case State.MyGame:
                    EnableMyGameMenu(true);
                    break;
                case State.Options:
                    EnableOptionsMenu(true);
                    break;
                case State.TrickBible:
                    EnableTrickBible(true);
                    break;
            }

            stateToReturnTo = State.None;
        }
        else
        {
            // Without an override, most screens fall back to a parent. For example, `state`
            // ItemSelect reopens mode select, and Options, MyGame, Credits or MoreGames reopen the
            // main screen.
            switch (state)
            {
                case State.Main:
                    EnableMainMenu(true);
                    break;
                case State.Credits:
                    EnableMainMenu(true);
                    break;
                case State.ItemSelect:
                    EnableModeSelectMenu(true);
                    break;
                case State.ModeSelect:
                    EnableModeSelectMenu(true);
                    break;
                case State.MoreGames:
                    EnableMainMenu(true);
                    break;
                case State.MyGame:
                    EnableMainMenu(true);
                    break;
                case State.Options:
                    EnableMainMenu(true);
                    break;
                case State.TrickBible:
                    EnableTrickBible(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Each frame this polls the two countdowns, keeps the banner hidden in the store, adds up menu
    /// time and handles the Escape key.
    /// </summary>
    void Update()
    {
        if (Global.CountDown(ref timer))
        {
            EnableMainMenu(true);
        }

        // This runs once when the 0.4 s delay set by OnPlay or TrickButtonPressed elapses.
        // Thumbnails and the logo texture are freed, and the pause handler is removed, before
        // InGameUI loads.
        if (Global.CountDown(ref loadGame))
        {
            FreeStoreThumbnails();
            CleanupLogo();

            MelriLor.Core.Application.ApplicationPaused -= OnApplicationPaused;

            Bootstrap.Instance.SceneManager.LoadScene("InGameUI");
        }

		// A LoadBannerAd started by EnableMainMenu can still show a banner up to ten seconds after
		// the store opens. While the store is visible, any existing banner is hidden again.
		if ( state == State.ItemSelect && mainMenu.activeSelf)
		{
			if ( Advertising.GetExistingBanner() != null )
				Singleton<AdvertisingManager>.Instance.HideBanner();
		}

        if (mainMenu.activeSelf)
        {
            // Time is counted only while the menu root is active, so gameplay time is not added.
            Profile.activeProfile.TimeInMenus += Time.deltaTime;
            // Escape (the Android back key) on the main screen asks for confirmation, and the
            // added listener quits the application if the player confirms.
            if (state == State.Main && Input.GetKeyDown(KeyCode.Escape))
            {
                GenericConfirmationMenu.instance.ShowMenu(Localization.Instance.Translate("BTN_EXITGAME1"), Localization.Instance.Translate("EXITGAME_PROMPT"));
                GenericConfirmationMenu.instance.confirmationButton.onClick.AddListener(() => Application.Quit());
            }
        }
    }

    /// <summary>
    /// Like the other back handlers, it does nothing while MenuManager reports stacked menus, so
    /// the screen underneath a popup can't change.
    /// </summary>
    public void OnBack()
    {
        if (MenuManager.Instance.StackCount > 0)
            return;

        EnableItemSelectMenu(false);
        EnableModeSelectMenu(true);
        AudioManager.PlaySound("menu_button_release");

    }

    public void OnModeSelectBack()
    {
        if (MenuManager.Instance.StackCount > 0)
            return;

        EnableModeSelectMenu(false);
        EnableMainMenu(true);
        AudioManager.PlaySound("menu_button_release");
    }

    public void OnOptionsBack()
    {
        if (MenuManager.Instance.StackCount > 0)
            return;

        EnableOptionsMenu(false);
        EnableMainMenu(true);
        AudioManager.PlaySound("menu_button_release");
    }

    public void OnCreditsBack()
    {
        if (MenuManager.Instance.StackCount > 0)
            return;

        EnableCreditsMenu(false);
        EnableOptionsMenu(true);
        AudioManager.PlaySound("menu_button_release");
    }

    public void OnTrickBibleBack()
    {
        if (MenuManager.Instance.StackCount > 0)
            return;

        EnableTrickBible(false);
        EnableModeSelectMenu(true);
        AudioManager.PlaySound("menu_button_release");
    }

    public void OnMyGameBack()
    {
        if (MenuManager.Instance.StackCount > 0)
            return;

        EnableMyGameMenu(false);
        EnableMainMenu(true);
        AudioManager.PlaySound("menu_button_release");
    }

    public void OnCredits()
    {
        EnableOptionsMenu(false);
        EnableCreditsMenu(true);

        AudioManager.PlaySound("menu_button_release");
    }

    /// <summary>
    /// Flips the music sprite state between 0 and 1, then applies and saves it through
    /// ChangeAudioVolume.
    /// </summary>
    public void OnMusic()
    {
        optionsMusicState.State = optionsMusicState.State == 0 ? 1 : 0;
        ChangeAudioVolume(optionsMusicState.State, true);

        AudioManager.PlaySound("menu_button_release");
    }

    /// <summary>
    /// Same toggle for sound effects, but with no click sound.
    /// </summary>
    public void OnSoundEffects()
    {
        optionsSoundState.State = optionsSoundState.State == 0 ? 1 : 0;
        ChangeAudioVolume(optionsSoundState.State, false);
    }

    /// <summary>
    /// State 0 silences the bus by setting the exposed mixer parameter to -80 directly. The saved
    /// MusicVolume or SFXVolume is left untouched, so switching back on (state 1) restores that
    /// level. The profile flag is rewritten and saved on every call.
    /// </summary>
    void ChangeAudioVolume(int state, bool isMusic)
    {
        if (isMusic)
        {
            if (state == 0)
            {
                AudioManager.Instance.masterMixer.SetFloat(AudioManager.Instance.musicMixerVolumeName, -80f);
                Profile.activeProfile.MusicState = false;
            }
            else
            {
                AudioManager.Instance.SetMusicVolume(Profile.activeProfile.MusicVolume);
                Profile.activeProfile.MusicState = true;
            }

        }
        else
        {
            if (state == 0)
            {
                AudioManager.Instance.masterMixer.SetFloat(AudioManager.Instance.sfxMixerVolumeName, -80f);
                Profile.activeProfile.SFXState = false;
            }
            else
            {
                AudioManager.Instance.SetSFXVolume(Profile.activeProfile.SFXVolume);
                Profile.activeProfile.SFXState = true;
            }

        }

        Profile.activeProfile.Save();
    }

    public void OnSelect()
    {
        EnableMainMenu(false);
        EnableModeSelectMenu(true);

        AudioManager.PlaySound("menu_button_release");

    }
    /// <summary>
    /// `mode` is an int cast to GameMode. Survival and sudden death show a locked popup and stop
    /// while their sprite state is 0. The chosen mode is stored in the game context before any
    /// screen changes.
    /// </summary>
    public void OnModeSelected(int mode)
    {
        switch ((GameMode)mode)
        {
            case GameMode.PHASE_SURVIVAL_MODE:
                if (arcadeState.State == 0)
                {
                    InformationPopupMenuWithHeadingUI.instance.ShowMenu(Localization.Instance.Translate("TIMEATTACK_LOCKED_TITLE"), Localization.Instance.Translate("TIMEATTACK_LOCKED_MESSAGE"));
                    return;
                }
                break;
            case GameMode.PHASE_SUDDEN_DEATH_MODE:
                if (suddenDeathState.State == 0)
                {
                    InformationPopupMenuWithHeadingUI.instance.ShowMenu(Localization.Instance.Translate("SUDDENDEATH_LOCKED_TITLE"), Localization.Instance.Translate("SUDDENDEATH_LOCKED_MESSAGE"));
                    return;
                }
                break;
        }

        SIFGameContext.instance.game_mode_user_params.game_mode = (GameMode)mode;
        EnableModeSelectMenu(false);

        // The trick tutorial skips the store and opens the trick bible. TrickButtonPressed then
        // starts the load. Every other mode goes to the item store.
        if ((GameMode)mode == GameMode.PHASE_TRICK_TUTORIAL)
        {
            EnableTrickBible(true);
            return;
        }
        
        EnableItemSelectMenu(true);
    }

    /// <summary>
    /// Hides the store and schedules the scene load 0.4 s later, with the loading screen shown
    /// during the wait.
    /// </summary>
    public void OnPlay()
    {
        EnableItemSelectMenu(false);
        loadGame = .4f;

        AudioManager.PlaySound("menu_button_release");
        LoadingScreenTrickBible.instance.Show(true);
    }

    /// <summary>
    /// Stores the chosen gesture as the tutorial trick, then schedules the same delayed scene load
    /// as OnPlay.
    /// </summary>
    public void TrickButtonPressed(Gesture gesture)
    {
        EnableTrickBible(false);
        SIFGameContext.instance.game_mode_user_params.tutorial_trick = gesture;
        loadGame = .4f;

        LoadingScreenTrickBible.instance.Show(true);

        AudioManager.PlaySound("menu_button_release");
    }

    public void OnMyGame()
    {
        EnableMainMenu(false);
        EnableMyGameMenu(true);

        AudioManager.PlaySound("menu_button_release");
    }

    /// <summary>
    /// Does nothing beyond an "offline" popup when there is no network. Otherwise ShowMoreGames
    /// runs as a coroutine.
    /// </summary>
    public void OnMoreGames()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        StartCoroutine(ShowMoreGames());
    }

    public void OnOptions()
    {
        EnableMainMenu(false);
        EnableOptionsMenu(true);

        AudioManager.PlaySound("menu_button_release");
    }

    /// <summary>
    /// Enabling sets `state`, shows the banners, creates the logo texture and resumes
    /// cross-promotion once social sign-in has settled. Disabling only pauses cross-promotion. The
    /// Transition and ray-fade toggles apply in both directions.
    /// </summary>
    private void EnableMainMenu(bool a_enable)
    {
        if (a_enable)
        {
            state = State.Main;
            topBanner.SetActive(true);
            bottomBanner.SetActive(true);
            StartCoroutine(ResumeCrossPromo());
            SetupLogo();
        }
        else
        {
            Singleton<CrossPromo>.Instance.Pause();
        }

        logo.Enable(a_enable);
        logoImageTransition.Enable(a_enable);
        playButton.Enable(a_enable);
        myGameButton.Enable(a_enable);
        moreGamesButton.Enable(a_enable);
        optionsButton.Enable(a_enable);
        sparkleParticles.Enable(a_enable);
        // Rays fade from alpha 0 to 1 when the screen is shown and from 1 to 0 when it is hidden.
        mainRayShine.AddState(new UIAlphaFaderState(raysFadeRate, a_enable ? 0 : 1, a_enable ? 1 : 0));

        // These two steps run on both enable and disable calls whenever the profile still allows
        // ads.
        if( !Profile.activeProfile.AdsDisabled )
            StartCoroutine(LoadBannerAd());

        if (!Profile.activeProfile.AdsDisabled)
            Advertising.CacheInterstitial("interstitial_Quit");
    }

    /// <summary>
    /// Waits until SocialManager is initialised and not authenticating. It checks `state` again
    /// because the player may have left the main screen during the wait, and cross-promotion is
    /// then left paused.
    /// </summary>
    IEnumerator ResumeCrossPromo()
    {
        yield return new WaitUntil(()=>{return SocialManager.instance.initialised && !SocialManager.instance.authenticating;});
        if(state == State.Main)
        {
            Singleton<CrossPromo>.Instance.Resume();
            Singleton<CrossPromo>.Instance.Show();
        }
    }

    /// <summary>
    /// On enable, the mode lock sprites are refreshed from the profile's unlock flags, which
    /// OnModeSelected later relies on.
    /// </summary>
    private void EnableModeSelectMenu(bool a_enable)
    {
        if (a_enable)
        {
            state = State.ModeSelect;
            arcadeState.State = Profile.activeProfile.SurvivalUnlocked ? 1 : 0;
            suddenDeathState.State = Profile.activeProfile.SuddenDeathUnlocked ? 1 : 0;
        }

        modeSelectBackTransition.Enable(a_enable);
        timeAttackTransition.Enable(a_enable);
        arcadeTransition.Enable(a_enable);
        suddenDeathTransition.Enable(a_enable);
        trickTransition.Enable(a_enable);
        modeSelectLogoTransition.Enable(a_enable);
        sparkleParticles.Enable(a_enable);
        modeRayShine.AddState(new UIAlphaFaderState(raysFadeRate, a_enable ? 0 : 1, a_enable ? 1 : 0));
    }

    private void EnableOptionsMenu(bool a_enable)
    {
        if (a_enable)
        {
            state = State.Options;
            // The version label is refreshed from Application.version each time the options screen
            // opens.
            optionsVersionNumberText.text = Application.version;
        }

        optionsSound.Enable(a_enable);
        optionsMusic.Enable(a_enable);
        optionsCredits.Enable(a_enable);
        optionsBack.Enable(a_enable);
        optionsHeading.Enable(a_enable);
        optionsLogo.Enable(a_enable);
        sparkleParticles.Enable(a_enable);
        optionsVersionNumber.Enable(a_enable);
    }

    private void EnableCreditsMenu(bool a_enable)
    {
        if (a_enable)
        {
            state = State.Credits;
        }

        creditsBack.Enable(a_enable);
        creditsHeading.Enable(a_enable);
        creditsLogo.Enable(a_enable);
        creditsScreen.Enable(a_enable);
    }

    /// <summary>
    /// Shares optionsLogo with the options screen and sparkleParticles with the other screens.
    /// </summary>
    private void EnableMyGameMenu(bool a_enable)
    {
        if (a_enable)
        {
            state = State.MyGame;
        }

        myGameBack.Enable(a_enable);
        myGameHeading.Enable(a_enable);

        myGameAchievements.Enable(a_enable);
        myGameLeaderboardsTimeAttack.Enable(a_enable);
        myGameLeaderboardsSurvival.Enable(a_enable);
        myGameLeaderboardsSuddenDeath.Enable(a_enable);
        myGameCloudSave.Enable(a_enable);
        optionsLogo.Enable(a_enable);
        sparkleParticles.Enable(a_enable);
    }

    private void EnableTrickBible(bool a_enable)
    {
        if (a_enable)
        {
            state = State.TrickBible;
        }

        trickBibleBack.Enable(a_enable);
        trickBibleTransition.Enable(a_enable);
        sparkleParticles.Enable(a_enable);
    }

    /// <summary>
    /// The coroutine contains no `yield return`, so StartCoroutine runs it to completion before
    /// this method returns.
    /// </summary>
    private void EnableItemSelectMenu(bool a_enable)
    {
        StartCoroutine(EnableItemSelectMenuCoroutine(a_enable));
    }

    /// <summary>
    /// Both directions hide or show the store widgets and refresh the crown label. Only enabling
    /// rebuilds the four card lists from Select.xml, fixes the selected mascot and opens the
    /// mascots tab.
    /// </summary>
    private IEnumerator EnableItemSelectMenuCoroutine(bool a_enable)
    {
        if (a_enable)
        {
            // Any banner is hidden when the store opens. Update keeps hiding late ones while
            // `state` is ItemSelect.
            Singleton<AdvertisingManager>.Instance.HideBanner();

            state = State.ItemSelect;
        }

        topBanner.SetActive(!a_enable);
        bottomBanner.SetActive(!a_enable);
        scrollTransition.Enable(a_enable);
        backButton.Enable(a_enable);
        itemButtons.Enable(a_enable);
        playButton2.Enable(a_enable);
        storeHeading.Enable(a_enable);
        storeBuyCrowns.Enable(a_enable);
        storeCrownCounter.Enable(a_enable);
        restorePurchases.Enable(a_enable);

        RefreshCrownCount();

        if (!a_enable)
            yield break;

        // Thumbnails from the previous store visit are destroyed before InitializeSlider replaces
        // the cards.
        FreeStoreThumbnails();
        TextAsset selectTextAsset = Resources.Load<TextAsset>("Select.xml");
        Byte[] selectBytes = selectTextAsset.bytes;
        MemoryStream stream = new MemoryStream(selectBytes);

        // The four category lists come only from this deserialized file. Any change to the XML
        // layout must stay in step with SelectConfig and Select.
        XmlSerializer selectSerializer = new XmlSerializer(typeof(SelectConfig));
        selectConfig = selectSerializer.Deserialize(stream) as SelectConfig;


        InitializeSlider(ref environmentItems, ref selectConfig.courts, environmentMovable);
        foreach (Item item in environmentItems)
            item.RefreshEnvironmentState();

        InitializeSlider(ref ballItems, ref selectConfig.balls, ballMovable);
        foreach (Item item in ballItems)
            item.RefreshBallState();

        InitializeSlider(ref mascotItems, ref selectConfig.mascots, mascotMovable);

        //Check mascot chosen is valid
        string currentSelectedMascot = Profile.activeProfile.Mascot.ToLower();
        // The saved id is lowercased before comparing, so it matches only cards whose Id is
        // lowercase.
        foreach (Item item in mascotItems)
        {
            if (item.Id == currentSelectedMascot)
            {
                int r = Profile.activeProfile.GetItemCount("mascot_entrance_"+currentSelectedMascot+"_rent");
                int b = Profile.activeProfile.GetItemCount("mascot_entrance_"+currentSelectedMascot+"_buy");
                if(b <= 0 && r <= 0)
                {
                    foreach (Item itmCheck in mascotItems)
                    {
                        int o = Profile.activeProfile.GetItemCount("mascot_entrance_"+itmCheck.Id+"_buy");
                        if(o >= 1)
                        {
                            Profile.activeProfile.Mascot = itmCheck.Id;
                            break;
                        }
                    }
                }
                break;
            }
        }

        foreach (Item item in mascotItems)
            item.RefreshMascotState();

        InitializeSlider(ref extrasItems, ref selectConfig.extras, extrasMovable);
        foreach (Item item in extrasItems)
            item.RefreshExtraState();

        // The store always opens on the mascots tab, which also marks mascots as seen and plays
        // the click sound.
        OnMascots();
        UpdateNewAffordableButtons();

        selectSerializer = null;
        stream = null;
        // The XML asset is unloaded once its contents are held in selectConfig.
        Resources.UnloadAsset(selectTextAsset);
    }

    /// <summary>
    /// Destroys the container's previous cards (Unity destroys them at the end of the frame) and
    /// assigns a new list to the caller's field through `ref`. It then makes one card per Select,
    /// in XML order. For example, three balls get indexes 0, 1 and 2.
    /// </summary>
    private void InitializeSlider(ref List<Item> a_itemStorage, ref List<Select> a_selections, GameObject movable)
    {
        foreach (Transform transform in movable.transform)
            Destroy(transform.gameObject);

        a_itemStorage = new List<Item>();
        int index = 0;
        foreach (Select select in a_selections)
        {
            GameObject instance = Instantiate(itemPrefab);
            instance.transform.SetParent(movable.transform, false);
            Item item = instance.GetComponent<Item>();
            item.selectData = select;
            item.Title = select.name;
            item.Type = select.type;
            item.Id = select.id;
            item.index = index++;

            item.SetTexture(select.id, select.type);
            instance.SetActive(true);
            a_itemStorage.Add(item);


        }
    }



    /// <summary>
    /// Finds the card with the given index in the list named by `type`. Owned courts, balls and
    /// mascots become the profile's selection, and unowned ones open a buy (or buy/rent) menu.
    /// Every path that gets past the offline check ends with a click sound, a profile save and
    /// Global.currentAssetBundle set from the card's id.
    /// </summary>
    public void OnSelect(int a_index, string a_type)
    {

        Item itemToSelect = null;

        switch (a_type)
        {
            case "env":
                foreach (Item item in environmentItems)
                {
                    if (item.index == a_index)
                    {
                        itemToSelect = item;
                    }
                }

                if (itemToSelect.purchaseState == Item.PurchaseState.Purchased)
                    Profile.activeProfile.Environment = itemToSelect.Id;
                else
                    StoreBuyMenuUI.instance.ShowMenu(itemToSelect);

                foreach (Item item in environmentItems)
                    item.RefreshEnvironmentState();
                break;
            case "bal":
                foreach (Item item in ballItems)
                {
                    if (item.index == a_index)
                    {
                        itemToSelect = item;
                    }
                }


                if (itemToSelect.purchaseState == Item.PurchaseState.Purchased)
                    Profile.activeProfile.Ball = itemToSelect.Id;
                else
                    StoreBuyMenuUI.instance.ShowMenu(itemToSelect);

                foreach (Item item in ballItems)
                    item.RefreshBallState();
                break;
            case "mas":
                foreach (Item item in mascotItems)
                {
                    if (item.index == a_index)
                    {
                        itemToSelect = item;
                    }
                }

                if (itemToSelect.purchaseState == Item.PurchaseState.Purchased)
                    Profile.activeProfile.Mascot = itemToSelect.Id;
                else
                    StoreBuyRentMenuUI.instance.ShowMenu(itemToSelect);

                foreach (Item item in mascotItems)
                    item.RefreshMascotState();
                break;
            case "ext":
                // Only extras need the network, since they open a store purchase or a web link.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
                    return;
                }

                foreach (Item item in extrasItems)
                {
                    if (item.index == a_index)
                    {
                        itemToSelect = item;
                    }
                }
                if (!string.IsNullOrEmpty(itemToSelect.selectData.storeProductId))
                {
                    StoreProduct product = Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue[itemToSelect.selectData.storeProductId];
                    if (product != null && !product.Purchased && !Profile.activeProfile.UnlockAll)
                    {
                        // This reduces to showing the buy menu unless the product is "NoAds" and
                        // ads are already disabled in the profile.
                        if (itemToSelect.selectData.storeProductId != "NoAds" || (itemToSelect.selectData.storeProductId == "NoAds" && !Profile.activeProfile.AdsDisabled))
                            StoreBuyMenuUI.instance.ShowMenu(itemToSelect);
                    }
                }
                else
                    Application.OpenURL(itemToSelect.selectData.linkURL);
                Global.currentExtra = itemToSelect.Id;
                foreach (Item item in extrasItems)
                    item.RefreshExtraState();
                break;
        }


        AudioManager.PlaySound("menu_button_release");

        Profile.activeProfile.Save();

        Global.currentAssetBundle = AssetLoader.GetBundle(itemToSelect.Id);
    }

    /// <summary>
    /// The tab handlers select exactly one tab, record its cards as seen and recompute the badges.
    /// </summary>
    public void OnCourts()
    {
        SetButtonState(StoreButtons.Courts, true);
        SetButtonState(StoreButtons.Balls, false);
        SetButtonState(StoreButtons.Mascots, false);
        SetButtonState(StoreButtons.Extras, false);

        SetCourtsSeen();
        UpdateNewAffordableButtons();

        AudioManager.PlaySound("menu_button_release");

    }
    public void OnMascots()
    {
        SetButtonState(StoreButtons.Courts, false);
        SetButtonState(StoreButtons.Balls, false);
        SetButtonState(StoreButtons.Mascots, true);
        SetButtonState(StoreButtons.Extras, false);

        SetMascotsSeen();
        UpdateNewAffordableButtons();

        AudioManager.PlaySound("menu_button_release");
    }
    public void OnBalls()
    {
        SetButtonState(StoreButtons.Courts, false);
        SetButtonState(StoreButtons.Balls, true);
        SetButtonState(StoreButtons.Mascots, false);
        SetButtonState(StoreButtons.Extras, false);

        SetBallsSeen();
        UpdateNewAffordableButtons();

        AudioManager.PlaySound("menu_button_release");
    }

    public void OnExtras()
    {
        SetButtonState(StoreButtons.Courts, false);
        SetButtonState(StoreButtons.Balls, false);
        SetButtonState(StoreButtons.Mascots, false);
        SetButtonState(StoreButtons.Extras, true);

        SetExtrasSeen();
        UpdateNewAffordableButtons();

        AudioManager.PlaySound("menu_button_release");
    }

    /// <summary>
    /// Writes an "&lt;id&gt;_seen" entry with count 1 for each mascot card, then refreshes every
    /// card and badge.
    /// </summary>
    void SetMascotsSeen()
    {
        foreach (Item item in mascotItems)
        {
            Profile.activeProfile.CreateItem(item.Id + "_seen", 1);
        }
        RefreshAllItemStates();
    }

    void SetCourtsSeen()
    {
        foreach (Item item in environmentItems)
        {
            Profile.activeProfile.CreateItem(item.Id + "_seen", 1);
        }
    }

    void SetBallsSeen()
    {

        foreach (Item item in ballItems)
        {
            Profile.activeProfile.CreateItem(item.Id + "_seen", 1);
        }
    }

    void SetExtrasSeen()
    {

        foreach (Item item in extrasItems)
        {
            Profile.activeProfile.CreateItem(item.Id + "_seen", 1);
        }
    }

    public void OnBuyCrowns()
    {
        StoreBuyCrownsMenuUI.instance.ShowMenu();

        AudioManager.PlaySound("menu_button_release");
    }
    /// <summary>
    /// Sets one tab's container visibility and sprite state. The heading text changes only when the
    /// tab is being selected, so deselecting a tab never overwrites the heading.
    /// </summary>
    void SetButtonState(StoreButtons button, bool a_enable)
    {
        SpriteState state = null;
        GameObject movable = null;

        switch (button)
        {
            case StoreButtons.Courts:
                state = courtsButtonState;
                movable = environmentMovable;
                if (a_enable)
                    storeHeadingText.text = Localization.Instance.Translate("STORE_CATEGORY_DESCRIPTION1");
                break;
            case StoreButtons.Mascots:
                state = mascotsButtonState;
                movable = mascotMovable;
                if (a_enable)
                    storeHeadingText.text = Localization.Instance.Translate("STORE_CATEGORY_DESCRIPTION0");
                break;
            case StoreButtons.Balls:
                state = ballsButtonState;
                movable = ballMovable;
                if (a_enable)
                    storeHeadingText.text = Localization.Instance.Translate("STORE_CATEGORY_DESCRIPTION2");
                break;
            case StoreButtons.Extras:
                state = extrasButtonState;
                movable = extrasMovable;
                if (a_enable)
                    storeHeadingText.text = Localization.Instance.Translate("STORE_CATEGORY_DESCRIPTION3");
                break;
        }

        if (movable != null)
            movable.SetActive(a_enable);

        if (state != null)
            state.State = a_enable ? 1 : 0;

    }

    /// <summary>
    /// Cards are refreshed before UpdateNewAffordableButtons, which reads each card's affordable
    /// and new markers.
    /// </summary>
    public void RefreshAllItemStates()
    {
        foreach (Item item in environmentItems)
            item.RefreshEnvironmentState();

        foreach (Item item in mascotItems)
            item.RefreshMascotState();

        foreach (Item item in ballItems)
            item.RefreshBallState();

        foreach (Item item in extrasItems)
            item.RefreshExtraState();

        UpdateNewAffordableButtons();
    }

    /// <summary>
    /// Routes through OnSelect using the card's XML type, so it gets the same ownership checks as a
    /// tap.
    /// </summary>
    public void SelectItem(Item itemToSelect)
    {
        OnSelect(itemToSelect.index, itemToSelect.selectData.type);
    }

    public void RefreshCrownCount()
    {
        storeCrownCount.text = "" + Profile.activeProfile.CrownsCurrency;
    }

    /// <summary>
    /// Returns early until the store reports ready. Both handlers are attached before the restore
    /// starts, and each handler detaches both, so one attempt leaves nothing subscribed.
    /// </summary>
    public void OnRestorePurchases()
    {
        if (!Singleton<MelriLor.Store.StoreManager>.Instance.StoreReady)
            return;

        MelriLor.Store.StoreManager.RestorePurchasesFailed += OnRestorePurchasesFailed;
        MelriLor.Store.StoreManager.RestorePurchasesFinished += OnRestorePurchasesFinished;

        Singleton<MelriLor.Store.StoreManager>.Instance.RestorePurchases();
        AudioManager.PlaySound("menu_button_release");
    }

    /// <summary>
    /// Closes the wait menu and shows the store's failure message as given.
    /// </summary>
    public void OnRestorePurchasesFailed(string message)
    {
        MelriLor.Store.StoreManager.RestorePurchasesFailed -= OnRestorePurchasesFailed;
        MelriLor.Store.StoreManager.RestorePurchasesFinished -= OnRestorePurchasesFinished;

        GenericWaitMenuUI.instance.CloseMenu();
        InformationPopupMenuUI.instance.ShowMenu(message);
    }

    /// <summary>
    /// Grants every non-consumable product the catalogue now marks as purchased through
    /// RewardProduct, then reports success.
    /// </summary>
    public void OnRestorePurchasesFinished()
    {
        MelriLor.Store.StoreManager.RestorePurchasesFailed -= OnRestorePurchasesFailed;
        MelriLor.Store.StoreManager.RestorePurchasesFinished -= OnRestorePurchasesFinished;

        foreach (StoreProduct product in Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue.Products)
        {
            if (!product.Consumable && product.Purchased)
                RewardProduct(product);
        }

        GenericWaitMenuUI.instance.CloseMenu();
        InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("STORE_RESTORED"));
    }

    /// <summary>
    /// Acts only for the "DefaultRewardedVideo" placement when the stored card is a mascot. It adds
    /// a rent count of 3 for that mascot's entrance, then refreshes and selects the card so
    /// OnSelect's mascot branch sees the new rental.
    /// </summary>
    public void RewardedVideoRewarded(string placementId, string rewardId, int rewardAmount)
    {
        if (placementId == "DefaultRewardedVideo" && rewardItem.selectData.type == "mas")
        {
            Profile.activeProfile.CreateItem("mascot_entrance_" + rewardItem.selectData.id + "_rent", 3);

            Instance.RefreshAllItemStates();
            Instance.SelectItem(rewardItem);
            Profile.activeProfile.Save();
            rewardItem.ShowJustUnlocked();
        }
    }

    /// <summary>
    /// The offline check comes first so the coroutine never touches the ad system without a
    /// network.
    /// </summary>
    public void ShowRewardVideo(Item item, string placementId)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        StartCoroutine(ShowRewardVideoCoroutine(item, placementId));
    }

    /// <summary>
    /// Stores the card before anything else so the reward event can find it. The input blocker and
    /// activity indicator stay up while an uncached video is cached and becomes Ready. Music is
    /// muted from Show until the state has moved past both Showing and Shown.
    /// </summary>
    IEnumerator ShowRewardVideoCoroutine(Item item, string placementId)
    {
        rewardItem = item; 

        if (Advertising.CanRequestVideos())
        {
            if (Advertising.IsVideoAvailable(placementId))
            {
                Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
                Handheld.StartActivityIndicator();
                inputBlocker.SetActive(true);

                Video theVideo = Advertising.GetVideo(placementId);

                if( theVideo == null )  //If not cached, cache it now (won't show until cached/ready).
                {
                    Advertising.CacheVideo(placementId);
                    theVideo = Advertising.GetVideo(placementId);
                } 

                if (theVideo != null)
                {
                    yield return new WaitUntil(() => { return (theVideo.State == Video.AdState.Ready); });
                    Handheld.StopActivityIndicator();

                    AudioManager.MuteMusic(true);
                    theVideo.Show();

                    yield return new WaitUntil(() => { return !(theVideo.State == Video.AdState.Showing); });
                    yield return new WaitUntil(() => { return !(theVideo.State == Video.AdState.Shown); });
                    AudioManager.MuteMusic(false);
                }

                Handheld.StopActivityIndicator();
                inputBlocker.SetActive(false);
            }
            else
            {
                // not ready
                InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("FEATURE_UNAVAILABLE"));
            }
        }
        else
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("FEATURE_UNAVAILABLE"));
        }
    }

    /// <summary>
    /// Each call counts a purchase and adds the product's price when pricing data exists, then
    /// grants by the product's "reward_id" property. The profile is saved and every card refreshed
    /// afterwards.
    /// </summary>
    public void RewardProduct(StoreProduct product)
    {
        if (product != null)
        {
            Profile.activeProfile.PurchasesMade++;

            if (product.PurchaseInformation != null && product.PurchaseInformation.Pricing != null)
            {
                Profile.activeProfile.PurchasesTotalValue += decimal.ToSingle(product.PurchaseInformation.Pricing.GetPrice());
            }

            // we don't set consumable in the dashboard iOS, so we hack a temporary setup by setting a reward_id for Android,
            // then check it here. Restore also comes through here.
            string reward_id = "0";
            // TryGetValue overwrites the initial "0" and gives null when the key is absent. Null
            // matches no case, so only the purchase counters change.
            product.Properties.TryGetValue("reward_id", out reward_id);
            switch (reward_id)
            {
                case "no_ads":
                    Profile.activeProfile.AdsDisabled = true;
                    Singleton<AdvertisingManager>.Instance.HideBanner();
                    break;

                case "crown_doubler":   //this is a no longer on store but still need to keep reward Id to allow purchase before it was removed to be restored correctly
                    Profile.activeProfile.CoinDoubler = true;
                    Profile.activeProfile.AdsDisabled = true;
                    break;

                // Sets the three profile flags and creates ownership entries for every court,
                // mascot and ball in the current card lists. Extras get none.
                case "unlock_all":
                    Profile.activeProfile.UnlockAll = true;
                    Profile.activeProfile.CoinDoubler = true;
                    Profile.activeProfile.AdsDisabled = true;
                    foreach (Item item in environmentItems)
                        Profile.activeProfile.CreateItem("court_" + item.selectData.id, 1);
                    foreach (Item item in mascotItems)
                        Profile.activeProfile.CreateItem("mascot_entrance_" + item.selectData.id + "_buy", 1);
                    foreach (Item item in ballItems)
                        Profile.activeProfile.CreateItem("ball_" + item.selectData.id, 1);
                    break;

                // Adds count_regular crowns, for example "500" gives +500, then saves and logs a
                // "Currency Gained" event. If the value does not parse, only AdsDisabled is set.
                case "crowns":
                    Profile.activeProfile.AdsDisabled = true;
                    string countRegular = "0";
                    product.Properties.TryGetValue("count_regular", out countRegular);
                    int countRegularConvert = 0;
                    if (int.TryParse(countRegular, out countRegularConvert))
                    {
                        Profile.activeProfile.CrownsCurrency += countRegularConvert;
                        Profile.activeProfile.Save();

                        AnalyticEvent analyticEvent = new AnalyticEvent("Currency Gained");
                        analyticEvent.AddString("CurrencyType", "Crowns");
                        analyticEvent.AddInt("Amount", countRegularConvert);
                        analyticEvent.AddString("ExchangedFor", "IAP");
                        analyticEvent.AddInt("Balance", Profile.activeProfile.CrownsCurrency);
                        analyticEvent.AddInt("PlayTime", (int)Bootstrap.Instance.TimeSinceBoot());
                        analyticEvent.AddInt("ov:Gained", Profile.activeProfile.CrownsEarned);
                        analyticEvent.AddInt("ov:Spent", Profile.activeProfile.CrownsSpent);
                        Global.AddCommonSegmentationParameters(analyticEvent);
                        analyticEvent.Send();
                    }
                    break;
            }

            Profile.activeProfile.Save();

            RefreshAllItemStates();
        }
    }

    /// <summary>
    /// Checks only the court, mascot and ball badges. Extras are not counted.
    /// </summary>
    public bool IsAnyAffordable()
    {
        return (courtsAffordable.activeSelf || mascotsAffordable.activeSelf || ballsAffordable.activeSelf);
    }

    /// <summary>
    /// Each category's badges are cleared and then turned on if at least one card shows the
    /// matching marker. For example, one affordable ball among five turns on ballsAffordable.
    /// </summary>
    public void UpdateNewAffordableButtons()
    {
        courtsAffordable.SetActive(false);
        courtsNew.SetActive(false);
        foreach (Item item in environmentItems)
        {
            if (item.affordable.activeSelf)
                courtsAffordable.SetActive(true);
            if (item.newIcon.activeSelf)
                courtsNew.SetActive(true);
        }

        mascotsAffordable.SetActive(false);
        mascotsNew.SetActive(false);
        foreach (Item item in mascotItems)
        {
            if (item.affordable.activeSelf)
                mascotsAffordable.SetActive(true);
            if (item.newIcon.activeSelf)
                mascotsNew.SetActive(true);
        }

        ballsAffordable.SetActive(false);
        ballsNew.SetActive(false);
        foreach (Item item in ballItems)
        {
            if (item.affordable.activeSelf)
                ballsAffordable.SetActive(true);
            if (item.newIcon.activeSelf)
                ballsNew.SetActive(true);
        }

        extrasAffordable.SetActive(false);
        extrasNew.SetActive(false);
        foreach (Item item in extrasItems)
        {
            if (item.affordable.activeSelf)
                extrasAffordable.SetActive(true);
            if (item.newIcon.activeSelf)
                extrasNew.SetActive(true);
        }
    }

    /// <summary>
    /// Destroys each card's thumbnail material and object and clears the reference. It then forces
    /// a garbage collection, both before the store rebuilds its cards and before the gameplay scene
    /// loads.
    /// </summary>
    void FreeStoreThumbnails()
    {
        foreach (Item item in environmentItems)
        {
            if (item.thumbnail != null)
            {
                Destroy(item.thumbnail.material);
                Destroy(item.thumbnail.gameObject);
            }

            item.thumbnail = null;
        }

        foreach (Item item in mascotItems)
        {
            if (item.thumbnail != null)
            {
                Destroy(item.thumbnail.material);
                Destroy(item.thumbnail.gameObject);
            }

            item.thumbnail = null;
        }

        foreach (Item item in ballItems)
        {
            if (item.thumbnail != null)
            {
                Destroy(item.thumbnail.material);
                Destroy(item.thumbnail.gameObject);
            }

            item.thumbnail = null;
        }

        foreach (Item item in extrasItems)
        {
            if (item.thumbnail != null)
            {
                Destroy(item.thumbnail.material);
                Destroy(item.thumbnail.gameObject);
            }

            item.thumbnail = null;
        }

        GC.Collect();
    }

    /// <summary>
    /// Blocks input, reuses a loaded web view or loads a new one after cross-promotion stops
    /// showing, and shows it. Input and cross-promotion come back only once the view reports
    /// closed.
    /// </summary>
    IEnumerator ShowMoreGames()
    {
        inputBlocker.SetActive(true);

        // Clean up previous webview (swipe gesture to close dialog works differently)
        if (moregames_webview != null && moregames_webview.Closed == true)
        {
            moregames_webview.Dispose();
            moregames_webview = null;
        }
        
        if (moregames_webview == null || !moregames_webview.Loaded)
        {
            yield return new WaitWhile(() => { return Singleton<CrossPromo>.Instance.IsShowing; } );
            Singleton<CrossPromo>.Instance.Pause();

            // Setup before we know how long it will take
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
            Handheld.StartActivityIndicator();

            // `??` keeps an existing view that has not finished loading instead of creating a
            // second one.
            moregames_webview = moregames_webview ?? new WebView("CrossClose");
            moregames_webview.Load(new Uri(Links.MoreGames()));
            yield return new WaitUntil(() => { return moregames_webview.Loaded; });

            Handheld.StopActivityIndicator();
        }

        if (moregames_webview != null)
        {
            moregames_webview.Show();
            yield return new WaitUntil(() => { return moregames_webview.Closed; });

            inputBlocker.SetActive(false);
            Singleton<CrossPromo>.Instance.Resume();
        }
    }

    /// <summary>
    /// Pausing sends "Session End" with offline status and seconds since start. Resuming resets
    /// Bootstrap.StartTime to the current time before sending a warm "Session Start".
    /// </summary>
    void OnApplicationPaused(bool appPaused)
    {
        if (appPaused)
        {
            AnalyticEvent analyticEvent = new AnalyticEvent("Session End");
            bool offlineSession = false;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                offlineSession = true;
            }

            analyticEvent.AddString("OfflineSession", offlineSession.ToString());
            analyticEvent.AddInt("SecondsSinceStart", (int)Bootstrap.Instance.TimeSinceBoot());

            Global.AddCommonSegmentationParameters(analyticEvent);

            analyticEvent.Send();
        }
        else
        {
            Bootstrap.Instance.StartTime = Time.time;

            AnalyticEvent analyticEvent = new AnalyticEvent("Session Start");
            analyticEvent.AddString("Coldboot", "false");
            analyticEvent.AddFloat("Boottime", Bootstrap.Instance.TimeSinceBoot());
            analyticEvent.Send();

        }
    }

    /// <summary>
    /// Offline shows a popup. Not signed in offers a sign-in prompt whose confirm button starts
    /// GPGSSignIn. Otherwise the Play Games achievements screen opens.
    /// </summary>
    public void OnAchievementsPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        if (SocialManager.instance.authenticated == false)
        {
            GenericConfirmationMenu.instance.ShowMenu(Localization.Instance.Translate("SIGN_IN"), Localization.Instance.Translate("GPGS_MUST_SIGN_IN_DESC"));
            GenericConfirmationMenu.instance.confirmationButton.onClick.AddListener(() => GPGSSignInPressed());
            return;
        }

        PlayGamesPlatform.Instance.ShowAchievementsUI(ShowAchievementsCallback);
    }

    public void ShowAchievementsCallback(UIStatus status)
    {
        Debug.Log("ShowAchievementsCallback closed");  
    }

    /// <summary>
    /// Unlike the other social buttons, being signed out here shows "feature unavailable" instead
    /// of offering sign-in, and opens the generic Social leaderboard screen.
    /// </summary>
    public void OnLeaderboardsPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        if (SocialManager.instance.authenticated == false)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("FEATURE_UNAVAILABLE"));
            return;
        }
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// Same checks as achievements, then opens the time attack board id from SocialManager.
    /// </summary>
    public void OnLeaderboardTimeAttackPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        if (SocialManager.instance.authenticated == false)
        {
            GenericConfirmationMenu.instance.ShowMenu(Localization.Instance.Translate("SIGN_IN"), Localization.Instance.Translate("GPGS_MUST_SIGN_IN_DESC"));
            GenericConfirmationMenu.instance.confirmationButton.onClick.AddListener(() => GPGSSignInPressed());
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(SocialManager.LEADERBOARD_TIME_ATTACK, ShowLeaderboardCallback);
    }

    /// <summary>
    /// Opens SocialManager's survival board after the same offline and sign-in checks.
    /// </summary>
    public void OnLeaderboardArcadePressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        if (SocialManager.instance.authenticated == false)
        {
            GenericConfirmationMenu.instance.ShowMenu(Localization.Instance.Translate("SIGN_IN"), Localization.Instance.Translate("GPGS_MUST_SIGN_IN_DESC"));
            GenericConfirmationMenu.instance.confirmationButton.onClick.AddListener(() => GPGSSignInPressed());
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(SocialManager.LEADERBOARD_SURVIVAL, ShowLeaderboardCallback);
    }

    public void OnLeaderboardSuddenDeathPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        if (SocialManager.instance.authenticated == false)
        {
            GenericConfirmationMenu.instance.ShowMenu(Localization.Instance.Translate("SIGN_IN"), Localization.Instance.Translate("GPGS_MUST_SIGN_IN_DESC"));
            GenericConfirmationMenu.instance.confirmationButton.onClick.AddListener(() => GPGSSignInPressed());
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(SocialManager.LEADERBOARD_SUDDEN_DEATH, ShowLeaderboardCallback);
    }

    public void ShowLeaderboardCallback(UIStatus status)
    {
        Debug.Log("ShowLeaderboardUI closed");
    }

    public void GPGSSignInPressed()
    {
        StartCoroutine(GPGSSignIn());
    }

    /// <summary>
    /// Shows a wait menu while Play Games authentication runs. When online, it loads cloud game
    /// data with waitingForiCloud set for the duration. It then stores whether sign-in succeeded
    /// and saves.
    /// </summary>
    IEnumerator GPGSSignIn()
    {
        GenericWaitMenuUI.instance.ShowMenu(Localization.Instance.Translate("STORE_WAIT_TXT"));

        SocialManager.instance.GPGSAuthenticate();

        yield return new WaitUntil(() => { return (SocialManager.instance.authenticating==false); });

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Profile.activeProfile.waitingForiCloud = true;
            yield return StartCoroutine(Profile.activeProfile.Android_LoadGameData());    
            Profile.activeProfile.waitingForiCloud = false;
        }    

        Profile.activeProfile.GPGSSignInAccepted = SocialManager.instance.authenticated;
        Profile.activeProfile.Save();

        GenericWaitMenuUI.instance.CloseMenu();
    }

    /// <summary>
    /// Signs out and saves GPGSSignInAccepted false with GPGSFirstPrompt true in the profile.
    /// </summary>
    public void GPGSSignOutPressed()
    {
        SocialManager.instance.GPGS_SignOut();

        Profile.activeProfile.GPGSSignInAccepted = false;
        Profile.activeProfile.GPGSFirstPrompt = true;
        Profile.activeProfile.Save();
    }

    /// <summary>
    /// Same offline and sign-in checks as achievements, then starts the profile's save game
    /// selection coroutine.
    /// </summary>
    public void SelectSaveGamePressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("UNAVAILABLE_OFFLINE"));
            return;
        }

        if (SocialManager.instance.authenticated == false)
        {
            GenericConfirmationMenu.instance.ShowMenu(Localization.Instance.Translate("SIGN_IN"), Localization.Instance.Translate("GPGS_MUST_SIGN_IN_DESC"));
            GenericConfirmationMenu.instance.confirmationButton.onClick.AddListener(() => GPGSSignInPressed());
            return;
        }

        StartCoroutine(Profile.activeProfile.Android_ShowSaveGameSelectionUI());
    }
}
