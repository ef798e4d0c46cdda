using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using System;
using System.Linq;
using UnityEngine.Networking;
#if UNITY_IOS
using UnityEngine.iOS;
#else
using UnityEngine.Android;
#endif

public abstract class AbstractView : MonoBehaviour
{
    protected static AbstractView _abstractInstance = null;
    public static AbstractView AbstractInstance
    {
        get
        {
            if (_abstractInstance == null)
            {
                GameObject g = GameObject.Find("View");
                if (g == null)
                {
                    g = new GameObject("View");
                    if (AbstractControler.IsEditorMode)
                    {
                        _abstractInstance = g.AddComponent<ViewEditor>();
                    }
                    else if (AbstractControler.IsExternalViewerMode)
                    {
                        _abstractInstance = g.AddComponent<ViewExternalViewer>();
                    }
                    else if (AbstractControler.IsPreviewMode)
                    {
                        _abstractInstance = g.AddComponent<ViewPreview>();
                    }
                    else if (AbstractControler.IsGlobalMode)
                    {
                        _abstractInstance = g.AddComponent<ViewGlobal>();
                    }
                    else if(AbstractControler.IsGenerateModeFree)
                    {
                        _abstractInstance = g.AddComponent<ViewGenerate>();
                    }
                }
                else
                {
                    if (AbstractControler.IsEditorMode)
                    {
                        _abstractInstance = g.GetComponent<ViewEditor>();
                    }
                    else if (AbstractControler.IsExternalViewerMode)
                    {
                        _abstractInstance = g.GetComponent<ViewExternalViewer>();
                    }
                    else if (AbstractControler.IsPreviewMode)
                    {
                        _abstractInstance = g.GetComponent<ViewPreview>();
                    }
                    else if (AbstractControler.IsGlobalMode)
                    {
                        _abstractInstance = g.GetComponent<ViewGlobal>();
                    }
                    else if (AbstractControler.IsGenerateModeFree)
                    {
                        _abstractInstance = (AbstractView)g.GetComponent<ViewGenerate>() ?? g.GetComponent<ViewGlobal>();   // the generate modes' pages in my3DplayerGlobal
                    }
                }
            }
            return _abstractInstance;
        }
    }


    //Loading
    [SerializeField] protected GameObject _serviceStatusScreenViewPrefab;
    [SerializeField] protected GameObject _LoadingScreenViewPrefab;
    [SerializeField] protected GameObject _LightLoadingScreenViewPrefab;
    protected LoadingScreenViewer _loadingScreenViewer;
    protected bool _isLoadingScreen = true; // default true so tree view not shown at start with not loaded values
    public bool IsLoadingScreen { get { return _isLoadingScreen; } }
    protected static Sprite _organisationSprite = null;
    private static string _idTexture = string.Empty;
    private static bool _isOrganisationImageLoaded = false;
    public static Sprite OrganisationSprite { get { return _organisationSprite; } }
    public static bool IsOrganisationImageLoaded { get { return _isOrganisationImageLoaded; } }




    //MessagePopup
    [SerializeField] private GameObject _MessagePopupPrefab;
    protected bool _isMessagepopupShow = false;
    protected MessagePopupView _messagePopupView;


    //Lighloading
    protected GameObject _lightLoadingScreen;



    //TreeView
    [SerializeField] private GameObject _TreeViewPrefab;
    protected TreeView _TreeView;

    //Metadata
    [SerializeField] private GameObject _MetadataPopupPrefab;
    protected Transform _metadataParent;
    protected List<MetadataPopupViewEditor> _metadataPopups = new List<MetadataPopupViewEditor>();


    //Right click Popup
    [SerializeField] private GameObject _RightClickPopupPrefab;
    protected RightClickPopup _rightClickPopup;
    protected const int DELTA_SELECT = 10;
    protected Vector2 _mousePos;

    //Options Popup
    [SerializeField] private GameObject _OptionsPopupViewPrefab;
    protected Transform _canvasTransform;
    private OptionsPopupView _optionsPopupView;

    private float _currentRatioAspect;

    //Help
    protected bool _isHelpShown = false;

    
    //Gizmo
    RuntimeGizmos.TransformGizmo _gizmo; //IHM Gizmo

    //temp cursor
    private IEnumerator _tempCursorCoroutine;

    //Freeze camera
    [SerializeField] private GameObject _SnapShotFreezeCameraPrefab;
    private SnapshotFreezeCameraView _snapshotFreezeCameraView;
    private bool _isInsideInputField;
    public bool IsInsideInputField { get => _isInsideInputField; set => _isInsideInputField = value; }

