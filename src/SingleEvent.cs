/*
 * Concrete UnityEvent subclasses; only OnRangeUpgradedEvent is marked serializable.
 */
using UnityEngine;
using UnityEngine.Events;

public class SingleEvent<T> : UnityEvent<T>
{
}

public class VoidEvent : UnityEvent
{
}

[System.Serializable]
public class OnRangeUpgradedEvent : UnityEvent<float, float>
{
}
