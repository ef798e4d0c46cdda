// Stand-in for DOTween's tween manager (DG.Tweening.Core): a hidden DontDestroyOnLoad MonoBehaviour that advances every playing tween by Time.deltaTime each frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core {
    public sealed partial class TweenManager : MonoBehaviour {
        static TweenManager s_instance;
        static readonly List<Tween> s_tweens = new List<Tween>();

        internal static IReadOnlyList<Tween> Active { get { return s_tweens; } }

        internal static void Add(Tween t) {
            EnsureInstance();
            s_tweens.Add(t);
        }

        internal static void Remove(Tween t) {
            s_tweens.Remove(t);
        }

        internal static void EnsureInstance() {
            if (s_instance != null) return;
            // a manager destroyed by the engine (engine reset) takes its tweens with it
            if (!ReferenceEquals(s_instance, null)) s_tweens.Clear();
            GameObject go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            s_instance = go.AddComponent<TweenManager>();
        }

        void Update() {
            if (s_instance != this) return;
            float dt = Time.deltaTime;
            foreach (Tween t in s_tweens.ToArray()) {
                if (!t.active) continue;
                if (t.TargetDestroyed()) { t.DoKill(); continue; }
                t.Advance(dt);
            }
        }

        void OnDestroy() {
            if (s_instance == this) s_instance = null;
        }
    }
}
