// Stand-in for Unity's coroutines: Coroutine (a stack of IEnumerators run by EngineHost each frame) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;             // what the top enumerator yielded
        int m_waitFrame;           // frame of the yield
        long m_waitSeq;            // order of the yield, for WaitForEndOfFrame
        float m_resumeTime;        // WaitForSeconds
        internal bool m_finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal void Stop() {
            m_finished = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
        }

        internal bool WaitsForEndOfFrame => m_wait is WaitForEndOfFrame;

        // Whether the wait is over in the given phase (endOfFrame: the WaitForEndOfFrame phase, stamp: its start).
        internal bool Ready(bool endOfFrame, long stamp) {
            if (m_finished) return false;
            if (endOfFrame) return m_wait is WaitForEndOfFrame && m_waitSeq < stamp;
            switch (m_wait) {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds w: return Time.time + 1e-5f >= m_resumeTime;
                case Coroutine c: return c.m_finished;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                // Null, WaitForFixedUpdate and any other yield resume in the next frame after
                // Update here, while Unity resumes WaitForFixedUpdate after the next FixedUpdate
                // instead.
                default: return Time.frameCount > m_waitFrame;
            }
        }

        // Runs the coroutine until its next wait (or its end).
        internal void Step() {
            while (m_stack.Count > 0) {
                IEnumerator top = m_stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e, m_owner);
                    Stop();
                    return;
                }
                if (m_finished) return;
                if (!more) { m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is CustomYieldInstruction cy) {
                    if (!cy.keepWaiting) continue;
                } else if (y is IEnumerator nested) {
                    m_stack.Push(nested);
                    continue;
                } else if (y is AsyncOperation op && op.isDone) {
                    continue;
                }
                m_wait = y;
                m_waitFrame = Time.frameCount;
                m_waitSeq = EngineHost.NextSeq();
                if (y is WaitForSeconds w) m_resumeTime = Time.time + w.m_Seconds;
                return;
            }
            Stop();
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed partial class WaitForSecondsRealtime : CustomYieldInstruction {
        float m_waitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting {
            get {
                if (m_waitUntil < 0f) m_waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup + 1e-5f < m_waitUntil) return true;
                m_waitUntil = -1f;
                return false;
            }
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    // An operation that ends later (scene load, resource load, web request). Complete() ends it.
    public partial class AsyncOperation : YieldInstruction {
        bool m_isDone;
        float m_progress;
        public virtual bool isDone => m_isDone;
        public virtual float progress { get { return m_isDone ? 1f : m_progress; } internal set { m_progress = value; } }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Only stored, because nothing in this stub reads priority, unlike Unity, which uses it to
        /// order pending async operations.
        /// </summary>
        public int priority { get; set; }
        public event Action<AsyncOperation> completed {
            add { if (isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        Action<AsyncOperation> m_completed;

        internal void Complete() {
            if (m_isDone) return;
            m_isDone = true;
            m_progress = 1f;
            m_completed?.Invoke(this);
        }
    }

    public partial class ResourceRequest : AsyncOperation {
        internal Object m_asset;
        public Object asset => m_asset;
    }
}
