/*
 * Concrete UnityEvent carrying a GameObject together with a recognised Gesture.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectGestureEvent : UnityEvent<GameObject, Gesture>
{
}
