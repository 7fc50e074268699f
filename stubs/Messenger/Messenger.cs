// Stand-in for the global Messenger event hub: listeners by message name, broadcast with 0 to 5 typed arguments.
using System;
using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);
public delegate void Callback<T, U, V, X>(T arg1, U arg2, V arg3, X arg4);
public delegate void Callback<T, U, V, X, Y>(T arg1, U arg2, V arg3, X arg4, Y arg5);

/// <summary>
/// A message name maps to the combined listeners of one signature; a name is in eventTable only
/// while it has a listener. Broadcasting a name nobody listens to does nothing.
/// </summary>
public static class Messenger
{
    public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Callback handler) => Add(eventType, handler);
    public static void AddListener<T>(string eventType, Callback<T> handler) => Add(eventType, handler);
    /// <summary>
    /// Listeners here take at most two arguments, so broadcasts of three to five find none; the
    /// public Messenger also registers three-argument listeners.
    /// </summary>
    public static void AddListener<T, U>(string eventType, Callback<T, U> handler) => Add(eventType, handler);

    public static void RemoveListener(string eventType, Callback handler) => Remove(eventType, handler);
    public static void RemoveListener<T>(string eventType, Callback<T> handler) => Remove(eventType, handler);
    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler) => Remove(eventType, handler);

    public static void Broadcast(string eventType) => Listeners<Callback>(eventType)?.Invoke();
    public static void Broadcast<T>(string eventType, T arg1) => Listeners<Callback<T>>(eventType)?.Invoke(arg1);
    public static void Broadcast<T, U>(string eventType, T arg1, U arg2) => Listeners<Callback<T, U>>(eventType)?.Invoke(arg1, arg2);
    public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
        => Listeners<Callback<T, U, V>>(eventType)?.Invoke(arg1, arg2, arg3);
    public static void Broadcast<T, U, V, X>(string eventType, T arg1, U arg2, V arg3, X arg4)
        => Listeners<Callback<T, U, V, X>>(eventType)?.Invoke(arg1, arg2, arg3, arg4);
    public static void Broadcast<T, U, V, X, Y>(string eventType, T arg1, U arg2, V arg3, X arg4, Y arg5)
        => Listeners<Callback<T, U, V, X, Y>>(eventType)?.Invoke(arg1, arg2, arg3, arg4, arg5);

    /// <summary>Forgets every listener of every message.</summary>
    public static void Cleanup() => eventTable.Clear();

    static void Add(string eventType, Delegate handler) {
        if (handler == null) return;
        eventTable.TryGetValue(eventType, out var current);
        if (current != null && current.GetType() != handler.GetType())
            throw new InvalidOperationException("Messenger: cannot add a " + Describe(handler.GetType()) + " listener to \""
                + eventType + "\", whose listeners are " + Describe(current.GetType()) + ".");
        eventTable[eventType] = Delegate.Combine(current, handler);
    }

    static void Remove(string eventType, Delegate handler) {
        if (handler == null || !eventTable.TryGetValue(eventType, out var current)) return;
        if (current != null && current.GetType() != handler.GetType())
            throw new InvalidOperationException("Messenger: cannot remove a " + Describe(handler.GetType()) + " listener from \""
                + eventType + "\", whose listeners are " + Describe(current.GetType()) + ".");
        var rest = Delegate.Remove(current, handler);
        if (rest == null) eventTable.Remove(eventType);
        else eventTable[eventType] = rest;
    }

    // The listeners of eventType, or null when there are none; a broadcast of another signature throws.
    static D Listeners<D>(string eventType) where D : Delegate {
        if (!eventTable.TryGetValue(eventType, out var current) || current == null) return null;
        if (current is D listeners) return listeners;
        throw new InvalidOperationException("Messenger: broadcast of \"" + eventType + "\" as " + Describe(typeof(D))
            + " but its listeners are " + Describe(current.GetType()) + ".");
    }

    static string Describe(Type callback) {
        var args = callback.GetGenericArguments();
        if (args.Length == 0) return "Callback";
        var names = new string[args.Length];
        for (int i = 0; i < args.Length; i++) names[i] = args[i].Name;
        return "Callback<" + string.Join(", ", names) + ">";
    }
}
