// Base of the property manager's panels (animation, description, media): the "modified by the user" flag and the step index the panel shows.
using UnityEngine;

public abstract class AbstractPanelViewEditor : MonoBehaviour
{
    protected bool _isPanelModified = false;
    private int _currentPoiLoaded = -1;

    public bool IsPanelModified
    {
        get { return _isPanelModified; }
    }

    protected void ModifyPanel()
    {
        _isPanelModified = true;
        if (AbstractControler.IsStepEditorMode)
        {
            ViewEditor.Instance.ShowValidateButton();
        }
    }

    public void ResetPanelModified()
    {
        _isPanelModified = false;
    }

    public void ResetCurrentPoiLoaded()
    {
        _currentPoiLoaded = -1;
    }

    public bool IsPOILoadedAndSetIt(int poiIndex)
    {
        if (_currentPoiLoaded == poiIndex)
        {
            return true;
        }
        _currentPoiLoaded = poiIndex;
        return false;
    }
}
