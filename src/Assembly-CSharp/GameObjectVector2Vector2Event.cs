/*
 * Concrete UnityEvent carrying a GameObject and two Vector2 values.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectVector2Vector2Event : UnityEvent<GameObject, Vector2, Vector2>
{
}
