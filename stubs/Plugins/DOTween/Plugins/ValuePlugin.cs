// Stand-in for DOTween's value plugins (DG.Tweening.Plugins): how each tweened value type is added, subtracted and interpolated.
using UnityEngine;

namespace DG.Tweening.Plugins {
    public abstract partial class ValuePlugin<T> {
        public abstract T Zero { get; }
        public abstract T Add(T a, T b);
        public abstract T Sub(T a, T b);
        public abstract T Lerp(T a, T b, float t);
    }

    public sealed partial class FloatPlugin : ValuePlugin<float> {
        public static readonly FloatPlugin Instance = new FloatPlugin();
        public override float Zero { get { return 0f; } }
        public override float Add(float a, float b) { return a + b; }
        public override float Sub(float a, float b) { return a - b; }
        public override float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    }

    public sealed partial class Vector3Plugin : ValuePlugin<Vector3> {
        public static readonly Vector3Plugin Instance = new Vector3Plugin();
        public override Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
        public override Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public override Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public override Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public sealed partial class ColorPlugin : ValuePlugin<Color> {
        public static readonly ColorPlugin Instance = new ColorPlugin();
        public override Color Zero { get { return new Color(0f, 0f, 0f, 0f); } }
        public override Color Add(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        public override Color Sub(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
        public override Color Lerp(Color a, Color b, float t) {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    // Rotations: the shortest way from the start rotation to the end one.
    public sealed partial class QuaternionPlugin : ValuePlugin<Quaternion> {
        /// <summary>
        /// DOTween's QuaternionPlugin tweens Euler angles given as a Vector3, but this one slerps
        /// straight between quaternions; Zero is identity, and Add(b, Sub(a, b)) = b * Inverse(b) *
        /// a gives back a.
        /// </summary>
        public static readonly QuaternionPlugin Instance = new QuaternionPlugin();
        public override Quaternion Zero { get { return Quaternion.identity; } }
        public override Quaternion Add(Quaternion a, Quaternion b) { return a * b; }
        public override Quaternion Sub(Quaternion a, Quaternion b) { return Quaternion.Inverse(b) * a; }
        public override Quaternion Lerp(Quaternion a, Quaternion b, float t) { return Quaternion.SlerpUnclamped(a, b, t); }
    }
}
