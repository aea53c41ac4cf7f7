/*
 * Concrete UnityEvent carrying a GameObject and an int.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectIntEvent : UnityEvent<GameObject, int>
{
}
