using UnityEngine;

// The scene's collision event hub (GameEventManager keeps a reference; the events themselves are on GameEventManager).
public class SIFCollisionEventManager : MonoBehaviour
{
}
