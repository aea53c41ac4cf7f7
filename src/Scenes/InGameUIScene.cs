using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The InGameUI scene, built in code: the world, the game mode chosen in the menu with its tunings, the ball dispatcher,
// the trick recognisers, and the HUD with its popups, pause menu, results and tutorial screens. Blank art; the named
// children and the references the code looks up.
public static class InGameUIScene
{
    // Children of the TRICKS popup, in GestureDefinition.popup_index order.
    static readonly string[] TRICKS = { "ALLEY OOP", "BOTTOMS UP", "CORKSCREW", "DOUBLE CLUTCH", "HEIR JORDAN", "REBOUND",
        "ROCK THE CRADLE", "SUPERMAN", "SWITCH UP", "TOMAHAWK", "WINDMILL" };

    public static void Build()
    {
        GameObject root = new GameObject("InGameUI");
        root.SetActive(false);
        Transform t = root.transform;

        SIFGameWorld world = root.AddComponent<SIFGameWorld>();
        world.game_events = root.AddComponent<GameEventManager>();
        world.instantiatedParent = Node(t, "world").transform;
        world.gameCamera = Node(t, "game_camera").AddComponent<Camera>();
        world.environmentCamera = Node(t, "environment_camera").AddComponent<Camera>();
        world.overtime_background = Node(t, "overtime_background", false);
        root.AddComponent<InGameUI>();
        root.AddComponent<InGame>();
        root.AddComponent<GestureTracker>();
        root.AddComponent<DunkGestureRecogniser>();
        root.AddComponent<MascotFactory>();
        root.AddComponent<GlobalParticles>().systems = new[] {
            Particles(t, GlobalParticleSystemType.CoinBallTrail), Particles(t, GlobalParticleSystemType.ComboTrail) };

        GameModeBase game = AddGameMode(root, SIFGameContext.instance.game_mode_user_params.game_mode);
        game.gravity = -10f;
        game.start_set_length = 3;
        game.start_ball_interval = 0.6f;
        game.start_set_interval = 2f;
        Node(t, "ball_dispatcher").AddComponent<BallDispatcher>().game_world = world;

        BuildHud(t, world);
        root.SetActive(true);
    }

    // Time Attack unless the menu chose Arcade, Sudden Death or trick practice.
    static GameModeBase AddGameMode(GameObject root, GameMode mode)
    {
        if (mode == GameMode.PHASE_TRICK_TUTORIAL)
        {
            GameModeBase trick = root.AddComponent<TrickTutorialMode>();
            trick.game_mode = mode;
            return trick;
        }
        if (mode != GameMode.PHASE_SURVIVAL_MODE && mode != GameMode.PHASE_SUDDEN_DEATH_MODE)
        {
            GameModeBase timer = root.AddComponent<TimeAttackMode>();
            timer.leaderboard_id = SocialManager.LEADERBOARD_TIME_ATTACK;
            return timer;
        }
        bool sudden_death = mode == GameMode.PHASE_SUDDEN_DEATH_MODE;
        SurvivalMode survival = root.AddComponent<SurvivalMode>();
        survival.game_mode = mode;
        survival.max_fouls = sudden_death ? 1 : 3;
        survival.game_mode_high_score = sudden_death ? ModeHighScore.SuddenDeath : ModeHighScore.Survival;
        survival.leaderboard_id = sudden_death ? SocialManager.LEADERBOARD_SUDDEN_DEATH : SocialManager.LEADERBOARD_SURVIVAL;
        return survival;
    }

    static void BuildHud(Transform parent, SIFGameWorld world)
    {
        GameObject canvas = Node(parent, "hud");
        world.hudCanvasRect = (RectTransform)canvas.transform;
        world.hudCanvasRect.sizeDelta = new Vector2(Screen.width, Screen.height) * 0.5f;
        GameHud hud = canvas.AddComponent<GameHud>();
        Transform c = canvas.transform;

        Transform r = (hud.hud_root = Node(c, "hud_root")).transform;
        hud.score_label = Label(r, "score", "0");
        hud.high_score_label = Label(r, "high_score", "0");
        hud.high_score_highlight = Pic(r, "high_score_highlight", false);
        hud.combo_string = Label(r, "combo_string", "");
        hud.mode_description = Label(r, "mode_description", "");
        hud.mascot_description = Label(r, "mascot_description", "");
        hud.mascot_countdown = Label(r, "mascot_countdown", "");
        hud.overtime_description = Label(r, "overtime_description", "").gameObject;
        hud.dunk_streak = Label(r, "dunk_streak", "");
        hud.dunk_streak_message = Label(r, "dunk_streak_message", "");
        hud.coin_doubler_text = Label(r, "coin_doubler", "x2");
        hud.overtime_crowns = Node(r, "overtime_crowns", false);
        hud.overtime_crowns_text = Label(hud.overtime_crowns.transform, "crowns", "0");
        hud.overtime_crowns_image_glow = Pic(hud.overtime_crowns.transform, "glow").GetComponent<Image>();
        hud.hud_timer = Node(r, "hud_timer").AddComponent<HudTimer>();
        hud.hud_timer.label = Label(hud.hud_timer.transform, "time", "");
        hud.fouls_root = Node(r, "fouls", false);
        for (int i = 0; i < 3; i++)
        {
            Pic(hud.fouls_root.transform, "foul");
        }
        Label(r, "btn_pause", "PAUSE");
        hud.mascot_meter = Meter(r);

        Transform pause = (hud.pause_menu = Node(c, "pause_menu", false)).transform;
        Label(pause, "paused", "PAUSED");
        Label(pause, "btn_resume", "RESUME");
        Label(pause, "btn_restart", "RESTART");
        Label(pause, "btn_quit", "QUIT");
        hud.pauseMenuMusicState = States(pause, "btn_music", "MUSIC");
        hud.pauseMenuSoundState = States(pause, "btn_sfx", "SFX");

        hud.overtime_popup = Label(c, "overtime_popup", "OVERTIME! DUNK THE CROWN BALLS", false).gameObject;
        Label(hud.overtime_popup.transform, "btn_continue", "CONTINUE");
        Pic(hud.overtime_popup.transform, "arc");

        Popups(c);
        hud.results_screen = MenuViews.BuildResultsScreen(c);
        hud.results_menu = hud.results_screen.gameObject;
        hud.tutorial_screen = MenuViews.BuildTutorialScreen(c);
    }

