/*
 * Rebuilds the current page's camera list from a camera count and a selected index, and wires the
 * first, previous, next and last navigation buttons to camera selection. Add, save, remove, select
 * and field-of-view edits are forwarded to ControlerExternalViewer.Instance, and every one of them
 * except selection first marks the page as modified. SetSliderFov detaches the slider listener and
 * raises _forceNoModification while it writes the value, so a value set from code is not taken as
 * a user edit. HandleSliderState then moves the slider and the bottom buttons in the sibling order
 * and shows or hides them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICamerasPanelExternalViewer : AbstractUIPanelExternalViewer
{
    #region FIELDS

    [SerializeField] private UINavigationButton _navigationButton;
    [SerializeField] private GameObject _saveButtonGameObject;
    [SerializeField] private Slider _sliderFov;
    [SerializeField] private GameObject _bottomButtonCameraGameObjectParent;
    [SerializeField] private GameObject _textTitleFovGameObject;

    /// <summary>
    /// Set only inside SetSliderFov, so OnValueChangeFovCamera skips marking the page modified
    /// while the slider is being written from code.
    /// </summary>
    private bool _forceNoModification = false;

    #endregion

    #region UI
    
    /// <summary>
    /// Rows are labelled with the localized camera text followed by i + 1, so with nbCamera 3 they
    /// read 1 to 3. Only the row at indexCameraSelected is marked selected, and -1 marks none.
    /// </summary>
    public void SetCameras(int nbCamera, int indexCameraSelected)
    {
        if (_genericListExternalView == null)
        {
            InstanceGenericList();
        }
        ClearList();

        for (int i = 0; i < nbCamera; i++)
        {
            InstantiateElementList(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Camera") + " " + (i + 1), RemoveCameraWithIndexInCurrentPage,
                SelectCameraWithIndexInCurrentPage, (i == indexCameraSelected));
        }

        // set save camera button visible if there is at least one camera in the page
        _saveButtonGameObject.SetActive(nbCamera > 0);

        // navigation button and camera
        _navigationButton.InitCallBack(() => 
        { SelectCameraWithIndexInCurrentPage(0); }, 
        () => 
        { SelectCameraWithIndexInCurrentPage(indexCameraSelected - 1); },
        () => 
        { SelectCameraWithIndexInCurrentPage(indexCameraSelected + 1); },
        () => 
        { SelectCameraWithIndexInCurrentPage(nbCamera - 1); });

        // The previous and next callbacks use indexCameraSelected as it was captured when the list
        // was built, and CheckButtonIsInteractable receives the count and that index.
        _navigationButton.CheckButtonIsInteractable(nbCamera, indexCameraSelected);
    }

    #endregion

    #region EVENT
    public void OnClickNewCameraButton()
    {
        SetCurrentPageAsModified();
        ControlerExternalViewer.Instance.AddNewCameraInCurrentPage();
        // The scroll target is ModelSceneCamera.m_cameraPositionIndex, read after the camera has
        // been added.
        ForceScrollToCurentElement(ModelSceneCamera.m_cameraPositionIndex, false);
    }
    public void OnClickSaveCameraButton()
    {
        SetCurrentPageAsModified();
        ControlerExternalViewer.Instance.UpdateCurrentCameraPositionInCurrentPage();
    }
    public void OnValueChangeFovCamera(float fov)
    {
        // not set modification if the list is being populated
        if (!_forceNoModification)
        {
            SetCurrentPageAsModified();
        }

        // The FOV update is forwarded even while marking the page as modified is suppressed.
        ControlerExternalViewer.Instance.UpdateCurrentCameraFovInCurrentPage(fov);
    }
    private void RemoveCameraWithIndexInCurrentPage(int index)
    {
        SetCurrentPageAsModified();
        ControlerExternalViewer.Instance.RemoveCameraWithIndexInCurrentPage(index);
    }
    /// <summary>
    /// Unlike add, save, remove and FOV edits, selecting a camera does not mark the page as
    /// modified.
    /// </summary>
    private void SelectCameraWithIndexInCurrentPage(int index)
    {
        ControlerExternalViewer.Instance.ChangeCameraWithIndexInCurrentPage(index);
        ForceScrollToCurentElement(index, false);
    }
    /// <summary>
    /// Set the value of the slider, if isInteractable is false then the slider is hidden
    /// </summary>
    /// <param name="value"></param>
    public void SetSliderFov(float value, bool isInteractable)
    {
        // remove event to stop ControlerExternalViewer.UpdateCurrentCameraFovInCurrentPage
        _sliderFov.onValueChanged.RemoveListener(OnValueChangeFovCamera);

        // not set modification
        _forceNoModification = true;

        // In the non-interactable branch the slider value is left unchanged, and the slider is
        // only disabled and hidden.
        if (isInteractable)
        {
            _sliderFov.interactable = true;
            _sliderFov.value = value;
            HandleSliderState(true);
        }
        else
        {
            _sliderFov.interactable = false;
            // then hide
            HandleSliderState(false);
        }

        // for rising ControlerExternalViewer.UpdateCurrentCameraFovInCurrentPage
        _sliderFov.onValueChanged.AddListener(OnValueChangeFovCamera);
        _forceNoModification = false;
    }
    public void HandleSliderState(bool isInteractable)
    {
        // When shown, the slider is moved near the end of the sibling order and the bottom button
        // group is then made last, so the buttons follow the slider. When hidden, the order is
        // reversed and the slider is left last.
        if (isInteractable)
        {
            _sliderFov.gameObject.transform.SetSiblingIndex(Utils.GetNumberChildrenOfAGameObject(this.gameObject) - 1);
            _bottomButtonCameraGameObjectParent.transform.SetAsLastSibling();
            _textTitleFovGameObject.SetActive(true);
            _sliderFov.gameObject.SetActive(true);
        }
        else
        {
            _bottomButtonCameraGameObjectParent.transform.SetSiblingIndex(Utils.GetNumberChildrenOfAGameObject(this.gameObject) - 2);          
            _sliderFov.gameObject.transform.SetAsLastSibling();
            _textTitleFovGameObject.SetActive(false);
            _sliderFov.gameObject.SetActive(false);
        }
    }
    #endregion
}
