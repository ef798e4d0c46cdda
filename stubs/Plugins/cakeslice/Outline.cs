// Stand-in for the cakeslice Outline Effect's Outline component: keeps its colour index (the outline itself is drawn by Unity, so nothing is drawn here).
using UnityEngine;

namespace cakeslice {
    public partial class Outline : MonoBehaviour {
        // Index of the outline colour in the camera's OutlineEffect (0, 1 or 2).
        public int color;
    }
}
