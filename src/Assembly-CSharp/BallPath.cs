/*
 * One ball to spawn: its type, start position, velocity and wait before spawning.
 */
using UnityEngine;

public class BallPath
{
	public BallPath()
	{
	}

	public string type;

	public Vector3 location;

	public Vector2 velocity;

	public float delay;
}
