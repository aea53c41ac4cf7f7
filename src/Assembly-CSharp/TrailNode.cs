/*
 * One recorded world position of a trail.
 */
using UnityEngine;

public class TrailNode
{
	public TrailNode(Vector3 newPos)
	{
		this.pos = newPos;
	}

	public Vector3 pos = Vector3.zero;
}
