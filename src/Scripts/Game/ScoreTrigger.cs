/*
 * Reports every collider entering this trigger through OnBallHitScoreTrigger, without filtering.
 */
using UnityEngine;

public class ScoreTrigger : MonoBehaviour
{
    public ScoreTrigger()
    {
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        SIFGameWorld.instance.GetGameEvents().OnBallHitScoreTrigger.Invoke(other);
    }
}
