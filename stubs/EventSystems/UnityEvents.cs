// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T0..T2>
// (listener lists). "Persistent" listeners (the ones a scene file would carry) are added with the
// stand-in method AddPersistentListener (on an event with an argument, also to a method without it,
// as the editor's void mode) and counted by GetPersistentEventCount; Invoke runs the
// persistent listeners first, then the runtime ones, as the engine does. Instantiate copies only the
// persistent listeners (a runtime listener is not serialized), pointed at the clone's own object where
// their target lies inside the cloned tree.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        internal int persistentCount;
        public int GetPersistentEventCount() { return persistentCount; }
    }

    /// <summary>A listener list as Instantiate copies it: its persistent listeners, each through retarget.</summary>
    internal interface IPersistentListeners
    {
        object CopyPersistent(Func<Delegate, Delegate> retarget);
    }

    /// <summary>Shared listener list: persistent listeners first, runtime listeners after.</summary>
    internal sealed class ListenerList<TDelegate> : IPersistentListeners where TDelegate : class
    {
        private readonly List<TDelegate> persistent = new List<TDelegate>();
        private readonly List<TDelegate> runtime = new List<TDelegate>();

        public int PersistentCount { get { return persistent.Count; } }
        public void AddPersistent(TDelegate d) { if (d != null) persistent.Add(d); }
        public void Add(TDelegate d) { if (d != null) runtime.Add(d); }
        public void Remove(TDelegate d) { runtime.Remove(d); }
        public void RemoveAll() { runtime.Clear(); }

        public object CopyPersistent(Func<Delegate, Delegate> retarget)
        {
            var copy = new ListenerList<TDelegate>();
            foreach (TDelegate d in persistent) copy.persistent.Add((TDelegate)(object)retarget((Delegate)(object)d));
            return copy;
        }

        /// <summary>Snapshot, so listeners may add or remove listeners while being called.</summary>
        public TDelegate[] Snapshot()
        {
            var all = new TDelegate[persistent.Count + runtime.Count];
            persistent.CopyTo(all, 0);
            runtime.CopyTo(all, persistent.Count);
            return all;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly ListenerList<UnityAction> calls = new ListenerList<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.RemoveAll(); }
        /// <summary>Stand-in: a listener as a scene file would have stored it.</summary>
        public void AddPersistentListener(UnityAction call) { calls.AddPersistent(call); persistentCount = calls.PersistentCount; }
        public void Invoke() { foreach (var c in calls.Snapshot()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly ListenerList<UnityAction<T0>> calls = new ListenerList<UnityAction<T0>>();
        // Persistent listeners to a method without the argument (the editor's "void" mode).
        private readonly ListenerList<UnityAction> voidCalls = new ListenerList<UnityAction>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.RemoveAll(); }
        public void AddPersistentListener(UnityAction<T0> call) { calls.AddPersistent(call); persistentCount = calls.PersistentCount + voidCalls.PersistentCount; }
        public void AddPersistentListener(UnityAction call) { voidCalls.AddPersistent(call); persistentCount = calls.PersistentCount + voidCalls.PersistentCount; }
        public void Invoke(T0 arg0) { foreach (var c in voidCalls.Snapshot()) c(); foreach (var c in calls.Snapshot()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        private readonly ListenerList<UnityAction<T0, T1>> calls = new ListenerList<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.RemoveAll(); }
        public void AddPersistentListener(UnityAction<T0, T1> call) { calls.AddPersistent(call); persistentCount = calls.PersistentCount; }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in calls.Snapshot()) c(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        private readonly ListenerList<UnityAction<T0, T1, T2>> calls = new ListenerList<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.RemoveAll(); }
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) { calls.AddPersistent(call); persistentCount = calls.PersistentCount; }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var c in calls.Snapshot()) c(arg0, arg1, arg2); }
    }
}
