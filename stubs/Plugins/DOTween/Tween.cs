// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): the timing of a tween (delay, loops, direction, ease) advanced by the tween manager each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening {
    public abstract partial class Tween {
        public TweenCallback onComplete;
        public TweenCallback onPlay;
        public TweenCallback onUpdate;

        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = DOTween.defaultEaseType;
        /// <summary>
        /// DOTween takes a new tween's overshoot and period from
        /// DOTween.defaultEaseOvershootOrAmplitude and DOTween.defaultEasePeriod; this stub fixes
        /// them at 1.70158 and 0 instead of reading those settings.
        /// </summary>
        internal float overshoot = 1.70158f;
        internal float period;
        internal bool isRelative;
        internal bool isFrom;
        internal bool autoKill = DOTween.defaultAutoKill;

        internal bool active = true;
        internal bool isPlaying;
        internal bool isBackwards;
        internal bool started;
        internal bool delayComplete;
        internal float elapsedDelay;
        internal float fullPosition;
        internal bool playCallbackFired;
        internal Sequence parentSequence;

        internal bool isComplete;

        internal float FullDuration {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        // Captures start values (first time the tween really starts).
        internal void EnsureStarted() {
            if (started) return;
            started = true;
            Startup();
        }

        protected abstract void Startup();

        // Applies the value at the eased fraction of the given loop.
        protected abstract void Apply(float easedFraction, int completedLoops);

        internal void Advance(float deltaTime) {
            if (!active || !isPlaying) return;
            if (!delayComplete) {
                if (isBackwards) { delayComplete = true; } else {
                    elapsedDelay += deltaTime;
                    if (elapsedDelay < delay) return;
                    deltaTime = elapsedDelay - delay;
                    delayComplete = true;
                }
            }
            EnsureStarted();
            if (!playCallbackFired) {
                playCallbackFired = true;
                Fire(onPlay);
                if (!active || !isPlaying) return;
            }
            float to = fullPosition + (isBackwards ? -deltaTime : deltaTime);
            GotoPosition(to, true);
            if (!active) return;
            Fire(onUpdate);
            if (isBackwards && fullPosition <= 0f) {
                isPlaying = false;
            }
        }

        // Moves to a position on the full time line (loops included), applies the value, fires onComplete when the end is reached.
        internal void GotoPosition(float to, bool fireComplete, bool explicitGoto = false) {
            EnsureStarted();
            bool wasComplete = isComplete;
            float full = FullDuration;
            if (to < 0f) to = 0f;
            if (loops >= 0 && to > full) to = full;
            fullPosition = to;

            if (duration <= 0f) {
                // zero duration: the value is the start one when going back to the start, else the end one
                bool atStart = to <= 0f && (isBackwards || explicitGoto);
                ApplyLoopFraction(atStart ? 0f : 1f, loops < 0 ? 0 : Math.Max(0, loops - 1));
                isComplete = loops >= 0 && !atStart;
            } else {
                int completed = (int)Math.Floor(to / duration);
                float pos = to - completed * duration;
                if (loops >= 0 && completed >= loops) { completed = loops - 1; pos = duration; }
                ApplyLoopFraction(pos / duration, completed);
                isComplete = loops >= 0 && to >= full;
            }
            if (!active) return;

            if (isComplete && !wasComplete) {
                isPlaying = false;
                if (fireComplete) Fire(onComplete);
                if (autoKill && active && parentSequence == null) DoKill();
            }
        }

        void ApplyLoopFraction(float fraction, int completedLoops) {
            if (loopType == LoopType.Yoyo && (completedLoops % 2) == 1) fraction = 1f - fraction;
            float eased = EaseManager.Evaluate(ease, fraction, overshoot, period);
            try {
                Apply(eased, loopType == LoopType.Incremental ? completedLoops : 0);
            } catch (Exception e) {
                // Safe mode: a tween whose target is gone dies quietly.
                UnityEngine.Debug.LogWarning("DOTween: tween killed, its target raised " + e.GetType().Name + ": " + e.Message);
                DoKill();
            }
        }

        internal virtual void MakeFrom() {
        }

        internal void DoPlay() {
            if (!active || parentSequence != null) return;
            if (isComplete && !isBackwards) return;
            isPlaying = true;
        }

        internal void DoPause() {
            if (!active) return;
            isPlaying = false;
            playCallbackFired = false;
        }

        internal void DoRewind(bool includeDelay) {
            if (!active) return;
            isBackwards = false;
            if (started) GotoPosition(0f, false, true);
            isComplete = false;
            isPlaying = false;
            playCallbackFired = false;
            if (includeDelay) { elapsedDelay = 0f; delayComplete = false; }
        }

        internal void DoGoto(float to, bool andPlay) {
            if (!active) return;
            delayComplete = true;
            GotoPosition(to, true, true);
            if (!active) return;
            isPlaying = andPlay && !(isComplete && !isBackwards);
            if (!isPlaying) playCallbackFired = false;
        }

        internal void DoComplete() {
            if (!active || loops < 0) return;
            isBackwards = false;
            DoGoto(FullDuration, false);
        }

        internal void DoKill() {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
        }

        internal bool TargetDestroyed() {
            UnityEngine.Object o = target as UnityEngine.Object;
            return target is UnityEngine.Object && o == null;
        }

        // A callback that throws is logged and doesn't stop the other tweens (DOTween's safe mode).
        internal static void Fire(TweenCallback callback) {
            if (callback == null) return;
            try {
                callback();
            } catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    public abstract partial class Tweener : Tween {
    }

    public sealed partial class Sequence : Tween {
        struct Entry { public float at; public Tween tween; }
        readonly List<Entry> _entries = new List<Entry>();
        float _lastLocal;

        internal Sequence() {
            ease = Ease.Linear;
        }

        internal void Add(float at, Tween t) {
            if (t == null || !t.active) return;
            TweenManager.Remove(t);
            t.parentSequence = this;
            t.isPlaying = false;
            if (t.loops < 0) t.loops = 1;
            _entries.Add(new Entry { at = at, tween = t });
            _entries.Sort((a, b) => a.at.CompareTo(b.at));
            float end = at + t.delay + t.FullDuration;
            if (end > duration) duration = end;
        }

        public Sequence Append(Tween t) {
            Add(duration, t);
            return this;
        }

        public Sequence Insert(float atPosition, Tween t) {
            Add(atPosition, t);
            return this;
        }

        protected override void Startup() {
        }

        protected override void Apply(float easedFraction, int completedLoops) {
            float local = easedFraction * duration;
            bool forward = local >= _lastLocal;
            _lastLocal = local;
            if (forward) {
                for (int i = 0; i < _entries.Count; i++) GotoChild(_entries[i], local);
            } else {
                for (int i = _entries.Count - 1; i >= 0; i--) GotoChild(_entries[i], local);
            }
        }

        static void GotoChild(Entry e, float local) {
            Tween t = e.tween;
            if (!t.active) return;
            float childTime = local - e.at - t.delay;
            if (childTime < 0f) {
                if (!t.started) return;
                childTime = 0f;
            }
            t.delayComplete = true;
            t.GotoPosition(childTime, true);
        }

        internal void KillChildren() {
            foreach (Entry e in _entries) e.tween.DoKill();
        }
    }
}
