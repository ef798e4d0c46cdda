using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExplodedToolPanelViewExternalViewer : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private Slider _explodedViewSlider;
    [SerializeField] private Slider _explodedViewLevelSlider;
    [SerializeField] private TextMeshProUGUI _explodedViewLevelMaxText;

    // choose true to use gravity center for calculation
    // choose false to use geometric center
    private bool _useGravityCenter = false;
    #endregion

    #region UNITY METHODS

    private void OnEnable()
    {
        // SceneObjects must have at least one child; GetChild(0) throws otherwise.
        ComputeLevelMaxForGameObject(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject);
    }

    private void OnDisable()
    {
        // reset info only if is in external viewer
        // because when updating the scene viewer the gameobject is being deactivate and reactivate and this was resetting information
        if (!GlobalModelManager.Instance.IsUserLog())
        {
            // reseting UI values
            ResetExplodedViewUI();
        }
    }
    #endregion

    #region METHODS

    private void ComputeLevelMaxForGameObject(GameObject gameobject)
    {
        int maxChildren = AbstractControler.AbstractInstance.GetMaxChildrenForGameObject(gameobject);

        // to call only if change
        if (_explodedViewLevelSlider.maxValue != maxChildren)
        {
            _explodedViewLevelMaxText.text = (maxChildren == -1) ? "1" : maxChildren.ToString();
            _explodedViewLevelSlider.maxValue = maxChildren;
            _explodedViewLevelSlider.Set(_explodedViewLevelSlider.maxValue, false);
        }
    }

    /// <summary>
    /// Trigger the 3D exploded view with the current values of sliders
    /// </summary>
    public void UpdateExplodedView()
    {
        ControlerExternalViewer.Instance.AnimationManager.GenerateAndPlayExplodedViewAnimation(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject,
            new Vector3(1, 1, 1),
            _explodedViewSlider.value, (int)_explodedViewLevelSlider.value);

        // instant bar has modification
        ViewExternalViewer.Instance.SetHasModificationInstantBar();
    }

    /// <summary>
    /// Reset sliders and then reset exploded animation
    /// </summary>
    public void ResetExplodedViewUI()
    {
        // The distance is set back to 1 and the level to its maximum without firing the slider
        // events. The view is replayed with these values before the exploded animations are
        // removed.
        _explodedViewSlider.SetValueWithoutNotify(1f);
        _explodedViewLevelSlider.Set(_explodedViewLevelSlider.maxValue, false);

        UpdateExplodedView();

        ControlerExternalViewer.Instance.RemoveAllAndPlayAnimationsOfTypeInCurrentPage(AnimationType.Exploded);
        ViewExternalViewer.Instance.SetHasModificationInstantBar();
    }
    #endregion

    #region COMMUNICATION

    public void UpdateValueSliderDistanceWithoutNotify(float value)
    {
        _explodedViewSlider.SetValueWithoutNotify(value);
    }
    public void UpdateValueSliderLevelImpcatWithoutNotify(float value)
    {
        // -1 is the value sent to say that the level impact is at its max
        if (value == -1)
        {
            value = AbstractControler.AbstractInstance.GetMaxChildrenForGameObject(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject);
        }

        _explodedViewLevelSlider.SetValueWithoutNotify(value);
    }

    public void UpdateTexLevelImpcatWithoutNotify(string number)
    {
        // -1 is the value sent to say that the level impact is at its max
        if (number == "-1")
        {
            number = AbstractControler.AbstractInstance.GetMaxChildrenForGameObject(ModelScene3D.SceneObjects.transform.GetChild(0).gameObject).ToString();
        }

        _explodedViewLevelMaxText.text = number;
    }
    #endregion
}
