/*
 * Concrete UnityEvent carrying the Collider2D from a trigger contact.
 */
using UnityEngine;
using UnityEngine.Events;

public class Collider2DEvent : UnityEvent<Collider2D>
{
}