    //WindowSizeCheck
    private Callback<Vector2> _onWindowSizeChanged;
    public Callback<Vector2> OnWindowSizeChanged {  get => _onWindowSizeChanged; set => _onWindowSizeChanged = value; }
    private Vector2 _currentSizeWindow;
    private Vector2 _basicResolutionWeb = new Vector2(1920,910);
    public Vector2 BasicResolutionWeb { get => _basicResolutionWeb; set => _basicResolutionWeb = value; }

    public virtual void Init()
    {
        _currentRatioAspect = Camera.main != null ? Camera.main.aspect : 0;
        _canvasTransform = GameObject.Find("Canvas")?.transform;
        _currentSizeWindow = new Vector2(Screen.width, Screen.height);
    }
    
    protected void InstantiateCommonPrefab()
    {
        if (_LoadingScreenViewPrefab == null) return;
        _loadingScreenViewer = Instantiate(_LoadingScreenViewPrefab, _canvasTransform).GetComponent<LoadingScreenViewer>();
        SetExistingLoadingImageOnLoadingPage();
        _messagePopupView = Instantiate(_MessagePopupPrefab, _canvasTransform).GetComponent<MessagePopupView>();
        _messagePopupView.gameObject.SetActive(false);
        _messagePopupView.transform.SetAsLastSibling();
        ShowLoadingScreen("INTERNALM3PSYSAZA_INIT");
    }

