// Stand-in for DOTween's shortcut extensions (DG.Tweening) on Camera.
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening {
    public static partial class ShortcutExtensions {
        // Camera
        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration) {
            return DOTween.To(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration, FloatPlugin.Instance);
        }
    }
}
