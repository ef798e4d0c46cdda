/*
 * Fills the current page's measurement list from RulerParameters, one row per ruler. Each row
 * shows a shortened name label and an icon chosen by ruler type. Rows have no select action, and
 * removing one marks the page modified and removes the ruler animation at that index.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMesureManagementPanelExternalViewer : AbstractUIPanelExternalViewer
{
    #region Fields
    
    [SerializeField] private Sprite _betweenPointsIcon;
    [SerializeField] private Sprite _lineEdgeIcon;
    [SerializeField] private Sprite _circleEdgeIcon;
    [SerializeField] private Sprite _circleDiameterEdgeIcon;
    [SerializeField] private Sprite _curveEdgeIcon;
    [SerializeField] private Sprite _angleEdgeIcon;
    
    [SerializeField] private Sprite _betweenPoints3AxisIcon;


    #endregion
    
    #region UI

    public void SetRulers(List<RulerParameters> rulers)
    {
        if (_genericListExternalView == null)
        {
            InstanceGenericList();
        }
        ClearList();

        for (int i = 0; i < rulers.Count; i++)
        {
            // The label is the first object name shortened to 10, followed by " - " and the
            // shortened second name only when the second name is not null.
            InstantiateElementListWithIcon(ShotenNameInTwo(rulers[i]._firstObjectName, 10) + (rulers[i]._secondObjectName != null ? " - " + ShotenNameInTwo(rulers[i]._secondObjectName, 10) : ""), RemoveRuler, null, false, false, GetIcon(rulers[i]._type));
        }
    }

    /// <summary>
    /// Maps each of the seven ruler types to its serialized sprite; a type missing from the switch
    /// leaves the icon null.
    /// </summary>
    private Sprite GetIcon(RulerPreview.RulerType rulerType)
    {
        Sprite iconPicked = null;
        
        switch (rulerType)
        {
            case RulerPreview.RulerType.BetweenPoints:
                iconPicked = _betweenPointsIcon;
                break;
            case RulerPreview.RulerType.LineEdge:
                iconPicked = _lineEdgeIcon;
                break;
            case RulerPreview.RulerType.CircleEdge:
                iconPicked = _circleEdgeIcon;
                break;
            case RulerPreview.RulerType.CircleDiameterEdge:
                iconPicked = _circleDiameterEdgeIcon;
                break;
            case RulerPreview.RulerType.CurveEdge:
                iconPicked = _curveEdgeIcon;
                break;
            case RulerPreview.RulerType.AngleEdge:
                iconPicked = _angleEdgeIcon;
                break;
            case RulerPreview.RulerType.BetweenPoints3Axis:
                iconPicked = _betweenPoints3AxisIcon;
                break;
        }

        return iconPicked;
    }

    #endregion
    #region EVENT

    private void RemoveRuler(int index)
    {
        SetCurrentPageAsModified();
        // The index is the row position, which follows the order of the rulers list passed to
        // SetRulers.
        ControlerExternalViewer.Instance.RemoveAnimationOfTypeWithIndexInCurrentPage(AnimationType.Ruler, index);
    }
    
    #endregion
}
