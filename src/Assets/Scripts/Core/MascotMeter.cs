/*
 * Drives a HUD meter whose bar eases toward a fraction pushed in by SetValue, which also picks the
 * button state: READY at full, ACTIVE when the game mode's mascot is active, and BASE otherwise.
 * Update smooths current_value on unscaled time, and InternalSetValue scales and places the bar
 * and its cap from a fixed left edge. While the state is ACTIVE and the value is below 0.4, the
 * bar flashes between a blue pair and a red pair of objects and a low sound plays. Colour changes
 * only swap the active_bar and active_cap references and raise bar_swap_this_frame, and the next
 * Update shows that pair.
 */
using UnityEngine;
using UnityEngine.UI;

public class MascotMeter : MonoBehaviour {
	public float target_value;
	public float current_value;
	public SIFGameContext game_context;
	private GameModeBase game_mode;

	private const float FLASH_INTERVAL = 0.11f;
	/// <summary>
	/// Counts down only in ACTIVE; each time it drops below zero while the bar is low, the colour
	/// flips and the timer restarts, so the bar alternates about every 0.11 s.
	/// </summary>
	public float flash_timer = FLASH_INTERVAL;
	private const float LOW_THRESHOLD = 0.4f;

	public GameObject active_bar;
	public GameObject active_cap;
	/// <summary>
	/// NUM_COLOURS matches no real colour, so the first SetBarColour call in Start always passes
	/// the equality check and assigns active_bar and active_cap before InternalSetValue reads them.
	/// </summary>
	private BAR_COLOUR current_colour = BAR_COLOUR.NUM_COLOURS;
	public bool bar_swap_this_frame;

	public bool ball_grabbed;

	// Maintain references to the components in the scene, mostly done for the serializeable nature of references.
	private GameObject	mascot_meter;
	public GameObject	mascot_meter_bar;
	public GameObject	mascot_meter_bar_cap;
	public GameObject	mascot_meter_bar_red;
	public GameObject	mascot_meter_bar_cap_red;
	public GameObject	mascot_button;
	public GameObject	mascot_button_base;
	public GameObject	mascot_button_ready;
	public GameObject	mascot_button_glow;
	public GameObject	mascot_bar_glow;
	public GameObject	mascot_ready_text;
	public GameObject	mascot_touch_me;

	// Handle of the sound played while the meter is low.
	public AudioHandle mascotLowAudioHandle;

	// Initialize references we need cached for us later.
	void Awake() {
		// Because this is the component's own object, SetVisible(false) deactivates it, Update
		// stops, and smoothing and flashing freeze until it is shown again.
		mascot_meter = gameObject;
	}

	// Use this for initialization
	void Start () {
		SetCurrentMascot();
		mascot_button_glow.SetActive( false );
		mascot_bar_glow.SetActive( false );
		mascot_touch_me.SetActive( false );
		mascot_button_glow.transform.localScale = new Vector3(1.5f, 1.5f, 0);

		UIRotateFunctor rotate_functor = UIBaseFunctor.CreateFunctor<UIRotateFunctor>( mascot_button_glow, 4.0f, 0.0f, UIFunctorLoopType.FUNCLOOP_LOOP );

		// Left edge of the bar, used to anchor the bar while it scales.
		barStartX = mascot_meter_bar.transform.localPosition.x - mascot_meter_bar.GetComponent<RectTransform>().rect.size.x * 0.5f;

		SetBarColour( BAR_COLOUR.BAR_COLOUR_BLUE );
		InternalSetValue( 0 );
		SetMascotButtonState (HUD_MASCOT_STATE.HUD_MASCOT_BASE);
	}

	public HUD_MASCOT_STATE mascot_state;
	private float barStartX;

	public void SetGameMode( GameModeBase _game_mode ) {
		this.game_mode = _game_mode;
	}

	public void SetGameContext( SIFGameContext game_context_ ) {
		this.game_context = game_context_;
	}

	public void InitCallbacks() {
	}

	public void RemoveCallbacks() {
	}

	public void SetVisible( bool visible ) {
		mascot_meter.SetActive( visible );
	}

	public bool GetVisible() {
		return mascot_meter.activeSelf;
	}

	public void SetValue( float value ) {
		// Full is checked first, so game_mode is only read below 1 and must be set through
		// SetGameMode before then; BASE is the fallback.
		HUD_MASCOT_STATE new_state = HUD_MASCOT_STATE.HUD_MASCOT_BASE;
		if( value >= 1.0f ) {
			new_state = HUD_MASCOT_STATE.HUD_MASCOT_READY;
		} else if ( game_mode.GetMascotState() == MASCOT_STATE.ACTIVE ) {
			new_state = HUD_MASCOT_STATE.HUD_MASCOT_ACTIVE;
		}

		// Only transitions rebuild the button, since each entry into READY creates three new pulse
		// functors.
		if( mascot_state != new_state ) {
			SetMascotButtonState( new_state );
		}
		mascot_state = new_state;
		// Not clamped here; InternalSetValue clamps the eased value to 0..1.
		this.target_value = value;
	}

