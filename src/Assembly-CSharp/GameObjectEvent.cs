/*
 * Concrete UnityEvent carrying one GameObject, such as a spawned ball.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectEvent : UnityEvent<GameObject>
{
}
