/*
 * Opens and closes a menu through the Transition component on the same GameObject, which Start
 * caches; IsOpen reports whether the transition's target object is active.
 */
using UnityEngine;

public class Menu : MonoBehaviour {
    private Transition _transition;

    public string pushMenuSound;
    public string popMenuSound;

    // Use this for initialization
    private void Start()
    {
        _transition = GetComponent<Transition>();
    }

    public bool IsOpen
    {
        get { return _transition.targetObject.activeSelf; }
        set { _transition.Enable(value); }
    }
}
