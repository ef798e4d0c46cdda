// Stand-in for DOTween's TweenerCore (DG.Tweening.Core): a tweener that drives one value through a getter and a setter.
using System;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public sealed partial class TweenerCore<T> : Tweener {
        internal DOGetter<T> getter;
        internal DOSetter<T> setter;
        internal Plugins.ValuePlugin<T> plugin;
        internal T endValueParam;
        internal T startValue, endValue;
        // Blendable tweens add their change to whatever the value is (several can run on one target at once).
        internal bool blendable;
        internal bool blendByTarget;
        T _blendApplied;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Plugins.ValuePlugin<T> plugin) {
            this.getter = getter;
            this.setter = setter;
            this.endValueParam = endValue;
            this.duration = duration < 0f ? 0f : duration;
            this.plugin = plugin;
        }

        protected override void Startup() {
            if (blendable) {
                T change = blendByTarget ? plugin.Sub(endValueParam, getter()) : endValueParam;
                startValue = plugin.Zero;
                endValue = change;
                _blendApplied = plugin.Zero;
                return;
            }
            startValue = getter();
            endValue = isRelative ? plugin.Add(startValue, endValueParam) : endValueParam;
        }

        // From: the target jumps to the end value at once and the tween goes back to where it was.
        internal override void MakeFrom() {
            if (started || isFrom) return;
            isFrom = true;
            started = true;
            if (blendable) {
                T change = blendByTarget ? plugin.Sub(endValueParam, getter()) : endValueParam;
                setter(plugin.Add(getter(), change));
                startValue = plugin.Zero;
                endValue = plugin.Sub(plugin.Zero, change);
                _blendApplied = plugin.Zero;
                return;
            }
            T current = getter();
            T from = isRelative ? plugin.Add(current, endValueParam) : endValueParam;
            startValue = from;
            endValue = current;
            setter(from);
        }

        protected override void Apply(float easedFraction, int completedLoops) {
            T value = plugin.Lerp(startValue, endValue, easedFraction + completedLoops);
            if (blendable) {
                T delta = plugin.Sub(value, _blendApplied);
                _blendApplied = value;
                setter(plugin.Add(getter(), delta));
            } else {
                setter(value);
            }
        }
    }
}
