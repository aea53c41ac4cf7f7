/*
 * Controls the visibility of the tutorial UI pieces: per-gesture tip panels, the tap-to-continue
 * prompt, try-again text, the replay, quit and skip buttons, the overlay and the trick-complete
 * panel. Start caches the tip panels and hides everything. Showing a tip starts a half-second
 * timer during which tips_root and the prompt stay hidden. Update counts that timer down while
 * root is active and then turns both back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour {

	public GameObject root;
	public GameObject tips_root;

	public GameObject tap_to_continue;
	public GameObject try_again;

	public GameObject replay_button;
	public GameObject quit_button;
	public GameObject skip_button;

	public GameObject overlay;
	public GameObject trick_complete;
	public GameObject king;

	public GameObject tip_background;

	private const float TIP_INPUT_DISABLED_TIME = 0.5f;
	// Timer will run until tips may be touched; if set to -1, it won't run at all
	private float time_until_tip_enabled = -1.0f;

	/// <summary>
	/// Start fills only the first NUM_GESTURES slots, taking gesture i from child i+1 of tips_root,
	/// so child 0 is never a tip.
	/// </summary>
	GameObject[] tips = new GameObject[13];

	// Use this for initialization
	void Start () 
	{
		try_again.SetActive(false);
		tap_to_continue.SetActive(false);

	    for (int i = 0; i < (int)Gesture.NUM_GESTURES; ++i)
		{
			tips[i] = tips_root.transform.GetChild(i+1).gameObject;
			tips[i].SetActive(false);
		}

		SetButtonVisible(TutorialButton.TUT_BTN_QUIT, false);
		SetButtonVisible(TutorialButton.TUT_BTN_REPLAY, false);
		SetButtonVisible(TutorialButton.TUT_BTN_SKIP, false);
		SetOverlayVisible(false);
		SetKingVisible(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!root.activeSelf)
			return;

		float deltaTime = Time.deltaTime;

		// A value of -1 or less means no countdown is running.
		if ( time_until_tip_enabled > 0 )
		{
			time_until_tip_enabled -= deltaTime;
			// For example, from 0.5 with frames of 0.2 the timer goes 0.3, 0.1, -0.1, and the
			// third frame enables the tips.
			if ( time_until_tip_enabled <= 0 )
		{
				tap_to_continue.SetActive(true);
				tips_root.SetActive(true);
		}
	}
	}

    public void SetTipVisible(Gesture gesture, bool visible)
	{
		tip_background.SetActive(visible);

		// Existing functors are removed first so that repeated calls do not stack scale
		// animations.
		UIBaseFunctor.RemoveAllFunctors( tap_to_continue );
		if (visible)
		{
			float end_scale = 0.4f;
			// Resets the scale to 0.35 and gives the flip-flop functor a final scale of 0.4.
			tap_to_continue.transform.localScale = Vector3.one * 0.35f;
			
			UIScaleFunctor scaleFunctor = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(tap_to_continue, 0.7f, 0, UIFunctorLoopType.FUNCLOOP_FLIPFLOP);
			scaleFunctor.final_scale = new Vector3(end_scale, end_scale, 1.0f);
		}

		for (int i = 0; i < (int)Gesture.NUM_GESTURES; ++i)
		{
			tips[i].SetActive(false);
		}

		// The gesture's tip is turned on even when visible is false; with the timer at -1,
		// tips_root stays off, so nothing shows.
		tips[(int)gesture].SetActive(true);

		// These will be turned on after the timer expires
		tips_root.SetActive(false);
		tap_to_continue.SetActive(false);

		if (visible)
		{
			time_until_tip_enabled = TIP_INPUT_DISABLED_TIME;
		}
		else
		{
			time_until_tip_enabled = -1;
		}
    }

    public void SetButtonVisible(TutorialButton button, bool visible)
	{
		switch (button)
		{
		case TutorialButton.TUT_BTN_REPLAY:
			replay_button.SetActive(visible);
			break;
		case TutorialButton.TUT_BTN_QUIT:
			quit_button.SetActive(visible);
			break;
		case TutorialButton.TUT_BTN_SKIP:
			skip_button.SetActive(visible);
			break;
		default:
			break;
		}
	}

    public void SetOverlayVisible(bool visible)
	{
		overlay.SetActive(visible);
	}

    public void SetTryAgainVisible(bool visible)
	{
		try_again.SetActive(visible);
    }

    /// <summary>
    /// Toggles trick_complete; king is not changed here.
    /// </summary>
    public void SetKingVisible(bool visible)
	{
		trick_complete.SetActive(visible);
	}

    public void Activate(bool active)
	{
		root.SetActive(active);
    }
    
    /// <summary>
    /// Hides the same pieces as Start but leaves the tips and the timer unchanged.
    /// </summary>
    public void Reset()
	{
		try_again.SetActive(false);
		tap_to_continue.SetActive(false);

		SetButtonVisible(TutorialButton.TUT_BTN_QUIT, false);
		SetButtonVisible(TutorialButton.TUT_BTN_REPLAY, false);
		SetButtonVisible(TutorialButton.TUT_BTN_SKIP, false);
		SetOverlayVisible(false);
		SetKingVisible(false);
    }
}
