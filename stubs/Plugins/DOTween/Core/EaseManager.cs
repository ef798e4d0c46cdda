// Stand-in for DOTween's ease curves (DG.Tweening.Core): maps a time fraction to an eased fraction for every Ease.
using System;

namespace DG.Tweening.Core {
    public static partial class EaseManager {
        const float HalfPi = (float)(Math.PI / 2);
        const float Pi = (float)Math.PI;

        // t in [0,1]; overshoot is the Back overshoot / Elastic amplitude / Flash count, period the Elastic period / Flash power.
        public static float Evaluate(Ease ease, float t, float overshoot, float period) {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease) {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc: return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1 - 4 * t * t)) : 0.5f * ((float)Math.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1f);
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack: {
                    float s = overshoot * 1.525f;
                    if (t < 0.5f) { float u = 2f * t; return 0.5f * (u * u * ((s + 1f) * u - s)); }
                    float v = 2f * t - 2f; return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
                }
                case Ease.InElastic: return 1f - Elastic(1f - t, overshoot, period);
                case Ease.OutElastic: return Elastic(t, overshoot, period);
                case Ease.InOutElastic: return t < 0.5f ? 0.5f * (1f - Elastic(1f - 2f * t, overshoot, period)) : 0.5f * (1f + Elastic(2f * t - 1f, overshoot, period));
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * (1f + Bounce(2f * t - 1f));
                // Only overshoot reaches the Flash eases here, rounded to a flash count of at
                // least 1; period is ignored, although DOTween uses it as the flash power.
                case Ease.Flash: return Flash(t, overshoot);
                case Ease.InFlash: return Flash(t * t, overshoot);
                case Ease.OutFlash: return Flash(1f - (1f - t) * (1f - t), overshoot);
                case Ease.InOutFlash: return Flash(t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t), overshoot);
                default: return -t * (t - 2f); // Unset: DOTween's default ease is OutQuad
            }
        }

        static float Elastic(float t, float amplitude, float period) {
            if (period <= 0f) period = 0.3f;
            if (amplitude < 1f) amplitude = 1f;
            float s = period / (2f * Pi) * (float)Math.Asin(1f / amplitude);
            return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2f * Pi) / period) + 1f;
        }

        static float Bounce(float t) {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }

        // Flashes: the value swings back and forth `count` times while drifting to the end value.
        static float Flash(float t, float count) {
            int n = Math.Max(1, (int)Math.Round(count));
            float wave = (float)Math.Abs(Math.Sin(Pi * n * t));
            return t + (1f - t) * wave;
        }
    }
}
