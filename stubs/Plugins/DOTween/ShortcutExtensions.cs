// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DOxxx methods that src calls on Transform, Camera, Material, SpriteRenderer, UI Image and ScrollRect.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public static partial class ShortcutExtensions {
        // Transform
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) {
            return DOTween.To(target, () => target.position, v => target.position = v, endValue, duration, Vector3Plugin.Instance);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) {
            return DOTween.To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3Plugin.Instance);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) {
            return LocalMoveAxis(target, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) {
            return LocalMoveAxis(target, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) {
            return LocalMoveAxis(target, new Vector3(0f, 0f, endValue), duration, AxisConstraint.Z);
        }

        static Tweener LocalMoveAxis(Transform target, Vector3 end, float duration, AxisConstraint axis) {
            VectorOptions options = new VectorOptions { axisConstraint = axis };
            // the other axes of the end value follow the current position, so that only the constrained one moves
            return DOTween.To(target, () => target.localPosition,
                v => target.localPosition = options.Constrain(target.localPosition, v), end, duration, Vector3Plugin.Instance);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) {
            return DOTween.To(target, () => target.rotation, v => target.rotation = v, Quaternion.Euler(endValue), duration, QuaternionPlugin.Instance);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) {
            return DOTween.To(target, () => target.localRotation, v => target.localRotation = v, Quaternion.Euler(endValue), duration, QuaternionPlugin.Instance);
        }

        // Blendable: moves by the given amount, adding to other tweens running on the same transform.
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration) {
            TweenerCore<Vector3> t = DOTween.To(target, () => target.position, v => target.position = v, byValue, duration, Vector3Plugin.Instance);
            t.blendable = true;
            return t;
        }

        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration) {
            TweenerCore<Vector3> t = DOTween.To(target, () => target.localScale, v => target.localScale = v, byValue, duration, Vector3Plugin.Instance);
            t.blendable = true;
            return t;
        }

        // Material
        public static Tweener DOFade(this Material target, float endValue, float duration) {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        // Blendable: goes to the given colour, adding to other colour tweens running on the same material.
        public static Tweener DOBlendableColor(this Material target, Color endValue, float duration) {
            TweenerCore<Color> t = DOTween.To(target, () => target.color, c => target.color = c, endValue, duration, ColorPlugin.Instance);
            t.blendable = true;
            t.blendByTarget = true;
            return t;
        }

        // SpriteRenderer
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) {
            return DOTween.To(target, () => target.color, c => target.color = c, endValue, duration, ColorPlugin.Instance);
        }

        // Fades tween the alpha only: the colour's other channels keep whatever they are.
        internal static Tweener Fade(Object target, DOGetter<Color> getter, DOSetter<Color> setter, float endAlpha, float duration) {
            return DOTween.To<float>(target, () => getter().a, a => { Color c = getter(); c.a = a; setter(c); }, endAlpha, duration, FloatPlugin.Instance);
        }
    }
}
