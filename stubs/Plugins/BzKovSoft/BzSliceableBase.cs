// Stand-in for BzKovSoft.ObjectSlicer (BzSliceableBase, BzSliceTryResult): cuts the meshes under an object by a world plane, keeps the side opposite the plane's normal (what a cross-section hides is the normal's side), closes the cut with caps, and hands the result object to the callback.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BzKovSoft.ObjectSlicer {
    public partial class BzSliceTryResult {
        // The new object holding the kept side of every mesh (a sibling of the sliced object, with its transform).
        public GameObject outObjectSliced;
    }

    public partial class BzSliceableBase : MonoBehaviour {
        // When true the slice is made on the next frame, else at once.
        public bool Asynchronously;
        // Colour of the caps that close the cut; null: each mesh's first material colour.
        public Color? SliceColor;

        public void Slice(Plane plane, Action<BzSliceTryResult> callBack) {
            if (Asynchronously) StartCoroutine(SliceLater(plane, callBack));
            else SliceNow(plane, callBack);
        }

        IEnumerator SliceLater(Plane plane, Action<BzSliceTryResult> callBack) {
            yield return null;
            SliceNow(plane, callBack);
        }

        void SliceNow(Plane plane, Action<BzSliceTryResult> callBack) {
            BzSliceTryResult result = new BzSliceTryResult { outObjectSliced = MeshSlicer.Slice(gameObject, plane, SliceColor) };
            OnSliceFinished(result);
            if (callBack != null) callBack(result);
        }

        protected virtual void OnSliceFinished(BzSliceTryResult result) {
        }
    }
}
