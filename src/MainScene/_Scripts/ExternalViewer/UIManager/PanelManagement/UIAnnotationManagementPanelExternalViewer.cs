using System.Collections.Generic;

public class UIAnnotationManagementPanelExternalViewer : AbstractUIPanelExternalViewer
{
    #region FIELDS

    // keep info about the annotation in the current page
    private int _currentAnnotationSelected = -1;
    public int AnnotationSelected
    {
        get
        {
            return _currentAnnotationSelected;
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// Each inner list needs at least two entries. The row label is the first two, each shortened,
    /// joined with " - ". The row whose index equals the stored selection is built as selected.
    /// </summary>
    public void SetAnnotations(List<List<string>> annotations)
    {
        if (_genericListExternalView == null)
        {
            InstanceGenericList();
        }
        ClearList();

        for (int i = 0; i < annotations.Count; i++)
        {
            InstantiateElementList(ShotenNameInTwo(annotations[i][0]) + " - " + ShotenNameInTwo(annotations[i][1]), RemoveAnnotation, SelectAnnotation, (_currentAnnotationSelected == i));
        }
    }

    /// <summary>
    /// Force the selection of the annotation pass on params (use when user select an annotation from the 3d view)
    /// </summary>
    /// <param name="index"></param>
    public void ForceSelectAnnotationIndex(int index)
    {
        _currentAnnotationSelected = index;
        SelectElementIndexInList(index);
        ForceScrollToCurentElement(index, true);
    }
    public void ResetSelectedAnnotation()
    {
        _currentAnnotationSelected = -1;
    }

    private void SelectAnnotation(int index)
    {
        _currentAnnotationSelected = index;

        // display footer annotation :
        ViewExternalViewer.Instance.SelectAnnotationIndexForFooterAnnotation();

        // scroll focus on annotation
        ForceScrollToCurentElement(index, true);
    }
    /// <summary>
    /// Keeps the selection on the same annotation after a removal. With 3 selected, removing 1
    /// gives 2. Removing the selected one clears it to -1. Removing a later one leaves it
    /// unchanged.
    /// </summary>
    private void RemoveAnnotation(int index)
    {
        SetCurrentPageAsModified();
        ControlerExternalViewer.Instance.RemoveAnimationOfTypeWithIndexInCurrentPage(AnimationType.Annotation, index);

        // reset index
        if (_currentAnnotationSelected == index)
        {
            _currentAnnotationSelected = -1;
        }
        else if (_currentAnnotationSelected > index)
        {
            _currentAnnotationSelected--;
        }

        // update annotation footer info
        ViewExternalViewer.Instance.SelectAnnotationIndexForFooterAnnotation();
    }

    #endregion
}
