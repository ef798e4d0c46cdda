/*
 * At start, logs the current model's bounds center and marks it with an empty GameObject named
 * Test. It then walks this object's hierarchy to average the world positions of every descendant
 * that has a Renderer, and marks that average with Test2.
 */
using UnityEngine;

public class TodeleteRightAfter : MonoBehaviour
{
    private Bounds _boundsModel;
    private Vector3 vect;
    private int numberTotal = 0;

    private void Start() {
       Debug.Log(ControlerExternalViewer.Instance.GetCurrentModelLimits().GetBoundsLimits().center);
        GameObject g = new GameObject("Test");
        g.transform.position = ControlerExternalViewer.Instance.GetCurrentModelLimits().GetBoundsLimits().center;
        GetAllBounds(transform);
        GameObject a = new GameObject("Test2");
        a.transform.position = vect / numberTotal;
    }

    /// <summary>
    /// Only descendants are counted, never this transform itself, and the recursion covers every
    /// depth of the hierarchy.
    /// </summary>
    private void GetAllBounds(Transform thisTransform) {
        foreach (Transform child in thisTransform) {
            if (child.GetComponent<Renderer>()) {
                vect += child.position;
                numberTotal++;
            }


            if (child.childCount > 0) {
                GetAllBounds(child);
            }
        }
    }
}
