// The project's string-keyed event bus: listeners with zero to two arguments; a broadcast with no listener does nothing.
using System;
using System.Collections.Generic;

/// <summary>
/// Each event's listeners share one delegate type. Adding a listener with another signature throws,
/// and so does a broadcast whose signature differs, but removing with another signature does
/// nothing.
/// </summary>
public static class Messenger
{
    // Event name -> the listeners' delegate (a Callback, Callback<T> or Callback<T,U>). An event leaves the table with its last listener.
    public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    // Forgets every listener (a scene's controller calls it when it goes).
    public static void Cleanup()
    {
        eventTable.Clear();
    }

    private static void OnListenerAdding(string eventType, Delegate listener)
    {
        // A new event gets a null entry first, so the cast in AddListener succeeds: null cast to
        // Callback is null, and null + handler is the handler alone.
        if (!eventTable.ContainsKey(eventType))
        {
            eventTable.Add(eventType, null);
        }
        Delegate d = eventTable[eventType];
        // A null entry can only be this fresh placeholder, since emptied events leave the table.
        // The check throws before the table changes, e.g. when a Callback<int> is added where
        // Callback<string> listeners are.
        if (d != null && d.GetType() != listener.GetType())
        {
            throw new InvalidOperationException(string.Format("Messenger: listener for \"{0}\" has signature {1}, the event's listeners have {2}", eventType, listener.GetType(), d.GetType()));
        }
    }

    private static void OnListenerRemoved(string eventType)
    {
        if (eventTable.TryGetValue(eventType, out Delegate d) && d == null)
        {
            eventTable.Remove(eventType);
        }
    }

    public static void AddListener(string eventType, Callback handler)
    {
        OnListenerAdding(eventType, handler);
        // Adding the same handler twice calls it twice per broadcast, and one RemoveListener takes
        // out only its last copy.
        eventTable[eventType] = (Callback)eventTable[eventType] + handler;
    }

    public static void AddListener<T>(string eventType, Callback<T> handler)
    {
        OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T>)eventTable[eventType] + handler;
    }

    public static void AddListener<T, U>(string eventType, Callback<T, U> handler)
    {
        OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        // A missing event, or listeners of another type, fall through silently. Removing a handler
        // that isn't subscribed leaves the delegate as it was.
        if (eventTable.TryGetValue(eventType, out Delegate d) && d is Callback cb)
        {
            eventTable[eventType] = cb - handler;
            OnListenerRemoved(eventType);
        }
    }

    public static void RemoveListener<T>(string eventType, Callback<T> handler)
    {
        if (eventTable.TryGetValue(eventType, out Delegate d) && d is Callback<T> cb)
        {
            eventTable[eventType] = cb - handler;
            OnListenerRemoved(eventType);
        }
    }

    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler)
    {
        if (eventTable.TryGetValue(eventType, out Delegate d) && d is Callback<T, U> cb)
        {
            eventTable[eventType] = cb - handler;
            OnListenerRemoved(eventType);
        }
    }

    // The listeners of eventType, checked against the broadcast's signature; null when there are none.
    private static Delegate Listeners(string eventType, Type signature)
    {
        if (!eventTable.TryGetValue(eventType, out Delegate d) || d == null)
        {
            return null;
        }
        // Types must match exactly: Broadcast<string> to Callback<object> listeners throws,
        // because Callback<string> is a different type.
        if (d.GetType() != signature)
        {
            throw new InvalidOperationException(string.Format("Messenger: broadcast of \"{0}\" as {1}, its listeners are {2}", eventType, signature, d.GetType()));
        }
        return d;
    }

    /// <summary>
    /// Listeners run synchronously in the order they were added. A listener that adds or removes
    /// listeners doesn't change the call in progress, since delegates are immutable.
    /// </summary>
    public static void Broadcast(string eventType)
    {
        ((Callback)Listeners(eventType, typeof(Callback)))?.Invoke();
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        ((Callback<T>)Listeners(eventType, typeof(Callback<T>)))?.Invoke(arg1);
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        ((Callback<T, U>)Listeners(eventType, typeof(Callback<T, U>)))?.Invoke(arg1, arg2);
    }
}