	private void InternalSetValue( float value ) {
		value = Mathf.Clamp( value, 0.0f, 1.0f );

		// The sound starts only if the handle isn't already playing, so it isn't restarted every
		// frame; outside the low ACTIVE case the bar goes back to blue.
		if( value < LOW_THRESHOLD && mascot_state == HUD_MASCOT_STATE.HUD_MASCOT_ACTIVE ) {
			if( !mascotLowAudioHandle.IsPlaying() ) {
				mascotLowAudioHandle = AudioManager.PlaySound( "timer_low", 0, 0 );
			}
			if( flash_timer < 0 ) {
				SwapBarColour();
				flash_timer = FLASH_INTERVAL;
			}
		} else {
			SetBarColour( BAR_COLOUR.BAR_COLOUR_BLUE );
		}

		// Full bar width is 1.4 times the rect width, e.g. value 0.5 gives x scale 0.7; below 0.1
		// the cap shrinks so it vanishes at zero, e.g. 0.05 gives cap scale 0.5.
		active_bar.transform.localScale = new Vector3( value * 1.4f, 1, 0 );

		if( value < 0.1f ) {
			active_cap.transform.localScale = new Vector3( value * 10.0f, 1, 0 );
		} else {
			active_cap.transform.localScale = new Vector3( 1, 1, 0 );
		}

		//Set bar position and cap position.
		Vector3 bar_size = active_bar.GetComponent<RectTransform>().rect.size;
		// rect.size is unscaled, so adding the scaled half-width to barStartX keeps the left edge
		// fixed. E.g. width 100, barStartX -50, scale 0.7: centre -15, right edge 20.
		Vector3 bar_pos = new Vector3( barStartX + bar_size.x * 0.5f * active_bar.transform.localScale.x, active_bar.transform.localPosition.y, 0 );
		active_bar.transform.localPosition = bar_pos;

		Vector3 cap_size = active_cap.GetComponent<RectTransform>().rect.size;
		// The cap's centre sits half its scaled width past the bar's right edge, so it butts
		// against the end of the fill.
		Vector3 cap_pos = new Vector3( bar_pos.x + bar_size.x * 0.5f * active_bar.transform.localScale.x + cap_size.x * 0.5f * active_cap.transform.localScale.x, bar_pos.y, 0 );
		active_cap.transform.localPosition = cap_pos;
	}

	/// <summary>
	/// BASE and ACTIVE show the same objects and strip the READY pulses; only BASE stops the low
	/// sound, which InternalSetValue may still be playing in ACTIVE.
	/// </summary>
	public void SetMascotButtonState( HUD_MASCOT_STATE hud_mascot_state ) {
		switch( hud_mascot_state ) {
		case HUD_MASCOT_STATE.HUD_MASCOT_BASE:
			mascot_meter.SetActive( true );
			mascot_button_base.SetActive( true );
			mascot_button_ready.SetActive( false );
			mascot_button_glow.SetActive( false );
			mascot_bar_glow.SetActive( false );
			mascot_ready_text.SetActive( false );
			mascot_touch_me.SetActive( false );

			//Remove all scale functors from the ready button
			UIBaseFunctor.RemoveAllFunctors( mascot_button_ready );
			//Remove all functors from text
			UIBaseFunctor.RemoveAllFunctors( mascot_ready_text );
			UIBaseFunctor.RemoveAllFunctors( mascot_touch_me );
			if( mascotLowAudioHandle.IsPlaying() )
			{
				mascotLowAudioHandle.Stop( false );
			}
			break;

		case HUD_MASCOT_STATE.HUD_MASCOT_READY:
			mascot_button_base.SetActive( false );
			mascot_button_ready.SetActive( true );
			mascot_button_glow.SetActive( true );
			mascot_bar_glow.SetActive( true );
			mascot_ready_text.SetActive( true );
			mascot_touch_me.SetActive( false );
			mascot_touch_me.SetActive( true );

			//Code to create 'touchme' pulse!
			float touchme_scale = 1.08f;
			UIScaleFunctor touchme_scale_func = UIBaseFunctor.CreateFunctor<UIScaleFunctor>( mascot_touch_me, 0.5f, 0.0f, UIFunctorLoopType.FUNCLOOP_FLIPFLOP );
			touchme_scale_func.final_scale = new Vector3( touchme_scale, touchme_scale, 1 );

			//Create the functor to scale the ready button.
			float ready_button_scale = 1.2f;
			UIScaleFunctor ready_button_scale_func = UIBaseFunctor.CreateFunctor<UIScaleFunctor>( mascot_button_ready, 0.5f, 0.0f, UIFunctorLoopType.FUNCLOOP_FLIPFLOP );
			ready_button_scale_func.final_scale = new Vector3( ready_button_scale, ready_button_scale, 1 );

			//Create the functor to scale the ready text
			float ready_text_scale = 1.08f;
			UIScaleFunctor ready_text_scale_func = UIBaseFunctor.CreateFunctor<UIScaleFunctor>( mascot_ready_text, 0.5f, 0.0f, UIFunctorLoopType.FUNCLOOP_FLIPFLOP );
			ready_text_scale_func.final_scale = new Vector3( 1.0f * ready_text_scale, 1.0f * ready_text_scale, 1 );
			break;

		case HUD_MASCOT_STATE.HUD_MASCOT_ACTIVE:
			mascot_meter.SetActive( true );
			mascot_button_base.SetActive( true );
			mascot_button_ready.SetActive( false );
			mascot_button_glow.SetActive( false );
			mascot_bar_glow.SetActive( false );
			mascot_ready_text.SetActive( false );
			mascot_touch_me.SetActive( false );

			//Remove all functors
			UIBaseFunctor.RemoveAllFunctors( mascot_button_ready );
			UIBaseFunctor.RemoveAllFunctors( mascot_ready_text );
			UIBaseFunctor.RemoveAllFunctors( mascot_touch_me );
			break;
		}
	}

