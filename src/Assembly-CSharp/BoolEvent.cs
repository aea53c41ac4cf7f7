/*
 * Concrete UnityEvent carrying one bool, as used by OnGamePaused.
 */
using UnityEngine;
using UnityEngine.Events;

public class BoolEvent : UnityEvent<bool>
{
}
