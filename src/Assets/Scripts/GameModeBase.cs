/*
 * Runs one session of the dunk game as a per-frame phase machine. Start wires world, HUD and
 * profile events, builds the court, backboards, triggers, ball paths, bonuses and trick curves,
 * then resets to the intro. Update clamps the frame step, advances slow motion, the mascot,
 * hangtime, camera shake and animation-driven state, and calls the method for curr_phase, whose
 * return value becomes the next phase. Physics and input events arrive through listeners and
 * change shared state: the gesture chain and its balls, the streak, the pending dunk score and
 * popup, backboard damage and tutorial progress. At game over the bonuses are tallied, totals go
 * to the profile and analytics, and PopulateResults passes them to the results screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MelriLor;
using MelriLor.Analytics;
using MelriLor.Advertising;
using MelriLor.Core;
using UnityEngine.Assertions;

/// <summary>
/// Modes customise play by overriding the virtual members, such as StandardBallBehaviour,
/// IncreaseScore, CalculateOvertime, UpdateGame, UpdateOvertime, BallDropped and GameOver.
/// Everything else runs on the shared state below. Most handlers assume Start has already cached
/// the HUD, dispatcher, dragger and input objects.
/// </summary>
public class GameModeBase : MonoBehaviour {
    /// <summary>
    /// Upper bound on the gameplay step, about 83 ms. A longer frame, such as one after a load
    /// hitch, is treated as exactly this long, so timers and the threshold checks in the phase
    /// methods advance by at most this much per frame.
    /// </summary>
    const float MAX_DELTA_TIME = 0.0833333333f;
    /// <summary>
    /// The "+{0}" formats turn an amount into popup text. For example, a hangtime tick of 7 shows
    /// as "+7".
    /// </summary>
    const string HANGTIME_STRING_FORMAT = "+{0}";
    const string BOMB_STRING_FORMAT = "+{0}";
    const string OVERTIME_STRING_FORMAT = "OVERTIME!";
    const string GESTURE_BONUS_FORMAT = "+{0}";
    /// <summary>
    /// Shown by EndStreak only when the streak being broken equals the longest streak of this game.
    /// </summary>
    const string STREAK_LOST_STRING = "LONGEST STREAK {0}";
    /// <summary>
    /// Intro timings in seconds, measured by phase_timer. The level title appears as the intro
    /// passes 0.5 s, the backboard enters at 1.65 s, and the intro ends at 2.5 s.
    /// </summary>
    const float PHASE_LEVEL_TITLE_DELAY = 0.5f;
    const float PHASE_LENGTH_INTRO = 2.5f;
    const float BACKBOARD_ENTER_DELAY = 1.65f;
    /// <summary>
    /// Countdown timings. READY shows as the phase passes 0.1 s, its text switches to DUNK at 1.2
    /// s, and play starts at 2.2 s. The step is clamped far below the 1.1 s gap, so the READY frame
    /// always comes first.
    /// </summary>
    const float PHASE_LENGTH_321 = 2.2f;
    const float PHASE_321_READY_DELAY = 0.1f;
    const float PHASE_321_DUNK_DELAY = 1.2f;
    /// <summary>
    /// How long the game-over phase waits before PostGameChecks runs and the results screen opens.
    /// </summary>
    const float PHASE_LENGTH_GAME_OVER = 3.0f;
    const float TUTORIAL_HANGTIME_REQUIRED = 1.5f;
    /// <summary>
    /// Tutorial balls spawn only once this long has passed since the last ball left the screen. It
    /// is also the delay before the next two-ball sequence after an error.
    /// </summary>
    const float TUTORIAL_BALL_SPAWN_INTERVAL = 1.0f;
    /// <summary>
    /// After a bomb explodes, the dispatcher pauses for BOMB_PAUSE_TIME. The bombed board plays its
    /// exit at 2 s and the normal board re-enters 0.5 s later. Both times are measured from
    /// time_since_last_bomb_exploded in UpdateAnimationEvents.
    /// </summary>
    const float BOMB_PAUSE_TIME = 2.0f;
    const float BOMBED_BACKBOARD_RESTORE_TIME = 0.5f;
    /// <summary>
    /// The mascot meter decays only after this many seconds without a dunk.
    /// </summary>
    const float MASCOT_DECAY_DELAY = 1.5f;
    /// <summary>
    /// Delay handed to ball_dragger.Drop when a ball hits the rim or backboard. It is multiplied by
    /// slow_scale, so during a 0.2 slow motion it becomes 0.02.
    /// </summary>
    const float BALL_DROP_TIME = 0.1f;
    /// <summary>
    /// A chain of this many gestures or more damages the backboard one step.
    /// </summary>
    const int SUPER_DUNK = 5;
    const int INITIAL_HANGTIME = 5;
    /// <summary>
    /// Seconds of crown-ball spawning in overtime, counted down in UpdateOvertime.
    /// </summary>
    const float OVERTIME_LENGTH = 10f;
    /// <summary>
    /// Distance by which a swatted bomb's explosion is offset along each axis it left the screen
    /// by.
    /// </summary>
    const float OFFSCREEN_EXPLOSION_DISTANCE = 0.3f;
    /// <summary>
    /// Points per hangtime tick before the hangtime and score multipliers. With multipliers 1 and
    /// 1.5 a tick gives (int)7.5 = 7.
    /// </summary>
    const int HANGTIME_AMOUNT = 5;
    /// <summary>
    /// The hangtime tutorial passes when the player lets go with at least 15 hangtime points.
    /// UpdateHangtime ends hangtime by itself at 25. At 5 points a tick, that is 3 and 5 ticks.
    /// </summary>
    const int MIN_TUTORIAL_HANGTIME = 15;
    const int MAX_TUTORIAL_HANGTIME = 25;
    const float MAX_OFFSCREEN_SPEED = 2f;
    /// <summary>
    /// World simulation speed used in both tutorial phases.
    /// </summary>
    const float TUTORIAL_SIMULATION_SPEED = 0.5f;
    /// <summary>
    /// Child paths under the backboard prefab that ChangeBackBoardState switches between intact and
    /// damaged.
    /// </summary>
    const string BACKBOARD_NODE_NORMAL = "backboard_mover/beam_backboard/frame/backboard";
    const string BACKBOARD_NODE_SHATTERED = "backboard_mover/beam_backboard/frame/backboard_shattered";
    const string BACKBOARD_NODE_SPLINTERED = "backboard_splintered";
    /// <summary>
    /// Crowns granted by EndGame when a timer-mode game ends without overtime.
    /// </summary>
    const int DEFAULT_CROWNS = 5;

    public GameMode game_mode = GameMode.PHASE_TIMER_MODE;
    /// <summary>
    /// Indexed by the integer value of BURST_EFFECT in FireBurstEffect, so the order must match
    /// that enum.
    /// </summary>
    static string[] BURST_EFFECT_NAMES = { "HUDScoreBurst", "ResultsScoreBurst" };
    /// <summary>
    /// One row per overtime tier, selected by the tier's integer value. Each row holds the weights
    /// for bronze, silver and gold crown balls in SpawnRandomCrownBall.
    /// </summary>
    static float[,] OVERTIME_WEIGHTINGS = { {100,10,5}, {25,90,0}, {5,25,90} };
    /// <summary>
    /// Random tilts for popups. Callers pick one with Random.Range(0, 4), which returns 0 to 3 for
    /// ints.
    /// </summary>
    static float[] COMBO_TEXT_ANGLES = { 17.1f, 8.5f, -17.1f, -8.5f };
    /// <summary>
    /// Combo trail tint, applied at 85% strength when a ball starts a chain.
    /// </summary>
    readonly Color COMBO_COLOUR = new Color(1f,0.8f,0f,1f);

    /// <summary>
    /// Points for a plain dunk. The same value is added on top of a gesture chain's bonus in
    /// AwardGestureChain.
    /// </summary>
    public int points_per_ball = 10;

    public PopupManager popup_manager;

    private ENVIRONMENT_ANIMATION_STATE environment_anim_state;

    /// <summary>
    /// Passed to the world in InitParams.
    /// </summary>
    public float gravity;

    public BallDispatcher ball_dispatcher;

    /// <summary>
    /// Taken from the player object created in Start. Drop, grab and enable calls throughout the
    /// class depend on these.
    /// </summary>
    BallDragBehaviour ball_dragger = null;
    BallInputBehaviour ball_input = null;
    /// <summary>
    /// Added to the backboard in InitEnvironment, which also initialises it with the hoop, board
    /// and bolt objects.
    /// </summary>
    HoopInputBehaviour hoop_physics = null;

    /// <summary>
    /// The court prefab instance. Its children are hidden during the mascot and overtime, and shown
    /// again afterwards.
    /// </summary>
    GameObject environment = null;
    GameObject backboard = null;
    /// <summary>
    /// Shown in place of the backboard while a bomb explosion is animating.
    /// </summary>
    GameObject bombed_backboard = null;
    /// <summary>
    /// Exists only from StartMascotIntro until DeactivateMascot destroys it. UpdateAnimationEvents
    /// checks it for null before reading animations.
    /// </summary>
    GameObject mascot_effect = null;
    GameObject widescreen_bars = null;
    GameObject overtime_particles = null;
    /// <summary>
    /// The hangtime light attached to the hoop. It is set on the first tick of a hangtime and
    /// released by EndHangtime.
    /// </summary>
    GameObject hangtime_effect = null;
    GameObject special_popup = null;
    GameObject title_popup = null;

    public ModeHighScore game_mode_high_score = ModeHighScore.HIGHSCORE_CLASSIC;
    [HideInInspector]
    public string leaderboard_id = "";

    /// <summary>
    /// Filled once by InitPaths from the ball path table. The standard list is registered with the
    /// dispatcher at start. The bomb list is registered 15 s into the main game, and SpawnBomb also
    /// draws from it.
    /// </summary>
    List<BallPath> standard_paths = new List<BallPath>();
    List<BallPath> bomb_paths = new List<BallPath>();

    public GestureTracker gesture_tracker;
    DunkGestureRecogniser gesture_recogniser;
    /// <summary>
    /// The tricks performed since the last chain was awarded or cancelled, in order. Each entry
    /// records the gesture and the ball that did it.
    /// </summary>
    private GestureChain gesture_chain = new GestureChain();
    /// <summary>
    /// Balls that have added a gesture to the current chain and have not yet been dunked. The chain
    /// is paid out when the last of them goes through the hoop.
    /// </summary>
    private List<GameObject> gesture_balls = new List<GameObject>();

    /// <summary>
    /// Tracks the full-screen bar close and open. Reaching CLOSED is where the court and the
    /// overtime background are swapped.
    /// </summary>
    WIDESCREEN_ANIMATION_STATE widescreen_state = WIDESCREEN_ANIMATION_STATE.OPEN;

    /// <summary>
    /// The first and second balls of the current tutorial sequence. CheckTutorialStep compares
    /// grabs and dunks against them to enforce order.
    /// </summary>
    GameObject tutorial_ball_1 = null;
    GameObject tutorial_ball_2 = null;
    /// <summary>
    /// Set by a plain dunk out of sequence in the ball-switch tutorial. It makes CheckTutorialStep
    /// and CheckTutorialComplete fail until IncreaseTutorialErrors clears it.
    /// </summary>
    bool standard_ball_dunked_out_of_order;
    /// <summary>
    /// Countdown before the two-ball tutorial may spawn its next ball. It is reset to
    /// TUTORIAL_BALL_SPAWN_INTERVAL after every error.
    /// </summary>
    float time_until_next_multi_ball_spawn;
    bool tutorial_trick_complete;
    [HideInInspector]
    public bool tutorial_in_play = false;
    [HideInInspector]
    public Gesture tutorial_trick = Gesture.INVALID_GESTURE;
    /// <summary>
    /// Errors in the current tutorial attempt. Three in a row end the attempt.
    /// </summary>
    int tutorial_errors;
    /// <summary>
    /// Attempts made at the current trick. A value above zero makes the HUD show the follow-up tip.
    /// It is also logged with tutorial completion.
    /// </summary>
    int tutorial_attempts;
    bool multi_balls_spawned;

    public GameHud hud;

    /// <summary>
    /// This game's count per gesture, indexed by the Gesture value. For HANGTIME it holds points
    /// earned rather than occurrences. It drives the dunk bonuses and is added to the profile by
    /// RecordGestureCounts.
    /// </summary>
    int[] total_gesture_counts = new int[(int)Gesture.NUM_GESTURES];


    /// <summary>
    /// Per-game statistics read by the bonus, achievement and analytics methods at game over.
    /// </summary>
    int broken_backboards = 0;
    int total_dunks = 0;
    int bad_balls_swatted = 0;
    int total_gesture_dunks = 0;
    int longest_chain_length = 0;
    int standard_balls_dropped = 0;
    int bombs_exploded = 0;
    public int mascots_used = 0;

    /// <summary>
    /// The current run of consecutive dunks in the main game. Any standard ball dropped unscored or
    /// any bomb explosion resets it through EndStreak.
    /// </summary>
    int curr_streak = 0;
    int longest_streak = 0;
    /// <summary>
    /// Keeps the "New Best Streak" message to once per run.
    /// </summary>
    bool best_streak_set = false;
    /// <summary>
    /// Multiplies each category's top bonus in CalculateFinalScore. InitBonuses sets it to 0 in
    /// sudden death and to between 1 and 3 by rank otherwise.
    /// </summary>
    float rank_bonus = 0f;

    public GameModeUserParams game_mode_user_params = null;

    /// <summary>
    /// Cleared when a ball spawned during the mascot is dropped unscored. It is one condition of an
    /// end-game achievement.
    /// </summary>
    bool no_mascot_drops = true;


    public float simulation_speed = 1.0f;

    /// <summary>
    /// The current time scale, written to Time.timeScale each unpaused frame. It is 1 except while
    /// UpdateSloMo is running a slow-motion curve.
    /// </summary>
    public float slow_scale = 1.0f;

    /// <summary>
    /// Starting values copied by InitParams into ball_interval and set_interval.
    /// </summary>
    public float start_ball_interval = 1.0f;
    public float start_set_interval = 1.0f;

    /// <summary>
    /// Meter gained per dunk by a ball that is not a mascot ball. At 0.07, the meter fills on the
    /// 15th dunk: 14 dunks give 0.98 and 15 give 1.05, which is clamped to 1.
    /// </summary>
    public float mascot_fill_rate = 0.07f;
    /// <summary>
    /// Meter lost per real-time second once MASCOT_DECAY_DELAY has passed without a dunk. At 0.03 a
    /// half-full meter empties in about 16.7 s.
    /// </summary>
    public float mascot_decay_rate = 0.03f;
    Mascot mascot;
    /// <summary>
    /// Cycles INACTIVE, INTRO, ACTIVE, OUTRO and back to INACTIVE. StartMascotIntro,
    /// ActivateMascot, StartMascotOutro and DeactivateMascot each set one step.
    /// </summary>
    public MASCOT_STATE mascot_state = MASCOT_STATE.INACTIVE;
    /// <summary>
    /// Score per swatted bomb. It is set through SetPointsPerBomb and reset to 0 by InitParams.
    /// </summary>
    private int points_per_bomb = 0;
    /// <summary>
    /// Seconds between crown balls in overtime, 0.3 after InitParams. The timer starts at 0, so the
    /// first ball spawns as soon as spawning begins.
    /// </summary>
    private float overtime_spawn_rate = 0f;
    private float overtime_spawn_timer = 0f;
    /// <summary>
    /// Slow-motion curve state. A slow_timer below 0 means idle; 0 or more means running for
    /// slow_duration seconds with the given ramps.
    /// </summary>
    private float slow_duration = 0f;
    private float final_slow_scale = 0f;
    private float slow_timer = 0f;
    private float ramp_in = 0f;
    private float ramp_out = 0f;
    /// <summary>
    /// Applied to every IncreaseScore amount, to hangtime ticks and to the displayed dunk total.
    /// Mode code sets it through SetScoreMultiplier.
    /// </summary>
    private float score_multiplier = 1f;
    /// <summary>
    /// Seconds since the last hangtime tick. A tick fires when this exceeds hangtime_rate, 0.2 s by
    /// default.
    /// </summary>
    private float hangtime_meter = 0f;
    public float hangtime_rate = 0.2f;
    private float hangtime_multiplier = 1f;
    /// <summary>
    /// Hangtime points in the current hang. It is zeroed when hangtime is off and when the hoop is
    /// let go.
    /// </summary>
    private int hangtime_count = 0;

    /// <summary>
    /// Each list gets a zero-value placeholder and then every bonus earned in its category. It is
    /// sorted high to low, so index 0 is the best bonus earned.
    /// </summary>
    List<Bonus> streak_bonuses = new List<Bonus>();
    List<Bonus> combo_bonuses = new List<Bonus>();
    List<Bonus> dunk_bonuses = new List<Bonus>();
    List<Bonus> gameplay_bonuses = new List<Bonus>();



    /// <summary>
    /// Written each unpaused frame from the current phase method's return value. SetupTrickTutorial
    /// also writes it directly.
    /// </summary>
    public GAME_PHASE curr_phase = GAME_PHASE.PHASE_INTRO;
    public GAME_PHASE prev_phase = GAME_PHASE.PHASE_INTRO;

    int high_score = 0;
    /// <summary>
    /// Whether the raw score beat the stored high score, fixed in GameOver for the results screen.
    /// </summary>
    bool high_score_set = false;
    int old_high_score = 0;
    /// <summary>
    /// The running score. score is the in-game total; final_score adds the rank-scaled bonuses at
    /// game over.
    /// </summary>
    public int score = 0;
    public int final_score = 0;
    /// <summary>
    /// Crowns collected this game. The results screen may double them when credited.
    /// </summary>
    int coins = 0;

    /// <summary>
    /// Indexed by the Gesture and BONUSES values. They are filled by InitGestures and InitBonuses,
    /// so both must run before any gesture or bonus lookup.
    /// </summary>
    GestureDefinition[] gesture_definitions = new GestureDefinition[(int)Gesture.NUM_GESTURES];
    Bonus[] bonus_definitions = new Bonus[(int)BONUSES.NUM_BONUSES];

    /// <summary>
    /// hoop_grabbed follows the hoop grab and let-go events. hangtime is on from a dunk made while
    /// hanging until EndHangtime.
    /// </summary>
    bool hoop_grabbed;
    bool hangtime;

    /// <summary>
    /// Cleared by any unscored standard-ball drop. BallSetComplete reads it and sets it back to
    /// true.
    /// </summary>
    public bool perfect_set;
    bool widescreen_closing;
    bool bombs_enabled;
    /// <summary>
    /// Seconds spent in the current phase, excluding paused frames. Update zeroes it on the frame
    /// the phase changes.
    /// </summary>
    float phase_timer;
    public float total_game_time;

    /// <summary>
    /// Ages of recent events. Update advances them by the clamped scaled step while unpaused, and
    /// each event handler sets its own counter back to 0. Threshold checks compare against them.
    /// </summary>
    float time_since_last_ball_spawned;
    float time_since_last_ball_dunked;
    float time_since_last_bomb_exploded;
    float time_since_last_ball_dropped;
    float time_since_last_bomb_spawned;
    float time_since_hangtime_ended;
    float time_since_last_bomb_swatted;

    /// <summary>
    /// Overtime seconds left. It only counts down once crown balls are spawning.
    /// </summary>
    public float overtime;
    /// <summary>
    /// The tier the current score qualifies for. It is recomputed on every IncreaseScore, and a
    /// tier other than NONE sends EndGame into overtime.
    /// </summary>
    OvertimeTier overtime_tier = OvertimeTier.NONE;

    /// <summary>
    /// Hangtime points at which a single bomb is injected, 25 to 49 from the dunk that started the
    /// hang. It is then raised to int.MaxValue so the bomb is not repeated.
    /// </summary>
    int max_hangtime;

    public float ball_interval_ramp;
    public float set_interval_ramp;
    public float start_set_length;
    public float set_length_ramp;
    /// <summary>
    /// Dispatcher pacing pushed every frame of UpdateGame unless a mascot is running. InitParams
    /// seeds them, and StandardBallBehaviour keeps ball_interval at 0.3 or above.
    /// </summary>
    public float ball_interval;
    public float set_interval;
    public float set_length;

    /// <summary>
    /// Damage level of the backboard. The normal and enter states are intact; the three splinter
    /// steps lead to shattered; the bombed and exit states belong to a bomb explosion.
    /// </summary>
    BACKBOARD_STATE backboard_state;

    int backboard_splinter_interval;
    int backboard_shatter_interval;

    /// <summary>
    /// Fill level of the mascot meter from 0 to 1. While a mascot runs, it shows the fraction of
    /// mascot time left.
    /// </summary>
    public float mascot_meter;
    /// <summary>
    /// Seconds left for the active mascot. Above 0 means active; IsMascotActive and UpdateGame's
    /// pacing check read it.
    /// </summary>
    float mascot_timer;
    bool mascot_used;

    /// <summary>
    /// Master gesture switch. UpdateTutorial turns it off for the first two lessons.
    /// </summary>
    bool gestures_enabled = true;

    float camera_shake_start_duration;
    float camera_shake_end_duration;
    float camera_shake_peak_duration;
    float camera_shake_max_intensity;
    /// <summary>
    /// Camera shake envelope. A timer below 0 means idle. Otherwise the timer runs through the
    /// ramp-up, peak and ramp-down times of the current shake.
    /// </summary>
    float camera_shake_timer = -1f;
    /// <summary>
    /// The camera's rest position, stored in Start. UpdateCamera writes the camera back to it (plus
    /// any shake) every frame, so other moves of the game camera do not persist.
    /// </summary>
    Vector3 cameraPosition;

    /// <summary>
    /// The popup and points pending for the dunk being processed. Later effects in the same dunk
    /// add to dunk_total_score, and SetupDunkPopup replaces the popup only with a higher-ranked
    /// type.
    /// </summary>
    POINTS_POPUP dunk_popup;
    string dunk_message;
    int dunk_score;
    bool dunk_float;
    int dunk_total_score;

    private AudioHandle ambient_audio;

    SIFGameWorld game_world;

    /// <summary>
    /// Child objects of the trick popup, filled from the first popup raised and reused afterwards.
    /// The index is the gesture definition's popup_index.
    /// </summary>
    List<GameObject> popup_objects = new List<GameObject>();

    void Awake() {
        // Runs before Start, so no trick is active until SetupTrickTutorial picks one, whatever
        // value was serialized.
        tutorial_trick = Gesture.INVALID_GESTURE;
    }

	// Use this for initialization
	public void Start () {
        // Removed again in OnDestroy. The handler logs session analytics and pauses the HUD.
        MelriLor.Core.Application.ApplicationPaused += this.OnApplicationPaused;

        LoadingScreenTrickBible.instance.Show(false);

        Bootstrap.Instance.cameraUI.gameObject.SetActive(false);
        Bootstrap.Instance.cameraUI.gameObject.SetActive(true);

        // UpdateIntro later reads level_title from these parameters to raise the title popup.
        game_mode_user_params = SIFGameContext.instance.game_mode_user_params;

        // Copied into Global first because InitEnvironment and the mascot setup build their asset
        // paths from Global.currentEnvironment and Global.currentMascot.
        Global.currentEnvironment = Profile.activeProfile.Environment;
        Global.currentMascot = Profile.activeProfile.Mascot;
        Global.currentBall = Profile.activeProfile.Ball;

        // Store the camera position for the shake effect
        cameraPosition = SIFGameWorld.instance.gameCamera.transform.position;

        // These singletons are cached before anything below uses them. The HUD setup, InitPaths,
        // InitGestures and the dunk handlers all dereference them.
        gesture_recogniser = DunkGestureRecogniser.instance;
        gesture_tracker = GestureTracker.instance;
        ball_dispatcher = BallDispatcher.instance;
        hud = GameHud.instance;

        hud.SetGameMode(this);

        hud.mascot_meter.SetCurrentMascot();

        // Uses the serialized set_length. InitParams later resets it to start_set_length, and
        // UpdateGame pushes the current value to the dispatcher every frame.
        ball_dispatcher.SetBallSetLength(set_length, set_length);

        hud.SetPhaseParameters(game_mode, GameMode.PHASE_MENU);
        // The HUD's mascot button starts the mascot sequence through StartMascotIntro.
        hud.OnMascotTriggered.AddListener(StartMascotIntro);

        hud.SetMascotMeter(0);
        hud.SetVisible(false);

        popup_manager = PopupManager.instance;

        game_world = SIFGameWorld.instance;
        // The player object supplies the drag and tap components. ResetForNewGame, EndGame and the
        // grab handlers need them to be present.
        GameObject player = game_world.InstanceObject(SIFGameWorld.PLAYER_OBJECT, Vector3.zero, Quaternion.identity);
        ball_dragger = player.GetComponent<BallDragBehaviour>();
        ball_input = player.GetComponent<BallInputBehaviour>();

        widescreen_bars = game_world.InstanceObject("WidescreenBars", Vector3.zero, Quaternion.identity);

        // Physics and input events drive scoring and gestures through these handlers. Update
        // itself only advances timers and phases.
        game_world.GetGameEvents().OnHoopGrabbed.AddListener(HoopGrabbed);
        game_world.GetGameEvents().OnHoopLetgo.AddListener(HoopLetgo);
        game_world.GetGameEvents().OnBallLeftScreen.AddListener(BallLeftScreen);
        game_world.GetGameEvents().OnBallHitScoreTrigger.AddListener(BallHitScoreTrigger);
        game_world.GetGameEvents().OnBallHitBottomsUpTrigger.AddListener(BallHitBottomsUpTrigger);
        game_world.GetGameEvents().OnBallHitRim.AddListener(BallHitRim);
        game_world.GetGameEvents().OnBallHitBackboard.AddListener(BallHitBackboard);
        game_world.GetGameEvents().OnFingerTouchedBall.AddListener(BallGrabbed);
        game_world.GetGameEvents().OnFingerLifted.AddListener(BallReleased);
        game_world.GetGameEvents().OnSetComplete.AddListener(BallSetComplete);
        game_world.GetGameEvents().OnGestureComplete.AddListener(GestureComplete);
        game_world.GetGameEvents().OnBallSpawned.AddListener(BallSpawned);
        game_world.GetGameEvents().OnGamePaused.AddListener(OnGamePaused);
        Profile.activeProfile.OnRankIncreased.AddListener(OnRankIncreased);

        // Used to track the total number of times a mode has been started.
        Profile.activeProfile.SetGameModePlayed(game_mode);
        // Counts every start. GamesPlayed is only increased in PostGameChecks, after a game
        // reaches results.
        Profile.activeProfile.GamesStarted++;

        // Init environment - court, backboards, hoop and triggers
        InitEnvironment(game_mode_user_params);

        // Create the mascot
        mascot = MascotFactory.instance.CreateMascot(Global.currentMascot);
    
        MascotManager.instance.SelectMascot("mascot_entrance_"+ Global.currentMascot);

        high_score = Profile.activeProfile.GetHighScore(game_mode_high_score);
        hud.SetHighScore(high_score);

        hud.SetGameContext(SIFGameContext.instance);
        hud.InitCallbacks();
        // Order matters. InitParams sets the pacing values. InitPaths needs ball_dispatcher to
        // register paths. InitBonuses reads the profile rank for rank_bonus. InitGestures needs
        // gesture_recogniser.
        InitParams();
        InitPaths();
        InitBonuses();
        InitGestures();

        // Kept inactive until UpdateGame switches it on, so no balls spawn during the intro,
        // countdown or tutorial dispatcher flow.
        ball_dispatcher.gameObject.SetActive(false);

        AudioManager.PlayMusic("Music_InGame");
        ambient_audio = AudioManager.PlaySound("ambience");

        // Puts the phase back to the intro with a zero score, so the first Update runs
        // UpdateIntro.
        ResetForNewGame();

        Analytics.Send(Analytics.UserInfoEvent());
    }

    private void OnDestroy()
    {
        // Only the application pause and rank subscriptions are removed here.
        MelriLor.Core.Application.ApplicationPaused -= OnApplicationPaused;
        Profile.activeProfile.OnRankIncreased.RemoveListener(OnRankIncreased);
    }

    void OnApplicationPaused(bool appPaused)
    {
        // On pause, a session-end event is sent with the connection state and elapsed time, and
        // the HUD pause menu is raised.
        if (appPaused)
        {
            // Segments Session End
            AnalyticEvent an_event = new AnalyticEvent("Session End");
            bool offlineSession = false;
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable )
            {
                offlineSession = true;
            }
            an_event.AddString("OfflineSession", offlineSession.ToString());
            an_event.AddInt("SecondsSinceStart", (int)Bootstrap.Instance.TimeSinceBoot());
            Global.AddCommonSegmentationParameters(an_event);
            an_event.Send();

            hud.SetPaused(true);
        }
        else
        {
            // On resume, the boot start time is set to now before the session-start event reads
            // Boottime.
            Bootstrap.Instance.StartTime = Time.time;

            // Segments Session Start
            AnalyticEvent an_event = new AnalyticEvent("Session Start");
            an_event.AddString("Coldboot", "false");
            an_event.AddFloat("Boottime", Bootstrap.Instance.TimeSinceBoot());
            an_event.Send();
        }
    }

	// Update is called once per frame
	void Update () {

        // Scaled by Time.timeScale, so slow motion shortens it, then capped at MAX_DELTA_TIME.
        float delta_time = Time.deltaTime;

        if (delta_time > MAX_DELTA_TIME) 
        {
            delta_time = MAX_DELTA_TIME;
        }

		// Slow motion and the mascot countdown run on unscaled time, so their own timing is not
		// stretched by the time scale that slow motion sets.
		float unscaled_time = Time.unscaledDeltaTime;

        // While paused, slow motion is frozen and Time.timeScale is left as it is. The paused time
        // counts toward TimeInMenus instead, using the raw unclamped delta.
        if (!hud.IsPaused())
        {
            UpdateSloMo( unscaled_time );

            Time.timeScale = slow_scale;
        }
        else
        {
            Profile.activeProfile.TimeInMenus += Time.deltaTime;
        }

        float cam_time = delta_time;

        // Runs even while paused so the HUD can animate its menus.
        hud.UpdateHud();

		if (!hud.IsPaused ()) {
            
			// The event ages advance before any handler or phase method reads them this frame.
			// Their crossing checks, such as "timer minus step below a threshold", rely on that.
			time_since_last_ball_spawned += cam_time;
			time_since_last_ball_dunked += cam_time;
			time_since_last_bomb_exploded += cam_time;
			time_since_last_ball_dropped += cam_time;
			time_since_last_bomb_spawned += cam_time;
			time_since_hangtime_ended += cam_time;
			time_since_last_bomb_swatted += cam_time;

			// Fixed order: the mascot meter and timer, then hangtime ticks, then camera shake,
			// then animation-driven transitions, then the phase method. A transition started by an
			// earlier step is therefore visible to the later ones in the same frame.
			UpdateMascot (unscaled_time);

			UpdateHangtime (cam_time);

			UpdateCamera (cam_time);

			UpdateAnimationEvents (cam_time);

			// Each phase method returns the phase for the next frame. Returning a different phase
			// is how transitions happen; SetupTrickTutorial is the exception and writes curr_phase
			// itself.
			switch (curr_phase) {
			case GAME_PHASE.PHASE_INTRO:
				curr_phase = UpdateIntro (cam_time);
				break;
			case GAME_PHASE.PHASE_321:
				curr_phase = Update321 (cam_time);
				break;
			case GAME_PHASE.PHASE_TUTORIAL:
				curr_phase = UpdateTutorial (cam_time);
				break;
			case GAME_PHASE.PHASE_TRICK_TUTORIAL:
				curr_phase = UpdateTrickTutorial (cam_time);
				break;
			case GAME_PHASE.PHASE_GAME:
				curr_phase = UpdateGame (cam_time);
				break;
			case GAME_PHASE.PHASE_GAME_OVER:
				curr_phase = UpdateGameOver (cam_time);
				break;
			case GAME_PHASE.PHASE_OVERTIME:
				curr_phase = UpdateOvertime (cam_time);
				break;
			case GAME_PHASE.PHASE_OVERTIME_OVER:
				curr_phase = UpdateOvertimeOver (cam_time);
				break;
			case GAME_PHASE.PHASE_RESULTS:
				curr_phase = UpdateResults (cam_time);
				break;
			}

			// A phase change zeroes phase_timer, so the new phase's method first runs with
			// phase_timer exactly 0. UpdateGameOver and UpdateOvertime rely on that to run their
			// entry work once.
			if (prev_phase != curr_phase) {
				phase_timer = 0f;
			} else {
				phase_timer += delta_time;
			}
		}
		// Recorded even while paused. A phase written during a pause, for example by
		// SetupTrickTutorial, is therefore not seen as a change, and phase_timer keeps counting.
		prev_phase = curr_phase;
	}

    /// <summary>
    /// Called by mode code to end normal play. It returns the phase to switch to: the main game
    /// again while a mascot is running, overtime if a tier was earned, and game over otherwise.
    /// </summary>
    public GAME_PHASE EndGame()
    {
        // Keep playing while the mascot is still active
        if (mascot_state != MASCOT_STATE.INACTIVE)
        {
            return GAME_PHASE.PHASE_GAME;
        }

        // The meter is emptied before either ending path, so the mascot cannot be triggered during
        // overtime or game over.
        mascot_meter = 0f;
        hud.SetMascotMeter(mascot_meter);
    
        if (overtime_tier != OvertimeTier.NONE)
        {
            return GAME_PHASE.PHASE_OVERTIME;
        }
        else
        {
            // Releases any held balls, stops the dispatcher and disables tap input before the
            // game-over phase starts.
            ball_dragger.DropBalls(10f, new Vector2(0f, -2f));
            ball_dispatcher.SetActive(false);
            ball_input.enabled = false;
            if (game_mode == GameMode.PHASE_TIMER_MODE)
            {
                IncreaseCrowns(DEFAULT_CROWNS);
            }
            return GAME_PHASE.PHASE_GAME_OVER;
        }
    }

    /// <summary>
    /// Routes a completed dunk by ball type. The standard-ball case first clears the pending popup
    /// and dunk total, so only effects from this dunk are summed.
    /// </summary>
    void BallDunked(GameObject ball, BallState ball_state)
    {
        switch (ball_state.type)
        {
            case BallType.STANDARD_BALL:
                dunk_popup = POINTS_POPUP.POINTS_POPUP_NONE;
                dunk_total_score = 0;
                StandardBallBehaviour(ball);
                break;
            case BallType.BAD_BALL:
                BadBallBehaviour(ball);
                break;
            case BallType.BRONZE_BALL:
                BronzeBallBehaviour(ball);
                break;
            case BallType.SILVER_BALL:
                SilverBallBehaviour(ball);
                break;
            case BallType.GOLD_BALL:
                GoldBallBehaviour(ball);
                break;
        }
    }

    /// <summary>
    /// Runs the whole standard dunk in order: meter, pacing floor, hangtime start, streak, trick
    /// matching, chain payout or plain-dunk points, tutorial checks, and finally the popup and
    /// score. Mode subclasses may override it.
    /// </summary>
    public virtual void StandardBallBehaviour(GameObject ball)
    {
        BallState ball_state = ball.GetComponent<BallState>();

        AudioManager.PlaySound("ball_dunk");

        Profile.activeProfile.BallsDunked++;
        time_since_last_ball_dunked = 0f;

        // Balls spawned during a mascot do not refill the meter.
        if (!ball_state.mascot_ball)
        {
            IncreaseMascotMeter(mascot_fill_rate);
        }

        // IncreaseMascotMeter does not clamp, so the cap is applied here.
        mascot_meter = Mathf.Min(mascot_meter, 1f);

        // Keeps the spawn interval at 0.3 s or more.
        ball_interval = Mathf.Max(ball_interval, 0.3f);

        total_dunks++;

        // A dunk made while hanging on the hoop starts hangtime, except in sudden death.
        // Random.Range(0, 25) gives 0 to 24, so the bomb threshold is 25 to 49 hangtime points.
        if (hoop_grabbed && game_mode != GameMode.PHASE_SUDDEN_DEATH_MODE)
        {
            hangtime = true;
            max_hangtime = 25 + Random.Range(0, 25);
        }

        // Compliment combos with a bit of bling
        if (curr_phase == GAME_PHASE.PHASE_GAME) {
            // The streak counts only in the main game phase, not in tutorials or overtime.
            curr_streak++;

            hud.SetDunkStreak(curr_streak, (curr_streak > longest_streak));

            // The message shows once per run; EndStreak clears best_streak_set.
            if (!best_streak_set && (curr_streak > longest_streak)) {
                best_streak_set = true;
                hud.ShowDunkStreakMessage("New Best Streak");
            }

            longest_streak = Mathf.Max(longest_streak, curr_streak);
        }

        // Matching runs first and may call GestureComplete, which adds this ball to gesture_balls,
        // so a trick recognised only at the dunk still makes it a gesture ball below. The returned
        // gesture is set even when GestureComplete rejected it, for example because gestures are
        // disabled.
        Gesture dunk_gesture = CheckDunkGestures(ball_state);

        // Read after matching, so it includes a gesture just added by this dunk.
        int len = gesture_chain.GetLength();
        bool award_chain = false;

        // Check whether we need to consolidate the gesture chain
        bool gesture_ball = IsGestureBall(ball);
        // A gesture ball pays nothing by itself. The chain is paid only when no gesture ball is
        // left in flight. In a two-ball chain, the first dunk gives no points or popup, and the
        // second awards the whole chain.
        if (gesture_ball)
        {
            GestureBallDunked(ball_state);

            if (gesture_balls.Count == 0)
            {
                ShakeCamera(0, 0.1f, 0f, 0.004f);

                AwardGestureChain(ball_state);

                award_chain = true;
            }
        }
        else
        {
            // A plain dunk gets a lighter shake, spark and light cone, and scores points_per_ball.
            ShakeCamera(0, 0.2f, 0f, 0.001f);

            PlayStarDunkEffect(0);

            // Animate the lights coming down for a dunk
            SIFGameWorld.instance.InstanceObject("DunkSpark", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
            GameObject lightcone = SIFGameWorld.instance.InstanceObject("LightCone", Vector3.zero, Quaternion.identity);
            AttachToHoop(lightcone);

            // Points are only given in phases declared after PHASE_TRICK_TUTORIAL in the enum.
            if (curr_phase > GAME_PHASE.PHASE_TRICK_TUTORIAL) {
                IncreaseDunkScore(points_per_ball);
                SetupDunkPopup(POINTS_POPUP.POINTS_POPUP_STANDARD, string.Empty, 0, true);
            }
        }

        // In tutorials, the dunk is judged for errors and any pending score is discarded, so
        // tutorials never change the score.
        if (RunningTutorial())
        {
            if (IsMultiBallTutorial(tutorial_trick))
            {
                // In the ball-switch lesson, a plain dunk is in order only as step 3, made with
                // the first ball after three chained gestures. Otherwise the attempt fails, and
                // IncreaseTutorialErrors clears the balls.
                if (dunk_gesture == Gesture.INVALID_GESTURE && !CheckTutorialStep(ball, Gesture.INVALID_GESTURE, len))
                {
                    // Set tutorial as failed
                    standard_ball_dunked_out_of_order = true;
                    IncreaseTutorialErrors(SIFGameWorld.instance.GetHoopCenter());
                }
            }
            else if (tutorial_trick != Gesture.INVALID_GESTURE)
            {
                // In the hangtime lesson, a dunk made without holding the hoop counts as an error.
                if (tutorial_trick == Gesture.HANGTIME)
                {
                    if (!hoop_grabbed)
                    {
                        IncreaseTutorialErrors(SIFGameWorld.instance.GetHoopCenter());
                    }
                }
                else if (!tutorial_trick_complete)
                {
                    IncreaseTutorialErrors(SIFGameWorld.instance.GetHoopCenter());
                }
            }

            // A dunk that completed the lesson still gets its popup, although the score is thrown
            // away just below.
            if (tutorial_trick_complete){
                // Force tutorial popup if this is it.
                LaunchDunkPopup();
            }

            dunk_popup = POINTS_POPUP.POINTS_POPUP_NONE;
            dunk_total_score = 0;

            score = 0;
        }
        else
        {
            // The popup reads dunk_total_score before it is added. Both scale the amount by
            // score_multiplier separately, for display and for the score.
            LaunchDunkPopup();
            IncreaseScore(dunk_total_score, 1f);
        }

    }

    /// <summary>
    /// A bomb going through the hoop ends hangtime, the streak and any chain. It releases held
    /// balls, pauses spawning, swaps in the bombed board and then clears every ball.
    /// </summary>
    public virtual void BadBallBehaviour(GameObject ball)
    {
        bombs_exploded++;

        time_since_last_bomb_exploded = 0f;

        EndHangtime();

        ball_dragger.ForceDropBalls();
    
        // The pause length matches the BOMB_PAUSE_TIME checks in UpdateAnimationEvents, which
        // bring the board back afterwards.
        ball_dispatcher.Pause( BOMB_PAUSE_TIME );

        EndStreak();

        CancelGestureChain();

        ShakeCamera(0, 0f, 0.3f, 0.01f);

        // The explosion is placed at the ball's visual attachment rather than its physics body.
        GameObject bomb_explosion = game_world.InstanceObject("BombExplosion", ball.GetComponent<BallState>().physicsAttachment.attachment.transform.position, Quaternion.identity);

        if (bomb_explosion) {
            bomb_explosion.transform.localScale = Vector3.one;
        }

        // The NORMAL state set by ResetBackboard below only swaps child nodes. The board object
        // stays hidden and the bombed one shown until UpdateAnimationEvents moves to EXIT at 2 s
        // and ENTER at 2.5 s.
        ChangeBackBoardState(BACKBOARD_STATE.BBS_BOMBED);

        PlayAnimation(environment, "Bounce_bomb", 2);
        environment_anim_state = ENVIRONMENT_ANIMATION_STATE.ANIM_BOUNCE;
        AudioManager.PlaySound("bomb_explodes");

        RemoveAllBalls();

        ResetBackboard();
    }

    /// <summary>
    /// Crown balls, mainly spawned in overtime, are worth 1, 2 and 3 crowns for bronze, silver and
    /// gold. They do not change the score, streak or chain.
    /// </summary>
    void BronzeBallBehaviour(GameObject ball)
    {
        AudioManager.PlaySound("crown_ball_dunk");
        GameObject lightcone = SIFGameWorld.instance.InstanceObject("LightCone", Vector3.zero, Quaternion.identity);
        AttachToHoop(lightcone);
        SIFGameWorld.instance.InstanceObject("crownball_dunk", SIFGameWorld.instance.GetHoopCenter(), Quaternion.Euler(new Vector3(-90f,0f,0f)));
        IncreaseCrowns(1);
    }

    void SilverBallBehaviour(GameObject ball)
    {
        AudioManager.PlaySound("crown_ball_dunk");
        GameObject lightcone = SIFGameWorld.instance.InstanceObject("LightCone", Vector3.zero, Quaternion.identity);
        AttachToHoop(lightcone);
        SIFGameWorld.instance.InstanceObject("crownball_dunk", SIFGameWorld.instance.GetHoopCenter(), Quaternion.Euler(new Vector3(-90f,0f,0f)));
        IncreaseCrowns(2);
    }

    void GoldBallBehaviour(GameObject ball)
    {        
        AudioManager.PlaySound("crown_ball_dunk");	
		GameObject lightcone = SIFGameWorld.instance.InstanceObject("LightCone", Vector3.zero, Quaternion.identity);
        AttachToHoop(lightcone);
		SIFGameWorld.instance.InstanceObject("crownball_dunk", SIFGameWorld.instance.GetHoopCenter(), Quaternion.Euler(new Vector3(-90f,0f,0f)));
		IncreaseCrowns(3);
    }

    /// <summary>
    /// Runs from BallHitBottomsUpTrigger once a ball has crossed the score trigger and then the
    /// bottoms-up trigger.
    /// </summary>
    void BallScored(Collider2D collider)
    {
        GameObject ball_object = collider.gameObject;
        BallState ball_state = ball_object.GetComponent<BallState>();
        Rigidbody2D ball_body = ball_object.GetComponent<Rigidbody2D>();

        // Each ball scores at most once. The flag also blocks later grabs in BallGrabbed.
        if (ball_state.ball_scored) {
            return;
        }

        if (ball_body == null) {
            return;
        }

        ball_state.ball_scored = true;

        // Releasing the drag stops the finger from pulling the ball back out of the net.
        if (ball_dragger.Dragging(ball_body))
        {
            ball_dragger.Drop(ball_body, 10f);
        }

        // Stop ball exit velocity
        Vector2 exitwall_vel = ball_body.velocity;
        float vel_sq = exitwall_vel.sqrMagnitude;
        exitwall_vel.x = 0f;
        ball_body.velocity = exitwall_vel;
    
        if (vel_sq < 70f) 
        {
            PlayAnimation(backboard, "net_dunk_soft", 1, 0f, true);
        }
        else
        {
            PlayAnimation(backboard, "net_dunk_hard", 1, 0f, true);
        }

        BallDunked( ball_object, ball_state);
    }

    /// <summary>
    /// Looks up the Animator anywhere under the object. Unless forceRestart is set, it does nothing
    /// when the layer is already in the named state. An object without an Animator is ignored.
    /// </summary>
    void PlayAnimation(GameObject gameObj, string animation, int layer = 0, float normalisedPos = 0f, bool forceRestart = false, bool immediateStateChange = false)
    {
        Animator anim = gameObj.GetComponentInChildren< Animator >();
        if (anim)
        {
            bool callAnimation = true;

            if (!forceRestart)
            {
                if (anim.GetCurrentAnimatorStateInfo(layer).IsName(animation))
                {
                    callAnimation = false;
                }
            }

            if (callAnimation)
            {
                anim.Play(animation, layer, normalisedPos);
                if (immediateStateChange)
                {
                    // Two Animator updates make the current state info report the new state at
                    // once. UpdateAnimationEvents treats a state-name mismatch as finished, so
                    // without this the mascot intro or exit, or the backboard explosion, would be
                    // judged done on the next frame.
                    anim.Update(Time.deltaTime);
                    anim.Update(Time.deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Checks only the Animator on the object itself, not its children. It returns true while the
    /// layer is in the named state and before the first loop completes (normalizedTime below 1). A
    /// missing Animator or another state gives false.
    /// </summary>
    bool IsAnimationPlaying(GameObject gameObj, string animation, int layer = 0)
    {
        Animator anim = gameObj.GetComponent< Animator >();
        if (anim)
        {
            AnimatorStateInfo animState = anim.GetCurrentAnimatorStateInfo(layer);
            if (animState.IsName(animation))
            {
                if (animState.normalizedTime >= 1f)
                {
                    return false;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Crowns are kept per game in coins. The profile is credited in PostGameChecks and
    /// PopulateResults.
    /// </summary>
    void IncreaseCrowns(int crowns)
    {
        coins += crowns;
        hud.SetCrowns(coins);
    }

    /// <summary>
    /// Unbounded; StandardBallBehaviour clamps the result to 1.
    /// </summary>
    void IncreaseMascotMeter (float amount)
    {
         mascot_meter += amount;
    }

    /// <summary>
    /// Gives at most one trick per dunk. A recognised path shape comes first, then the air_gordon
    /// flag, then the superman flag. Each found trick is passed to GestureComplete.
    /// </summary>
    Gesture CheckDunkGestures(BallState ball_state)
    {
        var curve = ball_state.GetPathHistory();

        // The recogniser is only consulted with more than three path samples.
        if (curve.Count > 3)
        {
            // Returns the registered gesture's index, or -1 when no curve matches.
            int matched_gesture = gesture_recogniser.MatchGestures(curve);
            
            if (matched_gesture != -1)
            {
                Gesture gesture = (Gesture)matched_gesture;
    
                GestureComplete(ball_state.gameObject, gesture);

                return gesture;
            }
        }

        if (ball_state.air_gordon)
        {
            GestureComplete(ball_state.gameObject, Gesture.AIR_GORDON);
            return Gesture.AIR_GORDON;
        }

        if (ball_state.superman)
        {
            GestureComplete(ball_state.gameObject, Gesture.SUPERMAN);
            return Gesture.SUPERMAN;
        }

        return Gesture.INVALID_GESTURE;
    }

    void GestureBallDunked(BallState ball_state)
    {
        if (gesture_balls.Contains(ball_state.gameObject)) {
            gesture_balls.Remove(ball_state.gameObject);
        }
    }

    /// <summary>
    /// Adds a trick to the chain. Rejected are gestures that are disabled or not allowed in the
    /// current lesson, balls that are not standard, and the same gesture as the chain's last entry.
    /// </summary>
    public void GestureComplete(GameObject ball, Gesture gesture)
    {
        if (!IsGestureEnabled(gesture)) {
            return;
        }

        BallState ball_state = ball.GetComponent<BallState>();
        if (ball_state.type != BallType.STANDARD_BALL) {
            return;
        }

        // Only an immediate repeat is refused. REBOUND, WINDMILL, REBOUND is accepted, but
        // REBOUND, REBOUND keeps only the first.
        if (gesture_chain.GetLength() > 0 &&
            gesture_chain.GetLastGesture().gesture == gesture) {
            return;
        }

        // A wrong tutorial step is still added to the chain, but it gets no sound, popup or
        // effects, and the error popup is raised instead.
        bool tutorial_error = false;
        if (RunningTutorial() &&
            !CheckTutorialStep(ball, gesture, gesture_chain.GetLength())) {

            IncreaseTutorialErrors(SIFGameWorld.instance.GetHoopCenter());
            tutorial_error = true;
        }

        gesture_chain.GestureComplete(gesture, ball);

        // Marks the ball as owing a dunk. The chain is paid only when every marked ball has been
        // dunked.
        if (!gesture_balls.Contains(ball)) {

            gesture_balls.Add(ball);
        }

        if (!tutorial_error) {
            AudioManager.PlaySound("trick_grab_trigger");
            RaiseGesturePopup(gesture_definitions[(int)gesture], ball.transform.position);
            hud.UpdateGestureChain(gesture_chain);

            CreateGestureEffects(ball, gesture);
        }
    }

    /// <summary>
    /// The first trick of a chain gives its ball the combo particle trail and lengthens and tints
    /// the existing ball trail. Each gesture then spawns its own effect at the hoop or at the ball.
    /// </summary>
    void CreateGestureEffects(GameObject ball, Gesture gesture)
    {
        if (gesture_chain.GetLength() == 1) {
            AddParticleTrail(ball, GlobalParticleSystemType.ComboTrail);

            TrailComponent trail = ball.GetComponent<BallState>().physicsAttachment.attachment.GetComponentInChildren<TrailComponent>();
            if (trail) {
                trail.length += 7;
                trail.SetColor(COMBO_COLOUR * 0.85f);
            }
        }

        switch (gesture)
        {
            case Gesture.WINDMILL:
                SIFGameWorld.instance.InstanceObject("TrickWindmill", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
                AttachToHoop(SIFGameWorld.instance.InstanceObject("TrickWindmillLightcone", Vector3.zero, Quaternion.identity));
                break;
            case Gesture.REBOUND:
                SIFGameWorld.instance.InstanceObject("TrickRebound", ball.GetComponentInChildren<PhysicsAttachment>().attachment.transform.position, Quaternion.identity);
                break;
            case Gesture.DOUBLE_WINDMILL:
                SIFGameWorld.instance.InstanceObject("TrickCorkScrew", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
                AttachToHoop(SIFGameWorld.instance.InstanceObject("TrickCorkscrewLightcone", Vector3.zero, Quaternion.identity));
                break;
            case Gesture.AIR_GORDON:
                SIFGameWorld.instance.InstanceObject("TrickHeirGordon", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
                AttachToHoop(SIFGameWorld.instance.InstanceObject("TrickHeirGordonLightcone", Vector3.zero, Quaternion.identity));
                break;
            case Gesture.ALLEYOOP:
                SIFGameWorld.instance.InstanceObject("TrickAlleyoop", ball.GetComponentInChildren<PhysicsAttachment>().attachment.transform.position, Quaternion.identity);
                break;
            case Gesture.SUPERMAN:
                SIFGameWorld.instance.InstanceObject("TrickSuperman", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
                break;
            case Gesture.TOMAHAWK:
                SIFGameWorld.instance.InstanceObject("TrickTomahawk", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
                AttachToHoop(SIFGameWorld.instance.InstanceObject("TrickTomahawkLightcone", Vector3.zero, Quaternion.identity));
                break;
            case Gesture.BOTTOMS_UP:
                SIFGameWorld.instance.InstanceObject("TrickBottomsUp", SIFGameWorld.instance.GetHoopCenter(), SIFGameWorld.instance.gameCamera.transform.rotation);
                AudioManager.PlaySound("bottoms_up");
                break;
            case Gesture.ROCK_THE_CRADLE:
                AttachToHoop(SIFGameWorld.instance.InstanceObject("TrickRockTheCradle", Vector3.zero, SIFGameWorld.instance.gameCamera.transform.rotation));
                break;
            case Gesture.DOUBLE_CLUTCH:
                SIFGameWorld.instance.InstanceObject("TrickDoubleClutch", SIFGameWorld.instance.GetHoopCenter(), Quaternion.identity);
                break;
            // The spark follows the ball through the added positioning component, which is pointed
            // at the ball's visual attachment.
            case Gesture.BALL_SWITCH:
            {
                GameObject gesture_effect = SIFGameWorld.instance.InstanceObject("ComboBallSpark", ball.GetComponentInChildren<PhysicsAttachment>().attachment.transform.position, Quaternion.identity);
                if (gesture_effect != null)
                {
                    PositioningComponent positioning = gesture_effect.AddComponent<PositioningComponent>();
                    positioning.attachedTo = ball.GetComponentInChildren<PhysicsAttachment>().attachment;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Outside tutorials every gesture passes while the master switch is on. Inside, only the
    /// current lesson's trick passes, except the ball-switch lesson, which needs BOTTOMS_UP and
    /// WINDMILL as well.
    /// </summary>
    bool IsGestureEnabled(Gesture gesture)
    {
        if (!gestures_enabled)
        {
            return false;
        }
        if (!RunningTutorial())
        {
            return true;
        }

        switch (tutorial_trick) {
            case Gesture.BALL_SWITCH:
                return (gesture == Gesture.BALL_SWITCH || gesture == Gesture.BOTTOMS_UP || gesture == Gesture.WINDMILL);
            default:
                return (gesture == tutorial_trick);
        }
    }

    /// <summary>
    /// Both tutorial phases count, so checks that use this also apply during the windmill lesson
    /// that UpdateTutorial runs.
    /// </summary>
    bool RunningTutorial()
    {
        return curr_phase == GAME_PHASE.PHASE_TUTORIAL || curr_phase == GAME_PHASE.PHASE_TRICK_TUTORIAL;
    }

    /// <summary>
    /// The ball-switch lesson needs exactly three gestures, in the order BOTTOMS_UP, BALL_SWITCH,
    /// WINDMILL, with no plain dunk out of order. Any other lesson passes once the chain holds its
    /// trick at least once.
    /// </summary>
    bool CheckTutorialComplete(GestureChain chain)
    {
        if (tutorial_trick == Gesture.BALL_SWITCH)
        {
            if (chain.GetLength() != 3)
            {
                return false;
            }

            if (standard_ball_dunked_out_of_order)
            {
                return false;
            }

            for (int i = 0; i < 3; ++i)
            {
                Gesture gesture = chain[i].gesture;
                if (i == 0 && gesture != Gesture.BOTTOMS_UP)
                {
                    return false;
                }
                if (i == 1 && gesture != Gesture.BALL_SWITCH)
                {
                    return false;
                }
                if (i == 2 && gesture != Gesture.WINDMILL)
                {
                    return false;
                }
            }

            return true;
        }

        return chain.GetGestureCount(tutorial_trick) > 0;
    }

    /// <summary>
    /// Decides whether a gesture, or a plain dunk passed as INVALID_GESTURE, is correct at the
    /// given chain position. Single-trick lessons accept only their trick. With no lesson trick
    /// set, the default case accepts anything.
    /// </summary>
    bool CheckTutorialStep(GameObject ball, Gesture gesture, int step)
    {
        switch (tutorial_trick)
        {
            case Gesture.WINDMILL:
            case Gesture.HANGTIME:
            case Gesture.REBOUND:
            case Gesture.DOUBLE_WINDMILL:
            case Gesture.AIR_GORDON:
            case Gesture.ALLEYOOP:
            case Gesture.SUPERMAN:
            case Gesture.TOMAHAWK:
            case Gesture.BOTTOMS_UP:
            case Gesture.ROCK_THE_CRADLE:
            case Gesture.DOUBLE_CLUTCH:
                return gesture == tutorial_trick;
            case Gesture.BALL_SWITCH:
            {
                if (standard_ball_dunked_out_of_order)
                {
                    return false;
                }

                // Required sequence: step 0 BOTTOMS_UP with ball 1, step 1 BALL_SWITCH with ball
                // 2, step 2 WINDMILL with ball 2, step 3 a plain dunk with ball 1.
                if (gesture == Gesture.BOTTOMS_UP)
                {
                    return step == 0 && ball == tutorial_ball_1;
                }
                if (gesture == Gesture.BALL_SWITCH)
                {
                    return step == 1 && ball == tutorial_ball_2;
                }
                if (gesture == Gesture.WINDMILL)
                {
                    return step == 2 && ball == tutorial_ball_2;
                }
                if (gesture == Gesture.INVALID_GESTURE)
                {
                    return step == 3 && ball == tutorial_ball_1;
                }

                return false;
            }
            default:
                return true;
        }
    }

    /// <summary>
    /// Shows a tilted "failed" popup at the given world point and counts the error. In the
    /// ball-switch lesson it also restarts the sequence: all balls are cleared and the next ball
    /// waits TUTORIAL_BALL_SPAWN_INTERVAL.
    /// </summary>
    void IncreaseTutorialErrors(Vector3 popup_position)
    {
        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_TRICK_FAILED, 1f, true);

        Vector3 pos = SIFGameWorld.instance.WorldToUICoordinates(popup_position);
        float angle = COMBO_TEXT_ANGLES[Random.Range(0, 4)];

        go_popup.transform.localScale = Vector3.one;
        go_popup.transform.position = pos;
        go_popup.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));


        PopupManager.instance.PulsePopup(go_popup, 1.0f, 1.2f, 0.8f, 0f, 0.1f);
        PopupManager.instance.FadeOutPopup(go_popup, 0.15f, 0.85f);

        AudioManager.PlaySound("life_lost");

        tutorial_errors++;
        if (tutorial_trick == Gesture.BALL_SWITCH)
        {
            time_until_next_multi_ball_spawn = TUTORIAL_BALL_SPAWN_INTERVAL;
            standard_ball_dunked_out_of_order = false;
            RemoveAllBalls();
        }
    }

    /// <summary>
    /// Destroying every ball breaks any chain in progress, so the chain is cancelled here as well.
    /// </summary>
    public void RemoveAllBalls()
    {
        SIFGameWorld.instance.DestroyAllBalls();
        CancelGestureChain();
    }

    /// <summary>
    /// Clears the owed balls, the chain and its HUD display together, so they cannot disagree.
    /// </summary>
    public void CancelGestureChain()
    {
        gesture_balls.Clear();
        gesture_chain.Reset();
        hud.CancelGestures();
    }

    /// <summary>
    /// Pays out the chain when its last ball is dunked. It adds the bonus to the dunk total,
    /// records stats, achievements and first-ever analytics, checks tutorial completion, bounces
    /// the court and damages the backboard for long chains, then empties the chain.
    /// </summary>
    void AwardGestureChain(BallState ball_state)
    {
        AudioManager.PlaySound("ball_dunk");

        hud.FinaliseGestures();

        int length = gesture_chain.GetLength();
        if (length > 0)
        {
            total_gesture_dunks++;

            int multiplier = 1;
            // Example: tricks worth 10 and 18 on two different balls give (10 + 18) × 2 = 56. With
            // points_per_ball at 10, gesture_bonus is 66 before the dunk multiplier.
            int chain_score = CalculateGestureChainBonus( gesture_chain, out multiplier );
            int gesture_bonus = chain_score + points_per_ball;


            IncreaseDunkScore( gesture_bonus );

            // A single trick gets the small combo popup; two or more get the large one, labelled
            // for example "3X COMBO".
            POINTS_POPUP popup_type = (length == 1) ? POINTS_POPUP.POINTS_POPUP_COMBO : POINTS_POPUP.POINTS_POPUP_COMBO_LARGE;
            SetupDunkPopup(popup_type, string.Empty + length + "X COMBO", gesture_bonus, true);
            Profile.activeProfile.ComboFinished(length, gesture_bonus);
            gesture_tracker.GestureChainComplete(gesture_chain);
        }

        if (length > longest_chain_length)
        {
            longest_chain_length = length;
        }
        // Check the amount of achievements
        if (length>=10)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_17);
        }

        // A progress event fires the first time a gesture is ever used: the profile and this
        // game's counts must both be zero and the chain must contain it. The per-game count is
        // updated right after, so it fires once per gesture.
        for (int i = 0; i < (int)Gesture.NUM_GESTURES; ++i)
        {
            int count = gesture_chain.GetGestureCount((Gesture)i);

            if (Profile.activeProfile.GetGestureCounts((Gesture)i) == 0 &&
                total_gesture_counts[i] == 0 &&
                count > 0)
            {
                AnalyticEvent an_event = new AnalyticEvent("Progress");
                an_event.AddString("ProgressionType", "Trick");
                an_event.AddString("ProgressionSubType", ((Gesture)i).ToString());
                an_event.AddInt("ProgressAchieved", 2);
                Global.AddCommonSegmentationParameters(an_event);
                an_event.Send();
            }

            total_gesture_counts[i] += count;
        }

        // Marks the lesson complete when the chain meets CheckTutorialComplete. Completion is also
        // logged here.
        if (RunningTutorial())
        {
            tutorial_trick_complete = CheckTutorialComplete(gesture_chain);

            LogTutorialComplete(tutorial_trick);
        }

        int num_rebounds = gesture_chain.GetGestureCount(Gesture.REBOUND);
        if (num_rebounds >= 5)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_20);
        }

        // Length 1 gives a small bounce and length 2 a large one. Lengths 3 and 4 add nothing
        // here. Five or more advance the board one damage step. A board in the bombed or exit
        // state is not damaged.
        if (length == 1)
        {
            PlayAnimation(environment, "Bounce_small");
            environment_anim_state = ENVIRONMENT_ANIMATION_STATE.ANIM_BOUNCE;
        }
        else if (length == 2)
        {
            PlayAnimation(environment, "Bounce_large");
            environment_anim_state = ENVIRONMENT_ANIMATION_STATE.ANIM_BOUNCE;
        }
        else if (length >= SUPER_DUNK)
        {
            PlayAnimation(environment, "Bounce_large");

            // Starting from intact, chains of five or more give splinter 1, 2 and 3, and the
            // fourth shatters the board. UpdateAnimationEvents restores it after the explosion
            // animation.
            if (backboard_state == BACKBOARD_STATE.BBS_NORMAL || backboard_state == BACKBOARD_STATE.BBS_ENTER)
            {
                SplinterBackboard(BACKBOARD_STATE.BBS_SPLINTERED_1);
            }
            else if (backboard_state == BACKBOARD_STATE.BBS_SPLINTERED_1)
            {
                SplinterBackboard(BACKBOARD_STATE.BBS_SPLINTERED_2);
            }
            else if (backboard_state == BACKBOARD_STATE.BBS_SPLINTERED_2)
            {
                SplinterBackboard(BACKBOARD_STATE.BBS_SPLINTERED_3);
            }
            else if (backboard_state == BACKBOARD_STATE.BBS_SPLINTERED_3)
            {
                ShatterBackboard();
            }
        }

        // Reset last, after every count above has read the chain.
        gesture_chain.Reset();
    }

    /// <summary>
    /// Sums the points of each trick in the chain and multiplies by the number of different balls
    /// that took part, returned through multiplier. Three tricks on one ball keep their plain sum;
    /// the same tricks spread over two balls double it.
    /// </summary>
    int CalculateGestureChainBonus(GestureChain gesture_chain, out int multiplier)
    {
        int length = gesture_chain.GetLength();

        Dictionary<Gesture, int> gestures = new Dictionary<Gesture, int>();
        Dictionary<GameObject, int> balls = new Dictionary<GameObject, int>();

        int current_chain_score = 0;
        for (int i = 0; i < length; ++i)
        {
            Gesture gesture = gesture_chain[i].gesture;
            if (!gestures.ContainsKey(gesture))
            {
                gestures[gesture] = 1;
            }
            else {
                gestures[gesture] = gestures[gesture] + 1;
            }

            GameObject ball = gesture_chain[i].gesture_ball;
            if (!balls.ContainsKey(ball))
            {
                balls[ball] = 1;
            }
            else {
                balls[ball] = balls[ball] + 1;
            }

            current_chain_score += gesture_definitions[(int)gesture].amount;
        }
        multiplier = balls.Count;
        float curr_dunk_f = ((float)current_chain_score) * multiplier;
        return Mathf.RoundToInt(curr_dunk_f);
    }

    /// <summary>
    /// Adds to the pending dunk total after the context's dunk multiplier, truncating. For example,
    /// 66 at 1.25 gives (int)82.5 = 82.
    /// </summary>
    public void IncreaseDunkScore(int score)
    {
        dunk_total_score += (int)(score * SIFGameContext.instance.GetDunkScoreMultiplier());
    }

    /// <summary>
    /// Keeps only the highest-ranked popup type for this dunk, by enum value. An equal or lower
    /// request is ignored, so a shatter popup is not replaced by a combo popup set later in the
    /// same dunk.
    /// </summary>
    public void SetupDunkPopup(POINTS_POPUP popup_type, string message, int score, bool float_to_score)
    {
        // Only setup if we're not overriding a higher popup.
        if (popup_type <= dunk_popup)
        {
            return;
        }

        dunk_popup = popup_type;
        dunk_message = message;
        dunk_score = score;
        dunk_float = float_to_score;
    }

    private void LogTutorialComplete(Gesture gesture)
    {
        AnalyticEvent an_event = new AnalyticEvent("Tutorial_Complete");
        an_event.AddString("Gesture", gesture.ToString());
        an_event.AddInt("Attempts", tutorial_attempts);
        an_event.Send();
    }

    /// <summary>
    /// The three splinter steps count as splintered. Shattered is its own state.
    /// </summary>
    bool IsSplintered(){
        return backboard_state == BACKBOARD_STATE.BBS_SPLINTERED_1 ||
               backboard_state == BACKBOARD_STATE.BBS_SPLINTERED_2 ||
               backboard_state == BACKBOARD_STATE.BBS_SPLINTERED_3;
    }

    bool IsShattered(){
        return backboard_state == BACKBOARD_STATE.BBS_SHATTERED;
    }

    /// <summary>
    /// Each splinter step adds 50 to the dunk total and asks for the cracked popup. Splinters are
    /// spawned at the damaged board's node.
    /// </summary>
    void SplinterBackboard(BACKBOARD_STATE splinter_level)
    {
        GameObject splinter_location = backboard.FindChild("backboard_shattered");
        SIFGameWorld.instance.InstanceObject("backboard_splinters", splinter_location.transform.position, Quaternion.Euler(new Vector3(0f,-90f,0f)));

        ChangeBackBoardState(splinter_level);

        IncreaseDunkScore(50);
        SetupDunkPopup(POINTS_POPUP.POINTS_POPUP_CRACKED, string.Empty, 0, true);

        AudioManager.PlaySound("crack");
    }

    /// <summary>
    /// Adds 250 to the dunk total and counts the smash for this game and for the profile. It starts
    /// 1.2 s of slow motion at 0.2 speed and brings in the letterbox bars, which ResetBackboard
    /// later removes.
    /// </summary>
    void ShatterBackboard()
    {
        GameObject splinter_location = backboard.FindChild("backboard_shattered");
        SIFGameWorld.instance.InstanceObject("backboard_splinters", splinter_location.transform.position, Quaternion.Euler(new Vector3(0f,-90f,0f)));

        ChangeBackBoardState(BACKBOARD_STATE.BBS_SHATTERED);

        broken_backboards++;
        IncreaseDunkScore(250);
        SetupDunkPopup(POINTS_POPUP.POINTS_POPUP_SHATTERED, string.Empty, 0, true);


        StartSlowMotion(1.2f, 0.2f, 0.3f, 0.1f);

        PlayAnimation(widescreen_bars, "straight_enter");

        Profile.activeProfile.BackboardsSmashed++;

        AudioManager.PlaySound("shatter");
    }

    /// <summary>
    /// Switches the board's visible state. Setting the current state again does nothing. Intact
    /// states show the normal child node, and splinter and shatter states show the damaged one.
    /// Bombed hides the whole board behind the bombed board, and enter brings the board back.
    /// </summary>
    void ChangeBackBoardState(BACKBOARD_STATE state)
    {
        if (backboard_state == state) return;

        BACKBOARD_STATE old_state = backboard_state;

        backboard_state = state;

        List<string> deactivate_nodes = new List<string>();
        List<string> activate_nodes = new List<string>();

        switch (backboard_state)
        {
        
            case BACKBOARD_STATE.BBS_NORMAL:
                deactivate_nodes.Add(BACKBOARD_NODE_SHATTERED);
                activate_nodes.Add(BACKBOARD_NODE_NORMAL);
                break;

            case BACKBOARD_STATE.BBS_ENTER:
                backboard.SetActive(true);
                bombed_backboard.SetActive(false);
                PlayAnimation(backboard, "backboard_enter");
                activate_nodes.Add(BACKBOARD_NODE_NORMAL);
                deactivate_nodes.Add(BACKBOARD_NODE_SHATTERED);
                break;

            case BACKBOARD_STATE.BBS_BOMBED:
                backboard.SetActive(false);
                bombed_backboard.SetActive(true);
                PlayAnimation(bombed_backboard, "bombed");
                break;

            case BACKBOARD_STATE.BBS_EXIT:
                if (bombed_backboard.activeSelf)
                {
                    PlayAnimation(bombed_backboard, "exit");
                }
                break;

            case BACKBOARD_STATE.BBS_SPLINTERED_1:
                deactivate_nodes.Add(BACKBOARD_NODE_NORMAL);
                activate_nodes.Add(BACKBOARD_NODE_SHATTERED);
                PlayAnimation(backboard, "backboard_splinter1", 2, 0f, true );
                break;

            case BACKBOARD_STATE.BBS_SPLINTERED_2:
                deactivate_nodes.Add(BACKBOARD_NODE_NORMAL);
                activate_nodes.Add(BACKBOARD_NODE_SHATTERED);
                PlayAnimation(backboard, "backboard_splinter2", 2, 0f, true );
                break;

            case BACKBOARD_STATE.BBS_SPLINTERED_3:

                deactivate_nodes.Add(BACKBOARD_NODE_NORMAL);
                activate_nodes.Add(BACKBOARD_NODE_SHATTERED);

                PlayAnimation(backboard, "backboard_splinter3", 2, 0f, true );
                break;

            case BACKBOARD_STATE.BBS_SHATTERED:

                PlayAnimation(backboard, "backboard_explode", 2, 0f, true, true );

                deactivate_nodes.Add(BACKBOARD_NODE_NORMAL);
                activate_nodes.Add(BACKBOARD_NODE_SHATTERED);

                break;

            default:
                break;
        }

        // Nodes are switched off before others are switched on. A path missing from the prefab is
        // skipped without error.
        foreach (string node in deactivate_nodes)
        {
            Transform c = backboard.transform.Find(node);          
            if (c != null){
                c.gameObject.SetActive(false);
            }
        }

        foreach (string node in activate_nodes)
        {
            Transform c = backboard.transform.Find(node);

            if (c != null){
                c.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Ignored while a slow motion is running, so the first request wins. The curve starts at scale
    /// 1 and UpdateSloMo shapes it from there.
    /// </summary>
    public void StartSlowMotion(float duration, float scale, float slow_ramp_in = 0.3f, float slow_ramp_out = 0.1f)
    {
        if (slow_timer < 0f)
        {
            slow_duration = duration;
            final_slow_scale = scale;
            slow_timer = 0f;
            slow_scale = 1f;

            ramp_in = slow_ramp_in;
            ramp_out = slow_ramp_out;
        }
    }

    /// <summary>
    /// Returns to normal speed at once and arms StartSlowMotion again.
    /// </summary>
    public void StopSlowMotion()
    {
        slow_duration = 0f;
        final_slow_scale = 1f;
        slow_timer = -1f;
        slow_scale = 1f;
    }

    /// <summary>
    /// A new shake is taken only when none is running or one was started this frame and not yet
    /// advanced. A running shake is never extended or strengthened.
    /// </summary>
    public void ShakeCamera(float start_duration, float peak_duration, float end_duration, float intensity)
    {
        if (camera_shake_timer <= 0f)
        {
            camera_shake_start_duration = start_duration;
            camera_shake_peak_duration = peak_duration;
            camera_shake_end_duration = end_duration;
            camera_shake_max_intensity = intensity;

            camera_shake_timer = 0f;
        }
    }

    /// <summary>
    /// Sets the timer to -1 so UpdateCamera puts the camera back at rest on the next frame.
    /// </summary>
    void StopCameraShake()
    {
        camera_shake_start_duration = 0f;
        camera_shake_peak_duration = 0f;
        camera_shake_end_duration = 0f;
        camera_shake_max_intensity = 0f;

        camera_shake_timer = -1f;
    }

    void PlayStarDunkEffect(int level)
    {
        SIFGameWorld.instance.InstanceObject("multiplier_dunk_particles", SIFGameWorld.instance.GetHoopCenter(), Quaternion.Euler(new Vector3(-90f,0f,0f)));
    }

    bool IsGestureBall(GameObject ball)
    {
        return gesture_balls.Contains(ball);
    }

    bool IsMultiBallTutorial(Gesture gesture)
    {
        return (gesture == Gesture.BALL_SWITCH);
    }

    /// <summary>
    /// Adds an amount after score_multiplier, truncating. For example, 15 at 1.5 adds 22. Nothing
    /// is added in the trick tutorial. It also raises the high-score popup and tier messages, and
    /// forwards the amount and delay to the HUD.
    /// </summary>
    public virtual void IncreaseScore(int amount, float delay) {

        if (curr_phase == GAME_PHASE.PHASE_TRICK_TUTORIAL) {
            return;
        }

        float float_score = amount * score_multiplier;


        // High score checking
        if (score <= high_score && (score + float_score) > high_score && high_score > 0) {
            RaiseHighScorePopup();
            FireBurstEffect(BURST_EFFECT.BURST_EFFECT_HUD, new Vector2(-SIFGameWorld.instance.hudCanvasRect.sizeDelta.x * 0.8f, SIFGameWorld.instance.hudCanvasRect.sizeDelta.y * 0.75f));
        }

        score += (int)float_score;

        // The tier is recomputed from the new total after every gain. The HUD message appears only
        // on the gain that changes it.
        OvertimeTier tier = CalculateOvertime(score);
    
        if (tier != overtime_tier) 
        {
            hud.ShowOvertimeMessage(tier, delay);
        }

        overtime_tier = tier;

        hud.IncreaseScore( (int)float_score, delay );
    }

    /// <summary>
    /// Raises the new-high-score popup at zero scale, then grows it past full size, settles it to 1
    /// and later shrinks it away.
    /// </summary>
    GameObject RaiseHighScorePopup()
    {
        float fade_time = 2f;

        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_NEWHIGHSCORE, fade_time, false);

        go_popup.SetActive(true);
        go_popup.transform.localScale = Vector3.zero;
    
        UIScaleFunctor scale_up = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(go_popup, 0.1f, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_up.final_scale = (Vector3.one * 1.2f);
    
        UIScaleFunctor scale_mid = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(go_popup,0.05f, 0.1f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_mid.final_scale = Vector3.one;
    
        UIScaleFunctor scale_down = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(go_popup,0.1f, 1f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_down.final_scale = Vector3.zero;

        return go_popup;
    }

    public void FireBurstEffect(BURST_EFFECT effect, Vector2 position)
    {
        SIFGameWorld.instance.InstanceObject( BURST_EFFECT_NAMES[ (int)effect ], new Vector3( position.x, position.y, 0f ), Quaternion.identity );
    }

    // HANGTIME OVERTIME AND POWER METERS

    int CalculateFinalScore()
    {
        // Base score is already calculated in IncreaseScore

        int bonus_score = score;

        // Final score is the running score plus, for each of the four categories, its top bonus
        // times rank_bonus, truncated each time. Example: longest streak 12, top combo bonus 30,
        // others 0, at rank_bonus 1.5 gives score + 18 + 45. AwardBonuses must have filled and
        // sorted the lists first.
        if (streak_bonuses.Count > 0)
        {
            bonus_score += (int)(streak_bonuses[ 0 ].amount * rank_bonus);
        }

        if (combo_bonuses.Count > 0)
        {
            bonus_score += (int)(combo_bonuses[ 0 ].amount * rank_bonus);
        }

        if (dunk_bonuses.Count > 0)
        {
            bonus_score += (int)(dunk_bonuses[ 0 ].amount * rank_bonus);
        }

        if (gameplay_bonuses.Count > 0)
        {
            bonus_score += (int)(gameplay_bonuses[ 0 ].amount * rank_bonus);
        }

        return bonus_score;
    }

    /// <summary>
    /// Tiers by score: 500 for bronze, 2500 for silver and 5000 for gold, each inclusive. Modes may
    /// override it.
    /// </summary>
    public virtual OvertimeTier CalculateOvertime(int score)
    {
        if (score >= 5000) 
        {
            return OvertimeTier.GOLD;
        }
        else if (score >= 2500) 
        {
            return OvertimeTier.SILVER;
        }
        else if (score >= 500) 
        {
            return OvertimeTier.BRONZE;
        }
        return OvertimeTier.NONE;
    }

    /// <summary>
    /// Ends a hang from any cause: letting go, a bomb, overtime or game over. UpdateGameOver calls
    /// it every frame, so it must be safe to repeat. In the hangtime lesson, the end is judged pass
    /// or fail.
    /// </summary>
    void EndHangtime()
    {
        time_since_hangtime_ended = 0f;

        if (hangtime_effect)
        {
            // The light is detached from the hoop so its exit animation finishes where it is.
            hangtime_effect.transform.SetParent(null, true);
            PlayAnimation(hangtime_effect, "light_cone_exit", 0, 0f, false, true);
            hangtime_effect = null;
        }

        // Judged only if a hang was actually running, so repeated calls do not count extra errors.
        if (hangtime && curr_phase == GAME_PHASE.PHASE_TRICK_TUTORIAL && tutorial_trick == Gesture.HANGTIME) {

            if (hangtime_count >= MIN_TUTORIAL_HANGTIME) {
                tutorial_trick_complete = true;

                LogTutorialComplete(tutorial_trick);
            } else {
                IncreaseTutorialErrors(SIFGameWorld.instance.GetHoopCenter());
            }
        }

        hangtime = false;
    }

    /// <summary>
    /// Ends the current run. The loss message shows only when the run was this game's best. The 10,
    /// 50 and 100 achievements are each checked, so a run of 100 awards all three.
    /// </summary>
    public virtual void EndStreak()
    {
        if (longest_streak == curr_streak && curr_streak > 0)
        {
            AudioManager.PlaySound("streak_broken");
            hud.ShowDunkStreakMessage(string.Format(STREAK_LOST_STRING, longest_streak));
        }
        if (curr_streak>= 100)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_18);
        }
        if (curr_streak>= 50)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_11);
        }
        if (curr_streak>= 10)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_1);
        }

        curr_streak = 0;
        best_streak_set = false;
        hud.ResetDunkStreak();
    }

    /// <summary>
    /// Restores the intact board, clears the letterbox bars and fades the normal node's tint from
    /// clear to opaque over one second. The fader is added the first time it is needed.
    /// </summary>
    void ResetBackboard()
    {
        PlayAnimation(widescreen_bars, "_straight_exit");

        ChangeBackBoardState(BACKBOARD_STATE.BBS_NORMAL);

        Transform c = backboard.transform.Find(BACKBOARD_NODE_NORMAL);
        
        if (c != null){
            MaterialColorFader fader = c.GetComponent<MaterialColorFader>();
            if (fader == null)
            {
                fader = c.gameObject.AddComponent<MaterialColorFader>();
            }

            fader.Fade(new Color(1f,1f,1f,0f), new Color(1f,1f,1f,1f), 1f, "_Tint");
        }
    }


    /// <summary>
    /// Triggered when a ball crosses the score trigger. If it already passed the bottoms-up trigger
    /// it came up from below: a standard ball gets the BOTTOMS_UP trick and is sent up again, and a
    /// bomb explodes. Otherwise a short downward push is added to pull the ball out through the
    /// net.
    /// </summary>
    void BallHitScoreTrigger(Collider2D collider)
    {
        // Trigger colliders on other objects are ignored, so only ball bodies count.
        if (collider.isTrigger) {
            return;
        }

        BallState ball_state = collider.gameObject.GetComponent<BallState>();

        if (ball_state == null) {
            return;
        }
        // Recorded so BallHitBottomsUpTrigger can tell the crossing order.
        ball_state.ball_hit_score_trigger = true;

        Rigidbody2D ball_body = collider.gameObject.GetComponent<Rigidbody2D>();
        ball_dragger.Drop(ball_body, 0f);

        if (ball_state.ball_hit_bottoms_up_trigger && ball_body != null) {
            if (ball_state.type == BallType.STANDARD_BALL && !ball_state.ball_scored && !ball_state.bottoms_up) {

                GameObject ball = ball_state.gameObject;
                GestureComplete(ball, Gesture.BOTTOMS_UP);

                // Keeps the ball's speed but points it steeply up and slightly to the right, along
                // (3, 15) normalised.
                Vector2 velocity = new Vector2(3f, 15f);
                velocity.Normalize();
                velocity *= ball_body.velocity.magnitude;
                ball_body.velocity = velocity;

                ball_state.bottoms_up = true;
            }
            if (ball_state.type == BallType.BAD_BALL) {
                BadBallBehaviour(ball_state.gameObject);
            }
        } else {
            ForceComponent net_exit = ball_state.gameObject.GetComponent<ForceComponent>();
            // Not added when the ball is still held or already has a force component.
            if (!net_exit && !ball_state.ball_held) {
                net_exit = ball_state.gameObject.AddComponent<ForceComponent>();
                net_exit.direction = new Vector3(0f, -50f, 0f);
                net_exit.duration = 0.1f;
            }
        }
    }

    /// <summary>
    /// Triggered when a ball crosses the bottoms-up trigger. After the score trigger, this
    /// completes a dunk. A touched ball coming from the other side is instead snapped beside the
    /// hoop and thrown at it, so that crossing the score trigger next reads as a bottoms-up.
    /// </summary>
    void BallHitBottomsUpTrigger(Collider2D collider)
    {
        if (collider.isTrigger) {
            return;
        }

        BallState ball_state = collider.GetComponent<BallState>();
        if (ball_state == null) {
            return;
        }
        ball_state.ball_hit_bottoms_up_trigger = true;

        //Ball needs touching to be counted in game

        Rigidbody2D ball_body = collider.gameObject.GetComponent<Rigidbody2D>();
        if (ball_body != null) {
            if (ball_state.ball_hit_score_trigger) {
                BallScored(collider);
            } else if (ball_state.ball_touched) {

                ball_dragger.Drop(ball_body, 0f);

                // Target is 0.1 left of the hoop point in physics space. The ball is placed a
                // further 0.175 left at its current height, so the throw direction is (0.175, hoop
                // height minus ball height), scaled to 16 times the world velocity multiplier.
                Vector3 hoop_center = SIFGameWorld.instance.GetHoopCenter();
                Vector2 velocity = SIFGameWorld.instance.WorldToBox2DPosition(hoop_center.x, hoop_center.y, hoop_center.z) + new Vector2(-0.1f, 0f);
                Vector2 current_position = ball_body.position;

            
                Vector2 position = new Vector2(velocity.x - 0.175f, current_position.y);

                velocity -= position;
                velocity.Normalize();
                velocity *= 16f * SIFGameWorld.velocityMultiplier;

                // Both the transform and the body position are set, so the visual and the physics
                // agree in the same frame.
                ball_body.gameObject.transform.position = new Vector3(position.x, position.y, 0f);

                ball_body.position = position;
                ball_body.velocity = velocity;

            }
        }
    }

    /// <summary>
    /// A dragged ball is released on hitting the rim. A bomb touching the rim explodes; any other
    /// ball just plays a sound.
    /// </summary>
    void BallHitRim(Collision2D collision)
    {
        if (collision.collider.isTrigger) {
            return;
        }

        Rigidbody2D ball = collision.collider.gameObject.GetComponent<Rigidbody2D>();
        if (ball != null && ball_dragger.Dragging(ball)) {
            ball_dragger.Drop(ball, BALL_DROP_TIME * slow_scale);
        }

        BallState ball_state = collision.collider.GetComponent<BallState>();
        if (ball_state.type == BallType.BAD_BALL) {
            BadBallBehaviour(collision.collider.gameObject);
        } else {
            AudioManager.PlaySound("ball_off_rim");
        }
    }

    /// <summary>
    /// A dragged ball is released on the backboard and throws splinters if the board is damaged. A
    /// free ball hitting high up gets a fixed push. The hit is recorded so the next grab counts as
    /// a REBOUND, and a bomb explodes.
    /// </summary>
    void BallHitBackboard(Collision2D collision)
    {
        AudioManager.PlaySound("ball_off_backboard");

        Rigidbody2D ball = collision.collider.gameObject.GetComponent<Rigidbody2D>();
        if (ball == null) {
            return;
        }

        // If ball is being dragged adjust the exit velocity
        if (ball_dragger.Dragging(ball)) {
            ball_dragger.Drop(ball, BALL_DROP_TIME * slow_scale);

            // Shatter FX
            if (IsSplintered() || IsShattered()) {
                GameObject splinter_location = backboard.FindChild("backboard_shattered");
                SIFGameWorld.instance.InstanceObject("backboard_splinters", splinter_location.transform.position, Quaternion.Euler(new Vector3(0f,-90f,0f)));
            }

        } else if (ball.position.y > 2.7f) {
            // Fix for balls getting stuck under frame of boards.

            float mag = 10f * SIFGameWorld.velocityMultiplier;
            // The push has a magnitude of 10 times the world velocity multiplier, along (10, 5)
            // normalised.
            Vector2 new_velocity = new Vector2(10f, 5f);
            new_velocity.Normalize();
            new_velocity *= mag;
            ball.velocity = new_velocity;
        }

        // Set the touched backboard state
        BallState ball_state = collision.collider.gameObject.GetComponent<BallState>();
        ball_state.ball_touched_backboard = true;

        // If this is a bad ball then drop it off
        if (ball_state.type == BallType.BAD_BALL) {
            BadBallBehaviour(collision.collider.gameObject);
        }
    }

    /// <summary>
    /// Uses real time. The meter decays only after MASCOT_DECAY_DELAY without a dunk and only while
    /// below full, so a full meter waits to be used. While a mascot runs, the meter shows the
    /// remaining fraction of its duration.
    /// </summary>
    void UpdateMascot(float delta_time) {
        if (time_since_last_ball_dunked > MASCOT_DECAY_DELAY && mascot_meter < 1f) {
            mascot_meter -= mascot_decay_rate * delta_time;
            mascot_meter = Mathf.Max(mascot_meter, 0f);
        }
        hud.SetMascotMeter(mascot_meter);

        if (mascot_timer > 0f) {
            mascot.Update(this, delta_time);
            // Example: duration 10 and 9.3 s left show the meter at 0.93 and the countdown at
            // (int)9.3 + 1 = 10.
            mascot_meter = mascot_timer / mascot.GetDuration();
            mascot_timer -= delta_time;
            this.hud.SetMascotCountdownVisible(true);
            this.hud.SetMascotCountdown( (int)mascot_timer + 1);

            // The outro starts on the frame the timer goes below zero. StartMascotOutro sets it to
            // 0, which stops this block.
            if (mascot_timer < 0f) {
                StartMascotOutro();
            }
        }

        // Requests a shake every frame while active. ShakeCamera only accepts it when no other
        // shake is running.
        if (mascot_state == MASCOT_STATE.ACTIVE)
        {
            ShakeCamera(0f, 1f, 0f, 0.025f);
        }
    }

    /// <summary>
    /// Shapes slow_scale in real time. It eases from 1 down to the target over ramp_in, holds,
    /// eases back over ramp_out, then returns to idle. Example (1.2, 0.2, 0.3, 0.1): easing for 0
    /// to 0.3 s, 0.2 until 1.1 s, easing back until 1.2 s.
    /// </summary>
    void UpdateSloMo(float delta_time) {
        // slow_timer starts at 0 with all durations 0, so the first unpaused frame takes the last
        // branch and parks it at -1. That is what arms StartSlowMotion.
        if (slow_timer < 0f) {
            return;
        }
    
        slow_timer += delta_time;
    
        if (slow_timer < ramp_in) {
            float o_factor = slow_timer / ramp_in;
            slow_scale = Mathf.SmoothStep(1f, final_slow_scale, o_factor);
        } else if (slow_timer < slow_duration - ramp_out) {
            slow_scale = final_slow_scale;
        } else if (slow_timer < slow_duration) {
            float f_factor = (slow_duration - slow_timer) / ramp_out;
            slow_scale = Mathf.SmoothStep(1f, final_slow_scale, f_factor);
        } else {
            slow_scale = 1f;
            slow_timer = -1f;
        }
    }

    /// <summary>
    /// Plays the mascot exit and hides the countdown. UpdateAnimationEvents calls DeactivateMascot
    /// when the exit animation ends.
    /// </summary>
    public void StartMascotOutro()
    {
        mascot_state = MASCOT_STATE.OUTRO;

        PlayAnimation(mascot_effect, "mascot_exit", 0, 0f, false, true);

        hud.SetMascotCountdownVisible(false);

        mascot_timer = 0f;
    }

    /// <summary>
    /// While a hang is on, scores a tick every time the meter exceeds hangtime_rate. Each tick
    /// gives a rising popup, adds the tick's points to the score and to the HANGTIME count, and may
    /// inject the one-off bomb. When not hanging, the count is zeroed.
    /// </summary>
    void UpdateHangtime(float delta_time) {
        if (hangtime) {
            Profile.activeProfile.TotalHangtime += delta_time;

            hangtime_meter += delta_time;

            if (hangtime_meter > hangtime_rate) {

                // The bomb is checked before this tick's points are added, so it arrives on the
                // tick after the count reaches max_hangtime.
                if (hangtime_count >= max_hangtime) {
                    SpawnBomb();
                    max_hangtime = int.MaxValue;
                }

                Vector3 hoop_center = SIFGameWorld.instance.GetHoopCenter();
                hoop_center.y -= 0.1f;

                hangtime_meter = 0f;

                // The hoop light is created on the first tick of a hang. EndHangtime releases it.
                if (hangtime_count == 0) {
                    hangtime_effect = SIFGameWorld.instance.InstanceObject("TrickHangtime", Vector3.zero, Quaternion.identity);
                    AttachToHoop(hangtime_effect);
                }

                int amount = (int)(HANGTIME_AMOUNT * hangtime_multiplier * score_multiplier);

                hangtime_count += amount;

                // HACK in total gesture counts
                total_gesture_counts[(int)Gesture.HANGTIME] += amount;

                string bonus_message = string.Format(HANGTIME_STRING_FORMAT, amount);
                GameObject popup = RaiseRotatedPopup(bonus_message, hoop_center, hangtime_rate, true, 0.15f);

                IncreaseScore( amount, hangtime_rate );

                // Calculate random final offset
                Vector3 position_offset = new Vector3(0f, 25f, 0f);
                Vector3 position_final = popup.transform.position + new Vector3(Random.Range(0f, 20f), 35f, 0f);
                Vector3 scale_final = popup.transform.localScale;

                popup.transform.localScale = new Vector3(0f, 0f, 1f);

                UIPositionFunctor popup_raise = UIBaseFunctor.CreateFunctor<UIPositionFunctor>(popup, 0.15f, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
                popup_raise.final_position = position_final;

                UIScaleFunctor popup_scale = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(popup, 0.1f, 0.1f, UIFunctorLoopType.FUNCLOOP_NONE);
                popup_scale.final_scale = scale_final;

                UIAlphaFunctor popup_fade = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(popup, 0.1f, 0.65f, UIFunctorLoopType.FUNCLOOP_NONE);
                popup_fade.recurse = true;

                // Tutorials cap a hang at MAX_TUTORIAL_HANGTIME, which passes the lesson through
                // EndHangtime.
                if (RunningTutorial() && hangtime_count >= MAX_TUTORIAL_HANGTIME) {
                    EndHangtime();
                }
            }
        } else {
            hangtime_count = 0;
        }
    }

    /// <summary>
    /// Injects a bomb on a random enabled bomb path. The path table must contain at least one
    /// enabled BadBall row, or the index is out of range.
    /// </summary>
    void SpawnBomb()
    {
        int random = Random.Range(0, bomb_paths.Count);
        BallPath path = bomb_paths[random];

        ball_dispatcher.InjectBall(path);
    }

    /// <summary>
    /// Shows the trick's label by enabling the child at the definition's popup_index. It scales up,
    /// holds at 1.2 and shrinks away, and the added lifetime component removes it after 1.1 s.
    /// </summary>
    GameObject RaiseGesturePopup(GestureDefinition gesture, Vector3 position)
    {
        float gesture_time = 1.1f;

        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_TRICKS, 0f, false);

        go_popup.SetActive(true);

        // The children are collected only from the first trick popup raised, and later calls index
        // these cached objects.
        if (popup_objects.Count == 0)
        {
            foreach (Transform child in go_popup.transform)
            {
                popup_objects.Add(child.gameObject);
            }
        }

        GameObject active_child = popup_objects[gesture.popup_index];
        active_child.SetActive(true);
        active_child.transform.localScale = Vector3.one;
        active_child.transform.SetAsLastSibling();
        active_child.SetGraphicAlpha(1f);

        UIScaleFunctor scale_up = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(active_child, 0.2f, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_up.final_scale = (Vector3.one * 1.2f);

        UIScaleFunctor scale_mid = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(active_child,0.1f, 0.2f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_mid.final_scale = (Vector3.one * 1.2f);

        UIScaleFunctor scale_down = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(active_child,0.1f, 1f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_down.final_scale = Vector3.zero;

        if (gesture_time > 0f)
        {
            PopupLifeTime lifetime = active_child.AddComponent<PopupLifeTime>();
            lifetime.callExpired = false;
            lifetime.lifeTime = lifetime.lifeTimer = gesture_time;
        }

        return go_popup;
    }

    /// <summary>
    /// Intensity rises linearly over the start time, holds over the peak, and falls linearly over
    /// the end time. The timer then returns to -1. A zero start time skips the ramp, so there is no
    /// division by zero.
    /// </summary>
    void UpdateCamera(float delta_time)
    {
        float shake_intensity = 0f;

        if (camera_shake_timer >= 0f) {
            camera_shake_timer += delta_time;

            if (camera_shake_timer < camera_shake_start_duration) {
                float blend = (camera_shake_timer / camera_shake_start_duration);
                shake_intensity = blend * camera_shake_max_intensity;
            } else if (camera_shake_timer < camera_shake_start_duration + camera_shake_peak_duration) {
                shake_intensity = camera_shake_max_intensity;
            } else if (camera_shake_timer <  camera_shake_start_duration + camera_shake_peak_duration + camera_shake_end_duration) {
                float period = camera_shake_timer - camera_shake_start_duration - camera_shake_peak_duration;
                float blend = (period / camera_shake_end_duration);
                shake_intensity = (1f - blend) * camera_shake_max_intensity;
            } else {
                camera_shake_timer = -1f;
            }
        }

        if (shake_intensity > 0f) {
            // The difference of two draws from 0 to the intensity lies between minus and plus the
            // intensity and clusters around zero, so the camera jitters about its rest position.
            float x_shake = Random.Range(0f, shake_intensity) - Random.Range(0f, shake_intensity);
            float y_shake = Random.Range(0f, shake_intensity) - Random.Range(0f, shake_intensity);

            game_world.gameCamera.transform.position = cameraPosition + new Vector3(y_shake, x_shake, 0f);
        } else {
            game_world.gameCamera.transform.position = cameraPosition;
        }
    }

    /// <summary>
    /// Moves states that wait on animations or timers: mascot intro and exit, backboard restore
    /// after a shatter, the bombed board's exit and re-entry, and the letterbox bar cycle.
    /// </summary>
    void UpdateAnimationEvents(float delta_time) {
        if (mascot_effect) {
            if (mascot_state == MASCOT_STATE.INTRO) {
                if (!IsAnimationPlaying(mascot_effect, "mascot_intro")) {
                    ActivateMascot();
                }
            } else if (mascot_state == MASCOT_STATE.OUTRO) {
                if (!IsAnimationPlaying(mascot_effect, "mascot_exit")) {
                    DeactivateMascot();
                }
            }
        }

        if (backboard && backboard_state == BACKBOARD_STATE.BBS_SHATTERED && !IsAnimationPlaying(backboard, "backboard_explode", 2)) {
            ResetBackboard();
        }

        // Each check fires only on the frame the bomb timer crosses its threshold, since the timer
        // minus this step is still below it. The exit therefore happens once at 2 s and the
        // re-entry once at 2.5 s.
        if (time_since_last_bomb_exploded >= BOMB_PAUSE_TIME && time_since_last_bomb_exploded - delta_time < BOMB_PAUSE_TIME) {
            ChangeBackBoardState(BACKBOARD_STATE.BBS_EXIT);
        }

        if (time_since_last_bomb_exploded >= BOMB_PAUSE_TIME + BOMBED_BACKBOARD_RESTORE_TIME && time_since_last_bomb_exploded - delta_time < BOMB_PAUSE_TIME + BOMBED_BACKBOARD_RESTORE_TIME) {
            ChangeBackBoardState(BACKBOARD_STATE.BBS_ENTER);
        }

        if (widescreen_bars) {
            switch (widescreen_state) {
                case WIDESCREEN_ANIMATION_STATE.OPEN:
                    if (IsAnimationPlaying(widescreen_bars, "fullclose_enter", 0)) {
                        widescreen_state = WIDESCREEN_ANIMATION_STATE.CLOSING;
                    }
                    break;
                case WIDESCREEN_ANIMATION_STATE.OPENING:
                    if (!IsAnimationPlaying(widescreen_bars, "fullclose_exit", 0)) {
                        widescreen_state = WIDESCREEN_ANIMATION_STATE.OPEN;
                    }
                    break;
                case WIDESCREEN_ANIMATION_STATE.CLOSING:
                    if (!IsAnimationPlaying(widescreen_bars, "fullclose_enter", 0)) {
                        widescreen_state = WIDESCREEN_ANIMATION_STATE.CLOSED;
                    }
                    break;
                // Reached one frame after the bars finish closing. The bars are reopened and the
                // scene is swapped while the screen is covered: the court is hidden and the
                // overtime background shown in overtime, and the reverse at game over.
                case WIDESCREEN_ANIMATION_STATE.CLOSED:
                    {
                       widescreen_state = WIDESCREEN_ANIMATION_STATE.OPENING;
                        PlayAnimation(widescreen_bars, "fullclose_exit");
                    
                        if (curr_phase == GAME_PHASE.PHASE_OVERTIME)
                        {
                            foreach (Transform child in environment.transform)
                            {
                                child.gameObject.SetActive(false);
                            }
                            game_world.overtime_background.SetActive(true);
                            hud.SetCrownsVisible(true);
                            hud.SetCoinDoublerVisible(Profile.activeProfile.CoinDoubler);
                            hud.SetDunkStreakVisible(false);
                        }
                        else if ( curr_phase == GAME_PHASE.PHASE_GAME_OVER ) {
                            foreach (Transform child in environment.transform)
                            {
                                child.gameObject.SetActive(true);
                            }
                        
                            game_world.overtime_background.SetActive(false);
                        }
                    break;
                    }
            }
        }
    }

    /// <summary>
    /// Hides the ad banner. It raises the translated level title and brings the backboard in at
    /// their thresholds, then goes to the countdown, or to the tutorial if the profile has not
    /// finished it.
    /// </summary>
    public virtual GAME_PHASE UpdateIntro (float delta_time) {

        Singleton<AdvertisingManager>.Instance.HideBanner();

        if (phase_timer < PHASE_LENGTH_INTRO) {

            // True only on the frame whose step passes 0.5 s, so the title is raised once.
            if(phase_timer < PHASE_LEVEL_TITLE_DELAY && (phase_timer + delta_time) > PHASE_LEVEL_TITLE_DELAY) {


                GameObject go_whiteBar = popup_manager.RaisePopup(game_mode_user_params.level_title, 1.8f, false);

                Text text_title = go_whiteBar.FindChild("lvltitle_text").GetComponent<Text>();
                string enviromentTranslationKey = Global.currentEnvironment;
                string translationKey = string.Format("TITLEHDR_{0}", enviromentTranslationKey.ToUpper());
                text_title.text = Localization.Instance.Translate(translationKey).ToUpper();
                // Fall back to the environment name when no translation exists.
                if (text_title.text == translationKey.ToUpper()) {
                    text_title.text = Profile.activeProfile.Environment;
                }

                PopupManager.instance.PulsePopup(go_whiteBar, 1.0f, 1.3f, 0f, 1f, 0.2f);
                PopupManager.instance.PulsePopup(go_whiteBar, 0f, 1.3f, 1f, 0, 0.2f);

            }

            if (phase_timer < BACKBOARD_ENTER_DELAY && (phase_timer + delta_time) > BACKBOARD_ENTER_DELAY) {
                ChangeBackBoardState(BACKBOARD_STATE.BBS_ENTER);
            }

            return GAME_PHASE.PHASE_INTRO;
        }

        if (Profile.activeProfile.TutorialCompleted)
        {
            return GAME_PHASE.PHASE_321;
        }
        else
        {
            return GAME_PHASE.PHASE_TUTORIAL;
        }
    }

    /// <summary>
    /// Makes the HUD visible, starts the simulation, and shows READY, then DUNK, on one banner.
    /// After 2.2 s it logs the level start and enters the main game. The meter is held at zero
    /// throughout.
    /// </summary>
    GAME_PHASE Update321(float delta_time) {

        Singleton<AdvertisingManager>.Instance.HideBanner();

        mascot_meter = 0f;

        hud.SetVisible(true);

        // Simulation environment can start.
        game_world.SetSimulationSpeed(simulation_speed);

        if (phase_timer < PHASE_321_READY_DELAY && (phase_timer + delta_time) >= PHASE_321_READY_DELAY) {
            AudioManager.PlaySound("ready_dunk");
            // Keeps the heading popup so the DUNK step can change its text. It is cleared after
            // use.
            title_popup = RaiseSlidingBanner("READY", 3f);
            hud.ShowHUDTip();
        } else if (phase_timer < PHASE_321_DUNK_DELAY && (phase_timer + delta_time) >= PHASE_321_DUNK_DELAY) {
            Text txt = title_popup.FindChild("text").GetComponent<Text>();
            txt.text = Localization.Instance.Translate("COUNTDOWN_DUNK");
            title_popup = null;
        }

	    if (phase_timer < PHASE_LENGTH_321) {
            return GAME_PHASE.PHASE_321;
        }

        AnalyticEvent an_event = new AnalyticEvent("Level Start");
        an_event.AddString("Mode", GetMode().ToString());
        an_event.AddString("Mascot", Global.currentMascot);
        an_event.AddString("Enviromment", Global.currentEnvironment);
        an_event.AddString("Ball", Global.currentBall);
        Global.AddCommonSegmentationParameters(an_event);
        an_event.Send();

        return GAME_PHASE.PHASE_GAME;
    }

    /// <summary>
    /// Runs the first-time lessons in order: dunk one ball, then swat one bomb, then the windmill
    /// trick. Each stage is skipped once the profile's lifetime counts show it was done. Gestures
    /// stay off until the windmill stage.
    /// </summary>
    GAME_PHASE UpdateTutorial(float delta_time) {

        Singleton<AdvertisingManager>.Instance.HideBanner();
        EnableGestures(false);

        game_world.SetSimulationSpeed(TUTORIAL_SIMULATION_SPEED);

        int num_balls = GetBallsInWorld().Count;

        // Lifetime dunks, so a profile that has ever dunked skips this stage. A new ball spawns
        // only when none is in the world and 1 s has passed since the last one left.
        if (Profile.activeProfile.BallsDunked <= 0)
        {
            if(num_balls <= 0 && time_since_last_ball_dropped > TUTORIAL_BALL_SPAWN_INTERVAL){
                GameObject ball = ball_dispatcher.SpawnBall("StandardBall", new Vector3(10f, 0f, 0f), new Vector2(-3, 15f));

                GameObject arrow = SIFGameWorld.instance.InstanceObject("DunkMe", Vector3.zero, Quaternion.identity);
                if (arrow != null) {
                    PositioningComponent positioning = arrow.AddComponent<PositioningComponent>();
                    positioning.attachedTo = ball.GetComponent<PhysicsAttachment>().attachment;
                }
            }
        }
        else if (time_since_last_ball_dunked >= 1.5f)
        {
            if (Profile.activeProfile.BombsSwatted <= 0)
            {
                // A bomb that explodes on the rim or board is replaced after the 2 s bomb pause. A
                // swat raises the profile's BombsSwatted through BadBallLeftScreen.
                if (time_since_last_bomb_exploded >= BOMB_PAUSE_TIME && num_balls <= 0) {
                    GameObject bomb = ball_dispatcher.SpawnBall("BadBall", new Vector3(10f, 0f, 0f), new Vector2(-5f, 14f));

                    GameObject arrow = SIFGameWorld.instance.InstanceObject("SwatMe", Vector3.zero, Quaternion.identity);
                    if (arrow != null) {
                        PositioningComponent positioning = arrow.AddComponent<PositioningComponent>();
                        positioning.attachedTo = bomb.GetComponent<PhysicsAttachment>().attachment;
                    }
                }
            }
            else if (tutorial_trick_complete == false)
            {
                if (time_since_last_bomb_swatted > 1.2f) {
                    EnableGestures( true );
                    
                    // SetupTrickTutorial also writes the trick-tutorial phase, but Update stores
                    // this method's return value, so the phase stays PHASE_TUTORIAL. This method
                    // keeps driving the windmill lesson, with its own error limit and spawning.
                    if (tutorial_trick != Gesture.WINDMILL)
                    {
                        SetupTrickTutorial(Gesture.WINDMILL);
                    }

                    // tutorial_in_play is set by BeginTutorial. Three errors restart the lesson
                    // and count an attempt.
                    if (tutorial_in_play && tutorial_errors >= 3) {
                        tutorial_attempts++;

                        SetupTrickTutorial(Gesture.WINDMILL);
                    }

                    if (tutorial_in_play && num_balls == 0) {
                        ball_dispatcher.SpawnBall("StandardBall", new Vector3(10f, 0f, 0f), new Vector2(-3, 15f));
                    }
                }
            }
            else
            {
                // Completion is saved before the next frame's return moves on to the countdown.
                Profile.activeProfile.SetTutorialUnlocked(Gesture.WINDMILL, true);
                Profile.activeProfile.SetNewTutorial( Gesture.WINDMILL, true );
                Profile.activeProfile.TutorialCompleted = true;
                Profile.activeProfile.Save();

                if (Profile.activeProfile.GetGestureCounts(Gesture.WINDMILL) == 0)
                {
                    AnalyticEvent an_event = new AnalyticEvent("Progress");
                    an_event.AddString("ProgressionType", "Trick");
                    an_event.AddString("ProgressionSubType", Gesture.WINDMILL.ToString());
                    an_event.AddInt("ProgressAchieved", 1);
                    Global.AddCommonSegmentationParameters(an_event);
                    an_event.Send();
                }
                
                hud.SetTutorialVisible(false);
                hud.ClearGestures();

                EnableGestures( true );
            }
        }

        // We return tutorial state until it's fully complete.
        return Profile.activeProfile.TutorialCompleted ? GAME_PHASE.PHASE_321 : GAME_PHASE.PHASE_TUTORIAL ;
    }

    /// <summary>
    /// Runs a trick lesson chosen through SetupTrickTutorial. It waits for BeginTutorial, ends the
    /// attempt after three errors, and spawns balls for the trick. Once the trick is complete and
    /// the field has been clear for 1.5 s, it goes to results.
    /// </summary>
    GAME_PHASE UpdateTrickTutorial(float delta_time) {

        Singleton<AdvertisingManager>.Instance.HideBanner();

        int num_balls = GetBallsInWorld().Count;

        if (!tutorial_in_play) {
            return GAME_PHASE.PHASE_TRICK_TUTORIAL;
        }

        int num_tutorial_attempts_to_defer_hint = 3;
        // Play stops and the tip is shown again. BeginTutorial clears the errors and resumes.
        if (tutorial_errors >= num_tutorial_attempts_to_defer_hint) {
            if (tutorial_in_play) {
                tutorial_in_play = false;
                tutorial_attempts++;

                hud.SetTutorialVisible(true);
                hud.ShowTutorialTip(tutorial_trick, (tutorial_attempts > 0));
                RemoveAllBalls();
            }
        } else {
            tutorial_in_play = true;
        }

        float end_duration = 1.5f;

        if (tutorial_trick_complete && tutorial_in_play) {
            // Completion waits until no ball is in the world and both a ball drop and a hang ended
            // more than 1.5 s ago, so the last effects can finish.
            if (num_balls == 0 &&
                time_since_last_ball_dropped > end_duration &&
                time_since_hangtime_ended > end_duration) {
                return OnTutorialTrickComplete();
            }

            return GAME_PHASE.PHASE_TRICK_TUTORIAL;
        } else if (num_balls == 0) {
            multi_balls_spawned = false;
        }

        // Start dunk ball run here
        if (tutorial_trick == Gesture.SUPERMAN) {
            if (time_since_last_ball_dropped > TUTORIAL_BALL_SPAWN_INTERVAL &&
                num_balls == 0 &&
                !hangtime) {
                tutorial_ball_1 = ball_dispatcher.SpawnBall("StandardBall", new Vector3(9f, 0f, 0f), new Vector2(-0.5f, 17f));
                tutorial_ball_2 = null;
            }
        }
        else if (IsMultiBallTutorial(tutorial_trick))
        {
            // The two-ball lesson spawns ball 1 once the field is clear. It spawns ball 2 once
            // exactly one ball exists and the dragger holds it. The pair is then marked spawned
            // until the field empties again.
            if (!multi_balls_spawned)
            {
                time_until_next_multi_ball_spawn -= delta_time;
                if (time_until_next_multi_ball_spawn <= 0f)
                {
                    if (num_balls == 0 && time_since_last_ball_dropped > TUTORIAL_BALL_SPAWN_INTERVAL)
                    {
                        CancelGestureChain();
                        tutorial_ball_1 = ball_dispatcher.SpawnBall("StandardBall", new Vector3(10f, 0f, 0f), new Vector2(-3, 15f));
                    }
                    else if (num_balls == 1 && ball_dragger.GetTotalNumBalls() == 1)
                    {
                        tutorial_ball_2 = ball_dispatcher.SpawnBall("StandardBall", new Vector3(10f, 0f, 0f), new Vector2(-3, 15f));
                        multi_balls_spawned = true;
                    }
                }
            }
        } else if (time_since_last_ball_dropped > TUTORIAL_BALL_SPAWN_INTERVAL &&
                num_balls == 0 &&
                !hangtime) {
            tutorial_ball_1 = ball_dispatcher.SpawnBall("StandardBall", new Vector3(10f, 0f, 0f), new Vector2(-3, 15f));
            tutorial_ball_2 = null;
        }

        return GAME_PHASE.PHASE_TRICK_TUTORIAL;
    }

    /// <summary>
    /// Ends a trick lesson by continuing the HUD to its results view. Modes may override it.
    /// </summary>
    public virtual GAME_PHASE OnTutorialTrickComplete()
    {
        hud.ContinueResults();
        tutorial_in_play = false;
        return GAME_PHASE.PHASE_RESULTS;
    }

    /// <summary>
    /// Keeps the simulation at the slow-motion scale, enables the dispatcher and pushes the current
    /// pacing each frame unless a mascot is running. It forces a bomb after 20 s without one and
    /// adds bomb paths to the rotation 15 s into the phase. Ending the game is left to EndGame.
    /// </summary>
    public virtual GAME_PHASE UpdateGame(float delta_time) {

        if (!hud.paused) {
			game_world.SetSimulationSpeed(simulation_speed * slow_scale);
        }

        if (!ball_dispatcher.gameObject.activeSelf) {
            ball_dispatcher.gameObject.SetActive(true);
        }

        if (!IsMascotActive()) {
            ball_dispatcher.SetBallInterval(ball_interval, ball_interval);
            ball_dispatcher.SetBallSetLength((int)set_length, (int)set_length);
            ball_dispatcher.SetBallSetInterval(set_interval);
        }

        // Only while no mascot is in any stage.
        if (time_since_last_bomb_spawned > 20f && mascot_state == MASCOT_STATE.INACTIVE) {
            time_since_last_bomb_spawned = 0f;
            SpawnBomb();
        }

        total_game_time += delta_time;

        if (!bombs_enabled && phase_timer > 15f) {
            ball_dispatcher.RegisterBallPaths(bomb_paths);
            bombs_enabled = true;
        }

        Singleton<AdvertisingManager>.Instance.HideBanner();

        return GAME_PHASE.PHASE_GAME;
    }

    /// <summary>
    /// On entry it runs GameOver once. Every frame it keeps the dispatcher off and any hang ended.
    /// After 3 s it saves the results, opens the results screen and stops the crowd ambience.
    /// </summary>
    GAME_PHASE UpdateGameOver(float delta_time) {
        if (ball_dispatcher.gameObject.activeSelf) {
            ball_dispatcher.gameObject.SetActive(false);
        }

        EndHangtime();

        if (phase_timer == 0f) {
            GameOver();
        }

        if (phase_timer > PHASE_LENGTH_GAME_OVER) {
            PostGameChecks();
            hud.ShowResults();
            ambient_audio.Stop(false);
            return GAME_PHASE.PHASE_RESULTS;
        }

        return GAME_PHASE.PHASE_GAME_OVER;
    }

    /// <summary>
    /// On entry it starts overtime. After 2.5 s it shows the one-time explanation popup with the
    /// simulation frozen, then spawns crown balls every overtime_spawn_rate until the overtime
    /// clock runs out. With the 0.3 s rate, 10 s gives about 34 balls.
    /// </summary>
    public virtual GAME_PHASE UpdateOvertime(float delta_time) {

        if (phase_timer == 0f) {
            EnterOvertime();
        }

        if( phase_timer < 2.5f )
        {
            return GAME_PHASE.PHASE_OVERTIME;
        }

        if (!Profile.activeProfile.OvertimePlayed) {
            hud.ShowOvertimePopup();
            game_world.SetSimulationSpeed(0f);
            Profile.activeProfile.OvertimePlayed = true;
        }
    
        if (hud.IsOvertimePopupUp()) {
            return GAME_PHASE.PHASE_OVERTIME;
        }

        game_world.SetSimulationSpeed(simulation_speed);

        if (overtime > 0f) {
            overtime_spawn_timer -= delta_time;

            if (overtime_spawn_timer <= 0f) {
                SpawnRandomCrownBall(overtime_tier);
                overtime_spawn_timer = overtime_spawn_rate;
            }
        } else {
            return GAME_PHASE.PHASE_OVERTIME_OVER;
        }

        overtime -= delta_time;

        return GAME_PHASE.PHASE_OVERTIME;
    }

    /// <summary>
    /// Waits until the field is clear, or drops all balls after 5 s. It then closes the letterbox
    /// bars and goes to game over; the court is restored when the bars finish closing.
    /// </summary>
    GAME_PHASE UpdateOvertimeOver(float delta_time) {

        bool leave = false;
        int num_balls = GetBallsInWorld().Count;

        if (num_balls > 0 && phase_timer > 5f) {
            ball_dragger.DropBalls(BALL_DROP_TIME * slow_scale);
            leave = true;
        }

        if (num_balls == 0) {
            leave = true;
        }

        if (leave) {
            PlayAnimation(widescreen_bars, "fullclose_enter");
            widescreen_state = WIDESCREEN_ANIMATION_STATE.CLOSING;
            return GAME_PHASE.PHASE_GAME_OVER;
        }

        return GAME_PHASE.PHASE_OVERTIME_OVER;
    }

    /// <summary>
    /// Results is a resting phase. It only leaves when curr_phase has been changed to the trick
    /// tutorial elsewhere, for example by SetupTrickTutorial.
    /// </summary>
    GAME_PHASE UpdateResults(float delta_time) {

        //If the gesture tutorial progresses straight away we come here instead of the Tutorial trick state.
        if (curr_phase == GAME_PHASE.PHASE_TRICK_TUTORIAL) {
            return GAME_PHASE.PHASE_TRICK_TUTORIAL;
        }

        return GAME_PHASE.PHASE_RESULTS;
    }

    /// <summary>
    /// Slides the banner from off the left edge to past the right edge over banner_speed seconds,
    /// and pulses the translated heading over it. The heading popup is returned so callers can
    /// change its text.
    /// </summary>
    public GameObject RaiseSlidingBanner(string text, float banner_speed) {
        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_BANNER, banner_speed, false);

        GameObject seatingBar = go_popup.FindChild("seating");
        GameObject ballBar = go_popup.FindChild("ball");

        Vector2 bar_size = seatingBar.GetComponent<RectTransform>().rect.size;
        bar_size.x *= 6;

        Vector3 initial_position = go_popup.transform.position;
        Vector3 final_position = go_popup.transform.position; 

        

        initial_position.x = -(seatingBar.GetComponent<RectTransform>().rect.size.x + ballBar.GetComponent<RectTransform>().rect.size.x);
        final_position.x = SIFGameWorld.instance.GetScreenWidth() + (seatingBar.GetComponent<RectTransform>().rect.size.x);

        go_popup.transform.position = initial_position;

        UIPositionFunctor banner_functor = UIBaseFunctor.CreateFunctor<UIPositionFunctor>(go_popup, banner_speed, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
        banner_functor.final_position = final_position;



        
        GameObject go_text = popup_manager.RaisePopup(PopupType.POPUPTYPE_HEADING, banner_speed, false) ;
        Text txt = go_text.FindChild("text").GetComponent<Text>();
        txt.text = Localization.Instance.Translate(text);

        go_text.transform.localScale = Vector3.zero;

        PopupManager.instance.PulsePopup(go_text, 1.0f, 1.5f, 0f, 1.2f, 0.1f);
        PopupManager.instance.PulsePopup(go_text, 0f, 1.5f, 1f, 0.25f, 0.1f);

        UIScaleFunctor txt_functor = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(go_text,0.1f, 1.6f, UIFunctorLoopType.FUNCLOOP_NONE);
        txt_functor.final_scale = Vector3.zero;

        return go_text;
    }

    /// <summary>
    /// Setters and getters for mode code. The setters change values read on the next scoring event.
    /// </summary>
    public void SetScoreMultiplier(float multiplier)
    {
        score_multiplier = multiplier;
    }

    public void SetHangtimeMultiplier(float multiplier)
    {
        hangtime_multiplier = multiplier;
    }


    public MASCOT_STATE GetMascotState()
    {
        return mascot_state;
    }

    public BallDispatcher GetBallDispatcher()
    {
        return ball_dispatcher;
    }

    public List<BallPath> GetStandardBallPaths() 
    {
        return standard_paths;
    }

    public List<BallPath> GetBombBallPaths() 
    {
        return bomb_paths;
    }

    public BallDragBehaviour GetBallDragger() 
    {
        return ball_dragger;
    }

    public void SetPointsPerBomb(int points) 
    {
        points_per_bomb = points;
    }

    // HELPERS

    void AttachToHoop(GameObject obj)
    {
        // Parents the object to the hoop's local center without keeping its world position.
        // Effects spawned at the origin therefore sit exactly on the hoop and follow the board.
        if (obj == null)
        {
            return;
        }
        GameObject hoop_center = backboard.FindChild("hoop_local_center");
        obj.transform.SetParent(hoop_center.transform, false);
    }	

    public void EnableGestures(bool enabled)
    {
        gestures_enabled = enabled;
    }

    public GameMode GetMode()
    {
        return game_mode;
    }

    /// <summary>
    /// Removes destroyed balls, which compare equal to null, from the world's list, walking
    /// backwards so removal does not skip entries. The shared list itself is returned, not a copy.
    /// </summary>
    private List<BallState> GetBallsInWorld()
    {
        for (int i =	SIFGameWorld.instance.ballsSpawned.Count -1; i >= 0; i--) {
            if (SIFGameWorld.instance.ballsSpawned[i] == null) {
                SIFGameWorld.instance.ballsSpawned.RemoveAt(i);
            }
        }
        return SIFGameWorld.instance.ballsSpawned;
    }

    /// <summary>
    /// Switches to a trick lesson. It resets errors and completion, re-enables tap input, shows the
    /// tip and slows the simulation. Play stays stopped until BeginTutorial.
    /// </summary>
    public void SetupTrickTutorial(Gesture gesture)
    {
        tutorial_errors = 0;

        ball_input.enabled = true;

        curr_phase = GAME_PHASE.PHASE_TRICK_TUTORIAL;

        time_since_last_ball_dropped = 0f;
        tutorial_trick = gesture;
        tutorial_trick_complete = false;
        tutorial_in_play = false;

        standard_ball_dunked_out_of_order = false;

        hud.SetTutorialVisible(true);
        hud.SetHudVisible(false);
        hud.SetResultsVisible(false);
        hud.ShowTutorialTip(tutorial_trick, (tutorial_attempts > 0));

        game_world.SetSimulationSpeed(TUTORIAL_SIMULATION_SPEED);
    }

    /// <summary>
    /// Starts an attempt after the tip is dismissed, with errors and the out-of-order flag cleared.
    /// </summary>
    public void BeginTutorial()
    {
        tutorial_errors = 0;
        tutorial_in_play = true;
        tutorial_trick_complete = false;
        standard_ball_dunked_out_of_order = false;

        hud.HideTutorialTip(tutorial_trick, tutorial_attempts > 0);
    }

    public void RestartTutorial()
    {
        tutorial_attempts = 0;
        hud.SetTutorialVisible(true);
        hud.ShowTutorialTip(tutorial_trick, tutorial_attempts > 0);
    }

    /// <summary>
    /// Marks the lesson done and clears the field. UpdateTrickTutorial then ends it through the
    /// usual clear-field delay.
    /// </summary>
    public void SkipTutorial()
    {
        tutorial_trick_complete = true;
        RemoveAllBalls();
    }

    public bool IsMascotActive()
    {
        return mascot_timer > 0f;
    }

    /// <summary>
    /// Runs once on entering game over. It closes popups, ends the HUD game and stops spawning. It
    /// records mascot use, tallies bonuses, fixes the high-score flag and final score, stores
    /// gesture counts, grants XP and logs the end analytics.
    /// </summary>
    public virtual void GameOver() {

        popup_manager.CloseAllPopups ();

        hud.EndGame ();

        ball_dispatcher.SetActive (false);

        if (game_mode == GameMode.PHASE_SURVIVAL_MODE || game_mode == GameMode.PHASE_TIMER_MODE) {
            if (mascot_used) {

                MascotManager.instance.UseMascot(mascots_used);

            }
        }

        AwardBonuses();

        // Store any high score updates/changes
        high_score_set = score > high_score;
        old_high_score = high_score;
        final_score = CalculateFinalScore();

        RecordGestureCounts();

        Profile.activeProfile.IncreaseXp(final_score);

        LogEndGameAnalytics();
    }

    /// <summary>
    /// Lists are rebuilt from scratch, then each is sorted by amount from high to low. Index 0 of
    /// each is its category's best bonus, used by CalculateFinalScore and PopulateResults.
    /// </summary>
    void AwardBonuses()
    {
        streak_bonuses.Clear();
        combo_bonuses.Clear();
        dunk_bonuses.Clear();
        gameplay_bonuses.Clear();

        AwardStreakBonuses();
        AwardComboBonuses();
        AwardDunkBonuses();
        AwardGameplayBonuses();

        streak_bonuses.Sort( delegate(Bonus x, Bonus y) { return -x.amount.CompareTo(y.amount); } );
        combo_bonuses.Sort( delegate(Bonus x, Bonus y) { return -x.amount.CompareTo(y.amount); } );
        dunk_bonuses.Sort( delegate(Bonus x, Bonus y) { return -x.amount.CompareTo(y.amount); } );
        gameplay_bonuses.Sort( delegate(Bonus x, Bonus y) { return -x.amount.CompareTo(y.amount); } );
    }

    void AwardStreakBonuses()
    {
        // The streak bonus is worth one point per dunk of the longest run, written into the shared
        // definition before it is added.
        bonus_definitions[(int)BONUSES.LONGEST_STREAK].amount = longest_streak;
        streak_bonuses.Add(bonus_definitions[(int)BONUSES.LONGEST_STREAK]);
    }

    void AwardComboBonuses()
    {
        // Each category starts with a zero-value placeholder, so its list is never empty and index
        // 0 is valid.
        combo_bonuses.Add(bonus_definitions[(int)BONUSES.NO_COMBO_BONUS]);

        // Example: 30 chain dunks and a longest chain of 3 qualify for 10, 25, 10 and 30 (plus the
        // placeholder 0). After sorting, only the 30 counts.
        if (total_gesture_dunks > 10)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.COMBO_DUNK_1]);
        }

        if (total_gesture_dunks > 25)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.COMBO_DUNK_2]);
        }

        if (total_gesture_dunks > 50)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.COMBO_DUNK_3]);
        }

        if (longest_chain_length >= 2)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.COMBO_CHAIN_1]);
        }

        if (longest_chain_length >= 3)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.COMBO_CHAIN_2]);
        }

        if (longest_chain_length >= 5)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.COMBO_CHAIN_3]);
        }

        // Unique chains are counted by gesture_tracker, which records each awarded chain in
        // AwardGestureChain.
        int num_unique_chains = gesture_tracker.GetNumUniqueChains(0);
        if (num_unique_chains >= 3)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.UNIQUE_COMBO_1]);
        }

        if (num_unique_chains >= 5)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.UNIQUE_COMBO_2]);
        }

        if (num_unique_chains >= 7)
        {
            combo_bonuses.Add(bonus_definitions[(int)BONUSES.UNIQUE_COMBO_3]);
        }
    }

    void AwardDunkBonuses()
    {
        dunk_bonuses.Add(bonus_definitions[(int)BONUSES.NO_DUNK_BONUS]);

        if (total_gesture_counts[(int)Gesture.AIR_GORDON] >= 3)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.HEIR_JORDON_1]);
        }

        if (total_gesture_counts[(int)Gesture.AIR_GORDON] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.HEIR_JORDON_2]);
        }

        if (total_gesture_counts[(int)Gesture.AIR_GORDON] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.HEIR_JORDON_3]);
        }

        if (total_gesture_counts[(int)Gesture.ALLEYOOP] >= 3)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.ALLEYOOP_1]);
        }

        if (total_gesture_counts[(int)Gesture.ALLEYOOP] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.ALLEYOOP_2]);
        }

        if (total_gesture_counts[(int)Gesture.ALLEYOOP] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.ALLEYOOP_3]);
        }

        if (total_gesture_counts[(int)Gesture.WINDMILL] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.WINDMILL_1]);
        }

        if (total_gesture_counts[(int)Gesture.WINDMILL] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.WINDMILL_2]);
        }

        if (total_gesture_counts[(int)Gesture.WINDMILL] >= 25)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.WINDMILL_3]);
        }

        if (total_gesture_counts[(int)Gesture.REBOUND] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.REBOUND_1]);
        }

        if (total_gesture_counts[(int)Gesture.REBOUND] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.REBOUND_2]);
        }

        if (total_gesture_counts[(int)Gesture.REBOUND] >= 25)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.REBOUND_3]);
        }

        // HANGTIME counts hangtime points, not hangs, so these thresholds are in points.
        if (total_gesture_counts[(int)Gesture.HANGTIME] >= 50)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.HONEY_DIP_1]);
        }

        if (total_gesture_counts[(int)Gesture.HANGTIME] >= 100)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.HONEY_DIP_2]);
        }

        if (total_gesture_counts[(int)Gesture.HANGTIME] >= 150)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.HONEY_DIP_3]);
        }

        if (total_gesture_counts[(int)Gesture.BOTTOMS_UP] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.BOTTOMS_UP_1]);
        }

        if (total_gesture_counts[(int)Gesture.BOTTOMS_UP] >= 25)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.BOTTOMS_UP_2]);
        }

        if (total_gesture_counts[(int)Gesture.BOTTOMS_UP] >= 50)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.BOTTOMS_UP_3]);
        }

        if (total_gesture_counts[(int)Gesture.BALL_SWITCH] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.SWITCH_1]);
        }

        if (total_gesture_counts[(int)Gesture.BALL_SWITCH] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.SWITCH_2]);
        }

        if (total_gesture_counts[(int)Gesture.BALL_SWITCH] >= 15)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.SWITCH_3]);
        }

        if (total_gesture_counts[(int)Gesture.TOMAHAWK] >= 3)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.TOMAHAWK_1]);
        }

        if (total_gesture_counts[(int)Gesture.TOMAHAWK] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.TOMAHAWK_2]);
        }

        if (total_gesture_counts[(int)Gesture.TOMAHAWK] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.TOMAHAWK_3]);
        }

        if (total_gesture_counts[(int)Gesture.ROCK_THE_CRADLE] >= 3)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.ROCK_THE_CRADLE_1]);
        }

        if (total_gesture_counts[(int)Gesture.ROCK_THE_CRADLE] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.ROCK_THE_CRADLE_2]);
        }

        if (total_gesture_counts[(int)Gesture.ROCK_THE_CRADLE] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.ROCK_THE_CRADLE_3]);
        }

        if (total_gesture_counts[(int)Gesture.SUPERMAN] >= 3)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.SUPERMAN_1]);
        }

        if (total_gesture_counts[(int)Gesture.SUPERMAN] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.SUPERMAN_2]);
        }

        if (total_gesture_counts[(int)Gesture.SUPERMAN] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.SUPERMAN_3]);
        }

        if (total_gesture_counts[(int)Gesture.DOUBLE_WINDMILL] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.CORKSCREW_1]);
        }

        if (total_gesture_counts[(int)Gesture.DOUBLE_WINDMILL] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.CORKSCREW_2]);
        }

        if (total_gesture_counts[(int)Gesture.DOUBLE_WINDMILL] >= 25)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.CORKSCREW_3]);
        }

        if (total_gesture_counts[(int)Gesture.DOUBLE_CLUTCH] >= 3)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.DOUBLE_CLUTCH_1]);
        }

        if (total_gesture_counts[(int)Gesture.DOUBLE_CLUTCH] >= 5)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.DOUBLE_CLUTCH_2]);
        }

        if (total_gesture_counts[(int)Gesture.DOUBLE_CLUTCH] >= 10)
        {
            dunk_bonuses.Add(bonus_definitions[(int)BONUSES.DOUBLE_CLUTCH_3]);
        }
    }

    void AwardGameplayBonuses()
    {
        gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.NO_GAMEPLAY_BONUS]);

        if (bad_balls_swatted >= 3)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.BOMBS_SWATTED_1]);
        }

        if (bad_balls_swatted >= 5)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.BOMBS_SWATTED_2]);
        }

        if (bad_balls_swatted >= 10)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.BOMBS_SWATTED_3]);
        }

        // Both checks use the raw score. For example, 120 earns both and 125 earns only the first;
        // after sorting, only the larger counts.
        if (score % 5 == 0 && score > 0)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.MULTIPLE_OF_5]);
        }

        if (score % 10 == 0 && score > 0)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.MULTIPLE_OF_10]);
        }

        if (overtime_tier == OvertimeTier.GOLD)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.OVERTIME_GOLD]);
        }

        if (overtime_tier == OvertimeTier.SILVER)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.OVERTIME_SILVER]);
        }

        if (overtime_tier == OvertimeTier.BRONZE)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.OVERTIME_BRONZE]);
        }

        // Applies only when the score is exactly 54.
        if (score == 54)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.RANDOM_SCORE]);
        }

        // Any unscored standard-ball drop in the game rules this out.
        if (standard_balls_dropped == 0)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.NO_BALLS_DROPPED]);
        }

        if (mascots_used >= 3)
        {
            gameplay_bonuses.Add(bonus_definitions[(int)BONUSES.MASCOTS_USED]);
        }
    }

    /// <summary>
    /// Runs as results open. It checks achievements, saves a new record if the final score beats
    /// the stored best, reports the best to the leaderboard, and adds this game's crowns (not
    /// doubled), play count and time to the profile, then saves.
    /// </summary>
    void PostGameChecks()
    {
        CheckEndGameAchievements();
        if (final_score > high_score) {
            SetNewHighScore(final_score, false);
        }
        SocialManager.instance.SetHighScore( high_score, leaderboard_id );
        Profile.activeProfile.CrownsEarned += coins;
        Profile.activeProfile.GamesPlayed++;
        Profile.activeProfile.SetTimePlayed(GetMode(), total_game_time);
        Profile.activeProfile.Save();
    }

    /// <summary>
    /// Checks end-of-game achievements: no bomb exploded, 100 lifetime swats, no drops in timer
    /// mode, 60 or more crowns, and a mascot used with none of its balls dropped.
    /// </summary>
    void CheckEndGameAchievements()
    {
        if (bombs_exploded == 0)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_2);
        }

        if (Profile.activeProfile.BombsSwatted>=100)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_6);
        }

        if (game_mode == GameMode.PHASE_TIMER_MODE && standard_balls_dropped == 0)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_12);
        }

        if (coins >= 60)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_8);
        }

        if (mascot_used && no_mascot_drops)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_13);
        }
        Profile.activeProfile.StoreLastPlayed();
    }

    /// <summary>
    /// Entry work for overtime, run on the phase's first frame. It stops normal spawning, shows the
    /// banner, closes the bars (which triggers the scene swap), ends any hang and starts the 10 s
    /// clock.
    /// </summary>
    void EnterOvertime() {
        AudioManager.PlaySound("overtime");

        popup_manager.CloseAllPopups();

        ball_dispatcher.SetActive(false);

        RaiseSlidingBanner(OVERTIME_STRING_FORMAT, 3f);

        PlayAnimation(widescreen_bars, "fullclose_enter");
        widescreen_state = WIDESCREEN_ANIMATION_STATE.CLOSING;

        hud.SetOvertimeDescription(overtime_tier);

        EndHangtime();

        overtime = OVERTIME_LENGTH;

        AnalyticEvent an_event = new AnalyticEvent("overtime_activated");
        an_event.AddString("Tier", overtime_tier.ToString());
        an_event.Send();
    }

    /// <summary>
    /// Picks bronze, silver or gold by weight from the tier's row, then launches it on a random
    /// standard path. Example with weights {100, 10, 5}: a draw of 105 is not below 100, leaves 5,
    /// which is below 10, so silver is chosen.
    /// </summary>
    public void SpawnRandomCrownBall(OvertimeTier tier) {
        float total = 0;

        for (int i = 0; i < 3; ++i) {
            total += OVERTIME_WEIGHTINGS[(int)tier, i];
        }

        float random = Random.Range(0f, total);
        int index = 0;
        for (; index < 3; ++index) {
            if (random < OVERTIME_WEIGHTINGS[(int)tier, index]) {
                break;
            } else {
                random -= OVERTIME_WEIGHTINGS[(int)tier, index];
            }
        }

        // If the draw lands exactly on the total, the loop ends at 3 and this bronze default is
        // used.
        string bal_type = "BronzeBall";
        switch (index) {
            case 0:
                bal_type = "BronzeBall";
                break;
            case 1:
                bal_type = "SilverBall";
                break;
            case 2:
                bal_type = "GoldBall";
                break;
        }

        BallPath path = standard_paths[Random.Range(0, standard_paths.Count)];
        ball_dispatcher.SpawnBall(bal_type, path.location, path.velocity);
    }


    /// <summary>
    /// Adds this game's per-gesture counts to the profile totals.
    /// </summary>
    void RecordGestureCounts()
    {
        for (int i = 0; i < (int)Gesture.NUM_GESTURES; ++i)
        {
            Profile.activeProfile.IncrementGestureCounts((Gesture)i, total_gesture_counts[i]);
        }
    }

    /// <summary>
    /// Logs the level end. Tricks are sent as per-gesture counts separated by commas, with a
    /// trailing comma, for example "3,0,1,". Result is "2" when called for a quit and "1"
    /// otherwise.
    /// </summary>
    public void LogEndGameAnalytics(bool quit = false) {
        AnalyticEvent an_event = new AnalyticEvent("Level End");
        an_event.AddString("Mode", GetMode().ToString());
        an_event.AddString("Mascot", Global.currentMascot);
        an_event.AddString("Enviromment", Global.currentEnvironment);
        an_event.AddString("Ball", Global.currentBall);
        an_event.AddInt("Score", score);
        an_event.AddInt("Time", (int)total_game_time);
        an_event.AddInt("Moves", total_dunks);

        string tricks = string.Empty;
        for(int i = 0; i < (int)Gesture.NUM_GESTURES; ++i)
        {
            tricks += total_gesture_counts[i] + ",";
        }

        an_event.AddString("Tricks", tricks);
        an_event.AddInt("Combos", longest_streak);
        an_event.AddString("HighScore", high_score_set.ToString());
        an_event.AddInt("ov:Performance", Profile.activeProfile.GetHighScore(game_mode_high_score));
        an_event.AddInt("Crowns", coins);
        if (quit)
        {
            an_event.AddString("Result", "2");
        }
        else
        {       
            an_event.AddString("Result", "1");
        }

        Global.AddCommonSegmentationParameters(an_event);
        an_event.Send();
    }

    /// <summary>
    /// Updates the stored best for this mode's slot. The HUD is only refreshed when asked.
    /// </summary>
    void SetNewHighScore(int score, bool update_hud) {
        high_score = score;
        Profile.activeProfile.SetHighScore(game_mode_high_score, high_score);

        if (update_hud) {
            hud.SetHighScore(high_score);
        }
    }

    /// <summary>
    /// Grabs count only in the main game or the hangtime lesson. The grab alone does not start
    /// hangtime; a dunk while hanging does.
    /// </summary>
    void HoopGrabbed(GameObject hoop) {
        if (curr_phase == GAME_PHASE.PHASE_GAME || tutorial_trick == Gesture.HANGTIME) {
            hangtime_meter = 0f;
            hoop_grabbed = true;
        }
    }


    /// <summary>
    /// The hangtime achievement is checked before the count is cleared.
    /// </summary>
    void HoopLetgo(GameObject hoop) {
        if (hangtime_count >= 25)
        {
            SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_4);
        }
        EndHangtime();
        hoop_grabbed = false;
        hangtime_count = 0;
    }

    // BALL TAP INPUT

    void BallGrabbed(GameObject ball, int touch_id) {
        // Handles a finger touching a ball. If the drag takes hold, the grab can add tricks:
        // BALL_SWITCH when a chain is running on another ball, REBOUND after a backboard hit,
        // ALLEYOOP after a toss from the top. It then gives feedback and a trail by ball type.
        Rigidbody2D rbody = ball.GetComponent<Rigidbody2D>();
        if (rbody == null) {

            return;
        }

        BallState state = ball.GetComponent<BallState>();
        // Scored balls cannot be grabbed again, and a drag that refuses the ball ends here.
        if (!state.ball_scored && ball_dragger.Grab(rbody, touch_id)) {
            state.ResetBottomsUp();

            if (state.type == BallType.STANDARD_BALL) {
                // A switch needs a running chain whose last trick was on another ball. This touch
                // must hold only this ball, and the ball must not already owe a dunk.
                if (gesture_chain.GetLength() > 0 &&
                    gesture_chain.GetLastGesture().gesture_ball != ball &&
                    ball_dragger.GetNumBalls(touch_id) == 1) {
                    if (!IsGestureBall(ball)) {
                        GestureComplete(ball, Gesture.BALL_SWITCH);
                    }
                }
            }

            // When this touch holds as many balls as allowed, tap input sleeps until the finger is
            // lifted.
            if (ball_dragger.GetNumBalls(touch_id) == ball_dragger.GetNumBallsPerTouch())
            {
                ball_input.Sleep(100f);
            }

            //Backboard rebound
            if (state.ball_touched_backboard) {
                GestureComplete(ball, Gesture.REBOUND);
                state.ball_touched_backboard = false;
            }

            //Alleyoop
            if (state.ball_tossed) {
                // The upward force left by the toss is removed so the player controls the ball.
                ForceComponent alleyoop = ball.GetComponent<ForceComponent>();
                Destroy(alleyoop);
                GestureComplete(ball, Gesture.ALLEYOOP);
                state.ball_tossed = false;
            }

            if (state.type == BallType.BAD_BALL)
            {
                AudioManager.PlaySound("bomb_swatted");
                game_world.InstanceObject(SIFGameWorld.BAD_BALL_SWAT_EFFECT, ball.GetComponent<PhysicsAttachment>().attachment.transform.position,ball.transform.rotation);
            }
            else if (state.type == BallType.STANDARD_BALL)
            {
                AudioManager.PlaySound("ball_swipe");
                AddBallTrail(ball, "basic_ball_trail", 5, Color.white);

                GameObject touchInteraction = game_world.InstanceObject("TouchEffect", Vector3.zero, Quaternion.identity);
                if (touchInteraction) {
                    touchInteraction.transform.SetParent(state.physicsAttachment.attachment.transform, false);
                    touchInteraction.transform.localScale = Vector3.one * 0.35f;
                }
            }
            else if (state.type == BallType.BRONZE_BALL)
            {
                AudioManager.PlaySound("ball_swipe");
                Color bronze = new Color(0.82352941176470588235294117647059f,0.68627450980392156862745098039216f,0.078431372549019607843137254901961f, 1);
                AddBallTrail(ball, "basic_ball_trail", 12, bronze);
                AddParticleTrail(ball, GlobalParticleSystemType.CoinBallTrail);
            }
            else if (state.type == BallType.SILVER_BALL)
            {
                AudioManager.PlaySound("ball_swipe");
                Color silver = new Color(0.92156862745098039215686274509804f,0.92156862745098039215686274509804f,0.92156862745098039215686274509804f, 1);
                AddBallTrail(ball, "basic_ball_trail", 12, silver);
                AddParticleTrail(ball, GlobalParticleSystemType.CoinBallTrail);
            }
            else if (state.type == BallType.GOLD_BALL)
            {
                AudioManager.PlaySound("ball_swipe");
                Color gold = new Color(0.90196078431372549019607843137255f,0.90196078431372549019607843137255f,0.11764705882352941176470588235294f, 1);
                AddBallTrail(ball, "basic_ball_trail", 12, gold);
                AddParticleTrail(ball, GlobalParticleSystemType.CoinBallTrail);
            }
        }

        return;
    }

    /// <summary>
    /// Lifting a finger drops what it held and wakes tap input.
    /// </summary>
    void BallReleased(int touch_id) {
        ball_dragger.Drop(touch_id, 0f);
        ball_input.Sleep(0f);
    }

    /// <summary>
    /// A non-bomb ball leaving through the top becomes a toss: it is held at height 9 with no speed
    /// and a force is attached, so the next grab counts as an ALLEYOOP. Any other exit is a drop; a
    /// bomb leaving this way explodes off screen as a swat first.
    /// </summary>
    void BallLeftScreen(GameObject ball, Vector2 screenPos, Vector2 distOffScreen) {

        BallState state = ball.GetComponent<BallState>();
        if (distOffScreen.y > 0 && (state.type != BallType.BAD_BALL)) {
            state.ball_tossed = true;

            Rigidbody2D body = state.body;
            if (body != null) {
                Vector2 position = body.position;
                position.y = 9f;
                body.position = position;
                body.velocity = Vector2.zero;
            }

            // Reuses a force component already on the ball, such as the net push, and overwrites
            // its direction and duration.
            ForceComponent alleyoop = ball.GetComponent<ForceComponent>();
            if (!alleyoop) {
                alleyoop = ball.AddComponent<ForceComponent>();
            }

            if (alleyoop != null) {
                alleyoop.direction = new Vector3(0, 10f, 0);
                alleyoop.duration = 20f;
            }

        } else {

            if (state.type == BallType.BAD_BALL) {
                Vector3 position = SIFGameWorld.instance.ScreenToWorldPosition(screenPos.x, screenPos.y, 3f);

                // The explosion is offset by OFFSCREEN_EXPLOSION_DISTANCE on each axis along which
                // the ball was off screen.
                if (Mathf.Abs(distOffScreen.x) > 0f) {
                    position.x -= (distOffScreen.x / Mathf.Abs(distOffScreen.x)) * OFFSCREEN_EXPLOSION_DISTANCE;
                }
                if (Mathf.Abs(distOffScreen.y) > 0f) {
                    position.y += (distOffScreen.y / Mathf.Abs(distOffScreen.y)) * OFFSCREEN_EXPLOSION_DISTANCE;
                }

                BombDefused(position, screenPos.x, screenPos.y);
            }

            BallDropped(ball, state, screenPos.x, screenPos.y);
        }
    }

    /// <summary>
    /// Adds a particle trail to the ball's visual attachment unless the ball already has a particle
    /// system under it, so repeated calls add only one.
    /// </summary>
    void AddParticleTrail(GameObject ball, GlobalParticleSystemType particleType) {
        if (ball.GetComponentInChildren<ParticleSystem>())
            return;

        GlobalParticleTrail trail = ball.GetComponent<PhysicsAttachment>().attachment.AddComponent<GlobalParticleTrail>();
        if (trail != null) {
            trail.type = particleType;
            trail.radius = 0.15f;
            trail.rate = 60;
            trail.startLifeTime = 0.66666f;
        }
    }

    /// <summary>
    /// The first trail added to a ball stays. Later calls keep its colour and length, which
    /// CreateGestureEffects may then change.
    /// </summary>
    void AddBallTrail(GameObject ball, string trail_name, int length, Color colour) {

        GameObject ball_object = ball.GetComponent<BallState>().physicsAttachment.attachment;
        TrailComponent trail = ball_object.GetComponentInChildren<TrailComponent>();
        if(trail != null) 
        {
            return;
        }

        GameObject trail_object = SIFGameWorld.instance.InstanceObject(trail_name, Vector3.zero, Quaternion.identity);
        trail_object.transform.SetParent(ball_object.transform, false);

        trail = trail_object.GetComponent<TrailComponent>();
        trail.SetColor(colour * 0.85f);
        trail.length = length;
        trail.width = 0.06f;
    }

    /// <summary>
    /// A bomb counts as swatted only if it was touched before leaving.
    /// </summary>
    void BadBallLeftScreen(BallState ball_state) {

        if (ball_state.ball_touched)
        {
            time_since_last_bomb_swatted = 0f;

            bad_balls_swatted++;

            Profile.activeProfile.BombsSwatted++;
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Finishes a ball leaving the screen. An untouched bomb adds nothing. An unscored standard
    /// ball breaks the streak and the perfect set, counts as a drop, cancels its chain and counts
    /// as a tutorial error. Every ball is then announced as destroyed and removed.
    /// </summary>
    public virtual void BallDropped(GameObject ball, BallState ball_state, float x, float y) {

        time_since_last_ball_dropped = 0f;

        switch (ball_state.type) {
            case BallType.BAD_BALL:
                BadBallLeftScreen(ball_state);
                break;
            case BallType.STANDARD_BALL:
                if (!ball_state.ball_scored) {
                    EndStreak();

                    perfect_set = false;
                    standard_balls_dropped++;
                    if (IsGestureBall(ball)) {
                        CancelGestureChain();
                        // The combo-lost popup is skipped in tutorials, which show the error popup
                        // instead.
                        if (!RunningTutorial()) {
                            RaiseComboLostPopup(x, y);
                        }
                    }
                    if (RunningTutorial()) {
                        IncreaseTutorialErrors(ball.transform.position + new Vector3(0f, 0.6f, 0f));
                    }
                    if (ball_state.mascot_ball) {
                        no_mascot_drops = false;
                    }
				}
                break;
        }

        game_world.GetGameEvents().OnBallDestroyed.Invoke(ball);
        game_world.DestroyObject(ball);
    }

    /// <summary>
    /// Explodes a swatted bomb at the given world point, shakes the camera and scores
    /// points_per_bomb. A popup shows only when that is above zero.
    /// </summary>
    void BombDefused(Vector3 position, float x, float y) {

        game_world.InstanceObject("BadBallOffScreenExplosion", position, Quaternion.identity);

        ShakeCamera(0f, 0f, 0.3f, 0.05f);

        AudioManager.PlaySound("bomb_explodes_quiet");

        IncreaseScore(points_per_bomb, 1f);

        if (points_per_bomb > 0f) {
            string bonus_message = string.Format(BOMB_STRING_FORMAT, points_per_bomb);
            Vector2 pos = SIFGameWorld.instance.ScreenToUICoordinates(new Vector2(x, y));
             
            GameObject popup = RaiseRotatedPopupUISpace(bonus_message, pos, 1f, true, 0.5f);
            
            Vector3 screen = SIFGameWorld.instance.hudCanvasRect.sizeDelta * 0.1f;

            // Moves the popup toward the UI origin by a tenth of the HUD canvas size on each axis.
            // For example, a position of (300, -200) gives a sign of (-, +), so it moves by (-0.1
            // width, +0.1 height), keeping it on screen.
            Vector2 corner_pos = -pos.normalized; 
            if ( corner_pos.x != 0f) {
                corner_pos.x = corner_pos.x / Mathf.Abs(corner_pos.x) * screen.x;
            }
            if ( corner_pos.y != 0f) {
                corner_pos.y = corner_pos.y / Mathf.Abs(corner_pos.y) * screen.y;
            }

            popup.transform.position = new Vector3(pos.x + corner_pos.x,pos.y + corner_pos.y,0f);

            ScorePopupEffect(popup, new Vector3(0f, 10f, 0f));
        }
    }

    /// <summary>
    /// Same inward placement as BombDefused, but by the popup's own size.
    /// </summary>
    public void RaiseDeadBallPopup(float x, float y) {

        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_BALL_LOST, 1f, true);

        Vector2 pos = SIFGameWorld.instance.ScreenToUICoordinates(new Vector2(x, y));

        Vector3 screen = go_popup.GetComponent<RectTransform>().rect.size;

        Vector2 corner_pos = -pos.normalized; 
        if ( corner_pos.x != 0f) {
            corner_pos.x = corner_pos.x / Mathf.Abs(corner_pos.x) * screen.x;
        }
        if ( corner_pos.y != 0f) {
            corner_pos.y = corner_pos.y / Mathf.Abs(corner_pos.y) * screen.y;
        }

        go_popup.transform.position = new Vector3(pos.x + corner_pos.x,pos.y + corner_pos.y ,0f);

        PopupManager.instance.PulsePopup(go_popup, 0.8f, 1.4f, 1.1f, 0f, 0.1f);
        PopupManager.instance.FadeOutPopup(go_popup, 0.2f, 0.8f);
    }

    void RaiseComboLostPopup(float x, float y) {

        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_COMBO_LOST, 1f, true);

        Vector2 pos = SIFGameWorld.instance.ScreenToUICoordinates(new Vector2(x, y));

        Vector3 screen = go_popup.GetComponent<RectTransform>().rect.size;

        Vector2 corner_pos = -pos.normalized; 
        if ( corner_pos.x != 0f) {
            corner_pos.x = corner_pos.x / Mathf.Abs(corner_pos.x) * screen.x;
        }
        if ( corner_pos.y != 0f) {
            corner_pos.y = corner_pos.y / Mathf.Abs(corner_pos.y) * screen.y;
        }

        go_popup.transform.position = new Vector3(pos.x + corner_pos.x,pos.y + corner_pos.y ,0f);

        PopupManager.instance.PulsePopup(go_popup, 0.8f, 1.4f, 1.1f, 0f, 0.1f);
        PopupManager.instance.FadeOutPopup(go_popup, 0.2f, 0.8f);
    }

    /// <summary>
    /// Converts a world point to UI coordinates for RaiseRotatedPopupUISpace.
    /// </summary>
    GameObject RaiseRotatedPopup(string text, Vector3 world_position, float duration, bool float_to_score, float float_delay) {
    
        Vector2 pos = SIFGameWorld.instance.WorldToUICoordinates(world_position);
        return RaiseRotatedPopupUISpace(text, pos, duration, float_to_score, float_delay);
    }

    /// <summary>
    /// Raises a tilted score popup. Without float_to_score it pulses and fades in place. With it,
    /// it lives at least 0.75 s and, after float_delay, swoops to the offset (-0.95 width, 0.95
    /// height) of the HUD canvas, the target also used by combo and backboard popups.
    /// </summary>
    GameObject RaiseRotatedPopupUISpace(string text, Vector2 positionUI, float duration, bool float_to_score, float float_delay) {
    
        if (float_to_score) {
            duration = Mathf.Max(duration, 0.75f);
        }

        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_SCORE, duration, true);

        go_popup.SetActive(true);

        Text txt = go_popup.GetComponent<Text>();
        txt.text = text;

        float start_angle = COMBO_TEXT_ANGLES[Random.Range(0, 4)];

        go_popup.transform.localRotation = Quaternion.Euler(new Vector3(0f,0f,start_angle));
        go_popup.transform.position = new Vector3(positionUI.x,positionUI.y,0f);
    
        if (!float_to_score) {
            PopupManager.instance.PulsePopup(go_popup, 1.0f, 1.2f, 0.8f, 0f, 0.1f);
            PopupManager.instance.FadeOutPopup(go_popup, 0.15f, duration - 0.15f);
        } else {
            Vector3 offset = Vector3.zero;
            Vector3 swoop_offset = new Vector3(-SIFGameWorld.instance.hudCanvasRect.sizeDelta.x *0.95f, SIFGameWorld.instance.hudCanvasRect.sizeDelta.y *0.95f, 0f);

            Vector3 swoop_position = swoop_offset;
            Vector3 alt_offset = offset;


            Vector3 pos_offset = go_popup.transform.position;

            BBUISwoopFunctor swoop = UIBaseFunctor.CreateFunctor<BBUISwoopFunctor>( go_popup, duration - float_delay, float_delay, UIFunctorLoopType.FUNCLOOP_NONE);
            swoop.final_position = swoop_position;
            swoop.offset_position = pos_offset + alt_offset;
        }

        return go_popup;
    }

    /// <summary>
    /// The dispatcher is notified only when no standard ball was dropped since the previous set
    /// completed. perfect_set starts false, so the first completed set is never reported.
    /// </summary>
    public virtual void BallSetComplete(int set_id)
    {
        if (perfect_set)
        {
            ball_dispatcher.BallSetComplete();
        }
        perfect_set = true;
    }

    /// <summary>
    /// Ages the spawn timers. Balls spawned during any mascot stage are marked as mascot balls,
    /// which do not fill the meter and whose drops count against the mascot achievement.
    /// </summary>
    void BallSpawned(GameObject ball) {
        time_since_last_ball_spawned = 0f;
        BallState state = ball.GetComponent<BallState>();
        if (state.type == BallType.BAD_BALL) {
            time_since_last_bomb_spawned = 0f;
        }

        if (mascot_state != MASCOT_STATE.INACTIVE) {
            state.mascot_ball = true;
        }
    }

    /// <summary>
    /// Freezes drag and tap input while the game is paused.
    /// </summary>
    void OnGamePaused(bool paused) {
        ball_dragger.enabled = !paused;
        ball_input.enabled = !paused;
    }

    /// <summary>
    /// Unlocks the survival and sudden-death modes once the new rank reaches them, logging each
    /// unlock once. It then queues the rank-up on the HUD and logs it.
    /// </summary>
    void OnRankIncreased(RankUnlockInfo info)
    {
        RankUnlockInfo prev_info = Profile.activeProfile.GetRankInfo(Profile.activeProfile.GetRank());
        
        if (info.rank >= Rank.SURVIVAL)
        {
            if (!Profile.activeProfile.SurvivalUnlocked)
            {
                AnalyticEvent an_event = new AnalyticEvent("Progress");
                an_event.AddString("ProgressionType", "Mode");
                an_event.AddString("ProgressionSubType", GetMode().ToString());
                an_event.AddInt("ProgressAchieved", 1);
                Global.AddCommonSegmentationParameters(an_event);
                an_event.Send();
            }

            Profile.activeProfile.SurvivalUnlocked = true;
        }

        if (info.rank >= Rank.SUDDEN_DEATH)
        {
            if (!Profile.activeProfile.SuddenDeathUnlocked)
            {
                AnalyticEvent an_event = new AnalyticEvent("Progress");
                an_event.AddString("ProgressionType", "Mode");
                an_event.AddString("ProgressionSubType", GetMode().ToString());
                an_event.AddInt("ProgressAchieved", 1);
                Global.AddCommonSegmentationParameters(an_event);
                an_event.Send();
            }

            Profile.activeProfile.SuddenDeathUnlocked = true;
        }

        hud.AddRankIncrease(info);

        AnalyticEvent rank_event = new AnalyticEvent("Progress");
        rank_event.AddString("ProgressionType", "Rank");
        rank_event.AddString("ProgressionSubType", "Not Applicable");
        rank_event.AddInt("ProgressAchieved", (int)info.rank);
        Global.AddCommonSegmentationParameters(rank_event);
        rank_event.Send();
    }

    // INIT FUNCTIONS

    void InitEnvironment(GameModeUserParams parameters) {
        // Builds the court, triggers and backboards from the current environment's asset bundle.
        // It adjusts them for the screen's aspect ratio and stores the hoop's world centre, which
        // every effect placed at the hoop uses.
        Vector3 backboard_pos = new Vector3(-3.0f, 1.7f, 0f);
        Vector3 hoop_offset = new Vector3(4.5f, 0.1f, 0);

        GameObject backboard_object = game_world.InstanceObject(SIFGameWorld.BACKBOARD_PHYSICS_OBJECT, backboard_pos, Quaternion.identity);
        GameObject hoop_object = game_world.InstanceObject(SIFGameWorld.HOOP_PHYSICS_OBJECT, backboard_pos + hoop_offset, Quaternion.identity);
        GameObject bolt_object = game_world.InstanceObject(SIFGameWorld.BOLT_OBJECT, backboard_pos, Quaternion.identity);

        GameObject score_trigger = game_world.InstanceObject("ScoreTrigger", new Vector3(0,0,0), Quaternion.identity);
        GameObject bottomsup_trigger = game_world.InstanceObject("BottomsUpTrigger", new Vector3(0,0,0), Quaternion.identity);

        string prefabName = "Content/Environments/" + Global.currentEnvironment + "/Court/Court.prefab"; 
        AssetBundle bundle = AssetLoader.GetBundle(Global.currentEnvironment);
        environment = GameObject.Instantiate(AssetLoader.Load<GameObject>(bundle, prefabName));
        environment.transform.SetParent(game_world.instantiatedParent);
    
        if (environment == null) {
            Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!! ENVIRONMENT PREFAB HAS NOT BEEN SETUP FOR THIS ENVIRONMENT !!!!!!!!!!!!!!!!!");
        }

        prefabName = "Content/Environments/" + Global.currentEnvironment + "/Backboards/Backboard.prefab"; 
        backboard = GameObject.Instantiate(AssetLoader.Load<GameObject>(bundle, prefabName));
        backboard.transform.SetParent(game_world.instantiatedParent);

        if (backboard == null) {
            Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!! BACKBOARD PREFABS HAVE NOT BEEN SETUP FOR THIS ENVIRONMENT !!!!!!!!!!!!!!!!!");
        }

        prefabName = "Content/Environments/" + Global.currentEnvironment + "/Backboards/Backboard_Bombed.prefab"; 
        bombed_backboard = GameObject.Instantiate(AssetLoader.Load<GameObject>(bundle, prefabName));
        GameObject bombed_parent = new GameObject("bombed_parent");
        bombed_parent.transform.SetParent(game_world.instantiatedParent, false);
        bombed_backboard.transform.SetParent(bombed_parent.transform);
        bombed_backboard.SetActive(false);


        // Position the backboard on screens wider than 3:2.
        float max_screen_aspect = 1.5f; // ipad 3:2 
        float current_screen_aspect = Screen.width/(float)Screen.height;
        // For 16:9 (about 1.778), the board moves by 0.75 × 0.278 ≈ 0.21. For 4:3 (about 1.333) it
        // moves by -0.125, the other way.
        float screen_offset = 0.75f * (current_screen_aspect - max_screen_aspect);
        Vector3 shift_backboard = new Vector3( screen_offset,0f,0f ); // Shift the backboard towards the middle.
        backboard.transform.position += shift_backboard;
        bombed_parent.transform.position += shift_backboard;


        CircleCollider2D hoop_collider = hoop_object.transform.GetChild(0).GetComponent< CircleCollider2D >();
        Vector2 offset = hoop_collider.offset;
        // The hoop's collider offset moves by the same amount in the opposite sign: -0.21 at 16:9.
        offset.x += (current_screen_aspect - max_screen_aspect) * -0.75f;
        hoop_collider.offset = offset;


        hoop_physics = backboard.AddComponent<HoopInputBehaviour>();
        hoop_physics.Init(hoop_object, backboard_object, bolt_object);


        // Pull in the score triggers to 16:9 rectangle so none scoring slam dunks work fine
        float additional_offset = (current_screen_aspect - max_screen_aspect) * 0.5f;

        BoxCollider2D score = score_trigger.GetComponent< BoxCollider2D >();
        Vector2 score_offset = score.offset;
        score.offset = new Vector2(score_offset.x - additional_offset, score_offset.y);

        // Push out the bottoms up to 16:9 rectangle so none scoring slam dunks work fine
        BoxCollider2D bottoms = bottomsup_trigger.GetComponent< BoxCollider2D >();
        Vector2 bottoms_offset = bottoms.offset;
        bottoms.offset = new Vector2(bottoms_offset.x - (Mathf.Max(0f, additional_offset * 1f)), bottoms_offset.y);

        // Only screens wider than 1.78 narrow the court camera's field of view. At an aspect of
        // 2.0 it drops by 4.25.
        if (current_screen_aspect > 1.78f) {
            game_world.environmentCamera.fieldOfView += (current_screen_aspect - max_screen_aspect) * -8.5f;
        }

        // The hoop's world centre comes from a node in the backboard prefab. The prefab must
        // contain this path.
        Transform hoop_center = backboard.transform.Find("hoop_center_node/hoop_world_center");
        Vector3 world_hoop_center = hoop_center.position;

        game_world.SetHoopCenter(world_hoop_center);
    }

    /// <summary>
    /// Sets gravity, resets bomb points, sets the overtime spawn rate, and sets pacing from the
    /// serialized start values.
    /// </summary>
    void InitParams() {

        game_world.SetGravity(gravity);

        points_per_bomb = 0;

        overtime_spawn_rate = 0.3f;
        overtime_spawn_timer = 0f;

        ball_interval = start_ball_interval;
        set_interval = start_set_interval;
        set_length = start_set_length;

        game_world.SetSimulationSpeed(simulation_speed);
    }


    /// <summary>
    /// Reads the spawn table (id, x, y) and the path table (type, spawn id, vx, vy, enabled),
    /// skipping the header row and empty lines. Enabled StandardBall and BadBall rows become paths
    /// with a 0.5 s delay. Only standard paths are registered now.
    /// </summary>
    void InitPaths()
    {
        Dictionary<int, Vector3> spawns = new Dictionary<int, Vector3>();

        TextAsset ball_paths = Resources.Load("definitions/ball_paths") as TextAsset ;
        TextAsset ball_spawn_loc = Resources.Load("definitions/ball_spawn_locations") as TextAsset ;

        string file_contents = ball_spawn_loc.text;
        string[] lines = file_contents.Split(new char[]{'\n'});
        int count = lines.Length;

        for (int i = 1; i < count; ++i)
        {
            if (lines[i] == string.Empty)
            {
                continue;
            }

            string[] parts = lines[i].Split(new char[]{','});

            int id = 0;
            // Fields that fail to parse become 0 rather than stopping the load.
            int.TryParse(parts[0], out id);

            float x = 0f;
            float.TryParse(parts[1], out x);

            float y = 0f;
            float.TryParse(parts[2], out y);

            // A repeated spawn id throws here, since Dictionary.Add refuses duplicate keys.
            spawns.Add(id, new Vector3(x, y, 0f));
        }

        file_contents = ball_paths.text;
        lines = file_contents.Split(new char[]{'\n'});
        count = lines.Length;

        for (int i = 1; i < count; ++i)
        {
            if (lines[i] == string.Empty)
            {
                continue;
            }

            string[] parts = lines[i].Split(new char[]{','});

            string type = parts[0];

            int id = 0;
            int.TryParse(parts[1], out id);

            float vx = 0f;
            float.TryParse(parts[2], out vx);

            float vy = 0f;
            float.TryParse(parts[3], out vy);

            int enabled = 0;
            int.TryParse(parts[4], out enabled);

            if (enabled != 0) {
                BallPath ball_path =  new BallPath();
                ball_path.type = type;
                // The spawn id must appear in the spawn table, or the dictionary lookup throws.
                ball_path.location = spawns[id];
                ball_path.velocity = new Vector2(vx,vy);
                ball_path.delay = 0.5f;

                if (type == "StandardBall") {
                    standard_paths.Add(ball_path);
                } else if (type == "BadBall") {
                    bomb_paths.Add(ball_path);
                }
            }
        }

        ball_dispatcher.RegisterBallPaths(standard_paths);
    }


    /// <summary>
    /// Defines every bonus with its label and points. Then it sets rank_bonus: 0 in sudden death,
    /// otherwise 1 plus the rank's share of KING's value times 2. For example, a rank value half of
    /// KING's gives 2, and KING gives 3.
    /// </summary>
    void InitBonuses()
    {
        bonus_definitions[(int)BONUSES.LONGEST_STREAK] = new Bonus("Longest Streak", 0);

        bonus_definitions[(int)BONUSES.NO_COMBO_BONUS] = new Bonus("Combo Bonus", 0);
        bonus_definitions[(int)BONUSES.COMBO_DUNK_1] = new Bonus("10 Combo Dunks", 10);
        bonus_definitions[(int)BONUSES.COMBO_DUNK_2] = new Bonus("25 Combo Dunks", 25);
        bonus_definitions[(int)BONUSES.COMBO_DUNK_3] = new Bonus("50+ Combo Dunks", 35);

        bonus_definitions[(int)BONUSES.COMBO_CHAIN_1] = new Bonus("2 Trick Chain", 10);
        bonus_definitions[(int)BONUSES.COMBO_CHAIN_2] = new Bonus("3 Trick Chain", 30);
        bonus_definitions[(int)BONUSES.COMBO_CHAIN_3] = new Bonus("5+ Trick Chain", 50);

        bonus_definitions[(int)BONUSES.UNIQUE_COMBO_1] = new Bonus("3 Unique Chains", 25);
        bonus_definitions[(int)BONUSES.UNIQUE_COMBO_2] = new Bonus("5 Unique Chains", 50);
        bonus_definitions[(int)BONUSES.UNIQUE_COMBO_3] = new Bonus("7 Unique Chains", 75);

        bonus_definitions[(int)BONUSES.COMBO_EVERY_BALL] = new Bonus("Combo every Ball While Mascot is active", 250);
        bonus_definitions[(int)BONUSES.COMBO_ALL] = new Bonus("Use every trick in a single combo", 500);

        bonus_definitions[(int)BONUSES.NO_DUNK_BONUS] = new Bonus("Dunk Bonus", 0);
        bonus_definitions[(int)BONUSES.HEIR_JORDON_1] = new Bonus("3 Air Gordons", 15);
        bonus_definitions[(int)BONUSES.HEIR_JORDON_2] = new Bonus("5 Air Gordons", 25);
        bonus_definitions[(int)BONUSES.HEIR_JORDON_3] = new Bonus("10 Heir Jordons", 30);
        bonus_definitions[(int)BONUSES.ALLEYOOP_1] = new Bonus("3 Alleyoops", 20);
        bonus_definitions[(int)BONUSES.ALLEYOOP_2] = new Bonus("5 Alleyoops", 40);
        bonus_definitions[(int)BONUSES.ALLEYOOP_3] = new Bonus("10 Alleyoops", 60);
        bonus_definitions[(int)BONUSES.WINDMILL_1] = new Bonus("5 Windmills", 15);
        bonus_definitions[(int)BONUSES.WINDMILL_2] = new Bonus("10 Windmills", 25);
        bonus_definitions[(int)BONUSES.WINDMILL_3] = new Bonus("25 Windmill", 35);
        bonus_definitions[(int)BONUSES.REBOUND_1] = new Bonus("5 Rebounds", 10);
        bonus_definitions[(int)BONUSES.REBOUND_2] = new Bonus("10 Rebounds", 25);
        bonus_definitions[(int)BONUSES.REBOUND_3] = new Bonus("25 Rebounds", 50);
        bonus_definitions[(int)BONUSES.HONEY_DIP_1] = new Bonus("50 Honey Dip Points", 25);
        bonus_definitions[(int)BONUSES.HONEY_DIP_2] = new Bonus("100 Honey Dip Points", 50);
        bonus_definitions[(int)BONUSES.HONEY_DIP_3] = new Bonus("150 Honey Dip points", 75);
        bonus_definitions[(int)BONUSES.BOTTOMS_UP_1] = new Bonus("10 Bottoms Ups", 15);
        bonus_definitions[(int)BONUSES.BOTTOMS_UP_2] = new Bonus("25 Bottoms Ups", 25);
        bonus_definitions[(int)BONUSES.BOTTOMS_UP_3] = new Bonus("50 Bottoms Ups", 35);
        bonus_definitions[(int)BONUSES.SWITCH_1] = new Bonus("5 Juggles", 20);
        bonus_definitions[(int)BONUSES.SWITCH_2] = new Bonus("10 Juggles", 30);
        bonus_definitions[(int)BONUSES.SWITCH_3] = new Bonus("15 Juggles", 40);
        bonus_definitions[(int)BONUSES.TOMAHAWK_1] = new Bonus("3 Tomahawks", 10);
        bonus_definitions[(int)BONUSES.TOMAHAWK_2] = new Bonus("5 Tomahawks", 20);
        bonus_definitions[(int)BONUSES.TOMAHAWK_3] = new Bonus("10 Tomahawks", 30);
        bonus_definitions[(int)BONUSES.ROCK_THE_CRADLE_1] = new Bonus("3 Rock The Cradles", 10);
        bonus_definitions[(int)BONUSES.ROCK_THE_CRADLE_2] = new Bonus("5 Rock The Cradles", 20);
        bonus_definitions[(int)BONUSES.ROCK_THE_CRADLE_3] = new Bonus("10 Rock The Cradles", 30);
        bonus_definitions[(int)BONUSES.SUPERMAN_1] = new Bonus("3 Supermans", 10);
        bonus_definitions[(int)BONUSES.SUPERMAN_2] = new Bonus("5 Supermans", 20);
        bonus_definitions[(int)BONUSES.SUPERMAN_3] = new Bonus("10 Supermans", 30);
        bonus_definitions[(int)BONUSES.CORKSCREW_1] = new Bonus("5 Corkscrews", 10);
        bonus_definitions[(int)BONUSES.CORKSCREW_2] = new Bonus("10 Corkscrews", 20);
        bonus_definitions[(int)BONUSES.CORKSCREW_3] = new Bonus("25 Corkscrews", 30);
        bonus_definitions[(int)BONUSES.DOUBLE_CLUTCH_1] = new Bonus("3 Double Clutches", 15);
        bonus_definitions[(int)BONUSES.DOUBLE_CLUTCH_2] = new Bonus("5 Double Clutches", 25);
        bonus_definitions[(int)BONUSES.DOUBLE_CLUTCH_3] = new Bonus("10 Double Clutches", 35);

        bonus_definitions[(int)BONUSES.NO_GAMEPLAY_BONUS] = new Bonus("Gameplay Bonus", 0);
        bonus_definitions[(int)BONUSES.BOMBS_SWATTED_1] = new Bonus("3 Bombs Swatted", 10);
        bonus_definitions[(int)BONUSES.BOMBS_SWATTED_2] = new Bonus("5 Bombs Swatted", 20);
        bonus_definitions[(int)BONUSES.BOMBS_SWATTED_3] = new Bonus("10 Bombs Swatted", 30);
        bonus_definitions[(int)BONUSES.MULTIPLE_OF_5] = new Bonus("Multiple of 5", 50);
        bonus_definitions[(int)BONUSES.MULTIPLE_OF_10] = new Bonus("Multiple of 10", 100);
        bonus_definitions[(int)BONUSES.OVERTIME_BRONZE] = new Bonus("Bronze Overtime Earned", 25);
        bonus_definitions[(int)BONUSES.OVERTIME_SILVER] = new Bonus("Silver Overtime Earned", 50);
        bonus_definitions[(int)BONUSES.OVERTIME_GOLD] = new Bonus("Gold Overtime Earned", 100);
        bonus_definitions[(int)BONUSES.RANDOM_SCORE] = new Bonus("54 Points!", 540);
        bonus_definitions[(int)BONUSES.NO_BALLS_DROPPED] = new Bonus("No Balls Dropped", 50);
        bonus_definitions[(int)BONUSES.MASCOTS_USED] = new Bonus("3+ Mascots Used", 100);

        if (game_mode == GameMode.PHASE_SUDDEN_DEATH_MODE) {
            rank_bonus = 0f;
        } else {
            float max_rank_multiplier = 3f;
            int curr_rank = (int)Profile.activeProfile.GetRank();
            int max_rank = (int)Rank.KING;
            rank_bonus = 1f + ((float)curr_rank / (float)max_rank) * (max_rank_multiplier - 1f);
        }
    }

    /// <summary>
    /// Defines the label and values for each trick and registers path-curve segments for five
    /// tricks with the recogniser. The remaining tricks are raised from BallState flags and events
    /// in this class.
    /// </summary>
    void InitGestures()
    {
        gesture_definitions[(int)Gesture.WINDMILL] = new GestureDefinition("TRICK_WINDMILL", 10, 10);
        gesture_definitions[(int)Gesture.HANGTIME] = new GestureDefinition("TRICK_HONEYPOT", 0, 0);
        gesture_definitions[(int)Gesture.DOUBLE_WINDMILL] = new GestureDefinition("TRICK_CORKSCREW", 15, 2);
        gesture_definitions[(int)Gesture.AIR_GORDON] = new GestureDefinition("TRICK_HEIRJORDAN", 20, 4);
        gesture_definitions[(int)Gesture.BOTTOMS_UP] = new GestureDefinition("TRICK_BOTTOMSUP", 18, 1);
        gesture_definitions[(int)Gesture.REBOUND] = new GestureDefinition("TRICK_REBOUND", 12, 5);
        gesture_definitions[(int)Gesture.ALLEYOOP] = new GestureDefinition("TRICK_ALLEYOOP", 16, 0);
        gesture_definitions[(int)Gesture.BALL_SWITCH] = new GestureDefinition("TRICK_SWITCHUP", 0, 8);
        gesture_definitions[(int)Gesture.ROCK_THE_CRADLE] = new GestureDefinition("TRICK_ROCKTHECRADLE", 80, 6);
        gesture_definitions[(int)Gesture.TOMAHAWK] = new GestureDefinition("TRICK_TOMAHAWK", 60, 9);
        gesture_definitions[(int)Gesture.DOUBLE_CLUTCH] = new GestureDefinition("TRICK_DOUBLECLUTCH", 100, 3);
        gesture_definitions[(int)Gesture.SUPERMAN] = new GestureDefinition("TRICK_SUPERMAN", 40, 7);

        List<GestureSegment> curve = new List<GestureSegment>();

        curve.Add(new GestureSegment(float.MinValue, -11.309733f, 0f, 0f));
        gesture_recogniser.RegisterGesture(Gesture.DOUBLE_WINDMILL, curve);

        curve = new List<GestureSegment>();
        curve.Add(new GestureSegment(float.MinValue, -4.712389f, 0f, 0f));
        gesture_recogniser.RegisterGesture(Gesture.WINDMILL, curve);

        curve = new List<GestureSegment>();
        curve.Add(new GestureSegment(float.MinValue, -5.0265484f, 0, 0));
        curve.Add(new GestureSegment(1.5707964f, float.MaxValue, 0, 0));
        gesture_recogniser.RegisterGesture(Gesture.ROCK_THE_CRADLE, curve);

        curve = new List<GestureSegment>();
        curve.Add(new GestureSegment(-3.1415927f,-1.2f, 0, 0));
        curve.Add(new GestureSegment(0.1f,float.MaxValue, 0,0));
        gesture_recogniser.RegisterGesture(Gesture.TOMAHAWK, curve);

        curve = new List<GestureSegment>();
        curve.Add(new GestureSegment(float.MinValue,-3.1415927f, 0,0));
        curve.Add(new GestureSegment(-1f,1f, 0,0));
        gesture_recogniser.RegisterGesture(Gesture.DOUBLE_CLUTCH, curve);
    }

    /// <summary>
    /// Shows the popup chosen for this dunk at a point just above the hoop, with the dunk total
    /// scaled by score_multiplier. Sudden death shows the running total instead. With no popup
    /// chosen it does nothing.
    /// </summary>
    private void LaunchDunkPopup() {

        Vector3 hoop_center = SIFGameWorld.instance.GetHoopCenter();
        hoop_center.y += 0.2f;

        int total_score = (int)(dunk_total_score * score_multiplier);
        Vector3 world_target;

        GameObject popup;

        if (dunk_popup == POINTS_POPUP.POINTS_POPUP_COMBO || dunk_popup == POINTS_POPUP.POINTS_POPUP_COMBO_LARGE) {
            world_target = new Vector3(0f,120f,0f);
            popup = RaiseComboPopup(dunk_message, total_score, hoop_center, 1f, world_target);
        } else if (dunk_popup == POINTS_POPUP.POINTS_POPUP_STANDARD) {
            world_target = new Vector3(0f,40f,0f);
            popup = RaiseRotatedPopup("+" + total_score, hoop_center, 1f, true, 0.5f);
        } else if (dunk_popup == POINTS_POPUP.POINTS_POPUP_CRACKED) {
            world_target = new Vector3(0f,120f,0f);
            popup = RaiseBackBoardPopup(PopupType.POPUPTYPE_BBCRACKED, total_score, hoop_center, 1f, world_target);
        } else if (dunk_popup == POINTS_POPUP.POINTS_POPUP_SHATTERED) {
            world_target = new Vector3(0f,120f,0f);
            popup = RaiseBackBoardPopup(PopupType.POPUPTYPE_BBSMASHED, total_score, hoop_center, 1f, world_target);
        } else if (dunk_popup == POINTS_POPUP.POINTS_POPUP_SUDDENDEATH) {
            world_target = new Vector3(0f,40f,0f);
            popup = RaiseRotatedPopup(string.Empty + (score + total_score), hoop_center, 1f, true, 0.5f);
        } else {
            return;
        }

        ScorePopupEffect(popup, world_target);

    }

    /// <summary>
    /// Grows the popup from zero, lifts it by the given offset and fades it out. It also flashes
    /// the HUD highlight and bumps the score display from 0.15 to 0.18 scale and back, starting
    /// about 0.85 s in, as the popup arrives.
    /// </summary>
    void ScorePopupEffect(GameObject popup, Vector3 move_up_offset) {

        if (popup == null) {
            return;
        }

        Vector3 final_scale = popup.transform.localScale;
        popup.transform.localScale = new Vector3(0f, 0f, 1f);

        UIPositionFunctor pos_up = UIBaseFunctor.CreateFunctor<UIPositionFunctor>(popup, 0.5f, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
        pos_up.final_position = popup.transform.position + move_up_offset;

        UIScaleFunctor scale_up = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(popup, 0.1f, 0.1f, UIFunctorLoopType.FUNCLOOP_NONE);
        scale_up.final_scale = final_scale;

        UIAlphaFunctor alpha_functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(popup, 0.2f, 0.8f, UIFunctorLoopType.FUNCLOOP_NONE);
        alpha_functor.final_alpha = 0f;
        alpha_functor.recurse = true;

        GameObject highlight = hud.GetHighlight();

        UIScaleFunctor highlight_scale_up = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(highlight, 0.01f, 0.85f, UIFunctorLoopType.FUNCLOOP_NONE);
        highlight_scale_up.final_scale = Vector3.zero;

        UIAlphaFunctor highlight_alpha_in = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(highlight, 0.01f, 0.85f, UIFunctorLoopType.FUNCLOOP_NONE);
        highlight_alpha_in.final_alpha = 1f;

        UIScaleFunctor highlight_scale_down = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(highlight, 0.1f, 0.9f, UIFunctorLoopType.FUNCLOOP_NONE);
        highlight_scale_down.final_scale = Vector3.one;

        UIAlphaFunctor highlight_alpha_out = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(highlight, 0.05f, 1.05f, UIFunctorLoopType.FUNCLOOP_NONE);
        highlight_alpha_out.final_alpha = 0f;

        UIScaleFunctor score_in = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(hud.GetScore(), 0.1f, 0.9f, UIFunctorLoopType.FUNCLOOP_NONE);
        score_in.final_scale = Vector3.one * 0.15f * 1.2f;

        UIScaleFunctor score_out = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(hud.GetScore(), 0.05f, 1.0f, UIFunctorLoopType.FUNCLOOP_NONE);
        score_out.final_scale = Vector3.one * 0.15f;
    }

    /// <summary>
    /// Raises the two-line combo popup (label and "+score") tilted at the hoop. After 0.5 s it
    /// swoops to the shared score target, starting from the raised position.
    /// </summary>
    GameObject RaiseComboPopup(string message, int score, Vector3 world_position, float duration, Vector3 move_up)
    {
        float float_delay = 0.5f;

        Vector2 pos = SIFGameWorld.instance.WorldToUICoordinates(world_position);

        GameObject go_popup = popup_manager.RaisePopup(PopupType.POPUPTYPE_COMBOSCORE, duration, true);
        go_popup.SetActive(true);

        Text label_txt = go_popup.FindChild("label").GetComponent<Text>();
        Text score_txt = go_popup.FindChild("score").GetComponent<Text>();

        label_txt.text = message;


        float start_angle = COMBO_TEXT_ANGLES[Random.Range(0, 4)];


        Vector2 start_position = pos;

        go_popup.transform.position = new Vector3(start_position.x, start_position.y, 0f);
        go_popup.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, start_angle));
        score_txt.text = string.Format(GESTURE_BONUS_FORMAT, score);


        Vector3 offset = Vector3.zero;
        Vector3 swoop_offset = new Vector3(-SIFGameWorld.instance.hudCanvasRect.sizeDelta.x *0.95f, SIFGameWorld.instance.hudCanvasRect.sizeDelta.y *0.95f, 0f);

        Vector3 swoop_position = swoop_offset;
        Vector3 alt_offset = offset + move_up;


        BBUISwoopFunctor swoop = UIBaseFunctor.CreateFunctor<BBUISwoopFunctor>( go_popup, duration - float_delay, float_delay , UIFunctorLoopType.FUNCLOOP_NONE);
        swoop.final_position = swoop_position;
        swoop.offset_position = go_popup.transform.position + alt_offset;

        return go_popup;
    }

    /// <summary>
    /// Raises the cracked or smashed board popup with its score. It swoops the same way as the
    /// combo popup, but from where it was raised.
    /// </summary>
    GameObject RaiseBackBoardPopup(PopupType popup_type, int score, Vector3 world_position, float duration, Vector3 move_up)
    {
        float float_delay = 0.5f;

        Vector3 pos = SIFGameWorld.instance.WorldToUICoordinates(world_position);
        Vector3 pos_w = new Vector3(pos.x, pos.y, 0f);

        GameObject go_popup = popup_manager.RaisePopup(popup_type, duration, true);
        go_popup.SetActive(true);


        Text score_txt = go_popup.FindChild("score").GetComponent<Text>();

        float start_angle = COMBO_TEXT_ANGLES[Random.Range(0, 4)];

        go_popup.transform.position = pos_w;
        go_popup.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, start_angle));
        score_txt.text = string.Format(GESTURE_BONUS_FORMAT, score);


        Vector3 offset = Vector3.zero;
        Vector3 swoop_offset = new Vector3(-SIFGameWorld.instance.hudCanvasRect.sizeDelta.x *0.95f, SIFGameWorld.instance.hudCanvasRect.sizeDelta.y *0.95f, 0f);

        Vector3 swoop_position = swoop_offset;
        Vector3 alt_offset = offset;


        Vector3 pos_offset = go_popup.transform.position;


        BBUISwoopFunctor swoop = UIBaseFunctor.CreateFunctor<BBUISwoopFunctor>(go_popup , duration - float_delay, float_delay, UIFunctorLoopType.FUNCLOOP_NONE);
        swoop.final_position = swoop_position;
        swoop.offset_position = pos_offset + alt_offset;

        return go_popup;
    }

    /// <summary>
    /// Fills the results screen with the top bonus of each category, the raw score and the crowns.
    /// The lists are empty until GameOver has run, and then no bonuses are listed. Calling this
    /// twice credits the crowns twice.
    /// </summary>
    public void PopulateResults(ResultsScreen result_screen) {
        List<Bonus> bonus_vector = result_screen.GetBonusVector();
        bonus_vector.Clear();
        result_screen.SetRankBonus(rank_bonus);

        if (streak_bonuses.Count > 0 &&
            combo_bonuses.Count > 0 &&
            dunk_bonuses.Count > 0 &&
            gameplay_bonuses.Count > 0) {
            bonus_vector.Add(streak_bonuses[0]);
            bonus_vector.Add(combo_bonuses[0]);
            bonus_vector.Add(dunk_bonuses[0]);
            bonus_vector.Add(gameplay_bonuses[0]);
        }

        result_screen.SetTotalScore(score, old_high_score, high_score_set);

        // With the profile's crown doubler, the results and the balance use twice the crowns
        // collected. CrownsEarned in PostGameChecks adds the undoubled count.
        int payCoinDoubler = Profile.activeProfile.CoinDoubler ? 2 : 1;
        result_screen.SetCrowns(coins * payCoinDoubler, Profile.activeProfile.CrownsCurrency);
        
        Profile.activeProfile.CrownsCurrency += (coins * payCoinDoubler);

        AnalyticEvent an_event = new AnalyticEvent("Currency Gained");
        an_event.AddString("CurrencyType", "Crowns");
        an_event.AddInt("Amount", (coins * payCoinDoubler));
        if (payCoinDoubler == 1)
        {
            an_event.AddString("ExchangedFor", "Overtime");
        }
        else
        {
            an_event.AddString("ExchangedFor", "Crown Doubler");
        }
        an_event.AddInt("Balance", Profile.activeProfile.CrownsCurrency);
        an_event.AddInt("PlayTime", (int)Bootstrap.Instance.TimeSinceBoot());
        an_event.AddInt("ov:Gained", Profile.activeProfile.CrownsEarned);
        an_event.AddInt("ov:Spent", Profile.activeProfile.CrownsSpent);
        Global.AddCommonSegmentationParameters(an_event);
        an_event.Send();
    }

    // MASCOT STUFF

    void StartMascotIntro(bool activated) {
        // Starts the mascot sequence. It hides the court, HUD, balls and board, freezes the
        // simulation and input, drops held balls, cancels slow motion and plays the mascot's intro
        // from its bundle. UpdateAnimationEvents calls ActivateMascot when the intro ends.
        AudioManager.PlaySound("mascot_power");

        mascot_state = MASCOT_STATE.INTRO;

        mascots_used++;

        foreach (Transform child in environment.transform)
        {
            child.gameObject.SetActive(false);
        }

        hud.SetVisible(false);

        ball_dispatcher.SetActive(false);
        ball_dragger.DropBalls(0f);
        popup_manager.CloseAllPopups();

        // Also arms StartSlowMotion again, so the slow motion requested in ActivateMascot is
        // accepted.
        StopSlowMotion();
    
        game_world.SetSimulationSpeed(0f);

        ball_input.gameObject.SetActive(false);

        string prefabName = "Content/Mascots/" + Global.currentMascot + "/Mascot.prefab"; 
        AssetBundle bundle = AssetLoader.GetBundle(Global.currentMascot);
        mascot_effect = GameObject.Instantiate(AssetLoader.Load<GameObject>(bundle, prefabName));
        mascot_effect.transform.SetParent(SIFGameWorld.instance.instantiatedParent, true);

        PlayAnimation(mascot_effect, "mascot_intro", 0, 0f, false, true);

        backboard.SetActive(false);
        SetBallsVisible(false);
    }

    /// <summary>
    /// Hides or shows every live ball together with its visual attachment.
    /// </summary>
    void SetBallsVisible(bool visible) {
        foreach (BallState ball in SIFGameWorld.instance.ballsSpawned) {
            if (ball != null) {
                if (ball.physicsAttachment.attachment != null) {
                    ball.physicsAttachment.attachment.SetActive(visible);
                }

                ball.gameObject.SetActive(visible);
            }
        }
    }

    /// <summary>
    /// Brings play back with the mascot running. It restores input, HUD, balls and board, starts
    /// the mascot timer and its effect, and adds a brief near-stop slow motion.
    /// </summary>
    void ActivateMascot() {

        ball_dispatcher.SetActive(true);

        mascot_state = MASCOT_STATE.ACTIVE;

        mascot_timer = mascot.GetDuration();

        hud.SetVisible(true);

        hud.SetMascotDescriptionVisible(true);
        hud.SetMascotDescription(mascot.GetDescription());

        game_world.SetSimulationSpeed(simulation_speed);

        ShakeCamera(0.5f, mascot.GetDuration(), 0.5f, 0.0009f);

        ball_input.gameObject.SetActive(true);

        mascot_used = true;

        mascot.ActivateMascot(this);

        StartSlowMotion(0.45f, 0.01f, 0f, 0.01f);

        SetBallsVisible(true);
        backboard.SetActive(true);

        Animator anim = backboard.GetComponent< Animator >();
        if (anim)
        {
            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("backboard_enter"))
            {
                PlayAnimation(backboard, "backboard_enter");
            }
        }
        PlayAnimation(backboard, "net_dunk_soft", 1, 0f, true);
    }

    /// <summary>
    /// Ends the mascot: the effect object is destroyed, the court restored, the HUD button reset
    /// and any shake stopped.
    /// </summary>
    void DeactivateMascot() {
        mascot_state = MASCOT_STATE.INACTIVE;

        game_world.DestroyObject(mascot_effect);
        mascot_effect = null;

        foreach (Transform child in environment.transform)
        {
            child.gameObject.SetActive(true);
        }

        mascot.DeactivateMascot( this );

        hud.SetMascotDescriptionVisible(false);
        hud.mascot_meter.SetMascotButtonState(HUD_MASCOT_STATE.HUD_MASCOT_BASE);

        StopCameraShake();
    }

    // GAME FLOW
    public void SetGamePhase(GameMode _game_phase) {
        // Restarting this game's own mode shows the loading screen, reloads the in-game UI scene,
        // prepares an interstitial ad unless ads are disabled, and deactivates this object.
        // Unloading dumps that scene and returns to the main menu. The other values do nothing
        // here.
        switch (_game_phase) {
            case GameMode.PHASE_MENU:
            {
                //Do Nothing
                break;
            }

            case GameMode.PHASE_ITEM_MENU:
            {
                break;
            }

            case GameMode.PHASE_SURVIVAL_MODE:
            case GameMode.PHASE_TIMER_MODE:
            case GameMode.PHASE_SUDDEN_DEATH_MODE:
            case GameMode.PHASE_TUTORIAL_MODE:
            {
                if (_game_phase == game_mode) {
                    LoadingScreenTrickBible.instance.Show(true);
                    Bootstrap.Instance.SceneManager.ReloadScene("InGameUI");
                    if (!Profile.activeProfile.AdsDisabled)
                    {
                        MelriLor.Advertising.Advertising.CacheInterstitial("interstitial_Quit");
                    }
                    gameObject.SetActive(false);
                }
                break;
            }

            case GameMode.PHASE_LOAD_GAME:
            {
                break;
            }

            case GameMode.PHASE_UNLOAD_GAME:
            {
                Bootstrap.Instance.SceneManager.DumpScene( "InGameUI" );
                MainMenu.Instance.ReturnFromIngame();
                break;
            }

            default:
                break;
        }
    }

    /// <summary>
    /// Resets only the phase, score, pending dunk total, tier and HUD. Streaks, per-game counters,
    /// gesture counts and crowns keep their current values.
    /// </summary>
    public virtual void ResetForNewGame()
    {
        curr_phase = GAME_PHASE.PHASE_INTRO;
        phase_timer = 0f;
        ball_input.enabled = true;

        score = 0;
        dunk_total_score = 0;
        overtime_tier = OvertimeTier.NONE;

        hud.Reset();
    }
}
