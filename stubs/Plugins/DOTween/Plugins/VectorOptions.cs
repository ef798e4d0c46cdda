// Stand-in for DOTween's vector options (DG.Tweening.Plugins.Options): the axis a Vector3 tween is constrained to (DOLocalMoveX/Y/Z).
using UnityEngine;

namespace DG.Tweening.Plugins.Options {
    public partial struct VectorOptions {
        public AxisConstraint axisConstraint;

        // Keeps the current value on every axis but the constrained one.
        public Vector3 Constrain(Vector3 current, Vector3 value) {
            switch (axisConstraint) {
                case AxisConstraint.X: current.x = value.x; return current;
                case AxisConstraint.Y: current.y = value.y; return current;
                case AxisConstraint.Z: current.z = value.z; return current;
                default: return value;
            }
        }
    }
}
