/*
 * Records a sequence of completed gestures, each with the ball it was done on. As gestures arrive
 * it keeps per-gesture counts, per-ball counts and a text key. Reset clears all of it for the next
 * chain.
 */
using System.Collections.Generic;
using UnityEngine;

public class GestureChain
{
	public GestureInstance this[int index]
	{
		get
		{
			return this.chain[index];
		}
		set
		{
			this.chain[index] = value;
		}
	}

	public GestureChain()
	{
	}

	public void GestureComplete(Gesture gesture, GameObject ball)
	{
		GestureInstance instance = new GestureInstance
		{
			gesture = gesture,
			gesture_ball = ball
		};
		this.chain.Add(instance);
		// Appends the enum's name and a comma, so each gesture adds its name plus a trailing
		// comma. string_key starts null, which concatenation treats as empty, so GetStringKey
		// returns null only before the first gesture or Reset.
		this.string_key += gesture;
		this.string_key += ',';
		if (!this.gesture_counts.ContainsKey(gesture))
		{
			this.gesture_counts[gesture] = 1;
		}
		else
		{
			this.gesture_counts[gesture]++;
		}
		if (!this.ball_counts.ContainsKey(ball))
		{
			this.ball_counts[ball] = 1;
			return;
		}
		this.ball_counts[ball]++;
	}

	public void Reset()
	{
		this.chain.Clear();
		this.gesture_counts.Clear();
		this.ball_counts.Clear();
		this.string_key = string.Empty;
	}

	public int GetGestureCount(Gesture gesture)
	{
		if (this.gesture_counts.ContainsKey(gesture))
		{
			return this.gesture_counts[gesture];
		}
		return 0;
	}

	public int GetUniqueBallCount()
	{
		// The number of distinct ball objects used in the chain.
		return this.ball_counts.Count;
	}

	public int GetLength()
	{
		return this.chain.Count;
	}

	public GestureInstance GetLastGesture()
	{
		// Throws on an empty chain.
		return this.chain[this.chain.Count - 1];
	}

	public string GetStringKey()
	{
		return this.string_key;
	}

	public List<GestureInstance> chain = new List<GestureInstance>();

	public Dictionary<Gesture, int> gesture_counts = new Dictionary<Gesture, int>();

	public Dictionary<GameObject, int> ball_counts = new Dictionary<GameObject, int>();

	public string string_key;
}
