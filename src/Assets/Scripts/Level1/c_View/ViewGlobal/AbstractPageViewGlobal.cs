/*
 * Base page component whose click handler opens the inspector-set previous page through
 * ViewGlobal.
 */
using UnityEngine;

public class AbstractPageViewGlobal : MonoBehaviour {
     public void OpenPreviousPageClick() {
        ViewGlobal.Instance.OpenPage(_previousPage);
    }

    [SerializeField] private ViewGlobal.GlobalPageView _previousPage = ViewGlobal.GlobalPageView.None;
}
