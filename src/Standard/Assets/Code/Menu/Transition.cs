using UnityEngine;

// Brings a screen part in and out: shows or hides its target object.
public class Transition : MonoBehaviour
{
    public GameObject targetObject;

    public void Enable(bool enable)
    {
        targetObject.SetActive(enable);
    }
}
