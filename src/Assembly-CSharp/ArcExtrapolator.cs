/*
 * Splits a stroke of points into arcs. First it drops every point closer than 0.15 to the point
 * before it. Then it walks each corner, adding the corner's signed turn angle to the current arc,
 * and starts a new arc wherever a single turn exceeds the caller's threshold. A stroke with fewer
 * than three points gives no arcs. The arcs stay in arc_segments, read through GetNumSegments and
 * GetSegment, until the next ExtractSegments call.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArcExtrapolator
{
	public void ExtractSegments(List<Vector2> new_points, float segment_angle_threshold)
	{
		// The caller's list is stored by reference, so RemoveSmallSegments edits it in place.
		this.points = new_points;
		this.arc_segments.Clear();
		this.RemoveSmallSegments(this.points);
		int count = this.points.Count;
		ArcSegment arcSegment = new ArcSegment();
		arcSegment.arc_angle = 0f;
		this.ResetSegment(arcSegment);
		for (int i = 2; i < count; i++)
		{
			Vector2 prev_point = this.points[i - 2];
			Vector2 point = this.points[i - 1];
			Vector2 next_point = this.points[i];
			Vector2 in_dir = point - prev_point;
			Vector2 out_dir = next_point - point;
			// Signed angle between the two steps from atan2(cross, dot), positive for a
			// counter-clockwise turn; for in (1,0) and out (0,1) it is about 1.571.
			float turn_angle = Mathf.Atan2(in_dir.x * out_dir.y - in_dir.y * out_dir.x, in_dir.x * out_dir.x + in_dir.y * out_dir.y);
			bool new_segment = false;
			if (Mathf.Abs(turn_angle) > segment_angle_threshold)
			{
				new_segment = true;
			}
			if (new_segment)
			{
				// An arc whose angles sum to exactly zero, such as a straight run, is dropped. The
				// corner point that caused the split joins neither arc.
				if (arcSegment.arc_angle != 0f)
				{
					this.arc_segments.Add(arcSegment);
				}
				arcSegment = new ArcSegment();
				this.ResetSegment(arcSegment);
			}
			else
			{
				arcSegment.points.Add(point);
				arcSegment.arc_angle += turn_angle;
			}
		}
		if (arcSegment.arc_angle != 0f)
		{
			this.arc_segments.Add(arcSegment);
		}
	}

	public void RemoveSmallSegments(List<Vector2> points)
	{
		int count = points.Count;
		int i = 1;
		while (i < count)
		{
			Vector2 prev_point = points[i - 1];
			Vector2 point = points[i];
			if ((point - prev_point).SqrMagnitude() < SMALL_SEGMENT_THRESHOLD)
			{
				points.RemoveAt(i);
				count--;
			}
			else
			{
				i++;
			}
		}
	}

	public void ResetSegment(ArcSegment arc_segment)
	{
		arc_segment.points.Clear();
		arc_segment.arc_angle = 0f;
		arc_segment.arc_center = 0f;
	}

	public List<Vector2> GetPoints()
	{
		return this.points;
	}

	public int GetNumSegments()
	{
		return this.arc_segments.Count;
	}

	public ArcSegment GetSegment(int index)
	{
		return this.arc_segments[index];
	}

	private const float SMALL_SEGMENT_THRESHOLD = 0.0225f;

	public List<Vector2> points = new List<Vector2>();

	public List<ArcSegment> arc_segments = new List<ArcSegment>();
}
