/*
 * Forwards each trigger entry on this object to the OnBallHitBottomsUpTrigger event.
 */
using UnityEngine;

public class BottomsUpTrigger : MonoBehaviour
{
	private void OnTriggerEnter2D(Collider2D other)
	{
		SIFGameWorld.instance.GetGameEvents().OnBallHitBottomsUpTrigger.Invoke(other);
	}
}
