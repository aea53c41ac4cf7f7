/*
 * Shows the child mesh and keeps this object at attachedTo's position each frame, destroying
 * itself once attachedTo is null or destroyed.
 */
using UnityEngine;

public class PositioningComponent : MonoBehaviour
{
    public GameObject attachedTo = null;

    public MeshRenderer meshRenderer;

    void Awake()
    {
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        meshRenderer.enabled = false;
    }

    void Update()
    {
        if(attachedTo != null)
        {
            meshRenderer.enabled = true;
            transform.position = attachedTo.transform.position;
            return;
        }
        Destroy(this.gameObject);
    }
}
