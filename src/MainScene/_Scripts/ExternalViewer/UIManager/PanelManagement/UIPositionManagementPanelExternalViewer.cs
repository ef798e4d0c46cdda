/*
 * Lists the current page's position setters as names shortened to 28, with removal only; removing
 * a row marks the page modified and removes the transform setter at that row index.
 */
using System.Collections.Generic;

public class UIPositionManagementPanelExternalViewer : AbstractUIPanelExternalViewer
{
    #region UI
    
    public void SetPositions(List<string> positionsName)
    {
        if (_genericListExternalView == null)
        {
            InstanceGenericList();
        }
        ClearList();

        for (int i = 0; i < positionsName.Count; i++)
        {
            InstantiateElementList(ShotenNameInTwo(positionsName[i], 28), RemovePositionPiece, null, false, false);
        }
    }

    #endregion
    #region EVENT

    private void RemovePositionPiece(int index)
    {
        SetCurrentPageAsModified();
        ControlerExternalViewer.Instance.RemoveTransformSetterForIndexInCurrentPage(index);
    }
    
    #endregion
}
