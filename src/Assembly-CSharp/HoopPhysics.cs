/*
 * Forwards each collision that starts on this object to the OnBallHitRim event.
 */
using UnityEngine;

public class HoopPhysics : MonoBehaviour
{
	public void OnCollisionEnter2D(Collision2D collision)
	{
		SIFGameWorld.instance.GetGameEvents().OnBallHitRim.Invoke(collision);
	}
}
