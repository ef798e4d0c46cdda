// Stand-in for Unity's MonoBehaviour: life-cycle state (driven by EngineHost), coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public partial class MonoBehaviour : Behaviour {
        internal bool m_awoken, m_enableCalled, m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value) {
            MethodInfo m = FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            var co = StartCoroutine((IEnumerator)m.Invoke(this, args));
            if (co != null) co.m_methodName = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine) {
            foreach (Coroutine co in m_coroutines.ToArray()) if (co.m_root == routine) co.Stop();
        }
        public void StopCoroutine(string methodName) {
            foreach (Coroutine co in m_coroutines.ToArray()) if (co.m_methodName == methodName) co.Stop();
        }
        public void StopAllCoroutines() {
            foreach (Coroutine co in m_coroutines.ToArray()) co.Stop();
        }

        // Invoke: calls a method by name after a delay of game time.
        internal readonly List<(string method, float time, float repeat)> m_invokes = new List<(string, float, float)>();
        public void Invoke(string methodName, float time) { m_invokes.Add((methodName, Time.time + time, -1f)); }
        /// <summary>
        /// A repeatRate of zero or less is accepted and runs once, as if Invoke were called,
        /// because RunInvokes only repeats when the rate is above zero. Unity instead throws for a
        /// repeat rate that is not above zero.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) { m_invokes.Add((methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { m_invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking() => m_invokes.Count > 0;
        public bool IsInvoking(string methodName) => m_invokes.Exists(i => i.method == methodName);

        internal void RunInvokes() {
            for (int i = 0; i < m_invokes.Count; i++) {
                var inv = m_invokes[i];
                if (inv.time > Time.time + 1e-5f) continue;
                if (inv.repeat > 0) m_invokes[i] = (inv.method, inv.time + inv.repeat, inv.repeat);
                else { m_invokes.RemoveAt(i); i--; }
                EngineHost.CallMessage(this, inv.method, null);
                if (m_destroyed) return;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name) {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) return m;
            }
            return null;
        }
    }
}
