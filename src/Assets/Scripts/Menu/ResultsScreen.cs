/*
 * Runs the post-game results screen as a state machine over RESULTS_STATE. The sequence is an
 * intro with the king and score, then bonus tallies, earned crowns, and an animated rank bar that
 * plays out each rank gained. After that come a continue prompt or victory popup, an optional
 * trick tutorial, and finally hint pages with the menu buttons. Game code first feeds it through
 * EndGame, SetTotalScore, SetCrowns, SetRankBonus, AddRankIncrease and the list from
 * GetBonusVector, then calls SetState with the initial state. Update advances states on per-state
 * timers and drives the rank bar, while the Button handlers let a tap skip an animation to its end
 * values. Nearly all motion comes from UI functors (position, scale, alpha, count-up, callback)
 * attached to GameObjects with a duration and a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MelriLor.Analytics;

/// <summary>
/// Scores, crowns, rank progress and the current state live in fields shared by the setup methods,
/// Update and the button handlers, so the setter calls must come before the states that read them.
/// </summary>
public class ResultsScreen : MonoBehaviour {

	private const float DEFAULT_TRANSITION_TIME = 10.0f;
	/// <summary>
	/// Passed as the duration argument of the rotate functors on the crown and bonus glows.
	/// </summary>
	private const float GLOW_ROTATE_SPEED = 6.0f;
	/// <summary>
	/// Seconds before the Rank Bonus label pops and fades in, so it follows the staggered bonus
	/// slots.
	/// </summary>
	private const float RANK_BONUS_DELAY = 2.0f;
	/// <summary>
	/// Sudden death scores are multiplied by this before the comment lookup, so a sudden death
	/// score of 12 is ranked like 600 in normal play.
	/// </summary>
	private const int SUDDEN_DEATH_COMMENT_SCALAR = 50;

	/// <summary>
	/// Rank captured by EndGame before this game's XP counts; compared with final_rank to detect a
	/// rank change.
	/// </summary>
	private RankUnlockInfo initial_rank;
	private RankUnlockInfo final_rank;
	/// <summary>
	/// Fractions of the current rank's XP span. ranking_bar_progress is the animated value: it can
	/// drop to -0.25 between level-ups and is clamped only when drawn.
	/// </summary>
	private float initial_ranking_bar_progress;
	private float ranking_bar_progress;
	private float final_ranking_bar_progress;

	private int initial_xp;
	/// <summary>
	/// How many entries of rank_increases the bar animation has already played out; ButtonTap uses
	/// it to grant only the remaining crown bonuses.
	/// </summary>
	private int number_of_level_ups;

	/// <summary>
	/// Ranks gained this game, in order, filled through AddRankIncrease. The gesture of the last
	/// entry decides whether a trick tutorial and the trick hint follow.
	/// </summary>
	private List<RankUnlockInfo> rank_increases = new List<RankUnlockInfo>();
	
	/// <summary>
	/// Seconds each state waits before Update moves to the next, indexed by the state's integer
	/// value. A 0 means the state never advances on a timer and waits for taps, buttons or the rank
	/// bar logic.
	/// </summary>
	private float[] TRANSITION_TIMES = {
		0.0f, // RESULTS_NONE
		2.0f, // RESULTS_INITIAL
		3.5f, // RESULTS_SCOREBOARD_BONUSES
		3.5f, // RESULTS_SCOREBOARD_CROWNS
		0.0f, // RESULTS_SCOREBOARD_RANK
		0.0f, // RESULTS_SCOREBOARD_CONTINUE
		0.0f, // RESULTS_TUTORIAL
		.01f, // RESULTS_POST_TUTORIAL
		0.0f, // RESULTS_HINTS
	};
	
	private Gesture[] GESTURE_ORDER = { 
		Gesture.WINDMILL, Gesture.REBOUND, Gesture.HANGTIME, Gesture.BALL_SWITCH, 
		Gesture.AIR_GORDON, Gesture.ALLEYOOP, Gesture.DOUBLE_WINDMILL, 
		Gesture.SUPERMAN, Gesture.TOMAHAWK, Gesture.BOTTOMS_UP, 
		Gesture.ROCK_THE_CRADLE, Gesture.DOUBLE_CLUTCH };
	
	/// <summary>
	/// Localization keys. The score format takes a band name from COMMENT_STRING_MAP and a comment
	/// number from 1 to 3, giving keys such as RESULT_OK_501-750_COMMENT2.
	/// </summary>
	private string COMMENT_RANK_FORMAT = "RESULT_RANK{0}_COMMENT1";
	private string COMMENT_SCORE_FORMAT = "RESULT_{0}_COMMENT{1}";
	private string COMMENT_NO_RANK_FORMAT = "RESULTS_NORANKUP{0}";
	
	/// <summary>
	/// Parallel to COMMENT_KING_MAP and COMMENT_VALUE_MAP: the first index whose bound in
	/// COMMENT_VALUE_MAP exceeds the score picks both the comment band and the king pose.
	/// </summary>
	private string[] COMMENT_STRING_MAP = { "POOR_0-250", "POOR_251-500", "OK_501-750",
		"OK_751-1500", "GOOD_1501-3000", "GOOD_3001-5000", "OUTSTANDING_5000+" };
	
	private KING_STATE[] COMMENT_KING_MAP = { KING_STATE.KING_STATE_POOR, KING_STATE.KING_STATE_POOR, 
		KING_STATE.KING_STATE_OKAY, KING_STATE.KING_STATE_OKAY, KING_STATE.KING_STATE_GOOD,
		KING_STATE.KING_STATE_GOOD, KING_STATE.KING_STATE_GOOD };
	
	/// <summary>
	/// Exclusive upper bounds per band. A score of 600 fails 250 and 500 and stops at 750, which is
	/// index 2, giving OK_501-750 and KING_STATE_OKAY. int.MaxValue catches every remaining score.
	/// </summary>
	private int[] COMMENT_VALUE_MAP = { 250, 500, 750, 1500, 3000, 5000, int.MaxValue };

	private List<Bonus> bonuses = new List<Bonus>();
	/// <summary>
	/// Hint screens that the forward and back buttons cycle through; rebuilt on each entry to the
	/// hints state.
	/// </summary>
	private List<HINT_SCREEN> valid_hints = new List<HINT_SCREEN>();
	public GameObject results_root;
	private int unlock_index = -1;
	/// <summary>
	/// Position within valid_hints, not a HINT_SCREEN value.
	/// </summary>
	private int hint_index = 0;
	/// <summary>
	/// Set by code rather than the inspector. It supplies the game mode, burst effects and trick
	/// tutorial setup, so it must be assigned before any state runs.
	/// </summary>
	[HideInInspector]
	public GameModeBase mode;

	//Game State
	private RESULTS_STATE current_state = RESULTS_STATE.RESULTS_STATE_NONE;
	/// <summary>
	/// Pose currently shown under king_image; SetKingImage compares against it to skip redundant
	/// swaps.
	/// </summary>
	private KING_STATE current_king = KING_STATE.KING_STATE_NONE;
	/// <summary>
	/// Seconds since the last state change; ButtonTap sets it negative to add a short lockout.
	/// </summary>
	private float transition_time;

	//UI
	public GameObject background;
	public GameObject speech_bubble;
	public GameObject king_image;
	public GameObject hints;
	public GameObject buttons;
	public GameObject corner_score;
	public GameObject victory_popup;

	public Text tap_to_continue;

	public GameObject btn_facebook;
	public GameObject btn_twitter;

	public GameObject affordable_icon;

	public GameObject game_center_btn;

	public GameObject results;
	public GameObject results_score;
	public GameObject results_bonuses;
	public GameObject results_crowns;
	public GameObject results_ranking;
	public GameObject results_coinnum;

	public Text score_total;
	public Text score_best;
	public GameObject score_best_header;
	public GameObject score_high_score;
	public Text score_title;
	public GameObject bonus_streak;
	public GameObject bonus_one;
	public GameObject bonus_two;
	public GameObject bonus_three;
	public Text rank_bonus_label;

	public Text crowns_value;
	public GameObject crowns_glow;

	public Text rankings_title;
	public GameObject rankings_continue;
	public Text rankings_bonus;
	public GameObject rankings_bar;
	public GameObject rankings_bar_glow;
	public GameObject rankings_bar_cap;
	public GameObject rankings_bar_fill;
	/// <summary>
	/// Local x of the fill bar's left edge, captured in Start; SetBarValue uses it to keep that
	/// edge fixed while the bar scales.
	/// </summary>
	private float barStartX;
	public GameObject replay_btn;


	//Values from results
	public Text crowns_total;
	/// <summary>
	/// Crowns earned this game and the displayed running total. total_crowns grows as earned crowns
	/// and rank bonuses are counted in.
	/// </summary>
	private int earnt_crowns = 0;
	private int total_crowns = 0;

	private int score = 0;
	private int high_score = 0;
	private bool is_high_score = false;
	/// <summary>
	/// Multiplier applied to each bonus amount. A value of 0 skips the bonus state entirely, and
	/// values above 1 show the Rank Bonus label and rescale the bonus texts.
	/// </summary>
	private float rank_bonus = 0.0f;

	// effects
	private Vector3 ranking_bonus_origin;

	/// <summary>
	/// Hides the social buttons, menu buttons, hints and king until later states reveal them, and
	/// records the bar geometry SetBarValue needs.
	/// </summary>
	void Start() {
		InitResultsChunk(results);
		results.SetActive(true);
		btn_facebook.SetActive(false);
        btn_twitter.SetActive(false);

		buttons.SetActive(false);
		hints.SetActive(false);
		king_image.SetActive(false);

		// The fill's center x minus half its unscaled width gives its left edge; center 0 and
		// width 200 give -100.
		barStartX = rankings_bar_fill.transform.localPosition.x - rankings_bar_fill.GetComponent<RectTransform>().rect.size.x*0.5f;
	}

	/// <summary>
	/// Shows the king_image child whose index equals the KING_STATE value. With transition, the old
	/// pose is hidden and the new one pops. Without it, every child is hidden and the new pose
	/// appears at full alpha and unit scale. Asking for the current pose or NONE changes nothing on
	/// screen, though current_king is still updated.
	/// </summary>
	void SetKingImage(KING_STATE king_state, bool transition = false) {
		GameObject new_state = king_image.transform.GetChild((int)king_state).gameObject;

		if (king_state != current_king && king_state != KING_STATE.KING_STATE_NONE) {
			if (transition) {
				if (current_king != KING_STATE.KING_STATE_NONE) {
					GameObject old_state = king_image.transform.GetChild((int)current_king).gameObject;
					old_state.SetActive(false);
				}

				new_state.SetActive(true);

				//Pop the king into action
				Vector3 end_scale = new Vector3(1.05f, 1.05f, 1.0f);
				PopObject(new_state, Vector3.one, end_scale, 0.1f);
			} else {
				foreach (Transform state in king_image.transform) {
					state.gameObject.SetActive(false);
				}
				new_state.SetActive(true);
				new_state.SetGraphicAlpha(1.0f);
				new_state.transform.localScale = Vector3.one;
			}
		}

		current_king = king_state;
	}

	/// <summary>
	/// Picks the pose from the first score band whose bound the score is below, scaling sudden
	/// death scores first. For example, 12 in sudden death becomes 600, which lands in band 2 and
	/// gives KING_STATE_OKAY.
	/// </summary>
	void SetKingImageByScore(int score, bool transition) {
		for (int i = 0; i < (int)COMMENT_RANGE.COMMENT_RANGE_MAX; i++) {
			if (mode.GetMode() == GameMode.PHASE_SUDDEN_DEATH_MODE) {
				if (score*SUDDEN_DEATH_COMMENT_SCALAR < COMMENT_VALUE_MAP[i]) {
					SetKingImage(COMMENT_KING_MAP[i], transition);
					break;
				}
			} else {
				if (score < COMMENT_VALUE_MAP[i]) {
					SetKingImage(COMMENT_KING_MAP[i], transition);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Translates the key and writes it into the bubble's first child Text, optionally popping the
	/// bubble.
	/// </summary>
	void SetMessage(string message, bool pop_message) {
		Text comment_text = speech_bubble.transform.GetChild(0).GetComponent<Text>();
		comment_text.text = Localization.Instance.Translate(message);

		if (pop_message) {
			//Pop the message
			Vector3 message_end_scale = new Vector3(1.05f, 1.05f, 1.0f);
			PopObject(speech_bubble, Vector3.one, message_end_scale, 0.1f);
		}
	}

	void SetMessageByScore(int score, bool pop_message) {
		//Get the number of available comments for the message
		int comment_number = 3;
		// Random.Range with int bounds excludes the upper bound, so the comment number is 1, 2 or
		// 3.
		int comment_id = Random.Range(0, comment_number)+1;

		if (mode.GetMode() == GameMode.PHASE_SUDDEN_DEATH_MODE) {
			score *= SUDDEN_DEATH_COMMENT_SCALAR;
		}

		// Returns at the first band the score is below; a score of 600 with comment 2 gives
		// RESULT_OK_501-750_COMMENT2.
		for (int i = 0; i < (int)COMMENT_RANGE.COMMENT_RANGE_MAX; i++) {
			if (score < COMMENT_VALUE_MAP[i]) 
			{
				SetMessage(string.Format(COMMENT_SCORE_FORMAT, COMMENT_STRING_MAP[i], comment_id), pop_message);
				return;
			}
		}
	}

	/// <summary>
	/// Runs the setup for the requested state, then records it as current. The bonus state with a
	/// zero rank_bonus recurses into the next state and returns, so that inner call records its own
	/// state. RESULTS_STATE_MAX is ignored and leaves current_state as it was.
	/// </summary>
	public void SetState(RESULTS_STATE new_state) {
		switch (new_state) {

		case RESULTS_STATE.RESULTS_STATE_INITIAL:
			SetupStateInitial();
			break;
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_BONUSES:
            if (rank_bonus != 0)
            {
                SetupStateScoreboardBonuses();
            }
            else
            {
                SetState(new_state + 1);
                return;
            }
			break;
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_CROWNS:
			SetupStateScoreboardCrowns();
			break;
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_RANK:
			SetupStateScoreboardRanking();
			break;
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_CONTINUE:
			SetupStateScoreboardContinue();
			break;
		case RESULTS_STATE.RESULTS_STATE_TUTORIAL:
			SetupStateTutorial();
			break;
		case RESULTS_STATE.RESULTS_STATE_POST_TUTORIAL:
			SetupStatePostTutorial();
			break;
		case RESULTS_STATE.RESULTS_STATE_HINTS:
			// Progress is saved before the final hints screen is built.
			Profile.activeProfile.Save();
			SetupStateHints();
			break;
		case RESULTS_STATE.RESULTS_STATE_MAX:
			return;
		default:
			break;
		} 

		current_state = new_state;
	}

	/// <summary>
	/// Resets the screen and lays out the intro timeline. The king starts at minus twice the HUD
	/// canvas width and moves to its laid-out position. The speech bubble grows from zero scale at
	/// 0.7 s (0.25 + 0.3 + 0.15), and the score slides and fades in at 1.1 s (0.2 + 0.7 + 0.2).
	/// Leftover functors on these objects are removed first so old animations do not fight the new
	/// ones.
	/// </summary>
	private void SetupStateInitial() {
		hint_index = 0;
		transition_time = 0.0f;
		results_root.SetActive(true);
		background.SetActive(true);
		speech_bubble.SetActive(true);
		king_image.SetActive(true);
		results.SetActive(true);

		results_score.SetActive(true);

		score_high_score.SetActive(false);
		score_title.text = "Score";

		//Delete all functors
		UIBaseFunctor.RemoveAllFunctors(king_image);
		UIBaseFunctor.RemoveAllFunctors(speech_bubble);
		UIBaseFunctor.RemoveAllFunctors(results_score);

		Vector3 king_initial_position = new Vector3(-SIFGameWorld.instance.hudCanvasRect.sizeDelta.x*2.0f, 0.0f, 0.0f);
		SetMessage("RESULTS_HOWYOUDID", false);
		SetKingImage(KING_STATE.KING_STATE_TUT1);

		//Fly the King In
		float king_transition_duration = 0.25f;
		float king_transition_time = 0.3f;
		float speech_delay = king_transition_duration + king_transition_time + 0.15f;
		float speech_duration = 0.2f;
		float score_duration = 0.3f;
		float total_duration = speech_duration + speech_delay + 0.2f;

		//Move the king in from the left
		Vector3 final_position = king_image.transform.position;
		king_image.transform.position = king_initial_position;
		UIPositionFunctor king_position_functor = UIBaseFunctor.CreateFunctor<UIPositionFunctor>(king_image, king_transition_duration, king_transition_time, UIFunctorLoopType.FUNCLOOP_NONE);
		king_position_functor.final_position = final_position;

		speech_bubble.SetGraphicAlpha(1.0f);
		speech_bubble.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		//Swing In the Speech Bubble
		UIScaleFunctor speech_bubble_functor = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(speech_bubble, speech_duration, speech_delay, UIFunctorLoopType.FUNCLOOP_NONE);
		speech_bubble_functor.final_scale = new Vector3(1.0f, 1.0f, 1.0f);

		//Play Sound
		AudioManager.PlaySoundDelayed("bonus", speech_delay);

		//Move the score in from near the bottom
		Vector3 results_score_offset = new Vector3(0.0f, -5.0f, 0.0f);

		// The score starts offset by 5 units on y and moves back to its laid-out position while
		// fading in from alpha 0.
		Vector3 scoreboard_position = results_score.transform.position;
		results_score.transform.position = scoreboard_position-results_score_offset;
		results_score.SetGraphicAlpha(0.0f);
		UIPositionFunctor score_functor = UIBaseFunctor.CreateFunctor<UIPositionFunctor>(results_score, score_duration, total_duration, UIFunctorLoopType.FUNCLOOP_NONE);
		score_functor.final_position = scoreboard_position;
		UIAlphaFunctor score_alpha_functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(results_score, score_duration, total_duration, UIFunctorLoopType.FUNCLOOP_NONE);
		score_alpha_functor.final_alpha = 1.0f;
		score_alpha_functor.recurse = true;

		// Writes the game score immediately; the bonus state later counts score_total up again
		// from 0.
		SetTotalScoreWidgets(score, is_high_score);
		score_best.text = "" + high_score;

		Text corner_score_text = corner_score.transform.GetChild(0).GetComponent<Text>();
		corner_score_text.text = "" + score;

		AudioManager.PlayMusic("Music_Results");
	}
	
	/// <summary>
	/// Shows up to four bonuses in fixed slots, each starting 0.2 s after the previous; any beyond
	/// the fourth are not displayed. Each SetupBonus call also adds its scaled amount into score.
	/// </summary>
	private void SetupStateScoreboardBonuses() {
		results_bonuses.SetActive(true);
		int num_bonuses = bonuses.Count;
		if (num_bonuses > 0) {
			SetupBonus(bonus_streak, 0.0f, bonuses[0]);
		}
		if (num_bonuses > 1) {
			SetupBonus(bonus_one, 0.2f, bonuses[1]);
		}
		if (num_bonuses > 2) {
			SetupBonus(bonus_two, 0.4f, bonuses[2]);
		}
		if (num_bonuses > 3) {
			SetupBonus(bonus_three, 0.6f, bonuses[3]);
		}

		// The label is shown and animated only when the multiplier actually raises bonuses,
		// popping and fading in after RANK_BONUS_DELAY.
		if (rank_bonus > 1.0f) {
			rank_bonus_label.gameObject.SetActive(true);
			rank_bonus_label.text = "Rank Bonus";
			Vector3 end_scale = rank_bonus_label.transform.localScale;
			PopObject(rank_bonus_label.gameObject, end_scale, end_scale * 1.2f, 0.2f, RANK_BONUS_DELAY);
			rank_bonus_label.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			UIAlphaFunctor rank_alpha_functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(rank_bonus_label.gameObject, 0.5f, RANK_BONUS_DELAY, UIFunctorLoopType.FUNCLOOP_NONE);
			rank_alpha_functor.final_alpha = 1.0f;
			rank_alpha_functor.recurse = true;
		}

		float title_change_base_delay = 3.4f;
		// At least three slots' worth of stagger is used, so with 2 bonuses the title changes at
		// 0.2 × 3 + 3.4 = 4.0 s, and with 4 bonuses at 4.2 s.
		num_bonuses = Mathf.Max (num_bonuses, 3);
		float time_change_delay = 0.2f*num_bonuses + title_change_base_delay;
		// The callback functor's duration is the wait; SetScoreTitle runs when it ends.
		UICallbackFunctor score_title_functor = UIBaseFunctor.CreateFunctor<UICallbackFunctor>(score_title.gameObject, time_change_delay, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
		score_title_functor.SetOnEnd<Text>(SetScoreTitle, score_title);

		Text corner_score_text = corner_score.transform.GetChild(0).GetComponent<Text>();
		corner_score_text.text = string.Format ("{0}", score);
	}

	/// <summary>
	/// Shows the score's comment and king pose, then cross-fades from bonuses to crowns. The
	/// earned-crowns number swoops toward the coin counter from a (-30, -30) offset starting at 1.3
	/// s and fades during its last 0.1 s, while the total counts up over 0.3 s from 1.8 s.
	/// </summary>
	private void SetupStateScoreboardCrowns() {
		SetMessageByScore(score, true);
		SetKingImageByScore(score, true);

		TransitionBetween(results_bonuses, results_crowns);

		UIRotateFunctor functor = UIBaseFunctor.CreateFunctor<UIRotateFunctor>(crowns_glow, GLOW_ROTATE_SPEED, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);

		crowns_value.gameObject.transform.localPosition = Vector3.zero;
		float time_to_origin = 0.5f;
		float total_time = 1.3f;
		SwoopAndFade(crowns_value.gameObject, results_coinnum.transform.position, new Vector3(-30.0f, -30.0f, 0.0f), time_to_origin, total_time, 0.1f);
		SetCrownWidgets(0.3f, total_time + time_to_origin);
		// Added after SetCrownWidgets, which reads the old total as the count-up start; from here
		// on, total_crowns includes this game's crowns.
		total_crowns += earnt_crowns;

		results_coinnum.SetActive(true);
		results_coinnum.SetGraphicAlpha(0.0f);

		//Fade The crown image in
		UIAlphaFunctor functor2 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(results_coinnum, 0.3f, 0.4f, UIFunctorLoopType.FUNCLOOP_NONE);
		functor2.final_alpha = 1.0f;
		functor2.recurse = true;
	}

	/// <summary>
	/// Cross-fades to the rank panel, shows the starting rank's title, and computes the target fill
	/// for the rank the profile now holds. Update then animates from initial_ranking_bar_progress
	/// to that target, passing through each gained rank.
	/// </summary>
	private void SetupStateScoreboardRanking() {
		TransitionBetween(results_crowns, results_ranking);

		rankings_continue.SetActive(false);
		rankings_bonus.gameObject.SetActive(false);
		rankings_bar_glow.SetActive(false);
		rankings_title.text = GenerateRankString(initial_rank);


		Rank final_rank_key = Profile.activeProfile.GetRank();
		final_rank = Profile.activeProfile.GetRankInfo(final_rank_key);
		
		int current_xp = Profile.activeProfile.GetXp();
		int next_level_xp = 0;

		if (final_rank_key != Rank.KING) {
			next_level_xp = Profile.activeProfile.GetRankInfo(final_rank_key+1).required_xp;
			// Fraction through the current rank's XP span: required 1000, next 2000 and 1500 XP
			// give 0.5. The float cast avoids integer division.
			final_ranking_bar_progress = (current_xp - final_rank.required_xp)/((float)(next_level_xp - final_rank.required_xp));
		} else {
			// The top rank has no next rank, so the bar is shown full.
			final_ranking_bar_progress = 1.0f;
		}

		ranking_bar_progress = initial_ranking_bar_progress;
	}
	
	/// <summary>
	/// Reaching the top rank in this game replaces the continue prompt with the victory popup,
	/// fading out the score, rank panel and bubble, and returns early; ButtonClosePopup moves on
	/// from there. Any other rank change leaves the current message as it is, and no change picks a
	/// random no-rank-up comment from 1 to 5.
	/// </summary>
	private void SetupStateScoreboardContinue() {
		//Check if should beat the game!
		if (final_rank.rank != initial_rank.rank) {
			if (final_rank.rank == Rank.KING) {
				//Get rid of the scoreboard etc
				UIAlphaFunctor functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(results_score, 0.3f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
				functor.final_alpha = 0.0f;

				UIAlphaFunctor functor2 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(results_ranking, 0.3f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
				functor2.final_alpha = 0.0f;

				//Drop the comment bubble
				UIAlphaFunctor functor3 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(speech_bubble, 0.3f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
				functor3.final_alpha = 0.0f;

				//Pop the Victory Popup
				victory_popup.SetActive(true);
				victory_popup.transform.localScale = Vector3.zero;
				UIScaleFunctor functor4 = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(victory_popup, 0.1f, 0.4f, UIFunctorLoopType.FUNCLOOP_NONE);
				functor4.final_scale = Vector3.one;
				return;
			}
		} else {
			int comment_number = 5;
			int comment_id = Random.Range(0, comment_number)+1;
			SetMessage(string.Format(COMMENT_NO_RANK_FORMAT, comment_id), true);
		}

		// With no ranks gained, the king returns to its neutral pose.
		if (rank_increases.Count <= 0) {
			SetKingImage(KING_STATE.KING_STATE_TUT1, true);
		}

		foreach (Transform button in buttons.transform) {
			button.gameObject.SetActive(false);
		}
		rankings_continue.SetActive(true);
		rankings_continue.transform.localScale = Vector3.one;
		// Pulses the continue prompt between scale 1 and 1.1, 0.6 s per leg after a 1 s delay.
		UIScaleFunctor functor1 = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(rankings_continue, 0.6f, 1.0f, UIFunctorLoopType.FUNCLOOP_FLIPFLOP);
		functor1.final_scale = Vector3.one*1.1f;
	}
	
	/// <summary>
	/// Hides the results UI so the trick tutorial that Update sets up after one second has the
	/// screen.
	/// </summary>
	private void SetupStateTutorial() {
		king_image.SetActive(false);
		speech_bubble.SetActive(false);
		results.SetActive(false);
		hints.SetActive(false);
		buttons.SetActive(false);
	}
	
	/// <summary>
	/// Restores the UI hidden by the tutorial state; its short timer then advances to the hints
	/// state.
	/// </summary>
	private void SetupStatePostTutorial() {
		king_image.SetActive(true);
		speech_bubble.SetActive(true);
		results.SetActive(true);
		hints.SetActive(true);
		buttons.SetActive(true);
	}
	
	/// <summary>
	/// Builds the final screen. It shows the banner ad, pops then shrinks and fades the speech
	/// bubble, and swaps the scoreboard for the hint pages, menu buttons and corner score. It then
	/// chooses which hints to offer and whether replay is shown.
	/// </summary>
	private void SetupStateHints() {
        SetupAds();

		bool level_up = final_rank.rank != initial_rank.rank;

		float end_scale = 1.05f;
		float delay = 0.0f;
		float duration = 0.15f;
		PopObject(speech_bubble, Vector3.one, Vector3.one*end_scale, duration, delay);

		// The bubble shrinks to zero from 0.15 s and fades out from 0.2 s.
		UIAlphaFunctor functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(speech_bubble, 0.05f, (duration + delay+0.05f), UIFunctorLoopType.FUNCLOOP_NONE);
		functor.final_alpha = 0.0f;
		functor.recurse = true;
		UIScaleFunctor functor2 = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(speech_bubble, 0.1f, (duration + delay), UIFunctorLoopType.FUNCLOOP_NONE);
		functor2.final_scale = Vector3.zero;
		
		results.SetActive(false);
        btn_facebook.SetActive(false);
        btn_twitter.SetActive(false);
		results_ranking.SetActive(false);
		corner_score.SetActive(true);
		hints.SetActive(true);
		results_coinnum.SetActive(false);
		buttons.SetActive(true);
		foreach (Transform button in buttons.transform) {
			button.gameObject.SetActive(true);
		}
		game_center_btn.SetActive(true);

		// After a rank-up, the hints scale in and the buttons fade in from 0.15 s; EnableButtons
		// runs at 0.35 s and adds a star burst.
		if (level_up) {
			{
				hints.transform.localScale = Vector3.zero;
				UIScaleFunctor hint_scale_functor = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(hints, 0.1f, (delay + duration), UIFunctorLoopType.FUNCLOOP_NONE);
				hint_scale_functor.final_scale = Vector3.one;
				
				buttons.SetGraphicAlpha(0.0f);
				float buttons_delay = duration + delay;
				
				UIAlphaFunctor alpha_functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(buttons, 0.1f, buttons_delay, UIFunctorLoopType.FUNCLOOP_NONE);
				alpha_functor.final_alpha = 1.0f;
				alpha_functor.recurse = true;
				UICallbackFunctor enable_buttons_functor = UIBaseFunctor.CreateFunctor<UICallbackFunctor>(buttons, buttons_delay+0.2f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
				enable_buttons_functor.SetOnEnd<GameObject>(EnableButtons, buttons);
			}
		} else {
			buttons.SetActive(true);
		}

		valid_hints.Clear();
		Gesture rank_gesture = Gesture.NUM_GESTURES;

		if (rank_increases.Count > 0) {
			rank_gesture = rank_increases [rank_increases.Count - 1].gesture;
		}

		// A newly learned trick offers only the trick-learned page; otherwise every HINT_SCREEN
		// value from 1 up to HS_MAX - 1 is offered.
		if (rank_increases.Count > 0 && rank_increases [rank_increases.Count - 1].gesture != Gesture.INVALID_GESTURE) {
			valid_hints.Add (HINT_SCREEN.HS_TRICK_LEARNED);
		} else {
			for (int i = 1; i < (int)HINT_SCREEN.HS_MAX; ++i) {
				valid_hints.Add ((HINT_SCREEN)i);
			}
		}

		// rank_gesture keeps NUM_GESTURES when no ranks were gained, and then the starting page is
		// random; otherwise hint_index keeps the 0 set by SetupStateInitial.
		if (rank_gesture == Gesture.NUM_GESTURES) {
			hint_index = Random.Range(0, valid_hints.Count);
		}
		ShowHintForIndex(hint_index);
		
		replay_btn.SetActive(true);
		// Outside sudden death, replay is offered only while the mascot can be used.
		if (mode.GetMode() != GameMode.PHASE_SUDDEN_DEATH_MODE) {
			bool can_use_mascot = MascotManager.instance.CanUseMascot();
			if (!can_use_mascot) {
				replay_btn.SetActive(false);
			}
		}



		tap_to_continue.gameObject.SetActive(false);

		// Shows the store's affordable marker if anything can now be bought.
		HandleStoreButtonAffordable();
	}

	/// <summary>
	/// Counts score_total from from_value to to_value. The first time a high score is reached, the
	/// high-score badge fades in while the best header and value fade out, 0.1 s before the count
	/// ends, and a burst fires 0.1 s after it. The activeSelf check keeps later bonus calls from
	/// repeating this.
	/// </summary>
	private void SetTotalScoreWidgets(int from_value, int to_value, bool _is_high_score, float duration, float delay) {
		//Score total
		UITextValueFunctor functor1 = UIBaseFunctor.CreateFunctor<UITextValueFunctor>(score_total.gameObject, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor1.start_value = from_value;
		functor1.end_value = to_value;

		if (_is_high_score && !score_high_score.activeSelf) {
			score_high_score.SetActive(true);
			score_high_score.SetGraphicAlpha(0.0f);
			
			UIAlphaFunctor functor3 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(score_high_score, 0.2f, (duration+delay-0.1f), UIFunctorLoopType.FUNCLOOP_NONE);
			functor3.final_alpha = 1.0f;
			
			UIAlphaFunctor functor4 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(score_best_header, 0.2f, (duration+delay-0.1f), UIFunctorLoopType.FUNCLOOP_NONE);
			functor4.final_alpha = 0.0f;
			
			UIAlphaFunctor functor5 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(score_best.gameObject, 0.2f, (duration+delay-0.1f), UIFunctorLoopType.FUNCLOOP_NONE);
			functor5.final_alpha = 0.0f;
			
			// The callback's duration acts as its delay, so it fires at delay + duration + 0.1 s.
			UICallbackFunctor fire_high_score_effect_functor = UIBaseFunctor.CreateFunctor<UICallbackFunctor>(score_high_score, (delay + duration+0.1f), 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
			fire_high_score_effect_functor.SetOnEnd<Vector3>(FireHighScoreEffect, score_high_score.transform.position);
		}
	}

	/// <summary>
	/// Instant version, used to show final values without animation.
	/// </summary>
	private void SetTotalScoreWidgets(int value, bool _is_high_score) {
		score_total.text = "" + value;
		if (_is_high_score) {
			score_best.gameObject.SetActive(false);
			score_best_header.SetActive(false);
			score_high_score.SetActive(true);
		}
	}

	/// <summary>
	/// Runs every frame. It auto-advances timed states, plays the rank-up ceremony while in the
	/// rank state, launches the trick tutorial once in the tutorial state, and adds to the
	/// profile's menu time.
	/// </summary>
	void Update() {
		
		//Check if auto change state
		float delta_time = Time.deltaTime;
		float old_time = transition_time;
		transition_time += delta_time;		
		float wait_time = TRANSITION_TIMES[(int)current_state];
		// A zero wait disables auto-advance. The timer resets before the change so the new state
		// starts from 0.
		if (transition_time > wait_time && wait_time > 0.0f) {
			transition_time = 0.0f;
			if (current_state < RESULTS_STATE.RESULTS_STATE_MAX) {
				SetState(current_state + 1);
			}
		}

		//Check if needs to play out the levelup ceremony
		if (current_state == RESULTS_STATE.RESULTS_STATE_SCOREBOARD_RANK && transition_time > 1.0f) {
			// The bar keeps filling while gained ranks remain to be shown or the final fill is not
			// yet reached; once both are done, the state moves on to continue.
			if (number_of_level_ups < rank_increases.Count || ranking_bar_progress < final_ranking_bar_progress) {
				float base_fill_rate = 0.3f;
				// The fill rate grows with the total distance to cover: initial 0.5, final 0.25
				// and one gained rank give 0.3 + 0.2 × 0.75 = 0.45 per second.
				ranking_bar_progress += delta_time*(base_fill_rate+0.2f*(final_ranking_bar_progress+ rank_increases.Count - initial_ranking_bar_progress));
				// Each time the bar passes full with a gained rank still pending, it restarts at
				// -0.25 so it rests empty briefly (clamped to 0 when drawn). The title switches to
				// that rank, and its crown bonus is granted, logged and animated.
				if (ranking_bar_progress > 1.0f && number_of_level_ups < rank_increases.Count) {
					//Set up the next iteration
					ranking_bar_progress = -0.25f;
					rankings_title.text = GenerateRankString(rank_increases[number_of_level_ups]);

					//Do the effect here
					rankings_bar_glow.SetActive(true);
					rankings_bar_glow.SetGraphicAlpha(0.0f);
					UIAlphaFunctor functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(rankings_bar_glow, 0.05f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
					functor.final_alpha = 1.0f;
					UIAlphaFunctor functor2 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(rankings_bar_glow, 0.1f, 0.1f, UIFunctorLoopType.FUNCLOOP_NONE);
					functor2.final_alpha = 0.0f;
					
					// Crowns go into the profile here, one rank at a time; ButtonTap grants any
					// that the animation did not reach.
					int crowns_gained = rank_increases[number_of_level_ups].crown_bonus;
					Profile.activeProfile.CrownsCurrency += crowns_gained;

					//Analytics
					AnalyticEvent ae = new AnalyticEvent("Currency Gained");
					ae.AddString("CurrencyType", "Crowns");
					ae.AddInt("Amount", crowns_gained);
					ae.AddString("ExchangedFor", "Rank");
					ae.AddInt("Balance", Profile.activeProfile.CrownsCurrency);
					ae.AddInt("PlayTime", (int)Bootstrap.Instance.TimeSinceBoot());
					ae.AddInt("ov:Gained", Profile.activeProfile.CrownsEarned);
					ae.AddInt("ov:Spent", Profile.activeProfile.CrownsSpent);
					Global.AddCommonSegmentationParameters(ae);
					ae.Send();
					
					rankings_bonus.text = "" + crowns_gained;
					float time_to_origin = 0.3f;
					float delay = 0.1f;
					rankings_bonus.transform.position = ranking_bonus_origin;
					rankings_bonus.gameObject.SetActive(true);
					rankings_bonus.gameObject.SetGraphicAlpha(1.0f);
					SwoopAndFade(rankings_bonus.gameObject, results_coinnum.transform.position, new Vector3(30.0f, -30.0f, 0.0f), time_to_origin, delay, 0.0f);

					SetKingImage(KING_STATE.KING_STATE_GOOD);

					// Uses the last gained rank's gesture to decide on the new-trick message.
					if (rank_increases[(rank_increases.Count - 1)].gesture != Gesture.INVALID_GESTURE) {
						SetMessage("RESULTS_NEW_TRICK", true);
					}

					//Add some star bursts so reward feels a little more special
					FireStarEffect(BURST_EFFECT.BURST_EFFECT_HUD, new Vector3(SIFGameWorld.instance.hudCanvasRect.sizeDelta.x*0.475f, -SIFGameWorld.instance.hudCanvasRect.sizeDelta.y*0.55f, 0.0f));

					//Update the total crowns
					SetTotalCrownWidgets(total_crowns, total_crowns + crowns_gained, 0.2f, delay + time_to_origin);
					// Raised after starting the count so the counter runs from the old total to
					// the new one.
					total_crowns += crowns_gained;

					number_of_level_ups++;

					AudioManager.PlaySound("bonus");
				}
				
				// Applied every frame of the ceremony, including frames without a level-up.
				SetBarValue(ranking_bar_progress);
			} else {
				SetState(current_state + 1);
			}
		}

		// Runs on the frame the timer crosses 1 s. It unlocks and flags the final rank's trick,
		// saves, and has the mode start its tutorial.
		if (current_state == RESULTS_STATE.RESULTS_STATE_TUTORIAL && transition_time > 1.0f && old_time <= 1.0f) {
			Gesture rank_gesture = final_rank.gesture;
			if (rank_gesture != Gesture.INVALID_GESTURE) {
				Profile.activeProfile.SetTutorialUnlocked(rank_gesture, true);
				Profile.activeProfile.SetNewTutorial(rank_gesture, true);
				Profile.activeProfile.Save();

				mode.SetupTrickTutorial(rank_gesture);

				// new trick, notify analytics
				if (Profile.activeProfile.GetGestureCounts(final_rank.gesture) == 0)
				{
					// Logged only when the trick has never been performed, that is, when its
					// gesture count is 0.
					AnalyticEvent ae = new AnalyticEvent("Progress");
					ae.AddString("ProgressionType", "Trick");
					ae.AddString("ProgressionSubType", final_rank.gesture.ToString());
					ae.AddInt("ProgressAchieved", 1);
					Global.AddCommonSegmentationParameters(ae);
					ae.Send();
				}
			}
		}

		// Menu time accumulates in every state after the intro.
		if (current_state > RESULTS_STATE.RESULTS_STATE_INITIAL) {
			//Do in-menu timer here
			Profile.activeProfile.TimeInMenus += Time.deltaTime;
		}
	}

	public void ButtonForward() {
		if (current_state != RESULTS_STATE.RESULTS_STATE_HINTS) {
			return;
		}
        // Hint paging works only on the hints screen, and the index wraps: with 5 hints, index 4
        // goes to 0.
        hint_index = (hint_index + 1) % valid_hints.Count;
		ShowHintForIndex(hint_index);
	}
	
	public void ButtonBack() {
		if (current_state != RESULTS_STATE.RESULTS_STATE_HINTS) {
			return;
		}
        // Adding Count before the modulo keeps the result non-negative, so index 0 with 5 hints
        // becomes 4.
        hint_index = (hint_index - 1 + valid_hints.Count) % valid_hints.Count;
		ShowHintForIndex(hint_index);
	}
	
	/// <summary>
	/// Skips the current state's animation to its final values and advances. Taps within 0.05 s of
	/// a timer reset are ignored. After a handled tap the timer is set to -0.3 s, so the next tap
	/// needs 0.35 s and any timed auto-advance is pushed back by 0.3 s.
	/// </summary>
	public void ButtonTap() {
		if (transition_time < 0.05f) {
			return;
		}

		//Assume the next state is the next one (implies very few states)
		RESULTS_STATE new_state = current_state + 1;

		// The intro and continue states ignore taps; the continue state waits for ButtonContinue
		// or ButtonClosePopup.
		switch (current_state) {
		case RESULTS_STATE.RESULTS_STATE_INITIAL:
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_CONTINUE:
		//Do nothing for these!
			return;
		// Stops every bonus, title and count animation and shows the final title and total at
		// once.
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_BONUSES:
			UIBaseFunctor.RemoveAllFunctors(bonus_streak);
			UIBaseFunctor.RemoveAllFunctors(bonus_one);
			UIBaseFunctor.RemoveAllFunctors(bonus_two);
			UIBaseFunctor.RemoveAllFunctors(bonus_three);
			UIBaseFunctor.RemoveAllFunctors(rank_bonus_label.gameObject);
			UIBaseFunctor.RemoveAllFunctors(score_title.gameObject);
			UIBaseFunctor.RemoveAllFunctors(score_total.gameObject);
			SetScoreTitle(score_title);
			SetTotalScoreWidgets(score, score > high_score);

			break;
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_CROWNS:
			SetTotalCrownWidgets(total_crowns, total_crowns, 0.0f, 0.0f);
			break;
		case RESULTS_STATE.RESULTS_STATE_SCOREBOARD_RANK:
			// Jumps the bar and title to the final rank, then grants the crown bonuses of gained
			// ranks the animation had not yet reached. It starts at number_of_level_ups so none is
			// given twice.
			SetBarValue(final_ranking_bar_progress);
			rankings_title.text = GenerateRankString(final_rank);
			if (rank_increases.Count > 0 && rank_increases [rank_increases.Count - 1].gesture != Gesture.INVALID_GESTURE) {
				SetKingImage(KING_STATE.KING_STATE_GOOD);
				SetMessage("RESULTS_NEW_TRICK", true);
				FireStarEffect(BURST_EFFECT.BURST_EFFECT_HUD, new Vector3(SIFGameWorld.instance.hudCanvasRect.sizeDelta.x*0.475f, -SIFGameWorld.instance.hudCanvasRect.sizeDelta.y*0.55f, 0.0f));
			}

			for (int i = number_of_level_ups; i < rank_increases.Count; i++) {
				total_crowns += rank_increases[i].crown_bonus;
				Profile.activeProfile.CrownsCurrency += rank_increases[i].crown_bonus;
			}
			UIBaseFunctor.RemoveAllFunctors(crowns_total.gameObject);
			SetTotalCrownWidgets(total_crowns, total_crowns, 0.0f, 0.0f);

			break;
		// The tutorial states stay put on a tap: SetState reruns their setup and the timer
		// restarts.
		case RESULTS_STATE.RESULTS_STATE_TUTORIAL:
				new_state = RESULTS_STATE.RESULTS_STATE_TUTORIAL;
				break;
		case RESULTS_STATE.RESULTS_STATE_POST_TUTORIAL:
				new_state = RESULTS_STATE.RESULTS_STATE_POST_TUTORIAL;
				break;

		default:
			//Do nothing!
			break;
		}
			
		// Other states move one step on; when the next value is RESULTS_STATE_MAX, SetState
		// ignores it.
		SetState(new_state);
		transition_time = -0.3f;
	}
	
	public void ButtonContinue() {
		if (current_state != RESULTS_STATE.RESULTS_STATE_SCOREBOARD_CONTINUE) {
			return;
		}

		transition_time = 0.0f;
		// Goes to the trick tutorial when the last gained rank unlocks a gesture, otherwise
		// straight to hints.
		if (rank_increases.Count > 0 && rank_increases [rank_increases.Count - 1].gesture != Gesture.INVALID_GESTURE) {
			SetState(RESULTS_STATE.RESULTS_STATE_TUTORIAL);
		}
		else {
			SetState(RESULTS_STATE.RESULTS_STATE_HINTS);
		}
	}

	public void ButtonClosePopup() {
		if (current_state != RESULTS_STATE.RESULTS_STATE_SCOREBOARD_CONTINUE) {
			return;
		}

		// Dismisses the top-rank victory popup and goes to hints.
		victory_popup.SetActive(false);
		transition_time = 0.0f;
		SetState(RESULTS_STATE.RESULTS_STATE_HINTS);
	}
	
	/// <summary>
	/// Only swaps the buttons for the loading text.
	/// </summary>
	public void ButtonReplay() {
		tap_to_continue.text = "TXT_LOADING";//Loading
		tap_to_continue.gameObject.SetActive(true);
		buttons.SetActive(false);
	}

	void HandleStoreButtonAffordable() {
		// Refreshes item states first so the affordability check reflects the new crown total.
		affordable_icon.SetActive(false);
		MainMenu.Instance.RefreshAllItemStates();
		if (MainMenu.Instance.IsAnyAffordable()) {
			affordable_icon.SetActive(true);
		}
	}


	//GUI - Set up the various segments of the scorecard
	private void InitResultsChunk(GameObject results_base) {
		// Remembers where the rank bonus number sits so each level-up can swoop it from the same
		// spot.
		ranking_bonus_origin = rankings_bonus.transform.position;
	}
	
	/// <summary>
	/// Cross-fades two panels. The from panel fades out over 0.3 s after 0.1 s, while the to panel
	/// starts transparent and fades in over 0.3 s after 0.4 s. The from panel stays active at alpha
	/// 0.
	/// </summary>
	private void TransitionBetween(GameObject from, GameObject to) {
		//Fade out the old element
		float transition_duration = 0.3f;
		
		float old_delay = 0.1f;
		UIAlphaFunctor functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(from, transition_duration, old_delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor.final_alpha = 0.0f;
		functor.recurse = true;
		to.SetGraphicAlpha(0.0f);
		to.SetActive(true);

		float new_delay = 0.4f;
		UIAlphaFunctor functor2 = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(to, transition_duration, new_delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor2.final_alpha = 1.0f;
		functor2.recurse = true;
	}

	/// <summary>
	/// Cancels both panels' animations and shows them fully opaque.
	/// </summary>
	private void SkipTransitionBetween(GameObject from, GameObject to) {
		UIBaseFunctor.RemoveAllFunctors(from);
		UIBaseFunctor.RemoveAllFunctors(to);


		from.SetGraphicAlpha(1);
		from.SetActive(true);
		to.SetGraphicAlpha(1);
		to.SetActive(true);
	}
	
	private void SetCrownWidgets(float duration, float delay) {
		// Shows this game's earned crowns and counts the total from the current total to total
		// plus earned.
		crowns_value.text = "" + earnt_crowns;
		crowns_total.text = "" + total_crowns;

		UITextValueFunctor functor1 = UIBaseFunctor.CreateFunctor<UITextValueFunctor>(crowns_total.gameObject, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor1.start_value = total_crowns;
		functor1.end_value = total_crowns + earnt_crowns;

		SetTotalCrownWidgets(total_crowns, total_crowns + earnt_crowns, duration, delay);
	}

	private void SetTotalCrownWidgets(float from, float to, float duration, float delay) {

		// Counts crowns_total between the given values and plays the crown sound 3 s after the
		// count's delay; a delay of 1.8 plays it at 4.8 s.
		UITextValueFunctor functor1 = UIBaseFunctor.CreateFunctor<UITextValueFunctor>(crowns_total.gameObject, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor1.start_value = from;
		functor1.end_value = to;

		//Fire the sound effect for adding points
		AudioManager.PlaySoundDelayed("crown_ball_spawn", 1.0f + (delay + 2.0f));
	}
	
	/// <summary>
	/// Fills one bonus slot. The slot fades in from its own delay and pops 0.1 s later, and its
	/// value text swoops for 0.4 s toward the score total starting at delay + 3 s. The scaled
	/// amount is added to score now, and score_total counts from 0 to the new score over 0.3 s at
	/// delay + 3.35 s, so each later slot restarts the count with a larger target.
	/// </summary>
	private void SetupBonus(GameObject bonus_root, float delay, Bonus bonus) {
		Vector3 offset = score_total.GetComponent<RectTransform>().rect.size;
		// The target point is 44% of the total's width to the left of its position.
		Vector3 target_position = score_total.transform.position + new Vector3(-(offset.x * 0.44f), 0.0f, 0.0f);
		Vector3 origin_offset = new Vector3(30.0f, 0.0f, 0.0f);

		float transition_duration = 0.08f;

		bonus_root.SetActive(true);
		bonus_root.SetGraphicAlpha(0.0f);
		// Slot children are addressed by BONUS index, so the slot's child order must match that
		// enum.
		GameObject image_root = bonus_root.transform.GetChild((int)BONUS.BONUS_IMAGE).gameObject;
		image_root.SetActive(true);

		//Pop the root in
		Vector3 end_scale = new Vector3(1.05f, 1.05f, 1.0f);

		UIRotateFunctor functor1 = UIBaseFunctor.CreateFunctor<UIRotateFunctor>(bonus_root.transform.GetChild((int)BONUS.BONUS_GLOW).gameObject, GLOW_ROTATE_SPEED, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);

		PopObject(bonus_root, Vector3.one, end_scale, transition_duration, delay+0.1f);

		UIAlphaFunctor functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(bonus_root, 0.5f, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor.final_alpha = 1.0f;
		functor.recurse = true;

		Text bonus_text = bonus_root.transform.GetChild((int)BONUS.BONUS_VALUE).gameObject.GetComponent<Text>();
		bonus_text.transform.localPosition = Vector3.zero;
		bonus_text.text = "" + bonus.amount;
		float time_to_origin = 0.4f;
		float total_animation_time = 1.0f;
		float time_to_fade = 0.03f;
		
		SwoopAndFade(bonus_text.gameObject, target_position, origin_offset, time_to_origin, (total_animation_time+delay+2.0f), time_to_fade);

		Text bonus_text_name = bonus_root.transform.GetChild((int)BONUS.BONUS_NAME).gameObject.GetComponent<Text>();
		bonus_text_name.text = bonus.name;


		//Do the counting num up here
		score += (int)(bonus.amount * rank_bonus);
		// An amount of 100 with rank_bonus 1.5 adds 150. is_high_score keeps the badge logic on
		// even before the running score passes high_score.
		SetTotalScoreWidgets(0, score, (score > high_score || is_high_score), 0.3f, 1.35f+delay+2.0f);
		AudioManager.PlaySoundDelayed("ui_count_up", 1.0f + (delay + 2.0f));
		
		if (rank_bonus > 1.0f) {
			//in this frame update the bonus based on the rank bonus
			// delayed so that the original bonus comes in, then updates
			UICallbackFunctor bonus_text_functor = UIBaseFunctor.CreateFunctor<UICallbackFunctor>(bonus_text.gameObject, delay + 2.0f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
			// At delay + 2 s, the shown amount is replaced by the multiplied value and pops,
			// before the text swoops away.
			bonus_text_functor.SetOnEnd<Text>(SetBonusText, bonus_text);
			
			Vector3 init_scale = bonus_text.transform.localScale;
			PopObject(bonus_text.gameObject, init_scale, init_scale * 1.2f, transition_duration, delay + 2.0f);
		}
	}
	
	private void SetupRankBonus(GameObject rank_bonus, float delay) {
	}
	
	/// <summary>
	/// Gives the swoop functor a start of the object's position plus offset and an end of
	/// target_position, over duration after delay. It also fades the object to alpha 0 during the
	/// last alpha_duration of that span; duration 0.5, delay 1.3 and alpha 0.1 fade it from 1.7 s
	/// to 1.8 s.
	/// </summary>
	private void SwoopAndFade(GameObject obj, Vector3 target_position, Vector3 offset, float duration, float delay, float alpha_duration) {

		BBUISwoopFunctor swoop_functor = UIBaseFunctor.CreateFunctor<BBUISwoopFunctor>(obj, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		swoop_functor.offset_position = obj.transform.position+offset;
		swoop_functor.final_position = target_position;

		UIAlphaFunctor text_functor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(obj, alpha_duration, delay+(duration - alpha_duration), UIFunctorLoopType.FUNCLOOP_NONE);
		text_functor.final_alpha = 0.0f;
	}

	/// <summary>
	/// Draws a fill fraction clamped to 0..1. The fill scales on x and is recentered so its left
	/// edge stays at barStartX. The cap sits right after the fill's end and shrinks linearly below
	/// 0.1, so a nearly empty bar shows a small cap.
	/// </summary>
	private void SetBarValue(float value) {
		float cap_buffer = 1.0f;

		value = Mathf.Clamp(value, 0.0f, 1.0f);
		rankings_bar_fill.transform.localScale = new Vector3(value * cap_buffer, 1.0f, 0.0f);

		if (value < 0.1f) {
			// A value of 0.05 gives a cap scale of 0.5.
			rankings_bar_cap.transform.localScale = new Vector3(value*10.0f, 1.0f, 0.0f);
		} else {
			rankings_bar_cap.transform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
		}

		//Adjust the local position of the bar. We need to do this because the unity scaling doesn't take into account the pivot being set to top left.
		Vector3 local_size_bar = rankings_bar_fill.GetComponent<RectTransform>().rect.size;
		// With width 200 and value 0.5, the center moves to barStartX + 50, keeping the left edge
		// in place.
		Vector3 new_local_position_bar = new Vector3(barStartX + (local_size_bar.x * 0.5f * rankings_bar_fill.transform.localScale.x), rankings_bar_fill.transform.localPosition.y, 0.0f);
		rankings_bar_fill.transform.localPosition = new_local_position_bar;

		Vector3 local_size_cap = rankings_bar_cap.GetComponent<RectTransform>().rect.size;
		// The fill's end plus half the cap's scaled width places the cap flush against the fill.
		Vector3 new_local_position_cap = new Vector3(new_local_position_bar.x + (local_size_bar.x * 0.5f * rankings_bar_fill.transform.localScale.x + local_size_cap.x * 0.5f * rankings_bar_cap.transform.localScale.x), new_local_position_bar.y, 0.0f);
		rankings_bar_cap.transform.localPosition = new_local_position_cap;
	}

	/// <summary>
	/// Hint pages are the children of hints at index 1 and up; the page shown is the child whose
	/// index equals the chosen HINT_SCREEN value, so sibling order must follow that enum.
	/// </summary>
	private void ShowHintForIndex(int hint_index) {
		for (int i = 0; i < (int)HINT_SCREEN.HS_MAX; ++i) {
			hints.transform.GetChild(i+1).gameObject.SetActive(false);
		}
        hint_index = Mathf.Clamp(hint_index, 0, valid_hints.Count);
        hints.transform.GetChild((int)valid_hints[hint_index]).gameObject.SetActive(true);
	}

	//External interface functions for setting up certain levels of data
	public void EndGame() {
		// Captures the rank and XP before this game's gains so the rank bar can start from them.
		// Call it before the rank state and after Start, since SetBarValue reads barStartX.
		Rank rank_key = Profile.activeProfile.GetRank();
		initial_rank = Profile.activeProfile.GetRankInfo(rank_key);
		initial_xp = Profile.activeProfile.GetXp();

		float next_level_xp = 0.0f;

		if (rank_key != Rank.KING) {
			next_level_xp = Profile.activeProfile.GetRankInfo(rank_key+1).required_xp;
			// next_level_xp is a float, so this divides in floating point; 1500 XP in a 1000 to
			// 2000 span gives 0.5.
			initial_ranking_bar_progress = (initial_xp - initial_rank.required_xp)/(next_level_xp - initial_rank.required_xp);
		} else {
			initial_ranking_bar_progress = 1.0f;
		}

		SetBarValue(initial_ranking_bar_progress);
	}
	
	public void AddRankIncrease(RankUnlockInfo rank_info) {
		// Call once per rank gained, in order; the last entry decides the trick tutorial.
		rank_increases.Add(rank_info);
	}

	void PopObject(GameObject obj, Vector3 starting_scale, Vector3 end_scale, float duration, float delay = 0.0f, bool tick = true) {
		// Sets starting_scale, grows to end_scale over duration after delay, then returns over
		// half that time; a duration of 0.1 gives 0.1 s up and 0.05 s back.
		obj.transform.localScale = starting_scale;
		UIScaleFunctor functor = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(obj, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE);
		functor.final_scale = end_scale;

		UIScaleFunctor functor_2 = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(obj, duration / 2.0f, delay + duration, UIFunctorLoopType.FUNCLOOP_NONE);
		functor_2.final_scale = starting_scale;
	}

	private void SetScoreTitle(Text title) {
		// Reached when the bonus tally's callback ends or when a tap skips the bonus state.
		title.text = "Total Score";

		Vector3 end_scale = title.transform.localScale;
		PopObject(title.gameObject, end_scale, end_scale * 1.2f, 0.1f, 0f, false);
		
		//Fire the star effect too!
		FireStarEffect(BURST_EFFECT.BURST_EFFECT_RESULTS, score_total.rectTransform.position + new Vector3(score_total.rectTransform.sizeDelta.x*1.9f, 0.0f, 0.0f));
	}

	private void SetBonusText(Text title) {
		string text = title.text;
		int value = 0;
		// Reparses the displayed amount and multiplies it, so 100 with 1.5 shows 150; text that is
		// not an integer is left as it is.
		if (int.TryParse (text, out value)) {
			title.text = "" + (int)(value*rank_bonus);
		}
	}

	private string GenerateRankString(RankUnlockInfo info) {
		if (info != null) {
            // Shows the rank's enum value plus one before its name, so rank value 2 named N reads
            // "3: N"; a null info yields an empty string.
            return string.Format("{0}: {1}", (int)info.rank + 1, info.rank_name);   
		} else {
			return string.Empty;
		}
	}

    /// <summary>
    /// Shows a 320x50 banner at the top unless the profile has ads turned off.
    /// </summary>
    private void SetupAds()
    {
        // Early exit if user doesn't want ads
        if (Profile.activeProfile.AdsDisabled) { return; }

        // Show banner ad
        AdvertisingManager.Instance.ShowBanner(MelriLor.Advertising.Banner.AdPosition.Top, MelriLor.Advertising.Banner.AdSize.Size_320x50, "banner_Results");
    }

    public void DisableAds()
    {
		// Hides the banner shown by SetupAds.
		AdvertisingManager.Instance.HideBanner();
    }

	private void FireHighScoreEffect(Vector3 position) {
		// Drops the z coordinate before firing.
		FireStarEffect(BURST_EFFECT.BURST_EFFECT_HUD, new Vector3(position.x, position.y, 0.0f));
	}
	
	private void FireStarEffect(BURST_EFFECT effect, Vector3 position) {
		AudioManager.PlaySound("bomb_explodes_quiet");
		// Plays the burst sound, then has the mode fire the effect at the 2D position.
		mode.FireBurstEffect(effect, new Vector2(position.x, position.y));
	}

	/// <summary>
	/// Functor callback that turns the buttons on at the end of their fade and adds a burst.
	/// </summary>
	private void EnableButtons(GameObject buttons) {
		buttons.SetActive(true);
		FireStarEffect(BURST_EFFECT.BURST_EFFECT_RESULTS, new Vector3(SIFGameWorld.instance.hudCanvasRect.sizeDelta.x*0.2f, 0.0f, 0.0f));
	}

	public List<Bonus> GetBonusVector() {
		// Returns the live list, so callers add this game's bonuses into it before the bonus state
		// reads them.
		return bonuses;
	}

	public void SetRankBonus(float bonus) {
		rank_bonus = bonus;
	}


	//New Scoreboard
	public void SetTotalScore(int _score, int _high_score, bool _is_high_score = false) {
		// These feed the intro, bonus and comment logic, so call this before SetState starts the
		// intro.
		score = _score;
		high_score = _high_score;
		is_high_score = _is_high_score;
	}
	/// <summary>
	/// total_crowns is the balance before this game's crowns, which the crowns state adds in.
	/// </summary>
	public void SetCrowns(int _earnt_crowns, int _total_crowns) {
		earnt_crowns = _earnt_crowns;
		total_crowns = _total_crowns;
	}
}
