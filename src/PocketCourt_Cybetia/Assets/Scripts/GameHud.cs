/*
 * Drives the in-game heads-up display: the score counter, combo text, overtime popups and
 * messages, mascot meter, foul icons, pause menu, tutorial screen and results screen. The game
 * mode pushes state in through setters such as SetScore, IncreaseScore, SetFouls and
 * UpdateGestureChain. UpdateHud reads Time.deltaTime and must be called once per frame to apply
 * delayed score increases, run the overtime popup delay and clear the per-frame button lock.
 * Button presses arrive as integer ids in ButtonPressed. Quit, restart, replay and tutorial exit
 * may first show an interstitial ad, then ExitGame hides the HUD and defers the phase change to a
 * coroutine. SetGameMode must run before anything that reads game_mode, such as ShowResults, the
 * quit path or SetFoulState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameHud : MonoBehaviour {
	/// <summary>
	/// Assigned in the constructor rather than in Awake, so other code reaches whichever GameHud
	/// was constructed last.
	/// </summary>
	public static GameHud instance;
	
	/// <summary>
	/// Null until SetGameMode is called. ShowResults, ShowHUDTip, LogExitEvent, SetFoulState,
	/// TimedPhaseChange and several tutorial buttons dereference it without a check.
	/// </summary>
	GameModeBase game_mode;
	public GameMode next_phase;
	/// <summary>
	/// Set by SetPhaseParameters. The restart and results-replay buttons pass it to ExitGame as the
	/// phase to enter.
	/// </summary>
	public GameMode restart_phase;
	public GameMode quit_phase;
	
	/// <summary>
	/// Kept in step with Time.timeScale and the pause menu by SetPaused. The quit and restart paths
	/// read it to unpause before leaving.
	/// </summary>
	public bool paused;
	/// <summary>
	/// Set by ShowResults and ContinueResults. Quitting logs end-game analytics only while this is
	/// false, meaning the player quit mid-game.
	/// </summary>
	public bool results_up;
	public bool tutorial_up;
	public bool go_321;
	/// <summary>
	/// True from FinaliseGestures or CancelGestures until ResetGestureState runs. While it is true,
	/// CancelGestures does nothing and the next UpdateGestureChain cancels the pending fade first.
	/// </summary>
	public bool finalising_gestures;
	
	public GameObject pause_menu;
	public GameObject results_menu;
	public Text score_label;
	public Text high_score_label;
	public GameObject high_score_highlight;
	public Text mascot_description;
	public Text mode_description;
	public GameObject overtime_description;
	public Text mascot_countdown;
	public GameObject overtime_popup;
	public Text combo_string;
	public GameObject overtime_crowns;
	public Text overtime_crowns_text;
	public Image overtime_crowns_image_glow;
	public Text coin_doubler_text;
	public Text dunk_streak_message;
	public Text dunk_streak;
	/// <summary>
	/// Invoked with true by the mascot button, but only when the mascot meter reports
	/// HUD_MASCOT_READY.
	/// </summary>
	public BoolEvent OnMascotTriggered = new BoolEvent();
	
	public float time_321 = 0.0f;
	
	private const float RESULT_SCREEN_TIME = 9;
	private const int MAX_RESULT_ENTRIES = 6;
	
	public ResultsScreen results_screen;
	public TutorialScreen tutorial_screen;
	public MascotMeter mascot_meter;
	
	public GameObject hud_root;
	public string gc_leaderboard;
	public bool post_score_pending;
	public HudTimer hud_timer;
	public SpriteState pauseMenuSoundState;
	public SpriteState pauseMenuMusicState;
	public GameObject fouls_root;
	
	public bool visible = true;

	/// <summary>
	/// Seconds left before the overtime popup's arc appears. ShowOvertimePopup resets it to
	/// OVERTIME_POPUP_DELAY and UpdateHud counts it down. Once it reaches zero or below it stays
	/// there, so the arc animation starts once per ShowOvertimePopup.
	/// </summary>
	public float overtime_popup_delay = 1f;
	/// <summary>
	/// ShowOvertimeMessage indexes this array directly with (int)tier, so the integer values of the
	/// tiers other than NONE must fall in 0..2 and match this order.
	/// </summary>
	static string[] OVERTIME_STRINGS = {"OVERTIME_BRONZE", "OVERTIME_SILVER", "OVERTIME_GOLD"};

	private const float OVERTIME_POPUP_DELAY = 1f;
	private const float FADE_ANIMATION_TIME = 0.5f;
	/// <summary>
	/// Used only as a timing argument to PopupManager.PulsePopup for the combo text.
	/// </summary>
	private const float PHASE_CHANGE_TIME = 0.35f;
	
	/// <summary>
	/// Score currently shown on the label. Increases still waiting in score_increases are not
	/// included until their timers run out.
	/// </summary>
	public int actual_score = 0;
	/// <summary>
	/// Set by the social share buttons. ButtonPressed then ignores every press until the next
	/// UpdateHud clears it, which limits presses to one per frame after a share.
	/// </summary>
	public bool button_handled = false;
	
	/// <summary>
	/// Pending delayed score additions. UpdateHud counts each one down and adds it to actual_score
	/// when its time runs out.
	/// </summary>
	public List<SCORE_INCREASE> score_increases = new List<SCORE_INCREASE>();
	
	private bool musicOn = true;
	private bool soundOn = true;
	
	public SIFGameContext game_context;
	
	/// <summary>
	/// Publishes this object as the shared instance as soon as Unity constructs the component.
	/// </summary>
	public GameHud()
	{
		instance = this;
	}


	/// <summary>
	/// Subscribes before Reset so the HUD timer follows every pause event, including the ones
	/// SetPaused raises from this class.
	/// </summary>
	void Start() {
		SIFGameWorld.instance.GetGameEvents().OnGamePaused.AddListener(OnGamePaused);
		Reset();
	}
	
	/// <summary>
	/// Passes the same context on to the mascot meter, which keeps its own reference.
	/// </summary>
	public void SetGameContext( SIFGameContext game_context_ ) {
		game_context = game_context_;
		mascot_meter.SetGameContext(game_context);
	}
	
	public void InitCallbacks() {
		mascot_meter.InitCallbacks();
	}
	
	public void RemoveCallbacks() {
		mascot_meter.RemoveCallbacks();
	}
	
	/// <summary>
	/// Per-frame tick. It settles expired score increases, advances the overtime popup delay and
	/// releases the button lock.
	/// </summary>
	public void UpdateHud() {
		float dt = Time.deltaTime;
		
		// Expired entries are collected into a separate list because removing from score_increases
		// inside its own foreach would throw InvalidOperationException.
		List<SCORE_INCREASE> to_remove = new List<SCORE_INCREASE>();
		foreach (SCORE_INCREASE increase in score_increases ) {
			// Assigning to the loop variable compiles only because SCORE_INCREASE is a class, so
			// the countdown is stored in the list entry itself.
			increase.time -= dt;
			
			// Example: IncreaseScore(50, 0.5f) at 60 fps reaches zero after about 30 frames, then
			// adds 50 and refreshes the label. Several entries that expire in the same frame each
			// add their value and refresh the label.
			if (increase.time <= 0) {
				actual_score += increase.value;
				SetScoreLabel(actual_score);
				
				to_remove.Add(increase);
			}
		}
		foreach (SCORE_INCREASE element in to_remove) {
			score_increases.Remove(element);
		}
		to_remove.Clear();
		to_remove = null;
		
		// The countdown runs only while the popup is active. Hiding the popup early freezes the
		// remaining delay until the next ShowOvertimePopup resets it.
		if (IsOvertimePopupUp() && overtime_popup_delay > 0.0f) {
			overtime_popup_delay -= dt;
			if (overtime_popup_delay <= 0.0f) {
				overtime_popup.SetActive(true);
			
				// The arc is taken as the popup's second child, so the popup hierarchy must keep
				// at least two children in that order.
				GameObject arc = overtime_popup.transform.GetChild(1).gameObject;
				// Clears earlier animations on the arc so the new flip-flop scale does not stack
				// on top of one left running.
				UIBaseFunctor.RemoveAllFunctors(arc);
				
				arc.SetActive(true);
				arc.transform.localScale = new Vector3(0.3f,0.3f,1f);
				UIScaleFunctor scale = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(arc, 0.7f, 0.0f, UIFunctorLoopType.FUNCLOOP_FLIPFLOP);
        		scale.final_scale = new Vector3(0.33f,0.33f,1f);
			}
		}
		button_handled = false;
	}
	
	/// <summary>
	/// Same effect as SetVisible. Both only toggle hud_root.
	/// </summary>
	public void SetHudVisible( bool visible ) {
		hud_root.SetActive( visible );
	}
	
	public void SetTutorialVisible( bool visible ) {
		tutorial_screen.Activate( visible );
	}
	
	public void SetResultsVisible( bool visible ) {
		results_screen.results_root.SetActive( visible );
	}
	
	/// <summary>
	/// Overwrites the shown score but leaves score_increases alone, so pending increases still add
	/// on top when they expire.
	/// </summary>
	public void SetScore( int score ) {
		actual_score = score;
		SetScoreLabel( actual_score );	
	}
	
	/// <summary>
	/// A value of zero or less is ignored. A positive time queues the increase for UpdateHud.
	/// Otherwise it is added at once. Example: (100, 0) shows the new total now, while (100, 1.2f)
	/// shows it about 1.2 seconds of game time later.
	/// </summary>
	public void IncreaseScore( int value, float time ) {
		
		if (value <= 0)
			return;
		
		if (time > 0f)
			score_increases.Add( new SCORE_INCREASE(value,time) );
		else {
			actual_score += value;
			SetScoreLabel( actual_score );
		}
		
	}
	
	/// <summary>
	/// Uses Unity's object truth test, so a missing or destroyed label is skipped without error.
	/// </summary>
	public void SetScoreLabel( int score ) {
		if (score_label)
			score_label.text = ""+score;
	}
	
	public void SetHighScore( int high_score ) {
		if (high_score_label)
			high_score_label.text = ""+high_score;
	}
		
	/// <summary>
	/// Shows mode_description at full alpha and starts an alpha functor that fades it to 0. A tier
	/// outside the three handled cases, such as NONE, leaves the previous text in place.
	/// </summary>
	public void SetOvertimeDescription( OvertimeTier tier ) {
		mode_description.gameObject.SetActive(true);
		mode_description.gameObject.SetGraphicAlpha(1f);
		UIAlphaFunctor alpha = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(mode_description.gameObject, 0.25f, 1.75f, UIFunctorLoopType.FUNCLOOP_NONE);
	    alpha.final_alpha = 0f;
		
		switch (tier) {
		case OvertimeTier.BRONZE:
			mode_description.text = Localization.Instance.Translate("OVERTIME_BRONZE");
			break;
			
		case OvertimeTier.SILVER:
			mode_description.text = Localization.Instance.Translate("OVERTIME_SILVER");
			break;
			
		case OvertimeTier.GOLD:
			mode_description.text = Localization.Instance.Translate("OVERTIME_GOLD");
			break;
		} 
	}
	
	/// <summary>
	/// Shows the popup with its arc hidden. UpdateHud reveals and animates the arc once
	/// overtime_popup_delay has counted down.
	/// </summary>
	public void ShowOvertimePopup() {
		overtime_popup.SetActive(true);
		
		overtime_popup_delay = OVERTIME_POPUP_DELAY;
		GameObject arc = overtime_popup.transform.GetChild(1).gameObject;
		arc.SetActive(false);
		
	}
	
	/// <summary>
	/// Removing the arc's functors here stops its looping scale, so nothing keeps animating while
	/// the popup is hidden.
	/// </summary>
	void HideOvertimePopup() {
		overtime_popup.SetActive(false);
		
		GameObject arc = overtime_popup.transform.GetChild(1).gameObject;
		UIBaseFunctor.RemoveAllFunctors(arc);
		
	}
	
	public void SetVisible( bool visible ) {
		hud_root.SetActive( visible );
	}
	
	public bool IsOvertimePopupUp() {
		// Uses activeSelf, so this reports true even when a parent such as hud_root is inactive.
		return overtime_popup.activeSelf;
	}
	
	public void SetCrowns( int coins ) {
		if (overtime_crowns_text)
			overtime_crowns_text.text = ""+coins;
	}
	
	/// <summary>
	/// Showing the crowns starts a rotation functor on the glow image. Hiding them removes every
	/// functor on that image.
	/// </summary>
	public void SetCrownsVisible( bool visible ) {
		if (overtime_crowns) {
			overtime_crowns.SetActive( visible );
			if (visible) {
				UIRotateFunctor rotator = UIBaseFunctor.CreateFunctor<UIRotateFunctor>(overtime_crowns_image_glow.gameObject, 4f, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
			}
			else {
				UIBaseFunctor.RemoveAllFunctors(overtime_crowns_image_glow.gameObject);
			}
		}
	}
	
	public void SetCoinDoublerVisible( bool visible ) {
		coin_doubler_text.gameObject.SetActive(visible);
	}
	
	/// <summary>
	/// Highest-streak counts are drawn in yellow and all others in white.
	/// </summary>
	public void SetDunkStreak( int count, bool highest_streak ) {
		if (dunk_streak) {
			dunk_streak.text = "Dunk Streak: "+count;
			if (highest_streak) {
				Color highlight = new Color(0.9f,0.9f,0.07f,1.0f);
				dunk_streak.color = highlight;
			}
			else {
				dunk_streak.color = Color.white;
			}
		}
	}
	
	public void ResetDunkStreak() {
		if (dunk_streak) {
			dunk_streak.text = "Dunk Streak: 0";
			dunk_streak.color = Color.white;
		}
	}
	
	public void SetDunkStreakVisible( bool visible ) {
		if (dunk_streak) {
		}
	}
		
	/// <summary>
	/// A finalise or cancel fade may still be pending. Removing its functors also drops the
	/// callback that would call ResetGestureState, so the new combo is not wiped by a stale fade.
	/// </summary>
	public void UpdateGestureChain( GestureChain gesture_chain ) {
		if (finalising_gestures) {
			UIBaseFunctor.RemoveAllFunctors(combo_string.gameObject);
			ResetGestureState(combo_string.gameObject);
		}
		
		int num_gestures = gesture_chain.GetLength();

		string full_string = string.Empty;
		
		// Example: a chain of length 3 shows "x3 COMBO".
		full_string += string.Format("x{0} COMBO", num_gestures);
		combo_string.gameObject.SetActive(true);
		combo_string.text = full_string;	
		
		PopupManager.instance.PulsePopup( combo_string.gameObject, 0.3f, PHASE_CHANGE_TIME, 0.3f, 0.0f, 0.1f );
		
	}
	
	/// <summary>
	/// Pulses the final combo, then attaches a callback functor whose end runs ResetGestureState to
	/// clear and hide the text.
	/// </summary>
	public void FinaliseGestures() {
		finalising_gestures = true;
		
		PopupManager.instance.PulsePopup( combo_string.gameObject, 0.3f, PHASE_CHANGE_TIME, 0.3f, 0.0f, 0.1f );
		
		UICallbackFunctor fade = UIBaseFunctor.CreateFunctor<UICallbackFunctor>(combo_string.gameObject, FADE_ANIMATION_TIME, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
		fade.SetOnEnd<GameObject>( ResetGestureState, combo_string.gameObject);
	}
	
	/// <summary>
	/// Skipped when a finalise or cancel is already in progress, so a cancel never overrides a
	/// combo that is already fading. Cancelled combos turn red before fading.
	/// </summary>
	public void CancelGestures() {
		if (!finalising_gestures) {
			finalising_gestures = true;
			
			combo_string.color = Color.red;
			PopupManager.instance.PulsePopup( combo_string.gameObject, 0.3f, PHASE_CHANGE_TIME, 0.3f, 0.0f, 0.1f );
			UICallbackFunctor fade = UIBaseFunctor.CreateFunctor<UICallbackFunctor>(combo_string.gameObject, FADE_ANIMATION_TIME, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
			fade.SetOnEnd<GameObject>( ResetGestureState, combo_string.gameObject);
		}
	}
	
	public void ClearGestures() {
		ResetGestureState(combo_string.gameObject);
	}
	
	/// <summary>
	/// The GameObject parameter matches the SetOnEnd&lt;GameObject&gt; callback shape. The body
	/// always works on combo_string and clears the finalising flag.
	/// </summary>
	void ResetGestureState( GameObject obj ) {
		finalising_gestures = false;
		
		combo_string.color = Color.white;
		combo_string.text = string.Empty;
		combo_string.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Reads total_game_time and the mode from game_mode, so SetGameMode must have been called
	/// before this runs.
	/// </summary>
	void LogExitEvent( string event_name ) {
		MelriLor.Analytics.AnalyticEvent analytic = new MelriLor.Analytics.AnalyticEvent( event_name );
		analytic.AddFloat( "TimePlayed", game_mode.total_game_time );
		analytic.AddString( "GameMode", GetGameModeString(game_mode.GetMode()) );
		analytic.Send();	
	}
		
	/// <summary>
	/// Updates are dropped while the meter is hidden, so after it is shown again it keeps the last
	/// value it received while visible.
	/// </summary>
	public void SetMascotMeter( float level ) {
		if (!mascot_meter.GetVisible())
			return;
		
		mascot_meter.SetValue( level );
	}
	
	/// <summary>
	/// Setting a value also makes the countdown visible, so no separate
	/// SetMascotCountdownVisible(true) call is needed.
	/// </summary>
	public void SetMascotCountdown( int time ) {
		if (mascot_countdown) {
			mascot_countdown.gameObject.SetActive(true);
			mascot_countdown.text = ""+time;
		}
	}
	
	public void SetMascotCountdownVisible( bool visible ) {
		if (mascot_countdown) {
			mascot_countdown.gameObject.SetActive( visible );
		}
	}
	
	public void SetMascotDescription( string description ) {
		if (mascot_description)
			mascot_description.text = description;
	}
	
	/// <summary>
	/// Which branch runs depends on the label's current state. Showing a hidden label restarts a
	/// cosine-looped scale pulse from 0.3 toward 0.33. Hiding a shown label strips its functors.
	/// </summary>
	public void SetMascotDescriptionVisible( bool visible ) {
		if (mascot_description) {
			if (!mascot_description.gameObject.activeSelf) {
				UIBaseFunctor.RemoveAllFunctors(mascot_description.gameObject);
				
				mascot_description.transform.localScale = new Vector3(0.3f,0.3f,0.3f);
				UIScaleFunctor scale = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(mascot_description.gameObject, 0.7f, 0.0f, UIFunctorLoopType.FUNCLOOP_COSINE);
        		scale.final_scale = new Vector3(0.33f,0.33f,0.33f);
			}
			else {
				UIBaseFunctor.RemoveAllFunctors(mascot_description.gameObject);
			}
			mascot_description.gameObject.SetActive( visible );
		}
	}
	
	public void EndGame() {
		mascot_meter.EndGame();
		results_screen.EndGame();
	}
	
	/// <summary>
	/// The game mode fills the results screen before the screen is put into its initial state.
	/// results_up then makes a later quit skip the mid-game analytics.
	/// </summary>
	public void ShowResults() {
		results_up = true;
		
		game_mode.PopulateResults(results_screen);
		results_screen.SetState( RESULTS_STATE.RESULTS_STATE_INITIAL );
	}
	
	/// <summary>
	/// Returns from the tutorial overlay to the results screen at its post-tutorial state.
	/// </summary>
	public void ContinueResults() {
		results_up = true;
		
		SetTutorialVisible( false );
		SetResultsVisible( true );
		results_screen.SetState( RESULTS_STATE.RESULTS_STATE_POST_TUTORIAL );
	}
	
	/// <summary>
	/// Clears the overlay, king and all three tutorial buttons so only the gesture tip and the
	/// optional try-again prompt remain.
	/// </summary>
	public void ShowTutorialTip( Gesture gesture, bool try_again ) {
		tutorial_screen.SetOverlayVisible(false);
		tutorial_screen.SetKingVisible(false);
		
		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_REPLAY, false );
		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_QUIT, false );
		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_SKIP, false );
		
		tutorial_screen.SetTipVisible( gesture, true );
		tutorial_screen.SetTryAgainVisible( try_again );
	}
	
	public void HideTutorialTip( Gesture gesture, bool skip_button ) {
		tutorial_screen.SetTipVisible( gesture, false );
		
		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_SKIP, skip_button );
		
		tutorial_screen.SetTryAgainVisible( false );
	}
	
	/// <summary>
	/// Switches the tutorial screen to its completed layout: overlay and king shown, quit and
	/// replay offered, skip hidden.
	/// </summary>
	public void TrickComplete( Gesture gesture ) {
		tutorial_screen.SetTipVisible( gesture, false );
		
		tutorial_screen.SetOverlayVisible( true );
		tutorial_screen.SetKingVisible( true );
		
		tutorial_screen.SetTipVisible( gesture, false );

		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_QUIT, true );
		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_REPLAY, true );
		tutorial_screen.SetButtonVisible( TutorialButton.TUT_BTN_SKIP, false );
	}
	
	/// <summary>
	/// WaitForSeconds runs on scaled time, so this waits on Time.timeScale. The quit and restart
	/// paths call SetPaused(false) first, which sets timeScale back to 1.
	/// </summary>
	private IEnumerator TimedPhaseChange( float phase_time, GameMode next_phase )
	{
		
		yield return new WaitForSeconds( phase_time );
		
		game_mode.SetGamePhase( next_phase );
	}
	
	/// <summary>
	/// Common exit path. It plays the click sound, forces a garbage collection, disables results
	/// ads and schedules the phase change. The coroutine yields before SetGamePhase, so the hiding
	/// below happens before the phase actually changes.
	/// </summary>
	void ExitGame( GameMode next_phase ) {
		
		AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
		
		System.GC.Collect();
		results_screen.DisableAds();
		StartCoroutine( TimedPhaseChange(0.0f, next_phase) );
		
		if (hud_root != null)
			hud_root.SetActive( false );
		if (pause_menu != null)
			pause_menu.SetActive( false );
		if (results_menu != null) {
			// Each child of the results root is deactivated as well as the root itself, so
			// re-enabling the root later starts with all its panels hidden.
			GameObject results = results_menu.GetComponent<ResultsScreen>().results_root;
			foreach (Transform child in results.transform) {
            	child.gameObject.SetActive( false );
        	}
			results.SetActive( false );
		}

		tutorial_screen.Activate( false );
	}
	
	/// <summary>
	/// True while ShowInterstitialAndPressButton runs. ButtonPressed checks it so a second quit,
	/// restart, replay or tutorial-exit press cannot start a second ad or exit.
	/// </summary>
	bool waitingForAd = false;
	
	/// <summary>
	/// Shows the "interstitial_Quit" ad when ads are enabled and one is ready, then performs the
	/// button's action. Without an ad there is no yield before the switch, so the whole action runs
	/// inside the StartCoroutine call.
	/// </summary>
	private IEnumerator ShowInterstitialAndPressButton( HUD_BUTTON button_id ){
		waitingForAd = true;
		
		if (!Profile.activeProfile.AdsDisabled && MelriLor.Advertising.Advertising.IsInterstitialReady( "interstitial_Quit" ) ){
			MelriLor.Advertising.Interstitial interstitial = MelriLor.Advertising.Advertising.GetInterstitial( "interstitial_Quit" );
			if( interstitial != null )
			{
				interstitial.Show();
				
				// The ad is waited out in two stages: first until its state leaves Showing, then
				// until it leaves Shown. If the state never becomes Shown, the second wait passes
				// at once.
				Func<bool> wait_show = delegate () { return interstitial.State != MelriLor.Advertising.Interstitial.AdState.Showing; };
				yield return new WaitUntil( wait_show );
				
				Func<bool> wait_hide = delegate () { return interstitial.State != MelriLor.Advertising.Interstitial.AdState.Shown; };
				yield return new WaitUntil( wait_hide );		
			}
		}
		waitingForAd = false;
		
		switch (button_id) {
		// Quitting stops all audio and unpauses. It logs end-game analytics only when results are
		// not up, then unloads the game.
		case HUD_BUTTON.HUD_BUTTON_QUIT:
			AudioManager.Instance.StopAll();
			
			if (paused) {
				SetPaused(false);
			}
			
			if (!results_up) {
				game_mode.LogEndGameAnalytics(true);
			}
			
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
			
		case HUD_BUTTON.HUD_BUTTON_RESTART:
			if (paused) {
				SetPaused(false);
			}
			
			ExitGame( restart_phase );
			break;
			
		// The results screen is notified of the replay before the exit restarts the restart_phase.
		case HUD_BUTTON.HUD_RESULTS_REPLAY:
			results_screen.ButtonReplay();
			
			ExitGame( restart_phase );
			break;
			
		case HUD_BUTTON.HUD_TUTORIAL_MAIN_MENU:
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
				
		// The mascot-select and shop exits both send the main menu back to ItemSelect. The Game
		// Center exit below sends it to MyGame instead.
		case HUD_BUTTON.HUD_BUTTON_MASCOT_SELECT:
			MainMenu.Instance.stateToReturnTo = MainMenu.State.ItemSelect;
			
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
			
		case HUD_BUTTON.HUD_BUTTON_SHOP:
			MainMenu.Instance.stateToReturnTo = MainMenu.State.ItemSelect;
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
			
		case HUD_BUTTON.HUD_RESULTS_GC:
			MainMenu.Instance.stateToReturnTo = MainMenu.State.MyGame;
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
			
		default:
			break;
		}
		yield break;
	}
	
		
	/// <summary>
	/// Ids come from GetButtonID or from callers using (int)HUD_BUTTON values, and unknown ids fall
	/// through to default. Presses are ignored while button_handled is set. Mascot select, shop and
	/// Game Center exit directly, without the ad step.
	/// </summary>
	public void ButtonPressed( int button_id ) {
		if (button_handled)
			return;
		
		switch (button_id) {
			
		case (int)HUD_BUTTON.HUD_BUTTON_RESUME:
			SetPaused( false );
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_QUIT:
			if( !waitingForAd ){
				AudioManager.Instance.StopAll();
				StartCoroutine( ShowInterstitialAndPressButton( HUD_BUTTON.HUD_BUTTON_QUIT ) );
			}
			break;

		case (int)HUD_BUTTON.HUD_BUTTON_RESTART:

			if( !waitingForAd ){
				StartCoroutine( ShowInterstitialAndPressButton( HUD_BUTTON.HUD_BUTTON_RESTART ) );
				AudioManager.Instance.StopAll();
			}
			break;

		case (int)HUD_BUTTON.HUD_RESULTS_REPLAY:
			if( !waitingForAd ){
				AudioManager.Instance.StopAll();
				StartCoroutine( ShowInterstitialAndPressButton( HUD_BUTTON.HUD_RESULTS_REPLAY ) );
			}
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_PAUSE:
			SetPaused( true );
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_MASCOT_SELECT:
			MainMenu.Instance.stateToReturnTo = MainMenu.State.ItemSelect;

			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
		case (int)HUD_BUTTON.HUD_BUTTON_SHOP:
			MainMenu.Instance.stateToReturnTo = MainMenu.State.ItemSelect;
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_TAP:
			results_screen.ButtonTap();
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_FORWARD:
			results_screen.ButtonForward();
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_BACK:
			results_screen.ButtonBack();
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_CONTINUE:
			results_screen.ButtonContinue();
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_OF:
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_GC:
			MainMenu.Instance.stateToReturnTo = MainMenu.State.MyGame;
			ExitGame( GameMode.PHASE_UNLOAD_GAME );
			break;
		
		// Only takes the button lock. No post or analytic is sent from here.
		case (int)HUD_BUTTON.HUD_RESULTS_FACEBOOK:
			button_handled = true;
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_TWITTER:
			button_handled = true;
			PostScoreToTwitter();
			break;
			
		case (int)HUD_BUTTON.HUD_RESULTS_VICTORY_CLOSE:
			results_screen.ButtonClosePopup();
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_MUSIC:
			// The button shows the opposite of the current profile setting. When music is being
			// turned off, the music mixer group drops to -80 dB, the AudioMixer floor. When it is
			// turned on, the saved profile volume is restored. The profile is saved after either
			// change.
			pauseMenuMusicState.State = Profile.activeProfile.MusicState ? (int)PauseMenuButtonState.BtnOff : (int)PauseMenuButtonState.BtnOn;
			if (pauseMenuMusicState.State == (int)PauseMenuButtonState.BtnOff)
			{
				AudioManager.Instance.masterMixer.SetFloat(AudioManager.Instance.musicMixerVolumeName, -80f);
				Profile.activeProfile.MusicState = false;
			}
			else
			{
				AudioManager.Instance.SetMusicVolume(Profile.activeProfile.MusicVolume);
				Profile.activeProfile.MusicState = true;
			}
			
			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			
			Profile.activeProfile.Save(false, true);
			
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_SFX:
			// Same toggle as music but on the SFX mixer group and the profile's SFX setting. The
			// click sound plays after the change, so it is silent when SFX has just been muted.
			pauseMenuSoundState.State = Profile.activeProfile.SFXState ? (int)PauseMenuButtonState.BtnOff : (int)PauseMenuButtonState.BtnOn;
			if (pauseMenuSoundState.State == (int)PauseMenuButtonState.BtnOff)
			{
				AudioManager.Instance.masterMixer.SetFloat(AudioManager.Instance.sfxMixerVolumeName, -80f);
				Profile.activeProfile.SFXState = false;
			}
			else
			{
				AudioManager.Instance.SetSFXVolume(Profile.activeProfile.SFXVolume);
				Profile.activeProfile.SFXState = true;
			}

			AudioManager.PlaySound("menu_button_release", 0.0f, 0.0f);
			
			Profile.activeProfile.Save(false, true);
			
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_MASCOT:
			// Presses while the meter is not ready are ignored, and nothing is queued for later.
			if (mascot_meter.mascot_state == HUD_MASCOT_STATE.HUD_MASCOT_READY) {
				OnMascotTriggered.Invoke(true);
			}
			break;
			
		case (int)HUD_BUTTON.HUD_TUTORIAL_CONTINUE:
			game_mode.BeginTutorial();
			break;
			
		case (int)HUD_BUTTON.HUD_BUTTON_OVERTIME_POPUP:
			HideOvertimePopup();
			break;
			
		case (int)HUD_BUTTON.HUD_TUTORIAL_REPLAY:
			game_mode.RestartTutorial();
			break;
			
		case (int)HUD_BUTTON.HUD_TUTORIAL_SKIP:
			game_mode.SkipTutorial();
			break;
			
		case (int)HUD_BUTTON.HUD_TUTORIAL_MAIN_MENU:
			if( !waitingForAd ){
				StartCoroutine( ShowInterstitialAndPressButton( HUD_BUTTON.HUD_TUTORIAL_MAIN_MENU ) );
			}
			break;
			
		default:
			break;
		}
	}
	
	/// <summary>
	/// Maps a button's GameObject name to a HUD_BUTTON id. Several names share one id, such as the
	/// three pause names and both hint panels. Any other name gives -1, which ButtonPressed
	/// ignores.
	/// </summary>
	int GetButtonID( GameObject button ) {
		string name = button.name;
		
		if (name == "btn_resume") {
			return (int)HUD_BUTTON.HUD_BUTTON_RESUME;
		}
		else if (name == "btn_restart") {
			return (int)HUD_BUTTON.HUD_BUTTON_RESTART;
		}
		else if (name == "btn_replay") {
			return (int)HUD_BUTTON.HUD_RESULTS_REPLAY;
		}
		else if (name == "btn_exitgame" || name == "btn_quit" || name == "btn_arrow_right") {
			return (int)HUD_BUTTON.HUD_BUTTON_QUIT;
		}
		else if (name == "btn_pause" || name == "btn_pause_c" || name == "IWidget:pause_button") {
			return (int)HUD_BUTTON.HUD_BUTTON_PAUSE;
		}
		else if (name == "btn_mascot_activate" || name == "mascot_meter_c") {
			return (int)HUD_BUTTON.HUD_BUTTON_MASCOT;
		}
		else if (name == "btn_changemascot") {
			return (int)HUD_BUTTON.HUD_BUTTON_MASCOT_SELECT;
		}
		else if (name == "btn_shop") {
			return (int)HUD_BUTTON.HUD_BUTTON_SHOP;
		}
		else if (name == "IWidget:sdk_icon_leftarrow") {
			return (int)HUD_BUTTON.HUD_RESULTS_BACK;
		}
		else if (name == "IWidget:sdk_icon_rightarrow") {
			return (int)HUD_BUTTON.HUD_RESULTS_FORWARD;
		}
		else if (name == "contents_results") {
			return (int)HUD_BUTTON.HUD_RESULTS_TAP;
		}
		else if (name == "btn_openfeint") {
			return (int)HUD_BUTTON.HUD_RESULTS_OF;
		}
		else if (name == "btn_gamecenter") {
			return (int)HUD_BUTTON.HUD_RESULTS_GC;
		}
		else if (name == "btn_facebook") {
			return (int)HUD_BUTTON.HUD_RESULTS_FACEBOOK;
		}
		else if (name == "btn_twitter") {
			return (int)HUD_BUTTON.HUD_RESULTS_TWITTER;
		}
		else if (name == "btn_continue") {
			return (int)HUD_BUTTON.HUD_RESULTS_CONTINUE;
		}
		else if (name == "btn_close") {
			return (int)HUD_BUTTON.HUD_RESULTS_VICTORY_CLOSE;
		}
		else if (name == "btn_music") {
			return (int)HUD_BUTTON.HUD_BUTTON_MUSIC;
		}
		else if (name == "btn_sfx") {
			return (int)HUD_BUTTON.HUD_BUTTON_SFX;
		}
		else if (name == "btn_tutorial_replay") {
			return (int)HUD_BUTTON.HUD_TUTORIAL_REPLAY;
		}
		else if (name == "btn_tutorial_quit") {
			return (int)HUD_BUTTON.HUD_TUTORIAL_MAIN_MENU;
		}
		else if (name == "btn_tutorial_skip") {
			return (int)HUD_BUTTON.HUD_TUTORIAL_SKIP;
		}
		else if (name == "contents_hints") {
			return (int)HUD_BUTTON.HUD_TUTORIAL_CONTINUE;
		}
		else if (name == "contents_hints2") {
			return (int)HUD_BUTTON.HUD_TUTORIAL_CONTINUE;
		}
		else if (name == "overtime_popup") {
			return (int)HUD_BUTTON.HUD_BUTTON_OVERTIME_POPUP;
		}
		
		
		
		return -1;
	}
	
	public void EnableMascotMeter( bool enabled ) {
		mascot_meter.SetVisible( enabled );
	}
	
	/// <summary>
	/// Picks a localization key per mode, then shows and fades the text the same way
	/// SetOvertimeDescription does. Modes other than the three listed leave the key unset.
	/// </summary>
	public void ShowHUDTip() {
		string mode = string.Empty;
		
		switch (game_mode.GetMode()) {
		case GameMode.PHASE_SURVIVAL_MODE:
			mode = "MODE_TIP_SURVIVAL";
			break;
			
		case GameMode.PHASE_SUDDEN_DEATH_MODE:
			mode = "MODE_TIP_SUDDENDEATH";
			break;
			
		case GameMode.PHASE_TIMER_MODE:
			mode = "MODE_TIP_TIMEATTACK";
			break;
		}
		mode_description.gameObject.SetActive(true);
		mode_description.text = Localization.Instance.Translate(mode);
		mode_description.gameObject.SetGraphicAlpha(1f);
		UIAlphaFunctor alpha = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(mode_description.gameObject, 0.25f, 1.75f, UIFunctorLoopType.FUNCLOOP_NONE);
    	alpha.final_alpha = 0f;
	}
	
	public void AddRankIncrease( RankUnlockInfo next ) {
		results_screen.AddRankIncrease( next );
	}
	
	/// <summary>
	/// The three functors are staggered by their third argument. Example: with delay 0.5 the text
	/// grows to 1.2 times 0.2 at 0.5, shrinks back at 0.6 and fades out at 1.5, which is delay plus
	/// lingerDuration. With NONE the previous text is reused.
	/// </summary>
	public void ShowOvertimeMessage( OvertimeTier level, float delay ) {
		float lingerDuration = 1f;
		
		overtime_description.SetActive(true);
		Text overtime_text = overtime_description.GetComponent<Text>();
		if (level != OvertimeTier.NONE) {
			overtime_text.text = Localization.Instance.Translate( OVERTIME_STRINGS[(int)level] );
		}
		float defaultSize = 0.2f;
		overtime_text.transform.localScale = new Vector3(defaultSize,defaultSize,defaultSize);
		overtime_text.color = Color.white;
		
		UIScaleFunctor in_scale = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(overtime_description, 0.1f, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		in_scale.final_scale = new Vector3(defaultSize,defaultSize,defaultSize) * 1.2f;
		UIScaleFunctor out_scale = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(overtime_description, 0.05f, delay + 0.1f, UIFunctorLoopType.FUNCLOOP_NONE);
		out_scale.final_scale = new Vector3(defaultSize,defaultSize,defaultSize);
		
		UIAlphaFunctor alpha = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(overtime_description, 0.1f, delay + lingerDuration, UIFunctorLoopType.FUNCLOOP_NONE);
    	alpha.final_alpha = 0f;
    	// recurse applies the fade to the message's children as well.
    	alpha.recurse = true;
	}
	
	public void ShowDunkStreakMessage( string message ) {
	}
		
	/// <summary>
	/// Posts only if a post was requested before login, and clears the request so it happens at
	/// most once per request.
	/// </summary>
	private void OnFacebookLogin( bool logged_in ) {
		if (logged_in && post_score_pending) {
			PostScoreToFacebook();
			post_score_pending = false;
		}
	}
	
	/// <summary>
	/// Analytics label for a mode. Modes without their own case are reported as "Arcade", the same
	/// as survival.
	/// </summary>
	private string GetGameModeString( GameMode mode_id ) {
		string mode = string.Empty;
		
		switch (mode_id) {
		case GameMode.PHASE_SURVIVAL_MODE:
			mode = "Arcade";
			break;
			
		case GameMode.PHASE_TIMER_MODE:
			mode = "Time Attack";
			break;
			
		case GameMode.PHASE_SUDDEN_DEATH_MODE:
			mode = "Sudden Death";
			break;
			
		default:
			mode = "Arcade";
			break;
		}
		
		return mode;
	}
	
	private void PostScoreToFacebook () {
		MelriLor.Analytics.AnalyticEvent analytic = new MelriLor.Analytics.AnalyticEvent( "Post to Facebook Pressed" );
		analytic.Send();
	}
	
	private void PostScoreToTwitter ()
	{
		MelriLor.Analytics.AnalyticEvent analytic = new MelriLor.Analytics.AnalyticEvent( "Post to Twitter Pressed" );
		analytic.Send();
	}
	
	public void SetPhaseParameters( GameMode restart, GameMode quit ) {
		restart_phase = restart;
		quit_phase = quit;
	}
	
	public bool IsPaused() {
		return paused;
	}
	
	/// <summary>
	/// Drives the menu, audio pause, button sprites and Time.timeScale (0 or 1) from one flag. It
	/// then raises OnGamePaused, which Start routed to OnGamePaused so the HUD timer follows. The
	/// sprites show On when the profile setting is true.
	/// </summary>
	public void SetPaused( bool _paused ) {
		paused = _paused;
		pause_menu.SetActive( paused );
		if (paused)
		{
			AudioManager.Instance.PauseAll();
			pauseMenuMusicState.State = Profile.activeProfile.MusicState ? (int)PauseMenuButtonState.BtnOn : (int)PauseMenuButtonState.BtnOff;
			pauseMenuSoundState.State = Profile.activeProfile.SFXState ? (int)PauseMenuButtonState.BtnOn : (int)PauseMenuButtonState.BtnOff;
		}
		else
			AudioManager.Instance.UnPauseAll();
		Time.timeScale = paused ? 0 : 1;
		SIFGameWorld.instance.GetGameEvents().OnGamePaused.Invoke( _paused );
	}
	
	/// <summary>
	/// Shares the mode with the mascot meter and the results screen, so all three read from the
	/// same game mode.
	/// </summary>
	public void SetGameMode( GameModeBase _game_mode ) {
		game_mode = _game_mode;
		mascot_meter.SetGameMode( game_mode );
		results_screen.mode = game_mode;
	}
	
	public void SetTimer( float timer ) {
		hud_timer.SetTime( timer );
	}
	
	public void OnGamePaused( bool paused ) {
		hud_timer.SetPaused( paused );
	}
	
	/// <summary>
	/// Called from Start. Hides every transient element, empties the crowns and score and resets
	/// the coin doubler text. Pending score_increases are not cleared.
	/// </summary>
	public void Reset() {
		hud_timer.Reset();
		dunk_streak.gameObject.SetActive(false);
		dunk_streak_message.gameObject.SetActive(false);
		ResetDunkStreak();
		overtime_description.SetActive(false);
		combo_string.gameObject.SetActive(false);
		mascot_description.gameObject.SetActive(false);
		mode_description.gameObject.SetActive(false);
		SetMascotCountdownVisible( false );
		overtime_popup.SetActive(false);
		
		SetCrownsVisible( false );
		coin_doubler_text.gameObject.SetActive(false);
		coin_doubler_text.text = "x2";
		SetCrowns( 0 );
		
		SetScore( 0 );
		results_screen.DisableAds();
		
		tutorial_screen.Reset();
	}
	
	/// <summary>
	/// Three foul icons are assumed. An icon whose index is below fouls is hidden and the rest are
	/// shown. Example: fouls = 1 hides icon 0 and shows icons 1 and 2.
	/// </summary>
	public void SetFouls( int fouls ) {
		for (int i = 0; i < 3; i++) {
			if (i < fouls) {
				SetFoulState( i, true);
			}
			else {
				SetFoulState( i,false);
			}
		}
	}
	
	/// <summary>
	/// Only deactivates icons. Example: max_fouls = 2 hides icon 2, and this method never
	/// reactivates an icon.
	/// </summary>
	public void SetMaxFouls( int max_fouls ) {
		for (int i = 0; i < 3; i++) {
			if (i >= max_fouls) {
				fouls_root.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// In sudden death, state is forced true, so every icon is hidden. An icon going from hidden to
	/// shown pops in, scaling from 2 down to 1 while fading in, with the fade applied to its
	/// children as well.
	/// </summary>
	private void SetFoulState( int index, bool state ) {
		if (game_mode.game_mode == GameMode.PHASE_SUDDEN_DEATH_MODE)
			state = true;
		
		GameObject foul_icon = fouls_root.transform.GetChild(index).gameObject;
		
		if (!foul_icon.activeSelf && !state) {
			foul_icon.transform.localScale = Vector3.one * 2f;
			foul_icon.SetGraphicAlpha(0f);
			
			float scaleTime = 0.5f;
			float alphaTime = 0.4f;
			UIScaleFunctor scale = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(foul_icon, scaleTime, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
    		scale.final_scale = Vector3.one;
			UIAlphaFunctor alpha = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(foul_icon, alphaTime, 0f, UIFunctorLoopType.FUNCLOOP_NONE);
			alpha.final_alpha = 1f;
			alpha.recurse = true;
		}
		foul_icon.SetActive( !state );
	}
	
	public GameObject GetHighlight() {
		return high_score_highlight;
	}
	
	public GameObject GetScore() {
		return score_label.gameObject;
	}
}
