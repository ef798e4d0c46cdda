// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract partial class UnityEventBase {
        // Persistent listeners are the ones set in the editor (copied by Instantiate); the host adds them with AddPersistentListener.
        protected readonly List<Delegate> _persistent = new List<Delegate>();
        // Runtime listeners (AddListener) belong to this instance only: a copy made by Instantiate starts without them, as in Unity.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();
        private List<Delegate> Listeners => s_listeners.GetValue(this, _ => new List<Delegate>());

        public int GetPersistentEventCount() { return _persistent.Count; }

        public void RemoveAllListeners() { Listeners.Clear(); }

        protected void AddCall(Delegate d) { if (d != null) Listeners.Add(d); }

        protected void RemoveCall(Delegate d) { Listeners.RemoveAll(x => x.Equals(d)); }

        // Persistent calls first, then runtime ones; a snapshot so listeners may change the list while invoked.
        protected Delegate[] Calls() {
            var all = new List<Delegate>(_persistent);
            all.AddRange(Listeners);
            return all.ToArray();
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction call) { _persistent.Add(call); }
        public void Invoke() { foreach (UnityAction a in Calls()) a(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction<T0> call) { _persistent.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls()) a(arg0); }
    }
}
