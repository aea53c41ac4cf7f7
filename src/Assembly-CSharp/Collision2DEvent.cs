/*
 * Concrete UnityEvent carrying the Collision2D from a physics contact.
 */
using UnityEngine;
using UnityEngine.Events;

public class Collision2DEvent : UnityEvent<Collision2D>
{
}
