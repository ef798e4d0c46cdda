// Stand-in for DOTween's TweenParams (DG.Tweening): a set of settings (ease, loops, delay, relative, callbacks) that SetAs copies onto tweens.
namespace DG.Tweening {
    public partial class TweenParams {
        internal Ease? ease;
        internal float? overshoot;
        internal float? period;
        internal int? loops;
        internal LoopType? loopType;
        internal float? delay;
        internal bool? isRelative;
        internal TweenCallback onComplete;
        internal TweenCallback onPlay;
        internal TweenCallback onUpdate;

        public TweenParams SetEase(Ease ease, float? overshoot = null, float? period = null) {
            this.ease = ease;
            this.overshoot = overshoot;
            this.period = period;
            return this;
        }

        public TweenParams SetLoops(int loops, LoopType? loopType = null) {
            this.loops = loops;
            if (loopType.HasValue) this.loopType = loopType;
            return this;
        }

        public TweenParams SetDelay(float delay) {
            this.delay = delay;
            return this;
        }

        public TweenParams SetRelative(bool isRelative = true) {
            this.isRelative = isRelative;
            return this;
        }

        // Sets (replaces) the completion callback.
        public TweenParams OnComplete(TweenCallback action) {
            this.onComplete = action;
            return this;
        }

        /// <summary>
        /// DOTween's SetAs copies every setting of the TweenParams onto the tween, its defaults and
        /// null callbacks included; this stub copies only the settings that were set and leaves the
        /// rest of the tween as it was.
        /// </summary>
        internal void ApplyTo(Tween t) {
            if (ease.HasValue) {
                t.ease = ease.Value;
                if (overshoot.HasValue) t.overshoot = overshoot.Value;
                if (period.HasValue) t.period = period.Value;
            }
            if (loops.HasValue) t.loops = loops.Value == 0 ? 1 : loops.Value;
            if (loopType.HasValue) t.loopType = loopType.Value;
            if (delay.HasValue) t.delay = delay.Value;
            if (isRelative.HasValue && !t.started) t.isRelative = isRelative.Value;
            if (onComplete != null) t.onComplete = onComplete;
            if (onPlay != null) t.onPlay = onPlay;
            if (onUpdate != null) t.onUpdate = onUpdate;
        }
    }
}
