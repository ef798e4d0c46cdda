/*
 * Camera header panel that, on Start, finds the camera buttons under two parent objects and gives
 * each one a reference back to this panel. Buttons under the main parent go into the base list,
 * and buttons under the face sub-panel go into their own list. GetComponentsInChildren without
 * includeInactive skips inactive children, and both lists stay empty until Start runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICameraPanelHeaderMenuExternalViewer : UIBasicPanelHeaderMenuExternalViewer
{
    [SerializeField]
    private GameObject _parenSubPanelViewChangeface;
    
    private List<UIButtonCameraHeaderMenuExternalViewer> _listButtonSubPanelViewChangeface = new List<UIButtonCameraHeaderMenuExternalViewer>();
    /// <summary>
    /// Builds a new list on each call, typed as the base button class, so the face buttons can be
    /// passed to the base panel's rule methods.
    /// </summary>
    public List<UIBasicButtonHeaderMenuExternalViewer> ListButtonSubPanelViewChangefaceCast() { return _listButtonSubPanelViewChangeface.Cast<UIBasicButtonHeaderMenuExternalViewer>().ToList(); }

    void Start()
    {
        GetAllChildrenButtonCamera();
        GetAllChildrenButtonSubPanelViewChangeFace();
    }

    private void GetAllChildrenButtonCamera()
    {
        foreach (var btnCamera in _parentButtonPanelBasic.GetComponentsInChildren<UIButtonCameraHeaderMenuExternalViewer>())
        {
            btnCamera.SetUICameraPanelHeaderMenuExternalViewer(this);
            _listBasicButtonPanel.Add(btnCamera);
        }
    }

    private void GetAllChildrenButtonSubPanelViewChangeFace()
    {
        foreach (var btnCamera in _parenSubPanelViewChangeface.GetComponentsInChildren<UIButtonCameraHeaderMenuExternalViewer>())
        {
            btnCamera.SetUICameraPanelHeaderMenuExternalViewer(this);
            _listButtonSubPanelViewChangeface.Add(btnCamera);
        }
    }
}
