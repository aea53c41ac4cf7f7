/*
 * One arc found by ArcExtrapolator: its interior points and its summed signed turn angle.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArcSegment
{
	public float arc_angle;

	public float arc_center;

	public List<Vector2> points = new List<Vector2>();
}
