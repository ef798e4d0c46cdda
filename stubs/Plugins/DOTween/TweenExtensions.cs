// Stand-in for DOTween's TweenExtensions and TweenSettingsExtensions (DG.Tweening): control (Play, Pause, Goto, Kill...), queries and settings of a tween; all are safe on null or killed tweens, as in DOTween.
namespace DG.Tweening {
    public static partial class TweenExtensions {
        public static T Play<T>(this T t) where T : Tween {
            if (t != null) t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween {
            if (t != null) t.DoPause();
            return t;
        }

        public static void PlayBackwards(this Tween t) {
            if (t == null || !t.active || t.parentSequence != null) return;
            t.isBackwards = true;
            t.isPlaying = t.started && t.fullPosition > 0f;
        }

        public static void PlayForward(this Tween t) {
            if (t == null || !t.active || t.parentSequence != null) return;
            t.isBackwards = false;
            t.isPlaying = !t.isComplete;
        }

        public static void Rewind(this Tween t, bool includeDelay = true) {
            if (t != null) t.DoRewind(includeDelay);
        }

        public static void Restart(this Tween t, bool includeDelay = true) {
            if (t == null || !t.active) return;
            t.DoRewind(includeDelay);
            t.isPlaying = true;
        }

        // Sends the tween to a time position (delay excluded, loops included); pauses it unless andPlay.
        public static void Goto(this Tween t, float to, bool andPlay = false) {
            if (t != null) t.DoGoto(to, andPlay);
        }

        public static void Complete(this Tween t) {
            if (t != null) t.DoComplete();
        }

        public static void Kill(this Tween t, bool complete = false) {
            if (t == null || !t.active) return;
            if (complete) t.DoComplete();
            if (t is Sequence s) s.KillChildren();
            t.DoKill();
        }

        public static bool IsActive(this Tween t) {
            return t != null && t.active;
        }

        public static bool IsComplete(this Tween t) {
            return t != null && t.active && t.isComplete;
        }

        public static bool IsPlaying(this Tween t) {
            return t != null && t.active && t.isPlaying;
        }

        public static float Duration(this Tween t, bool includeLoops = true) {
            if (t == null || !t.active) return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        public static float Delay(this Tween t) {
            return t != null && t.active ? t.delay : 0f;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true) {
            if (t == null || !t.active) return 0f;
            if (includeLoops || t.duration <= 0f) return t.fullPosition;
            float p = t.fullPosition % t.duration;
            return p == 0f && t.fullPosition > 0f ? t.duration : p;
        }
    }

    public static partial class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            if (t != null && t.active) t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween {
            if (t != null && t.active && !t.started) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
            if (t != null && t.active && !t.started) {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            if (t != null && t.active && !t.started) t.delay = delay;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween {
            if (t != null && t.active && !t.started) t.isRelative = isRelative;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween {
            if (t != null && t.active) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween {
            if (t != null && t.active && tweenParams != null) tweenParams.ApplyTo(t);
            return t;
        }

        // Turns the tween into a FROM tween: the target jumps to the given value and tweens back to its current one.
        public static T From<T>(this T t) where T : Tweener {
            if (t != null && t.active) t.MakeFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onPlay = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }
    }
}
