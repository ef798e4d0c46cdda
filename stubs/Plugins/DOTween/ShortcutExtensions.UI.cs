// Stand-in for DOTween's shortcut extensions (DG.Tweening) on the UI Image and ScrollRect.
using DG.Tweening.Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static partial class ShortcutExtensions {
        // UI Image
        public static Tweener DOColor(this Image target, Color endValue, float duration) {
            return DOTween.To(target, () => target.color, c => target.color = c, endValue, duration, ColorPlugin.Instance);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration) {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        // UI ScrollRect
        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration) {
            // DOTween's version also takes an optional snapping flag; this stub has none.
            return DOTween.To(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration, FloatPlugin.Instance);
        }
    }
}
