/*
 * Forwards each collision that starts on this object to the OnBallHitBackboard event; Start and
 * Update are empty.
 */
using UnityEngine;

public class BackboardPhysics : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public void OnCollisionEnter2D(Collision2D collision)
	{
		SIFGameWorld.instance.GetGameEvents().OnBallHitBackboard.Invoke(collision);
	}
}
