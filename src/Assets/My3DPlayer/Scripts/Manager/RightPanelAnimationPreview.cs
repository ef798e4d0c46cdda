/*
 * Drives a side panel's Animator. The open click plays "OpenPanel", and the close click stores a
 * callback, plays "ClosePanel", and OnClosingAnimationEnd later runs that stored callback.
 */
using System.Xml.Serialization;
using UnityEngine;

public class RightPanelAnimationPreview : MonoBehaviour {
    private Callback _onClosingAnimationEndCallback;
    
    public void OnClickCloseRightPanel(Callback onClosingAnimationEndCallback)
    {
        _onClosingAnimationEndCallback = onClosingAnimationEndCallback;
        gameObject.GetComponent<Animator>().Play("ClosePanel");
    }

    public void OnClickOpenRightPanel()
    {
        gameObject.GetComponent<Animator>().Play("OpenPanel");
    }

    private void OnClosingAnimationEnd()
    {
        // Runs the callback that OnClickCloseRightPanel stored; that method must be called first,
        // since it is the only place the field is set.
        _onClosingAnimationEndCallback.Invoke();
    }


}
