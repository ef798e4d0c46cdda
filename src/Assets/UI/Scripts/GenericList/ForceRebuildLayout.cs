/*
 * Forces a Unity UI layout rebuild at the end of the frame in which the component is enabled.
 * Depending on the flag, either only this RectTransform is rebuilt, or it and every descendant are
 * rebuilt depth-first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ForceRebuildLayout : MonoBehaviour
{
    [SerializeField]
    private bool _rebuildAllChildrenTooBool;

    private void OnEnable()
    {
        StartCoroutine(UpdateLayoutCoroutine());
    }

    private IEnumerator UpdateLayoutCoroutine()
    {
        // Waiting for the end of the frame lets that frame's changes to content and size settle
        // before the rebuild runs.
        yield return new WaitForEndOfFrame();
        if (_rebuildAllChildrenTooBool)
        {
            RebuildThisGameObjectAndItsChildren(this.gameObject);
        }
        else
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            this.enabled = false;
            this.enabled = true;
        }
    }

    /// <summary>
    /// Each node is rebuilt before its children. Foreach over a Transform visits only its direct
    /// children, and the recursion goes deeper from there.
    /// </summary>
    private void RebuildThisGameObjectAndItsChildren(GameObject go)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(go.GetComponent<RectTransform>());
        if(go.transform.childCount > 0)
        {
            foreach (Transform t in go.transform)
            {
                RebuildThisGameObjectAndItsChildren(t.gameObject);
            }
        }
    }
}