	public void EndGame() {
		//Remove all functors
		UIBaseFunctor.RemoveAllFunctors( mascot_button_glow );
		UIBaseFunctor.RemoveAllFunctors( mascot_button_ready );
	}

	private void SetBarColour( BAR_COLOUR colour  ) {
		if( colour == current_colour ) {
			return;
		}
		switch( colour ) {
		case BAR_COLOUR.BAR_COLOUR_BLUE:
			active_bar = mascot_meter_bar;
			active_cap = mascot_meter_bar_cap;
			break;
		case BAR_COLOUR.BAR_COLOUR_RED:
			active_bar = mascot_meter_bar_red;
			active_cap = mascot_meter_bar_cap_red;
			break;
		default:
			break;
		}
		current_colour = colour;
		bar_swap_this_frame = true;
	}

	private void SwapBarColour() {
		if( current_colour == BAR_COLOUR.BAR_COLOUR_BLUE ) {
			SetBarColour( BAR_COLOUR.BAR_COLOUR_RED );
		} else {
			SetBarColour( BAR_COLOUR.BAR_COLOUR_BLUE );
		}
	}

	private void SwapBarVisibility() {
		//Switch off all
		mascot_meter_bar.SetActive( false );
		mascot_meter_bar_cap.SetActive( false );
		mascot_meter_bar_red.SetActive( false );
		mascot_meter_bar_cap_red.SetActive( false );

		//Switch on active
		active_bar.SetActive( true );
		active_cap.SetActive( true );
		bar_swap_this_frame = false;
	}

	void Update () {
		float dt = Time.unscaledDeltaTime;
		if( bar_swap_this_frame ) {
			SwapBarVisibility();
		}
		// After 0.5 s about 5% of the gap remains, whatever the frame rate. E.g. target 1, current
		// 0, dt 0.5: t = 0.05, current 0.95; two 0.25 s frames give the same result.
		current_value = Mathf.Lerp( target_value, current_value, Mathf.Pow( 0.050000012f, dt / 0.5f ) );
		if( mascot_state == HUD_MASCOT_STATE.HUD_MASCOT_ACTIVE ) {
			flash_timer -= dt;
		} else {
			// Reset outside ACTIVE, so the first flip after entering ACTIVE comes one full
			// interval later at the earliest.
			flash_timer = FLASH_INTERVAL;
		}
		InternalSetValue( current_value );
	}

	public void SetCurrentMascot() {
		SetTexture( mascot_button_ready, "/Icons/IconActive.png" );
		SetTexture( mascot_button_base, "/Icons/IconInactive.png" );
	}

	private void SetTexture( GameObject obj, string texturePath ) {
		RawImage image = obj.GetComponent<RawImage>();
		// E.g. mascot M gives Content/Mascots/M/Icons/IconActive.png, loaded from the bundle
		// fetched under the same mascot name.
		string texture_path = "Content/Mascots/" + Global.currentMascot + texturePath;
		AssetBundle bundle = AssetLoader.GetBundle(Global.currentMascot);
		Texture2D texture = AssetLoader.Load<Texture2D>(bundle, texture_path);

		image.texture = texture;
	}

	private void OnGamePaused( bool paused ) {
	}

	private void BallGrabbed( GameObject ball, int touch_id ) {
		mascot_meter.SetActive( false );
		ball_grabbed = true;
	}

	private void BallReleased( int touch_id ) {
		// After a release the meter reappears only in READY.
		mascot_meter.SetActive( mascot_state == HUD_MASCOT_STATE.HUD_MASCOT_READY );
		ball_grabbed = false;
	}
}
