/*
 * Removes its own GameObject, children included, whenever DestroyMe is called.
 */
using UnityEngine;

public class DestroyAnimEvent : MonoBehaviour
{
    public void DestroyMe()
    {
        // Unity defers the actual destruction until the end of the current frame.
        Destroy(gameObject);
    }
}
