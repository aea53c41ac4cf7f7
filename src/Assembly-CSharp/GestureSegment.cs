/*
 * Angle range and other limits for one arc of a gesture. With the default zero angles no arc can
 * match, because the angle bounds are exclusive.
 */
using UnityEngine;

public class GestureSegment
{
	public GestureSegment(float _min_angle = 0f, float _max_angle = 0f, float _min_length = 0f, float _orientation = 0f)
	{
		this.min_angle = _min_angle;
		this.max_angle = _max_angle;
		this.min_length = _min_length;
		this.orientation = _orientation;
	}

	public float max_angle;

	public float min_angle;

	public float min_length;

	public float orientation;
}
