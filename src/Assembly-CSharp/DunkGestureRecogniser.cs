/*
 * Recognises drawn gestures. MatchGestures splits the stroke into arcs with an ArcExtrapolator and
 * compares them, in order from the first arc, with each gesture in prioritisedList. That list
 * holds every registered gesture, sorted longest first by segment count. The first gesture whose
 * segments all match wins, so a longer gesture beats one that is its prefix, and extra arcs at the
 * end of the stroke are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DunkGestureRecogniser : MonoBehaviour
{
	public DunkGestureRecogniser()
	{
		DunkGestureRecogniser.instance = this;
	}

	public void RegisterGesture(Gesture gesture_id, List<GestureSegment> segments)
	{
		DunkGesture dunkGesture = new DunkGesture();
		dunkGesture.id = (int)gesture_id;
		dunkGesture.segments = segments;
		// Dictionary.Add throws if this id is already registered.
		this.gestures.Add((int)gesture_id, dunkGesture);
		this.PrioritiseGestures();
	}

	public void UnregisterGesture(int gesture_id)
	{
		// Only the dictionary changes; prioritisedList, which MatchGestures reads, is rebuilt at
		// the next RegisterGesture.
		if (this.gestures.ContainsKey(gesture_id))
		{
			this.gestures.Remove(gesture_id);
		}
	}

	public int MatchGestures(List<Vector2> points)
	{
		// The extractor edits the points list in place, removing near-duplicate points.
		this.arc_extractor.ExtractSegments(points, SEGMENT_ANGLE_THRESHOLD);
		int numSegments = this.arc_extractor.GetNumSegments();
		using (List<DunkGesture>.Enumerator enumerator = this.prioritisedList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				DunkGesture dunkGesture = enumerator.Current;
				int gesture_id = dunkGesture.id;
				List<GestureSegment> segments = dunkGesture.segments;
				// A gesture with zero segments passes this test and matches any stroke.
				if (numSegments >= segments.Count)
				{
					bool matches = true;
					int count = segments.Count;
					int i = 0;
					while (i < count && matches)
					{
						GestureSegment gestureSegment = segments[i];
						ArcSegment segment = this.arc_extractor.GetSegment(i);
						if (!this.AngleMatches(gestureSegment, segment))
						{
							matches = false;
						}
						else if (!this.LengthMatches(gestureSegment, segment))
						{
							matches = false;
						}
						else if (!this.OrientationMatches(gestureSegment, segment))
						{
							matches = false;
						}
						i++;
					}
					if (matches)
					{
						return gesture_id;
					}
				}
			}
		}
		return -1;
	}

	public bool AngleMatches(GestureSegment gesture_segment, ArcSegment arc_segment)
	{
		// Both bounds are exclusive, and this is the only check that can fail, because the length
		// and orientation checks always pass.
		return arc_segment.arc_angle > gesture_segment.min_angle && arc_segment.arc_angle < gesture_segment.max_angle;
	}

	public bool LengthMatches(GestureSegment gesture_segment, ArcSegment arc_segment)
	{
		return true;
	}

	public bool OrientationMatches(GestureSegment gesture_segment, ArcSegment arc_segment)
	{
		return true;
	}

	public List<GestureSegment> GetGesture(int gesture_id)
	{
		return this.gestures[gesture_id].segments;
	}

	private void Draw()
	{
	}

	private void PrioritiseGestures()
	{
		this.prioritisedList.Clear();
		foreach (KeyValuePair<int, DunkGesture> keyValuePair in this.gestures)
		{
			this.prioritisedList.Add(keyValuePair.Value);
		}
		// Sorted by descending segment count; List.Sort is not stable, so the order among gestures
		// with equal counts is not fixed.
		this.prioritisedList.Sort((DunkGesture x, DunkGesture y) => y.segments.Count.CompareTo(x.segments.Count));
	}

	private const float SEGMENT_ANGLE_THRESHOLD = 1.4765486f;

	public static DunkGestureRecogniser instance = null;

	private Dictionary<int, DunkGesture> gestures = new Dictionary<int, DunkGesture>();

	private ArcExtrapolator arc_extractor = new ArcExtrapolator();

	private List<DunkGesture> prioritisedList = new List<DunkGesture>();
}
