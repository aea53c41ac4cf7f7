/*
 * Concrete UnityEvent carrying one int, as used by several GameEventManager fields.
 */
using UnityEngine;
using UnityEngine.Events;

public class IntEvent : UnityEvent<int>
{
}
