/*
 * Makes a separately instantiated visual follow a Rigidbody2D's pose. The prefab is created in
 * Awake as a sibling under this object's parent and starts inactive and hidden. Update reveals it
 * after a short delay, then copies the body's converted position and z rotation onto it every
 * frame. OnDestroy removes it together with this component.
 */
using UnityEngine;

public class PhysicsAttachment : MonoBehaviour
{
    public Transform instantiatedParent;

    public GameObject attachmentPrefab;

    public GameObject attachment;

    Rigidbody2D body;

    MeshRenderer attachmentRenderer;

    int frameCount;

    bool firstEnable;

    void Awake()
    {
        CreateAttachment(attachmentPrefab);
    }

    public void CreateAttachment(GameObject _attachmentPrefab)
    {
        // A preassigned attachment is reused as is: only the body and renderer are cached, and it
        // is not hidden.
        if(this.attachment != null)
        {
            this.body = GetComponent<Rigidbody2D>();
            this.attachmentRenderer = attachment.GetComponentInChildren<MeshRenderer>();
            return;
        }

        this.attachmentPrefab = _attachmentPrefab;

        if(this.attachmentPrefab != null)
        {
            this.attachment = Instantiate(this.attachmentPrefab);
            // Passing false keeps the prefab's local transform values instead of preserving its
            // world pose.
            this.attachment.transform.SetParent(this.gameObject.transform.parent, false);

            this.attachmentRenderer = attachment.GetComponent<MeshRenderer>();

            if(this.attachmentRenderer == null)
            {
                this.attachmentRenderer = attachment.GetComponentInChildren<MeshRenderer>();
            }

            this.body = GetComponent<Rigidbody2D>();

            this.attachmentRenderer.enabled = false;

            this.attachment.SetActive(false);
        }
    }


    void OnDestroy()
    {
        Destroy(this.attachment);
    }

    void Update()
    {
        // The post-increment skips counts 0 and 1, so the third Update call shows the attachment,
        // and firstEnable stops this from repeating.
        if(frameCount++ >= 2 && !firstEnable)
        {
            firstEnable = true;

            attachment.SetActive(true);
            attachmentRenderer.enabled = true;
        }

        SIFGameWorld world = SIFGameWorld.instance;
        Vector3 position = world.GetWorldPositionBox2D(this.body.position);
        this.attachment.transform.SetPositionAndRotation(position, Quaternion.Euler(new Vector3(0, 0, body.rotation)));
    }

    public bool IsVisible()
    {
        if(this.attachmentRenderer)
            return attachmentRenderer.isVisible || !attachmentRenderer.enabled;

        return false;
    }
}