    protected virtual void Update()
    {
        if (!AbstractControler.IsGlobalMode && !IsLoadingScreen)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                _mousePos = Input.mousePosition;
            }
            UpdateClickPopup();
        }

        if (_currentRatioAspect != Camera.main.aspect)
        {
            _currentRatioAspect = Camera.main.aspect;
            StartCoroutine(WaitChangeRatioScreen(2));
        }

        WindowSizeCheck();
    }

    public virtual bool Is3DClickable()
    {
        return !_isLoadingScreen && !_isMessagepopupShow;
    } 

    public virtual bool IsInsideAnyWindow()
    {
        return IsOpenOptionsPopup() || _messagePopupView.IsOpen || _isHelpShown;
    }

    public float GetRatioCanvasScale()
    {
        return _canvasTransform.localScale.x;
    }

    public Transform GetCanvasTransform()
    {
        return _canvasTransform;
    }

    #region TreeView

    #region UI
    protected void InstantiateTreeView()
    {
        _TreeView = Instantiate(_TreeViewPrefab, _canvasTransform).GetComponent<TreeView>();
    }
    #endregion UI

    public void InitTreeView(Object3DList objects3D)
    {
        _TreeView?.CreateOrUpdateTree(objects3D);
    }

    public bool IsInsideTreeView(Vector2? position = null)
    {
        if (_TreeView == null) return false;

        if(position != null)
        {
            return _TreeView.IsInsideTreeView((Vector2)position);
        }

        return _TreeView.IsInsideWindow;
    }

    public void SelectTreeViewNode(Object3DElement mdlRef)
    {
        _TreeView?.SelectTreeViewNode(mdlRef);
    }

    public void SelectAnimationTreeViewNode(Object3DElement mdlRef)
    {
        _TreeView?.SelectAnimationTreeViewNode(mdlRef);
    }

    public void SetTreeViewNodeState()
    {
        _TreeView?.SetTreeViewNodeState();
    }
    public void UpdateTreeView()
    {
        _TreeView?.UpDateTreeView();
    }

    public void UpdateTreeViewNodeNameWithFilter(string filter)
    {
        _TreeView?.UpdateTreeViewNodeNameWithFilter(String.IsNullOrEmpty(filter)? "#name#": filter);
    }
    public void DeSelectAllTreeViewNode()
    {
        _TreeView?.DeSelectAllTreeViewNode();
    }
    public void DeselectAnimationAllTreeViewNode()
    {
        _TreeView?.DeSelectAllAnimationTreeViewNode();
    }

    public bool IsTreeViewNodeOpen()
    {
         return _TreeView != null? _TreeView.IsOpen : false;
    }

    public Rect GetTreeViewNodeRectWindow()
    {
        return _TreeView.GetRectWindow();
    }

    public void FoldUpTreeListView(bool foldUp)
    {
        _TreeView?.FoldUpTreeListView(foldUp);
    }

    public virtual void ResizeTreeView()
    {

    }

    public void DeleteTreeView()
    {
        if(_TreeView != null)
        {
            _TreeView.Delete();
            _TreeView = null;
        }
    }

    public void OpenTreeView()
    {
        _TreeView?.OnClickOpenWindow();
    }

    public void CloseTreeView()
    {
        _TreeView?.OnClickCloseWindow();
    }
    #endregion TreeView

    #region LoadingInterface
    public void ShowLoadingScreen(string infoId = "")
    {
        if (_loadingScreenViewer == null) return; //if cross don't exist yet
        SetLoadingScreenShowingOverEverything();
        _loadingScreenViewer.gameObject.SetActive(true);
        _loadingScreenViewer.SetProgressBarPercentage(0.0f);
        SetLoadingScreenInfoId((infoId != "") ? infoId : "INTERNALM3PSYSAZA_LOADINGSCREEN");
        _isLoadingScreen = true;
        if (!AbstractControler.IsGlobalMode && ! My3DplayerManager.Instance.IsLoadingScene) CameraManager.Instance.SetUILock(true);
    }

    public void SetLoadingScreenShowingOverEverything()
    {
        _loadingScreenViewer.transform.SetSiblingIndex(_loadingScreenViewer.transform.parent.childCount - 2);
    }

    public void SetLoadingScreenImage(Sprite image)
    {
        if (_loadingScreenViewer != null)
        {
            _loadingScreenViewer.SetLoadingImage(image);
        }
    }

    public void ResetLoadingImage()
    {
        if (_loadingScreenViewer != null)
        {
            _loadingScreenViewer.ResetLoadingImage();
        }
    }

    public void HideLoadingScreen()
    {
        _isLoadingScreen = false;
        _loadingScreenViewer.gameObject.SetActive(false);
        SetLoadingScreenTopText("");
        if (!AbstractControler.IsGlobalMode) CameraManager.Instance.SetUILock(false);
    }

    public void SetLoadingScreenInfoId(string infoId)
    {
        if (_loadingScreenViewer != null)
        {
            _loadingScreenViewer.SetInfoTextId(infoId);
        }
    }

    public void SetLoadingScreenTopText(string text)
    {
        if (_loadingScreenViewer != null)
        {
            _loadingScreenViewer.SetTopInfoText(text);
        }
    }

    public void ClearLoadingScreenTopText()
    {
        if (_loadingScreenViewer != null)
        {
            _loadingScreenViewer.SetTopInfoText(string.Empty);
        }
    }

    public void SetLoadingScreenPercentage(float percentage)
    {
        if (_loadingScreenViewer != null)
        {
            _loadingScreenViewer.SetProgressBarPercentage(percentage);
        }
    }

    public void SetLoadingImage(string imageStorageId)
    {
        if (!string.IsNullOrEmpty(imageStorageId))
        {
            if (!My3DplayerManager.Instance.IsPreviewVersion)
            {
                GlobalModelManager.Instance.GetTexture2DFromAttachementId(imageStorageId, SaveLoadingImage, false);
            }
        }
        else
        {
            _organisationSprite = null;
        }
    }

    public void SetLoadingImage(ModelSceneMarkerTexture texture)
    {
        if(texture != null)
        {
            string fileName = texture.m_spriteName;
            if (_idTexture != fileName)
            {

                _idTexture = fileName;

                if (texture.m_url != null && !texture.m_url.EndsWith("/") && !texture.m_url.EndsWith("null"))
                {
                    ViewPreview.Instance.LoadSpriteOrganisationWithName(fileName, SaveLoadingImage);
                }
            }
        }
        else
        {
            _idTexture = string.Empty;
        }
        
    }

    private void SaveLoadingImage(Texture2D texture)
    {
        _organisationSprite = Utils.CreateSpriteFromTexture2D(texture);
        UpdateOrganisationImage();
    }

    protected virtual void UpdateOrganisationImage()
    {
        _isOrganisationImageLoaded = true;
        SetExistingLoadingImageOnLoadingPage();
    }

    public void SetExistingLoadingImageOnLoadingPage()
    {
        if (_organisationSprite != null)
        {
            AbstractInstance.SetLoadingScreenImage(_organisationSprite);
        }
        else
        {
            AbstractInstance.ResetLoadingImage();
            _isOrganisationImageLoaded = true;
        }
    }

    public void ClearLoadingImage() //for preview change from one organisation to another
    {
        _organisationSprite = null;
        _idTexture = string.Empty;
        UpdateOrganisationImage();
    }
    #endregion LoadingInterface

    #region lightLoadingScreen
    public void ShowLightLoadingScreen()
    {
        if (_lightLoadingScreen == null)
        {
            _lightLoadingScreen = Instantiate(_LightLoadingScreenViewPrefab, _canvasTransform);
        }
        _lightLoadingScreen.transform.SetAsLastSibling();
        _lightLoadingScreen.SetActive(true);
    }

    public void HideLightLoadingScreen()
    {
        if (_lightLoadingScreen != null)
        {
            _lightLoadingScreen.SetActive(false);
        }
    }
    #endregion lightLoadingScreen

    #region MessagePopup
    public void ShowMessagePopup(string titleId, string messageId, Callback OnValidateCallback, Callback OnCancelCallback = null, string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopup(titleId, messageId, OnValidateCallback, OnCancelCallback, cancelId, validateId);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessagePopupSimpleButton(string titleId, string messageId, Callback OnCloseCallback = null, string closeId = "INTERNALM3PSYSAZA_Close")
    {
        Debug.LogWarning("Show Message " + InternalLangManager.Instance.GetString(messageId));
        _isMessagepopupShow = true;
        _messagePopupView.InitPopup(titleId, messageId, OnCloseCallback, closeId);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowOnlyMessagePopup(string titleId, string messageId, bool closeButton = false)
    {
        Debug.LogWarning("Show Message " + InternalLangManager.Instance.GetString(messageId));
        _isMessagepopupShow = true;
        if (closeButton)
        {
            _messagePopupView.InitPopup(titleId, messageId, null, "INTERNALM3PSYSAZA_Close");
        }
        else
        {
            _messagePopupView.InitPopup(titleId, messageId);
        }
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessageExitButton(string titleId, string messageId)
    {
        Debug.LogWarning("Show Message " + InternalLangManager.Instance.GetString(messageId));
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupWithCloseCrossButton(titleId, messageId);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessagePopupCustomButtonWithMessageAndCloseCrossButton(string titleId, string messageId, string customButtonTextId, Callback customButtonCallBack, Color32 customColorImageButon, Color customColorImageButonInside)
    {
        Debug.LogWarning("Show Message " + InternalLangManager.Instance.GetString(messageId));
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupWithCustomButtonAndCloseCrossButton(titleId, messageId, customButtonTextId, customButtonCallBack, customColorImageButon,customColorImageButonInside);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessagePopupSimpleButtonWithMessageString(string titleId, string message, Callback OnCloseCallback = null, string closeId = "INTERNALM3PSYSAZA_Close")
    {
        Debug.LogWarning("Show Message " + message);
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupWithMessage(titleId, message, OnCloseCallback, closeId);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessagePopupThreeButtonsWithMessageString(string titleId, string message, Callback OnValidateCallback,Callback OnThirdButtonCallback, Callback OnCancelCallback = null, string thirdButtonId = "", string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        Debug.LogWarning("Show Message " + message);
        _isMessagepopupShow = true;
        _messagePopupView.InitPopup(titleId, message, OnValidateCallback, validateId, OnThirdButtonCallback, thirdButtonId, OnCancelCallback, cancelId);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessagePopupWitchCheckBox(string titleId, string messageId, Callback OnCloseCallback = null, string closeId = "INTERNALM3PSYSAZA_Ok", Callback<bool> OnTickCheckBoxCallback = null, string checkBoxId = "INTERNALM3PSYSAZA_DoNotShowAgain", bool checkBoxIsOnAtStart = false)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopup(titleId, messageId, OnCloseCallback, closeId, OnTickCheckBoxCallback, checkBoxId, checkBoxIsOnAtStart);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowMessagePopupWitchCheckBox(string titleId, string messageId, Callback OnValidateCallback = null, string validateId = "INTERNALM3PSYSAZA_Ok", Callback cancelCallback = null, string cancelId = "INTERNALM3PSYSAZA_Cancel" , Callback<bool> OnTickCheckBoxCallback = null, string checkBoxId = "INTERNALM3PSYSAZA_DoNotShowAgain", bool checkBoxIsOnAtStart = false)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopup(titleId, messageId, OnValidateCallback, validateId, cancelCallback, cancelId, OnTickCheckBoxCallback, checkBoxId, checkBoxIsOnAtStart);
        _messagePopupView.gameObject.SetActive(true);
        _messagePopupView.gameObject.transform.SetAsLastSibling();
    }

    public void ShowErrorMessage(string errorId = "INTERNALM3PSYSAZA_ErrorMessage", Callback OnCloseCallback = null)
    {
        Debug.LogWarning("Show Error Message " + InternalLangManager.Instance.GetString(errorId));
        _isMessagepopupShow = true;
        ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_ErrorTitle", errorId, OnCloseCallback);
    }

    public void ShowErrorMessageWithMessageString(string errorMessage, Callback OnCloseCallback = null)
    {
        Debug.LogWarning("Show Error Message " + errorMessage);
        _isMessagepopupShow = true;
        ShowMessagePopupSimpleButtonWithMessageString("INTERNALM3PSYSAZA_ErrorTitle", errorMessage, OnCloseCallback);
    }


    public void HideMessagePopup()
    {
        _isMessagepopupShow = false;
    }

    public void ShowMessagePopupMaskedObject()
    {
        if (AbstractControler.IsStepEditorMode)
        {
            if (!PlayerPrefs.HasKey("DisplayTreeViewMaskedMessage") || (PlayerPrefs.HasKey("DisplayTreeViewMaskedMessage") && PlayerPrefs.GetInt("DisplayTreeViewMaskedMessage") == 1))
            {
                if (!PlayerPrefs.HasKey("DisplayTreeViewMaskedMessage"))
                {
                    PlayerPrefs.SetInt("DisplayTreeViewMaskedMessage", 1);
                }
                ShowMessagePopupWitchCheckBox("INTERNALM3PSYSAZA_Message_Popup_Mask_Title", "INTERNALM3PSYSAZA_Message_Popup_Mask", null, "INTERNALM3PSYSAZA_Ok", (bool value) => { PlayerPrefs.SetInt("DisplayTreeViewMaskedMessage", (value) ? 0 : 1); }, "INTERNALM3PSYSAZA_DoNotShowAgain");
            }
        }
    }

    public void ShowMessagePopupStartWithCheckbox(string titleId, string messageId, Callback OnValidateCallback = null, Callback<bool> OnTickCheckBoxCallback = null, bool checkBoxIsOnAtStart = false)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupWithStartButton(titleId, messageId, OnValidateCallback, OnTickCheckBoxCallback);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowMessagePopupStartWithGrayAndGreenButton(string titleId, string messageId, Callback greyButtonCallback, string greyButtonTextId, Callback greenButtonCallback, string greenButtonTextId, bool doNotCloseOnClickOnGreyButton = true, bool isMessageId = true)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupSpecialGreyGreenButtons(titleId, messageId, greyButtonCallback, greyButtonTextId, greenButtonCallback, greenButtonTextId, doNotCloseOnClickOnGreyButton, isMessageId, false);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowMessagePopupStartWithGrayAndGreenAndCloseButton(string titleId, string messageId, Callback greyButtonCallback, string greyButtonTextId, Callback greenButtonCallback, string greenButtonTextId, bool doNotCloseOnClickOnGreyButton = true, bool isMessageId = true)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupSpecialGreyGreenButtons(titleId, messageId, greyButtonCallback, greyButtonTextId, greenButtonCallback, greenButtonTextId, doNotCloseOnClickOnGreyButton, isMessageId, true);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowMessagePopupStartWithTwoMessagesAndFourButtons(string titleId, string messageId, string messageSecondaryId, Callback yesButtonCallback, string yesButtonTextId, Callback noButtonCallback, string noButtonTextId, Callback greyButtonCallback, string greyButtonTextId, Callback greenButtonCallback, string greenButtonTextId, bool doNotCloseOnClickOnGreyButton = true)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupSpecialWithTwoMessagesAndFourButtons(titleId, messageId, messageSecondaryId, yesButtonCallback, yesButtonTextId, noButtonCallback, noButtonTextId, greyButtonCallback, greyButtonTextId, greenButtonCallback, greenButtonTextId, doNotCloseOnClickOnGreyButton);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowMessagePopupStartWithOneGrayOneGreenAndAThirdGrayButtons(string titleId, string messageId, Callback greyButton1Callback, string greyButton1TextId, Callback greenButtonCallback, string greenButtonTextId, Callback greyButton2Callback, string greyButton2TextId, bool doNotCloseOnClickOnGreyButton1 = true)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupSpecialWithOneGrayOneGreenAndAThirdGrayButtons(titleId, messageId, greyButton1Callback, greyButton1TextId, greenButtonCallback, greenButtonTextId, greyButton2Callback, greyButton2TextId, doNotCloseOnClickOnGreyButton1);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowMessagePopupStartWithInputFieldReadOnlyAndOneButton(string titleId, string messageString, Callback buttonCallback, string buttonTextId, string inputfieldText, bool copyPasteIcon = true)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupInputFieldReadOnlyWithOneButton(titleId, messageString, buttonCallback, buttonTextId, inputfieldText, copyPasteIcon);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowMessagePopupStartWithInputFieldReadOnlyAndTwoButtons(string titleId, string messageString, Callback button1Callback, string button1TextId, Callback button2Callback, string button2TextId, string inputfieldText, bool copyPasteIcon = true)
    {
        _isMessagepopupShow = true;
        _messagePopupView.InitPopupInputFieldReadOnlyWithTwoButtons(titleId, messageString, button1Callback, button1TextId, button2Callback, button2TextId, inputfieldText, copyPasteIcon);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowSetPasswordPopup(string titleId, Callback<string> onSetPasswordCallback,  string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        _messagePopupView.SetPasswordPopup(titleId, onSetPasswordCallback, cancelId, validateId);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void ShowAskPasswordPopup(string titleId, string cryptedPasswordToEnter, Callback goodPasswordCallback, Callback cancelCallback, string cancelId = "INTERNALM3PSYSAZA_Cancel", string validateId = "INTERNALM3PSYSAZA_OKValider")
    {
        _messagePopupView.AskPasswordPopup(titleId, cryptedPasswordToEnter, goodPasswordCallback, cancelCallback, cancelId, validateId);
        _messagePopupView.gameObject.SetActive(true);
    }

    public void LoadSpriteWithName(string nameImage, Callback<Texture2D> callbackTexture)
    {
        ResourcesManager.Instance.LoadTexture(ResourcesManager.locationType.persistentDataPath, ModelPreview.Instance.ProjectName + "/Interface", nameImage + ".png", callbackTexture);
    }

    public void LoadSpriteOrganisationWithName(string nameImage, Callback<Texture2D> callbackTexture)
    {
        ResourcesManager.Instance.LoadTexture(ResourcesManager.locationType.persistentDataPath, "Organisation/Interface", nameImage + ".png", callbackTexture);
    }

    public void LoadSpriteProjectWithName(string nameImage, Callback<Texture2D> callbackTexture)
    {
        ResourcesManager.Instance.LoadTexture(ResourcesManager.locationType.persistentDataPath, "PROJECT_SELECTION/Interface", nameImage + ".png", callbackTexture);
    }

    public void OpenMedia(string name, string type)
    {
        switch (type)
        {
            case "application/pdf":
                OpenMedia(name, ModelSceneMediaMarker.MediaType.Document);
                break;
            case "image/png":
                OpenMedia(name, ModelSceneMediaMarker.MediaType.Picture);
                break;
            case "image/jpeg":
                OpenMedia(name, ModelSceneMediaMarker.MediaType.Picture);
                break;
            case "video/mp4":
                OpenMedia(name, ModelSceneMediaMarker.MediaType.Movie);
                break;
        }
    }

    public void OpenMedia(string name, ModelSceneMediaMarker.MediaType type)
    {
        string subfolder = "";
        if (AbstractControler.IsPreviewMode)
        {
            subfolder = ModelPreview.Instance.ProjectName;
        }
        if (AbstractControler.IsStepEditorMode)
        {
            subfolder = ModelEditor.Instance.PlayerId;
        }
        string path = Utils.GetStreamingAssetPathForCurrentPlatform() + "/" + subfolder + "/Interface/Medias/" + name;
        switch (type)
        {
            case ModelSceneMediaMarker.MediaType.Picture:
                path = path + ".png";
                break;
            case ModelSceneMediaMarker.MediaType.Movie:
                path = path + ".mp4";
                break;
            case ModelSceneMediaMarker.MediaType.Document:
                path = path + ".pdf";
                break;
            case ModelSceneMediaMarker.MediaType.Audio:
                break;
        }
        Application.OpenURL("file://" + path);
    }

    public void FullScreen()
    {
        Resolution resolution = Screen.resolutions[Screen.resolutions.Length - 1];
        Screen.SetResolution(resolution.width, resolution.height, !Screen.fullScreen);
        Screen.fullScreen = !Screen.fullScreen;
    }

    public IEnumerator WaitChangeRatioScreen(int iframe)
    {
        while (iframe-- > 0)
        {
            yield return new WaitForEndOfFrame();
        }
        OnChangeRatioScreen();

        ResizeCamera();
        ResizeFreezeTexture();

    }

    protected virtual void OnChangeRatioScreen()
    {

    }

    public virtual void ResizeCamera()
    {

    }
    #endregion MessagePopup
    
    #region MetadataPopups
    public void ShowMetadataForCurrentSelectedobject()
    {
        if (_metadataParent == null)
        {
            _metadataParent = new GameObject("MetadataPopups").transform;
            _metadataParent.parent = _canvasTransform;
            _metadataParent.localScale = Vector3.one;
        }

        MetadataPopupViewEditor popup = Instantiate(_MetadataPopupPrefab, _metadataParent, false).GetComponent<MetadataPopupViewEditor>();
        _metadataPopups.Add(popup);
        
        popup.Init(AbstractControler.AbstractInstance.SelectedObjects.GetName(), AbstractControler.AbstractInstance.GetMetadataForCurrentSelectedObject());
    }

    public void DestroyAllMetadataPopups()
    {
        foreach (MetadataPopupViewEditor popup in _metadataPopups)
        {
            popup.OnCloseButtonClick();
        }
    }

    public void RemoveMetadataPopup(MetadataPopupViewEditor popupToRemove)
    {
        _metadataPopups.Remove(popupToRemove);
    }

    public bool IsMouseInsideMetaDataPopups()
    {
        if (_metadataPopups.Count == 0)
        {
            return false;
        }
        else
        {
            foreach(MetadataPopupViewEditor popup in _metadataPopups)
            {
                if (popup.IsInPopUp())
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool HasMetadataPopupsShown()
    {
        return _metadataPopups.Count > 0;
    }
    #endregion MetadataPopups

    #region RightClickPopup
    protected void InstantiateRightClickPopup()
    {
        _rightClickPopup = Instantiate(_RightClickPopupPrefab, _canvasTransform).GetComponent<RightClickPopup>();
    }

    public virtual void UpdateClickPopup()
    {
        if (Input.GetMouseButtonUp(1) && Vector2.Distance(_mousePos, Input.mousePosition) < DELTA_SELECT)
        {
            if (IsPopupVisible())
            {
                if (!IsInPopUp() && !IsPopupPingled())
                {
                    ShowPopupWindow();
                }
            }
            else if(AbstractControler.AbstractInstance.GetSelectionList()?.Count > 0)
            {
                    AbstractControler.AbstractInstance.ReloadVirtualSelectedObject();
                    ShowPopupWindow();
            
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (IsPopupVisible() && !IsPopupPingled() && !IsInPopUp())
            {
                ShowPopupWindow(false);
            }
        }
        else if(IsPopupVisible() && !IsPopupPingled() && !IsInPopUp() && (Input.GetMouseButton(0) || Input.GetMouseButton(1)))
        {
            if (Vector2.Distance(_mousePos, Input.mousePosition) > DELTA_SELECT)
            {
                ShowPopupWindow(false);
            }
        }

    }

    public void RepositionRightClickPopupAfterOneFrame()
    {
        StartCoroutine(RepositionRightClickPopupAfterOneFrameCoroutine());
    }

    IEnumerator RepositionRightClickPopupAfterOneFrameCoroutine()
    {
        yield return new WaitForEndOfFrame();
        RepositionRightClickPopUp();
    }

    public void RepositionRightClickPopUp()
    {
        _rightClickPopup?.RepositionUIPopUp();
    }

    public void ShowPopupWindow(bool setVisible = true)
    {
        _rightClickPopup.ShowPopupWindow(setVisible);
    }

    public bool IsPopupVisible()
    {
        return _rightClickPopup != null ? _rightClickPopup.IsPopupVisible() : false;
    }

    public bool IsInPopUp()
    {
        return _rightClickPopup != null? _rightClickPopup.IsInPopUp(): false;
    }

    public bool IsPopupPingled()
    {
        return _rightClickPopup.IsPopupPingled();
    }
    #endregion RightClickPopup

    #region OptionsPopup
    public void ShowOptionsPopup()
    {
        if(_optionsPopupView == null)
        {
            _optionsPopupView = Instantiate(_OptionsPopupViewPrefab, _canvasTransform).GetComponent<OptionsPopupView>();
            _optionsPopupView.transform.SetAsLastSibling();
        }
        _optionsPopupView.OnClickOpenWindow();
        _optionsPopupView.gameObject.SetActive(true);
    }

    public bool IsOpenOptionsPopup()
    {
        return _optionsPopupView != null && _optionsPopupView.IsOpen;
    }
    #endregion OptionsPopup

    #region HelpPopup
    public void InstantiateHelpPopup(HelpButtonView.HelpPage namePrefab)
    {
        if (!_isHelpShown)
        {
            HelpPopupView helpPopupView = (Instantiate(Resources.Load("Interface/Prefabs/Common/Help/Help" + namePrefab.ToString()), _canvasTransform) as GameObject).GetComponent<HelpPopupView>();
            helpPopupView.transform.SetSiblingIndex(_loadingScreenViewer.transform.GetSiblingIndex());
            helpPopupView.Init(namePrefab);
            _isHelpShown = true;
        }
    }

    public void HideHelp()
    {
        _isHelpShown = false;
    }
    #endregion HelpPopup

    #region Gizmo
    public void EnableGizmo()
    {
        if (_gizmo == null)
        {
            _gizmo = Camera.main.gameObject.GetComponent<RuntimeGizmos.TransformGizmo>();
        }
        _gizmo.enabled = true;
    }
    public void DisableGizmo()
    {
        if (_gizmo != null)
        {
            _gizmo.enabled = false;
        }
    }

    protected void UpdateGizmoGlobalLocalTransform(bool local)
    {
        if (_gizmo != null)
        {
            _gizmo.space = local ? RuntimeGizmos.TransformSpace.Local : RuntimeGizmos.TransformSpace.Global;
        }
    }
    #endregion

    #region Gizmo Transform
    public void AddRemoveGameobjectToTranformGizmoSelection(GameObject element, bool toAdd = true)
    {
        if (toAdd)
        {
            AddTargetToGizmo(element);
        }
        else
        {
            RemoveTargetToGizmo(element);
        }
    }
    protected virtual void AddTargetToGizmo(GameObject element)
    {
        _gizmo.AddTarget(element.transform);
    }

    protected virtual void RemoveTargetToGizmo(GameObject element)
    {
        _gizmo.RemoveTarget(element.transform);
    }
    #endregion

    public void ClampPositionGizmoInBounds(Bounds bounds)
    {
        if (_gizmo != null)
        {
            _gizmo.ClampPositionInBounds(bounds);
        }
    }

    protected void SubscribeCallbackMoveDone(Callback callback)
    {
        if (_gizmo == null)
        {
            _gizmo = Camera.main.gameObject.GetComponent<RuntimeGizmos.TransformGizmo>();
        }
        if (_gizmo != null)
        {
            _gizmo._onEndMovingSelectionCallback = callback;
        }
    }

    protected void UnsubscribeCallbackMoveDone()
    {
        if (_gizmo != null)
        {
            _gizmo._onEndMovingSelectionCallback = null;
        }
    }

    protected bool IsGizmoEnable()
    {
        return (_gizmo != null && _gizmo.enabled);
    }
    public List<Transform> GetTransformGizmoCurrentTragets()
    {
        if (_gizmo != null)
        {
            return _gizmo.GetListOfCurrentTargets();
        }
        return null;
    }

    public void ChangeCursorForTimeThenReset(CursorSetter.CursorType type, float time)
    {
        if(_tempCursorCoroutine != null)
        {
            StopCoroutine(_tempCursorCoroutine);
            _tempCursorCoroutine = null;
        }
        _tempCursorCoroutine = ChangeCursorForTimeThenResetCoroutine(type, time);
    
        StartCoroutine(_tempCursorCoroutine);
    }

    private IEnumerator ChangeCursorForTimeThenResetCoroutine(CursorSetter.CursorType type, float time)
    {
        CursorSetter.ChangeCursor(type);
        yield return new WaitForSeconds(time);
        if (CursorSetter.CurrentTypeCursor == type) CursorSetter.ResetCursor();
        _tempCursorCoroutine = null;
    }

    #region camera freeze
    public void FreezeForTexture()
    {
        if(_snapshotFreezeCameraView == null)
        {
            _snapshotFreezeCameraView = Instantiate(_SnapShotFreezeCameraPrefab).GetComponent<SnapshotFreezeCameraView>();
        }
        if( _snapshotFreezeCameraView != null)
        {
            _snapshotFreezeCameraView.gameObject.SetActive(true);
            _snapshotFreezeCameraView.TakeSnapshot(HandleNewSnapshotTexture);
        }
    }
    public void UnfreezeForNormal()
    {
        if (_snapshotFreezeCameraView != null)
        {
            _snapshotFreezeCameraView?.gameObject.SetActive(false);
        }
    }
    private void HandleNewSnapshotTexture(Texture2D texture)
    {
        Material material =  _snapshotFreezeCameraView._rawImage.material;
        if (material.mainTexture)
        {
            Destroy(material.mainTexture);
        }

        material.mainTexture = texture;
    }

    private void ResizeFreezeTexture()
    {
        _snapshotFreezeCameraView?.RefreshTexture();

        CameraManager.Instance.UnFreezeCamRender();
    }

    public void AntiAliasingChangedFreezeTexture()
    {
        _snapshotFreezeCameraView?.RefreshTexture();
    }
    #endregion

    #region window size
    private void WindowSizeCheck()
    {
        Vector2 windowSize = new Vector2(Screen.width, Screen.height);
        if (_onWindowSizeChanged != null && _currentSizeWindow != windowSize)
        {
            _onWindowSizeChanged.Invoke(windowSize);
            _currentSizeWindow = windowSize;
        }
    }
    #endregion

    #region TooltipPointer
    [SerializeField]
    private GameObject _tooltipPointedGameObjectPrefab;

    public GameObject GetTooltipPrefab()
    {
        return _tooltipPointedGameObjectPrefab;
    }
    #endregion

    public void ShowServiceStatusScreen(string title, string description)
    {
        Transform serviceInterface = Instantiate(_canvasTransform.gameObject).transform;
        foreach(Transform child in serviceInterface)
        {
            Destroy(child.gameObject);
        }
        serviceInterface.GetComponent<Canvas>().sortingOrder = 2;
        Instantiate(_serviceStatusScreenViewPrefab, serviceInterface).GetComponent<ServiceStatusScreen>().SetServiceStatusScreen(title, description);
    }
}
