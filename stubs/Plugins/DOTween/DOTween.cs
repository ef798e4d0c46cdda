// Stand-in for DOTween's static DOTween class (DG.Tweening): Init, KillAll, Sequence, and the defaults of new tweens.
using DG.Tweening.Core;

namespace DG.Tweening {
    public static partial class DOTween {
        // DOTween's defaults for new tweens
        internal const Ease defaultEaseType = Ease.OutQuad;
        internal const bool defaultAutoKill = true;

        public static void Init() {
            TweenManager.EnsureInstance();
        }

        // Kills every tween (completing them first when asked); returns how many were killed.
        public static int KillAll(bool complete = false) {
            Tween[] all = new Tween[TweenManager.Active.Count];
            for (int i = 0; i < all.Length; i++) all[i] = TweenManager.Active[i];
            int n = 0;
            foreach (Tween t in all) {
                if (!t.active) continue;
                if (complete) t.DoComplete();
                if (t is Sequence s) s.KillChildren();
                t.DoKill();
                n++;
            }
            return n;
        }

        public static Sequence Sequence() {
            Sequence s = new Sequence();
            Register(s);
            return s;
        }

        // Creates a value tween; it plays from the next frame unless paused.
        internal static TweenerCore<T> To<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Plugins.ValuePlugin<T> plugin) {
            TweenerCore<T> t = new TweenerCore<T>(getter, setter, endValue, duration, plugin);
            t.target = target;
            Register(t);
            return t;
        }

        static void Register(Tween t) {
            t.isPlaying = true;
            TweenManager.Add(t);
        }
    }
}