    // One template per PopupType, in the enum's order.
    static void Popups(Transform parent)
    {
        GameObject root = Node(parent, "popups");
        PopupManager manager = root.AddComponent<PopupManager>();
        manager.popup_root = root;
        Transform t = root.transform;
        List<GameObject> popups = manager.popups;

        popups.Add(Popup(t, "ball_lost", "BALL LOST"));
        GameObject banner = Popup(t, "banner", "");
        Pic(banner.transform, "seating");
        Pic(banner.transform, "ball");
        popups.Add(banner);
        popups.Add(Popup(t, "bb_cracked", "BACKBOARD CRACKED", "score"));
        popups.Add(Popup(t, "bb_smashed", "BACKBOARD SMASHED", "score"));
        popups.Add(Popup(t, "combo_score", "", "label", "score"));
        popups.Add(Popup(t, "combo_lost", "COMBO LOST"));
        popups.Add(Popup(t, "heading", "", "text"));
        popups.Add(Popup(t, "level_title", "", "lvltitle_text"));
        popups.Add(Popup(t, "new_high_score", "NEW HIGH SCORE!"));
        popups.Add(Popup(t, "score_popup", ""));
        GameObject tricks = Popup(t, "tricks", "");
        foreach (string trick in TRICKS)
        {
            Label(tricks.transform, trick, trick, false);
        }
        popups.Add(tricks);
        popups.Add(Popup(t, "trick_failed", "TRY AGAIN"));
    }

    // An inactive popup template: a title text with empty texts of these names below it.
    static GameObject Popup(Transform parent, string name, string title, params string[] texts)
    {
        Text popup = Label(parent, name, title, false);
        foreach (string text in texts)
        {
            Label(popup.transform, text, "");
        }
        return popup.gameObject;
    }

    static MascotMeter Meter(Transform parent)
    {
        GameObject meter = Node(parent, "mascot_meter");
        MascotMeter m = meter.AddComponent<MascotMeter>();
        Transform t = meter.transform;
        m.mascot_meter_bar = Pic(t, "bar");
        m.mascot_meter_bar_cap = Pic(t, "bar_cap");
        m.mascot_meter_bar_red = Pic(t, "bar_red", false);
        m.mascot_meter_bar_cap_red = Pic(t, "bar_cap_red", false);
        m.mascot_button = Node(t, "mascot_meter_c");
        m.mascot_button_base = Node(m.mascot_button.transform, "button_base").AddComponent<RawImage>().gameObject;
        m.mascot_button_ready = Node(m.mascot_button.transform, "button_ready").AddComponent<RawImage>().gameObject;
        m.mascot_button_glow = Pic(t, "button_glow");
        m.mascot_bar_glow = Pic(t, "bar_glow");
        m.mascot_ready_text = Label(t, "ready", "MASCOT READY").gameObject;
        m.mascot_touch_me = Label(t, "touch_me", "TOUCH ME").gameObject;
        return m;
    }

    static SpriteState States(Transform parent, string name, string text)
    {
        SpriteState states = Pic(parent, name).AddComponent<SpriteState>();
        states.states = new Sprite[2];
        Label(states.transform, "label", text);
        return states;
    }

    static GlobalParticleSystem Particles(Transform parent, GlobalParticleSystemType type)
    {
        GlobalParticleSystem system = new GlobalParticleSystem();
        system.type = type;
        system.particleSystem = Node(parent, type.ToString()).AddComponent<ParticleSystem>();
        return system;
    }

    static GameObject Node(Transform parent, string name, bool active = true)
    {
        return MenuViews.Node(parent, name, active);
    }

    static GameObject Pic(Transform parent, string name, bool active = true)
    {
        return MenuViews.Pic(parent, name, active);
    }

    static Text Label(Transform parent, string name, string text, bool active = true)
    {
        return MenuViews.Label(parent, name, text, active);
    }
}
