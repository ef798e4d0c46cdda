// Stand-in for the Highlighting System's HighlightingEffect: the camera component that renders highlights; here only its enabled state.
using UnityEngine;

public partial class HighlightingEffect : MonoBehaviour {
}
