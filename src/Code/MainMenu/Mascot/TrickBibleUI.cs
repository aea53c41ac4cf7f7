/*
 * Rebuilds one row per configured trick every time the object is enabled. Each row shows the
 * translated name. Gestures the active profile has unlocked get their icon and a clickable button
 * that forwards the gesture to the main menu. Locked gestures hide the button and show a hole
 * instead. Created rows are tracked so the next rebuild destroys them first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


[Serializable]
public class TrickBibleInfo
{
	public	string		translation;
	public	Gesture		gesture;
	public	Sprite		sprite;

	/// <summary>
	/// Set by Populate to the row built most recently for this trick.
	/// </summary>
	[HideInInspector]
	public TrickBibleTrickUI trickUI;
}

public class TrickBibleUI : MonoBehaviour
{
	public	GameObject					trickPrefab;
	
	public	TrickBibleInfo[]			tricks;

	List<GameObject>					createdTricks = new List<GameObject>();

	void OnEnable()
	{
		Populate();
	}
	
	public void Populate()
	{
		Cleanup();

		foreach(TrickBibleInfo trick in tricks)
		{
			GameObject trickGameObject = GameObject.Instantiate(trickPrefab);
			createdTricks.Add(trickGameObject);
			trickGameObject.transform.SetParent( this.transform, false);

			trick.trickUI	=	trickGameObject.GetComponent<TrickBibleTrickUI>();

			trick.trickUI.text.text = Localization.Instance.Translate(trick.translation);

			trick.trickUI.icon.sprite = trick.sprite;

			if( Profile.activeProfile.GetTutorialUnlocked(trick.gesture) )
			{
				
				if( trick.trickUI.button != null )
				{
					// The listener goes onto a newly instantiated button, so repeated Populate
					// calls never stack listeners on the same button.
					UnityAction action = ()=>{TrickButtonPressed(trick);};
					trick.trickUI.button.onClick.AddListener(action);
				}

				trick.trickUI.hole.gameObject.SetActive( false );
				trick.trickUI.icon.gameObject.SetActive( true );
			}
			else
			{
				if( trick.trickUI.button != null )
				{
					trick.trickUI.button.gameObject.SetActive( false );
				}

				trick.trickUI.hole.gameObject.SetActive( true );
				trick.trickUI.icon.gameObject.SetActive( false );
			}
		}
		
	}
	
	/// <summary>
	/// Destroys every row from the previous Populate and clears the list.
	/// </summary>
	public void Cleanup()
	{
		foreach(GameObject gameObject in createdTricks)
		{
			Destroy(gameObject);
		}
		
		createdTricks.Clear();
	}

	public void TrickButtonPressed(TrickBibleInfo trickInfo)
	{
		MainMenu.Instance.TrickButtonPressed(trickInfo.gesture);
	}
}
