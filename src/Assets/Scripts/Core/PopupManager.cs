/*
 * Shows popups from a list indexed by PopupType, either reusing the listed object or cloning it
 * under popup_root. A timed popup gets a PopupLifeTime, and when that expires the event handler
 * puts the popup in expired_popups. Closing also queues there, and Update drains the queue once
 * per frame, destroying clones and deactivating listed originals.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupManager : MonoBehaviour
{
	public static PopupManager instance;
	public GameObject popup_root;

	private List<GameObject> visible_popups = new List<GameObject>();
	private List<GameObject> expired_popups = new List<GameObject>();
	public List<GameObject> popups = new List<GameObject>();

	public PopupManager()
	{
		// Set in the constructor, so it refers to the most recently constructed manager.
		instance = this;
	}

	// Use this for initialization
	void Start()
	{
		SIFGameWorld.instance.GetGameEvents().OnPopupExpired.AddListener( OnLifetimeExpired );
	}

	// Update is called once per frame
	void Update () {
		foreach (GameObject popup in expired_popups)
		{
			if (visible_popups.Contains(popup))
				visible_popups.Remove(popup);

			// Objects not in popups, such as clones made by RaisePopup, are destroyed; listed ones
			// are reused and only deactivated.
			bool popupIsVariant = !popups.Contains(popup);

			if (popupIsVariant)
				Destroy(popup);
			else
				popup.SetActive(false);
		}

		expired_popups.Clear();
	}

	public GameObject RaisePopup(PopupType popupType, float duration, bool clone = false )
	{
		//Find out what type the popup is and get its prefab reference.
		int index = (int)popupType;

		GameObject popup;
		if (clone)
		{
			popup = Instantiate(popups[index]);
			popup.transform.SetParent(popup_root.transform, false);
		}
		else
		{
			popup = popups[index];
		}

		visible_popups.Add(popup);

		popup.SetActive(true);

		//Add lifetime component - we won't need this for popups that stay on the screen forever.
		if (duration > 0)
		{
			PopupLifeTime lifetime = popup.GetComponent<PopupLifeTime>();
			if (lifetime == null)
				lifetime = popup.AddComponent<PopupLifeTime>();
			// Reusing an existing PopupLifeTime restarts its timer; an expired one has destroyed
			// itself, so a new one is added.
			lifetime.lifeTime = lifetime.lifeTimer = duration;
		}
		return popup;
	}

	void ClosePopup(GameObject popup, float time )
	{
		// A positive time defers the close to a PopupLifeTime; otherwise the popup is queued and
		// closes on the next Update.
		if (time > 0)
		{
			PopupLifeTime lifetime = popup.GetComponent<PopupLifeTime>();
			if (lifetime == null)
				lifetime = popup.AddComponent<PopupLifeTime>();
			lifetime.lifeTime = lifetime.lifeTimer = time;
		}
		else
		{
			if (visible_popups.Contains(popup))
				visible_popups.Remove(popup);
			expired_popups.Add(popup);
		}
	}

	public void CloseAllPopups()
	{
		foreach (GameObject popup in visible_popups)
		{
			expired_popups.Add(popup);
		}

		visible_popups.Clear();
	}

	bool IsVisible( GameObject popup )
	{
		return visible_popups.Contains( popup );
	}

	void OnLifetimeExpired(GameObject popup)
	{
		expired_popups.Add(popup);
	}

	//Pulses the transform from small to large to small over a certain time.
	public void PulsePopup( GameObject popup, float start_scale, float max_scale, float end_scale, float delay = 0.0f, float duration = 0.1f )
	{
		popup.transform.localScale = new Vector3( start_scale, start_scale, 0 );
		UIScaleFunctor max = UIBaseFunctor.CreateFunctor<UIScaleFunctor>( popup, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE );
		max.final_scale = new Vector3( max_scale, max_scale, 0 );

		// Starts when the first scale ends, at delay + duration; with the defaults it grows over
		// 0–0.1 s and settles to end_scale over 0.1–0.2 s.
		UIScaleFunctor end = UIBaseFunctor.CreateFunctor<UIScaleFunctor>( popup, duration, duration + delay, UIFunctorLoopType.FUNCLOOP_NONE );
		end.final_scale = new Vector3( end_scale, end_scale, 0 );
	}

	public void FadeOutPopup( GameObject popup, float duration, float delay )
	{
		UIAlphaFunctor alpha = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>( popup, duration, delay, UIFunctorLoopType.FUNCLOOP_NONE );
		alpha.recurse = true;
	}
}
