/*
 * Wraps touch input so the mouse can stand in for a touch. emulateTouches is private and never
 * reassigned, so emulation is always on: holding the left button counts as one touch at the mouse
 * position with finger id 0. Otherwise the calls would pass straight through to Input.
 */
using UnityEngine;

public class KrInput : MonoBehaviour
{
	static bool emulateTouches = true;
	/// <summary>
	/// The touches property returns these same array instances on every call, and only fingerId and
	/// position of the single entry are ever written, so its other Touch fields keep their default
	/// values.
	/// </summary>
	static Touch[] emulatedTouches = new Touch[1];
	static Touch[] emptyEmulatedTouches = new Touch[0];

	void Start()
	{
		// Keeps the component alive across scene loads, so Update keeps refreshing the emulated
		// position.
		DontDestroyOnLoad (this);
	}

	void Update()
	{
		PopulateEmulatedTouches();
	}

	public static int touchCount
	{
		get
		{
			if( emulateTouches )
			{
				return Input.GetMouseButton( 0 ) ? 1 : 0;
			}

			return Input.touchCount;
		}
	}

	public static Touch[] touches
	{
		get
		{
			if( emulateTouches )
			{
				if( Input.GetMouseButton(0) )
				{
					return emulatedTouches;
				}

				return emptyEmulatedTouches;
			}

			return Input.touches;
		}
	}

	public static void PopulateEmulatedTouches()
	{
		emulatedTouches[0].fingerId = 0;
		emulatedTouches[0].position = Input.mousePosition;
	}

	public static Touch GetTouch(int index)
	{
		if( emulateTouches )
		{
			// The index is ignored when emulating, and the position is refreshed so it matches the
			// mouse at the moment of the call.
			PopulateEmulatedTouches();
			return emulatedTouches[0];
		}

		return Input.GetTouch( index );
	}		
}
