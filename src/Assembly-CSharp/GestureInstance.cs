/*
 * Pairs one completed gesture with the ball it was performed on.
 */
using UnityEngine;

public class GestureInstance
{
	public GestureInstance()
	{
	}

	public Gesture gesture;

	public GameObject gesture_ball;
}
