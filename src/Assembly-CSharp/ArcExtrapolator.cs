using System.Collections.Generic;
using UnityEngine;

public class ArcExtrapolator
{
	public void ExtractSegments(List<Vector2> new_points, float segment_angle_threshold)
	{
		this.points = new_points;
		this.arc_segments.Clear();
		this.RemoveSmallSegments(this.points);
		int count = this.points.Count;
		ArcSegment arcSegment = new ArcSegment();
		arcSegment.arc_angle = 0f;
		this.ResetSegment(arcSegment);
		for (int i = 2; i < count; i++)
		{
			Vector2 a = this.points[i - 2];
			Vector2 b = this.points[i - 1];
			Vector2 b2 = this.points[i];
			Vector2 vector = b - a;
			Vector2 vector2 = b2 - b;
			float num = Mathf.Atan2(vector.x * vector2.y - vector.y * vector2.x, vector.x * vector2.x + vector.y * vector2.y);
			bool flag = false;
			if (Mathf.Abs(num) > segment_angle_threshold)
			{
				flag = true;
			}
			if (flag)
			{
				if (arcSegment.arc_angle != 0f)
				{
					this.arc_segments.Add(arcSegment);
				}
				arcSegment = new ArcSegment();
				this.ResetSegment(arcSegment);
			}
			else
			{
				arcSegment.points.Add(b);
				arcSegment.arc_angle += num;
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
		int num = 1;
		while (num < count)
		{
			Vector2 v = points[num - 1];
			Vector2 v2 = points[num];
			if ((v2 - v).SqrMagnitude() < SMALL_SEGMENT_THRESHOLD)
			{
				points.RemoveAt(num);
				count--;
			}
			else
			{
				num++;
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
