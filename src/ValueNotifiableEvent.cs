/*
 * Serializable pair of events for a value of type T. Invoke passes a new value to listeners, and
 * EqualsInvoke resends the stored value, then reports a bool through the second event.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
[Serializable]
public class ValueNotifiableEvent <T>
{
    public UnityEvent<T> onValueChangedEvent = new UnityEvent<T>();
    public UnityEvent<bool> onEqualsValueEvent = new UnityEvent<bool>();
    public T value;
    public int value2;

    public void Invoke(T newValue)
    {
        onValueChangedEvent.Invoke(newValue);
    }

    public void EqualsInvoke(bool isValue)
    {
        onValueChangedEvent.Invoke(value);
        onEqualsValueEvent?.Invoke(isValue);
    }
}
