// The prefab templates the views instantiate: for each prefab field (Class.field), the components the code gets from the copy;
// the components each class gets from its own object; and the children some prefabs are read through (GetChild, Find).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host {
    public static partial class Scenes {
        // From the project's Instantiate(field ...).GetComponent<T>() calls.
        static readonly Dictionary<string, string[]> s_prefabFields = new Dictionary<string, string[]> {
            ["CameraCapture._canvasOverlayPrefab"] = new[] { "Canvas", "RecorderUIViewPreview" },
            ["CameraCapture._canvasUserPrefab"] = new[] { "Canvas", "RecorderUserViewPreview" },
            ["UI3DVR._mediaPrefab"] = new[] { "MediaViewElement", "Button" },
            ["UI3DVR._poiPrefab"] = new[] { "PoiElementViewPreview" },
            ["AbstractFooterViewPreview._MediaPrefab"] = new[] { "MediaViewElement" },
            ["AbstractUIPanelExternalViewer._prefabGameObjectGenericListExternalViewer"] = new[] { "DynamicListSettingMenuExternalView" },
            ["AbstractView._LightLoadingScreenViewPrefab"] = new string[0],
            ["AbstractView._LoadingScreenViewPrefab"] = new[] { "LoadingScreenViewer" },
            ["AbstractView._MessagePopupPrefab"] = new[] { "MessagePopupView" },
            ["AbstractView._MetadataPopupPrefab"] = new[] { "MetadataPopupViewEditor" },
            ["AbstractView._OptionsPopupViewPrefab"] = new[] { "OptionsPopupView" },
            ["AbstractView._RightClickPopupPrefab"] = new[] { "RightClickPopup" },
            ["AbstractView._SnapShotFreezeCameraPrefab"] = new[] { "SnapshotFreezeCameraView" },
            ["AbstractView._TreeViewPrefab"] = new[] { "TreeView" },
            ["AbstractView._serviceStatusScreenViewPrefab"] = new[] { "ServiceStatusScreen" },
            ["AnimationPanelExternalViewer._eleAnimPrefab"] = new[] { "PartListElement", "TextMeshProUGUI" },
            ["AnimationPanelViewEditor.eleAnimPrefab"] = new[] { "PartListElement", "TextMeshProUGUI" },
            ["AnnotationFacingFloatingPanel._mediaPrefab"] = new[] { "MediaElementAnnotation" },
            ["CarrouselViewGenerate._carrouselButtonPageSwitcher"] = new[] { "Button", "Image" },
            ["CarrouselViewGenerate._carrouselProductButton"] = new[] { "Button", "Image" },
            ["CarrouselViewGenerate._carrouselVerticalContent"] = new[] { "CarrouselElementViewGenerate" },
            ["CrossSectionPanel._crossSectionGizmoPrefab"] = new[] { "CrossSectionGizmo" },
            ["DynamicListSettingMenuExternalView._basicElementList"] = new[] { "BasicElementListSettingMenuExternalView" },
            ["Footer3DViewPreview._PoiPrefab"] = new[] { "PoiElementViewPreview" },
            ["FooterControlsViewExternalViewer._cameraTransformGizmoPrefab"] = new[] { "Camera", "TransformGizmo" },
            ["FooterControlsViewExternalViewer._rawImageGizmoPrefab"] = new[] { "RawImage" },
            ["GenericListView._genericButtonPrefab"] = new[] { "GenericListElementView" },
            ["InstantBarViewExternalViewer._prefabInstantElement"] = new[] { "BasicInstantElementExternalViewer", "DraggableInstant" },
            ["ManuelSequencesPageViewGlobal._sequencePrefab"] = new[] { "SequenceViewGlobal" },
            ["ManuelSequencesPageViewGlobal._sequencesAddPrefab"] = new[] { "ManuelSequenceAddViewGlobal" },
            ["MediaChooserAnnotationPanelViewEditor.MediaPrefab"] = new[] { "MediaElementAnnotation" },
            ["MediaPanelViewEditor._mediaPrefab"] = new[] { "MediaViewElement" },
            ["MetadataPopupViewEditor._metadataPropertyPrefab"] = new string[0],
            ["NewsPanelViewGlobal._newsPrefab"] = new[] { "NewsViewGlobal" },
            ["PlayerSequencesPageViewGlobal._sequencePrefab"] = new[] { "SequenceViewGlobal" },
            ["PlayersPageViewGlobal._playerPrefab"] = new[] { "PlayerViewGeneratePremium", "PlayerViewGlobal" },
            ["PlayersSelectionViewPreview._playerPrefab"] = new[] { "PlayerViewPreview" },
            ["PlayersSelectionViewPreview._playerSamplePrefab"] = new[] { "PlayerViewPreview" },
            ["PrimaryHandInputVR._arrowPrefab"] = new[] { "TeleporterUpShadow" },
            ["SequencesSelectionViewPreview._sequencePrefab"] = new[] { "SequenceViewPreview" },
            ["StepFooterViewEditor._prefabStepFooterViewElement"] = new[] { "StepFooterViewElement" },
            ["AbstractView._tooltipPointedGameObjectPrefab"] = new[] { "TooltipView" },
            ["TreeView._prefabNodeWithChildren"] = new[] { "TreeViewNode" },
            ["TreeView._prefabNodeNoChildren"] = new[] { "TreeViewNode" },
            ["TreeView._prefabNodeWithChildrenHidden"] = new[] { "TreeViewNode" },
            ["TreeView._prefabNodeNoChildrenHidden"] = new[] { "TreeViewNode" },
            ["UIColorPanel.MaterialPrefab"] = new[] { "MaterialIconViewEditor" },
            ["UIPagesSelectionPanelMinimalExternalView._prefabGameObjectPageButton"] = new[] { "RectTransform" },
            ["UIPrintScreenEditorPanel._ScreenShotLayer"] = new[] { "ScreenShotLayer" },
            ["UIPrintScreenPanel._FlashEditorPrefab"] = new[] { "FlashViewEditor" },
            ["ViewEditor._UIPrintScreenPanelEditorPrefab"] = new[] { "UIPrintScreenEditorPanel" },
            ["UISecondaryHandMenu._currentPOIPrefab"] = new[] { "CurrentPOIVR" },
            ["UISecondaryHandMenu._currentPageAndCameraVRPrefab"] = new[] { "CurrentPageAndCameraVR" },
            ["UITransformPanel._floorAndFrontPrefab"] = new string[0],
            ["VRManager._emulatorAvatarPrefab"] = new[] { "EmulatorController" },
            ["VRManager._primaryHandInputVrPrefab"] = new[] { "PrimaryHandInputVR" },
            ["VRManager._zonePoiPrefab"] = new[] { "VRZonePoi" },
            ["ViewEditor._FlashEditorPrefab"] = new[] { "FlashViewEditor" },
            ["ViewEditor._HeaderViewPrefab"] = new[] { "HeaderViewEditor" },
            ["ViewEditor._PropertyManagerPrefab"] = new[] { "PropertyManagerViewEditor" },
            ["ViewEditor._SettingsMenuModelViewerPrefab"] = new[] { "SettingsMenuViewEditor" },
            ["ViewEditor._ValidateButtonEditorPrefab"] = new[] { "ValidateButtonEditor" },
            ["ViewExternalViewer._ExitIsolationUiPrefab"] = new[] { "Button", "Image" },
            ["ViewExternalViewer._HeaderMenuExternalViewerPrefab"] = new[] { "HeaderMenuExternalViewer" },
            ["ViewExternalViewer._HeaderPrefab"] = new[] { "Canvas", "HeaderViewExternalViewer" },   // its own canvas, instantiated without a parent
            ["ViewExternalViewer._SettingsMenuMinimalPrefab"] = new[] { "SettingsMenuMinimalExternalView" },
            ["ViewExternalViewer._SettingsMenuPrefab"] = new[] { "SettingsMenuExternalView" },
            ["ViewExternalViewer._animationPanelExternalPrefab"] = new[] { "AnimationPanelExternalViewer" },
            ["ViewExternalViewer._flatCylinderGroundPrefab"] = new[] { "MeshFilter", "MeshRenderer" },   // the flat cylinder drawn under the model
            ["ViewExternalViewer._instanceBarExternalViewerPrefab"] = new[] { "InstantBarViewExternalViewer" },
            ["ViewExternalViewer._mobileWelcomePopupPrefab"] = new[] { "MobileWelcomePopupViewExternalViewer" },
            ["ViewExternalViewer._toolsMenuExternalViewerPrefab"] = new[] { "ToolsMenuViewExternalViewer" },
            ["ViewGenerate._generateMainPrefab"] = new[] { "MainPrefabViewGenerate" },
            ["ViewGlobal._HeaderPrefab"] = new[] { "HeaderViewGlobal" },
            ["ViewGlobal._LoginPagePrefab"] = new[] { "LoginPageViewGlobal" },
            ["ViewGlobal._ManuelSequencesPagePrefab"] = new[] { "ManuelSequencesPageViewGlobal" },
            ["ViewGlobal._NewPlayerPagePrefab"] = new[] { "NewPlayerPageViewGlobal" },
            ["ViewGlobal._NewGeneratePlayerPagePrefab"] = new[] { "NewAssemblyPageViewGeneratePremium" },
            ["ViewGlobal._OptionsPopupGlobalPrefab"] = new[] { "OptionsPopupGlobal" },
            ["ViewGlobal._PlayerSequencesPagePrefab"] = new[] { "PlayerSequencesPageViewGlobal" },
            ["ViewGlobal._ProfilePagePrefab"] = new[] { "ProfilePageViewGlobal" },
            ["ViewGlobal._PublicationPagePrefab"] = new[] { "PublicationPageViewGlobal" },
            ["ViewGlobal._PublicationPagePrefabNew"] = new[] { "PublicationPageViewGeneratePremium" },
            ["ViewGlobal._generatePlayersPagePrefab"] = new[] { "PlayersPageViewGlobal" },
            ["ViewGlobal._newsPopupPrefab"] = new[] { "NewsViewGlobal" },
            ["ViewGlobal._optionPopupRecorderPrefab"] = new[] { "RecorderSettingsPopupViewGlobal" },
            ["ViewGlobal._pcEditorPopupPrefab"] = new[] { "PcClientViewGlobal" },
            ["ViewPreview._EndSequencePopupPrefab"] = new[] { "EndPlayerSequencePopupViewEditor" },
            ["ViewPreview._FooterHeaderMinimalUIPrefab"] = new[] { "FooterHeaderMinimalViewPreview" },
            ["ViewPreview._FooterPrefab"] = new[] { "Footer3DViewPreview" },
            ["ViewPreview._HeaderPrefab"] = new[] { "Header3DViewPreview" },
            ["ViewPreview._PlayersSelectionPrefab"] = new[] { "PlayersSelectionViewPreview" },
            ["ViewPreview._RecorderSession"] = new[] { "CameraCapture" },
            ["ViewPreview._SecondaryHandVRPrefab"] = new[] { "UISecondaryHandMenu" },
            ["ViewPreview._SequencesSelectionPrefab"] = new[] { "SequencesSelectionViewPreview" },
            ["ViewPreview._UI3DVRPrefab"] = new[] { "UI3DVR" },
        };

        // From the project's unqualified GetComponent<T>() calls: what a class expects beside it on its object.
        static readonly Dictionary<string, string[]> s_self = new Dictionary<string, string[]> {
            ["AbstractWindowView"] = new[] { "RectTransform" },
            ["AutoSizeUIContainer"] = new[] { "ContentSizeFitter", "RectTransform" },
            ["CarrouselElementViewGenerate"] = new[] { "Animator" },
            ["ColorsHandler"] = new[] { "CustomOutline", "Image", "TextMeshProUGUI" },
            ["ConstantUISize"] = new[] { "RectTransform" },
            ["CopyrightView"] = new[] { "TextMeshProUGUI" },
            ["CurrentDateModifier"] = new[] { "TMP_Text" },
            ["CursorChanger"] = new[] { "Button" },
            ["CursorChangerButtonInteractable"] = new[] { "Button" },
            ["CustomQuickOutline"] = new[] { "Renderer" },
            ["CustomToggle"] = new[] { "CursorChanger", "Toggle" },
            ["DPIScale"] = new[] { "CanvasScaler" },
            ["DraggablePopup"] = new[] { "RectTransform" },
            ["FooterHeaderMinimalViewPreview"] = new[] { "RectTransform" },
            ["ForceRebuildLayout"] = new[] { "RectTransform" },
            ["GenericListElementView"] = new[] { "Button" },
            ["GenericListView"] = new[] { "Button", "CursorChanger", "RectTransform" },
            ["Header3DViewPreview"] = new[] { "RectTransform" },
            ["HelpElementOutlineView"] = new[] { "Image" },
            ["HideOnClickOutsideUI"] = new[] { "RectTransform" },
            ["Highlight3DObject"] = new[] { "MeshRenderer" },
            ["IconUIElementsSpriteAtlas"] = new[] { "Image" },
            ["IncreaseMeshSize"] = new[] { "MeshFilter" },
            ["LanguageText"] = new[] { "TextMeshProUGUI" },
            ["ManageUILayoutDynamically"] = new[] { "ContentSizeFitter", "LayoutElement", "RectTransform" },
            ["MaterialIconViewEditor"] = new[] { "ShowHideUIOnMouseOver" },
            ["MeshCombine"] = new[] { "MeshFilter", "MeshRenderer" },
            ["MeshCombine2"] = new[] { "MeshFilter", "MeshRenderer" },
            ["MetadataPopupViewEditor"] = new[] { "DraggablePopup" },
            ["PageButtonMinimalExternalView"] = new[] { "Button", "CursorChanger" },
            ["PlayersSelectionViewPreview"] = new[] { "CanvasScalerCustom" },
            ["PreserveAspectRatio"] = new[] { "LayoutElement", "RawImage", "RectTransform" },
            ["ProductsMenuView"] = new[] { "Animator" },
            ["PropertyManagerViewEditor"] = new[] { "RectTransform" },
            ["RightClickPopup"] = new[] { "DraggablePopup" },
            ["RightPanelAnimationPreview"] = new[] { "Animator" },
            ["ScreenShotButtonPosition"] = new[] { "TextMeshProUGUI" },
            ["ScrollRectHandlerCustom"] = new[] { "RectTransform", "ScrollRect" },
            ["SettingsMenuMinimalExternalView"] = new[] { "RectTransform" },
            ["ShowHideUIOnMouseOver"] = new[] { "Toggle" },
            ["StepFooterViewEditor"] = new[] { "RectTransform" },
            ["TextMeshProUrlOpener"] = new[] { "TextMeshProUGUI" },
            ["ToggleColorChanger"] = new[] { "Image", "Toggle" },
            ["ToggleGraphicSwap"] = new[] { "Toggle" },
            ["TooltipView"] = new[] { "Animator" },
            ["TreeView"] = new[] { "RectTransform" },
            ["UIBasicButtonHeaderMenuExternalViewer"] = new[] { "Button" },
            ["UIButtonCameraHeaderMenuExternalViewer"] = new[] { "Button" },
            ["UIFloatingMovement"] = new[] { "RectTransform" },
            ["UIOnTwoLine"] = new[] { "RectTransform" },
            ["UIPagesSelectionPanelMinimalExternalView"] = new[] { "RectTransform" },
            ["UISecondaryHandMenu"] = new[] { "Animator" },
            ["UpdateMediaPositionAndSize"] = new[] { "RectTransform" },
            ["ValidateButtonEditor"] = new[] { "RectTransform" },
        };

        // From the project's field.GetComponent<T>() calls (and images downloaded into a field's object): what a
        // serialized child reference carries, added to the blank child made for it.
        static readonly Dictionary<string, string[]> s_childFields = new Dictionary<string, string[]> {
            ["Footer3DViewPreview._PlayPCButton"] = new[] { "Button", "Image" },   // AbstractFooterViewPreview reads them through its _PlayButton property
            ["FooterHeaderMinimalViewPreview._PlayMinimalButton"] = new[] { "Button", "Image" },
            ["HeaderViewExternalViewer._returnButton"] = new[] { "Button", "ReturnButtonExternalViewer" },   // back to the preview
            ["ToolsMenuViewExternalViewer._annotationTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._measureTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._cuttingTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._explodeTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._moveComponentTabsToggle"] = new[] { "ToggleColorChanger" },
            ["AbstractFacingFloatingPanelAndLine._message"] = new[] { "ContentSizeFitter", "TextMeshProUGUI" },
            ["AbstractFooterViewPreview._descriptionLanguageText"] = new[] { "TextMeshProUGUI" },
            ["AnimationPanelViewEditor.AnimationModeToggleAlpha"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleAnnotation"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleBlink"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleCrossSection"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleExploded"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleRotation"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleRuler"] = new[] { "ToggleGraphicSwap" },
            ["AnimationPanelViewEditor.AnimationModeToggleTranslation"] = new[] { "ToggleGraphicSwap" },
            ["AnnotationAnimationTabViewEditor.InsertMetadataButtonContainer"] = new[] { "LayoutElement" },
            ["AutoSizeUIContainer._tmp"] = new[] { "LanguageText" },
            ["BasicInstantElementExternalViewer._iconTypeInstant"] = new[] { "Image" },
            ["ColorPickerEnvironment._colorPalette"] = new[] { "Image" },
            ["ColorPickerEnvironment._mainGradientImage"] = new[] { "CustomOutline" },
            ["ColorPickerEnvironment._secondaryGradientImage"] = new[] { "CustomOutline" },
            ["CrossSectionGizmo._arrowGameObject"] = new[] { "MeshRenderer" },
            ["FormViewGenerate._recipient3DInputField"] = new[] { "CustomOutline" },
            ["FormViewGenerate._recipientVRInputField"] = new[] { "CustomOutline" },
            ["GenericListView._container"] = new[] { "Animator" },
            ["HeaderBasicComponent._parentLogo"] = new[] { "CursorChanger", "Button", "Image" },   // HeaderViewGenerate.CheckOnMouseOverLogo
            ["HeaderMenuExternalViewer._ShadedWithEdgesCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._ambientOcclusionCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._annotationCustomToggle"] = new[] { "ShowHideUIOnMouseOver" },
            ["HeaderMenuExternalViewer._backCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._betterZoomGameObject"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._bottomCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._cuttingCustomToggle"] = new[] { "ShowHideUIOnMouseOver", "SwapGameObject" },
            ["HeaderMenuExternalViewer._degradeModeGameObject"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._displayModeCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._explodedCustomToggle"] = new[] { "ShowHideUIOnMouseOver", "SwapGameObject" },
            ["HeaderMenuExternalViewer._frontCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._isometricCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._leftCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._measurementCustomToggle"] = new[] { "ShowHideUIOnMouseOver", "SwapGameObject" },
            ["HeaderMenuExternalViewer._moveComponentCustomToggle"] = new[] { "ShowHideUIOnMouseOver", "SwapGameObject" },
            ["HeaderMenuExternalViewer._multiToolCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._orientationCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._panCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._perspectiveCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._rightCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._rotationCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._screenshotModeGameObject"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._settingsGameObject"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._shadedCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._toolsCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._topCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._viewStyleCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._wiredCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._zoomCustomToggle"] = new[] { "SwapGameObject" },
            ["HeaderMenuExternalViewer._zoomSelectionCustomToggle"] = new[] { "SwapGameObject" },
            ["HelpPageView._languageText"] = new[] { "TMPro.TextMeshProUGUI" },
            ["LoadingScreenViewer._customLoadingImage"] = new[] { "AspectRatioFitter" },
            ["MainPrefabViewGenerate._header"] = new[] { "HeaderViewGenerate" },
            ["MainPrefabViewGenerate._premiumPage"] = new[] { "PremiumPageViewGenerate" },
            ["MaterialIconViewEditor._text"] = new[] { "TextMeshProUGUI" },
            ["MediaElementAnnotation._name"] = new[] { "ContentSizeFitter" },
            ["MessagePopupView._customButton"] = new[] { "ColorsHandler" },
            ["MessagePopupView._customButtonInsideImage"] = new[] { "ColorsHandler" },
            ["MessagePopupView._messageText"] = new[] { "TextMeshProUGUI" },
            ["MoveComponentToolPanelViewExternalViewer._freeGrabTab"] = new[] { "ToggleColorChanger" },
            ["MoveComponentToolPanelViewExternalViewer._trihedronTab"] = new[] { "ToggleColorChanger" },
            ["NewAssemblyPageViewGeneratePremium._welcomePageWallpaperGO"] = new[] { "RawImage" },
            ["PaginationSystemGenerate._filterAllTextObject"] = new[] { "LanguageText", "LayoutElement" },
            ["PaginationSystemGenerate._filterPaginationTextObject"] = new[] { "LanguageText" },
            ["PaginationSystemGenerate._filterPlayerTextObject"] = new[] { "LanguageText" },
            ["PaginationSystemGenerate._filterViewerTextObject"] = new[] { "LanguageText" },
            ["PaginationSystemGenerate._firstNumberButton"] = new[] { "Animator" },
            ["PaginationSystemGenerate._secondNumberButton"] = new[] { "Animator" },
            ["PaginationSystemGenerate._thirdNumberButton"] = new[] { "Animator" },
            ["PlayerViewPreview._titlePlayer"] = new[] { "TextMeshProUGUI" },
            ["PlayersPageViewGlobal._newsPanel"] = new[] { "LayoutElement" },
            ["PlayersPageViewGlobal._paginationSytemContainer"] = new[] { "PaginationSystemGenerate" },
            ["PlayersPageViewGlobal._playersContainer"] = new[] { "GridLayoutGroup" },
            ["PlayersPageViewGlobal._samplePlayersContainer"] = new[] { "GridLayoutGroup" },
            ["PlayersSelectionViewPreview._productsMenuGO"] = new[] { "ProductsMenuView" },
            ["PlayersSelectionViewPreview._samplePlayersContainer"] = new[] { "VerticalLayoutGroup" },
            ["PlayersSelectionViewPreview._welcomePageWallpaperGO"] = new[] { "RawImage" },
            ["PoiElementViewPreview._title"] = new[] { "LanguageText" },
            ["PopupSelectionPanel.PlayAnimationsButton"] = new[] { "Button" },
            ["PublicationPageViewGenerate._qrCodeImage"] = new[] { "LayoutElement" },
            ["PublicationPageViewGeneratePremium._unPublishPublishText"] = new[] { "LanguageText" },
            ["PublicationPageViewGeneratePremium._validityDelayDropDownButtonMenu"] = new[] { "CursorChanger" },
            ["PublicationPageViewGlobal._downloadVRClientButton"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._annotationToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._cameraToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._environmentToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._lightToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._mesureToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._pageSettingContainer"] = new[] { "LayoutElement" },
            ["SettingsMenuExternalView._positionToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuExternalView._transformToolTips"] = new[] { "ShowHideUIOnMouseOver" },
            ["SettingsMenuMinimalExternalView._pagesListContainer"] = new[] { "UIPagesSelectionPanelMinimalExternalView" },
            ["ShowHideUIOnMouseOver.soToHide"] = new[] { "TooltipView" },
            ["StepFooterViewEditor._listelement"] = new[] { "HorizontalLayoutGroup" },
            ["ToolsMenuViewExternalViewer._annotationTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._cuttingTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._explodeTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._measureTabsToggle"] = new[] { "ToggleColorChanger" },
            ["ToolsMenuViewExternalViewer._moveComponentTabsToggle"] = new[] { "ToggleColorChanger" },
            ["TooltipView._trad"] = new[] { "LayoutElement" },
            ["TreeView._ScrollView"] = new[] { "ScrollRect" },
            ["TreeView.goDeletedFilter"] = new[] { "Toggle" },
            ["TreeView.goHiddenFilter"] = new[] { "Toggle" },
            ["TreeView.goHighlightFilter"] = new[] { "Toggle" },
            ["TreeView.goMaterialedFilter"] = new[] { "Toggle" },
            ["UIColorPanel.ActualColorGO"] = new[] { "Image" },
            ["UIColorPanel.RVBTab"] = new[] { "UIRVBTab" },
            ["UIColorPanel.TabMaterial"] = new[] { "Toggle" },
            ["UIColorPanel.TabPreset"] = new[] { "Toggle" },
            ["UIColorPanel.textu"] = new[] { "Image" },
        };

        // Component references that the code sets itself (ViewGenerate.Init, a tree node's parent, its button added on demand),
        // or that the scene leaves empty (the players page's pagination bar has no local players list: it asks the server).
        static readonly HashSet<string> s_runtimeFields = new HashSet<string> {
            "ViewGenerate.mainPrefabViewGenerate", "TreeViewNode._nodeParent", "TreeViewNode.button",
            "PaginationSystemGenerate._playersSelectionViewPreview",
        };

        // Children that the code reads by index or name, made before the blank ones so that they come first.
        static readonly Dictionary<string, Action<GameObject>> s_tweaks = new Dictionary<string, Action<GameObject>> {
            ["AbstractView._tooltipPointedGameObjectPrefab"] = go => {
                // With no children the entry does nothing, because there is no first child to hang
                // "Container" on. With several children only the first gets it, and the new object
                // is added after any children that first child already holds.
                if (go.transform.childCount > 0) Child(go.transform.GetChild(0).gameObject, "Container");   // GetChild(0).Find("Container")
            },
            ["InstantBarViewExternalViewer._prefabInstantElement"] = go =>   // dragged by itself: its sibling index in the bar's row
                EngineHost.SetField(go.GetComponent("BasicInstantElementExternalViewer"), "_draggableInstant", go.GetComponent("DraggableInstant")),
            ["UIPagesSelectionPanelMinimalExternalView._prefabGameObjectPageButton"] = go => {
                // The button and its cursor changer sit on the copy itself, as s_self asks of
                // PageButtonMinimalExternalView, while s_prefabFields only asks this prefab for a
                // RectTransform.
                Add(go, "Button");
                Add(go, "CursorChanger");
                // Title is made before Arrow, so on a copy with no other children they are
                // children 0 and 1; swapping these two calls swaps their indices.
                Child(go, "Title", "TextMeshProUGUI");
                Child(go, "Arrow", "Image");
            },
            ["AbstractView._TreeViewPrefab"] = go => {   // the node list inside a ScrollRect; the filter toggles in a VerticalLayoutGroup
                // Each entry that adds its main component stops here when Add gives back null,
                // before any field is set. The copy then keeps no partly wired references to a
                // component that is not there.
                Component tree = Add(go, "TreeView");
                if (tree == null) return;
                // The scroll child is named after the field it fills and carries the ScrollRect
                // that s_childFields also lists for TreeView._ScrollView. The field receives the
                // GameObject, not the ScrollRect.
                GameObject scroll = Child(go, "_ScrollView", "ScrollRect");
                EngineHost.SetField(tree, "_ScrollView", scroll);
                // FondList is made as a child of the scroll object, not of the tree root.
                EngineHost.SetField(tree, "FondList", Child(scroll, "FondList"));
                // The filter container is both a child of the tree and the value of its
                // _popupFilter field, so the toggles made next are stacked by its
                // VerticalLayoutGroup.
                GameObject filters = Child(go, "_popupFilter", "VerticalLayoutGroup");
                EngineHost.SetField(tree, "_popupFilter", filters);
                // Five toggles are made in this order: Materialed, Deleted, Hidden, Highlight,
                // Transparency. Each field receives the toggle's GameObject, which Child returns,
                // and each child object bears the field's name.
                foreach (string f in new[] { "goMaterialedFilter", "goDeletedFilter", "goHiddenFilter", "goHighlightFilter", "goTransparencyFilter" })
                    EngineHost.SetField(tree, f, Child(filters, f, "Toggle"));
            },
            ["ViewPreview._UI3DVRPrefab"] = go => {   // one toggle per MoveMode (Teleport, Walkthrough, Flythrough)
                // The UI3DVR component goes on the copy's own object, which is what s_prefabFields
                // asks for this prefab; without it the rest of the entry is skipped.
                Component ui = Add(go, "UI3DVR");
                if (ui == null) return;
                // The list follows the array's order: index 0 is Teleport, 1 Walkthrough, 2
                // Flythrough. Reordering the strings would pair each toggle with another mode.
                var toggles = new List<UnityEngine.UI.Toggle>();
                foreach (string mode in new[] { "Teleport", "Walkthrough", "Flythrough" })
                    toggles.Add((UnityEngine.UI.Toggle)Add(Child(go, "MoveMode" + mode), "Toggle"));
                // The list is stored only after all three toggles exist, so the field never holds
                // a partial set.
                EngineHost.SetField(ui, "_moveModeToggles", toggles);
            },
            ["Laser"] = go => {   // the arc's layers: through the VR floor and zones, colliding with them and the model, the model alone
                // The laser pointer is added to the "Laser" object itself; when Add gives back
                // null, none of the masks or arc values below are set.
                Component laser = Add(go, "LaserPointerMy3dPlayer");
                if (laser == null) return;
                // LayerMask.GetMask gives an int bit mask, and the cast boxes it as a LayerMask
                // before SetField stores it. Through takes VRTP, VRZonePoi and VREnvironment;
                // collide takes the same three plus Default; the object mask takes Default alone.
                // VREnvironment is the layer that VREnvironment() puts on its object.
                EngineHost.SetField(laser, "_layerMaskIncludeThrough", (LayerMask)LayerMask.GetMask("VRTP", "VRZonePoi", "VREnvironment"));
                EngineHost.SetField(laser, "_layerMaskIncludeCollide", (LayerMask)LayerMask.GetMask("VRTP", "VRZonePoi", "VREnvironment", "Default"));
                EngineHost.SetField(laser, "_layerMaskObject3DOnly", (LayerMask)LayerMask.GetMask("Default"));
                // the arc long enough for the avatar's millimetre scale (its speed 100 and gravity 1 reach 10 000 at 45 degrees)
                EngineHost.SetField(laser, "_pointCount", 20);
                // The count of 20 and the spacing of 1000 are set as a pair. The note's 10 000 is
                // the range v²/g at 45 degrees: 100 × 100 / 1 = 10 000.
                EngineHost.SetField(laser, "_pointSpacing", 1000f);
            },
            ["ViewPreview._SecondaryHandVRPrefab"] = go => {   // five menu pages of eight buttons, each with an Animator int "State"
                // The menu component goes on the copy's own object; a null from Add leaves the
                // copy with no pages or buttons.
                Component menu = Add(go, "UISecondaryHandMenu");
                if (menu == null) return;
                // The five names are both the menu's list fields and the basis of the page
                // objects' names, so each page maps to exactly one field.
                foreach (string list in new[] { "_buttonsClassicMenu", "_buttonsExternalViewerMenu", "_buttonsPagesAndCamerasMenu", "_buttonsSandboxMenu", "_buttonsCrossSectionMenu" }) {
                    // Substring(1) drops the leading underscore, so "_buttonsSandboxMenu" gives a
                    // page object named "buttonsSandboxMenu".
                    GameObject page = Child(go, list.Substring(1));
                    var buttons = new List<GameObject>();
                    // Buttons are made in index order, so list position i holds the object named
                    // Button i. That gives eight per page and forty across the five pages, each
                    // with an Animator and an Image.
                    for (int i = 0; i < 8; i++) buttons.Add(Child(page, "Button" + i, "Animator", "Image"));
                    // Each page's list is stored in its own field as soon as that page is built,
                    // so the five lists never share buttons.
                    EngineHost.SetField(menu, list, buttons);
                }
            },
            ["AbstractView._MessagePopupPrefab"] = go => {   // the "do not show again" check box
                // The popup component sits on the copy itself, and the check box is wired only
                // when it could be added.
                Component popup = Add(go, "MessagePopupView");
                if (popup == null) return;
                // The container is what the popup's field points at, and the toggle lives one
                // level below it, named "Toggle".
                GameObject box = Child(go, "_checkBoxContainer");
                Child(box, "Toggle", "Toggle");
                // The field receives the container's GameObject, not the Toggle, so showing or
                // hiding the container takes its toggle with it.
                EngineHost.SetField(popup, "_checkBoxContainer", box);
            },
            ["ViewGlobal._ProfilePagePrefab"] = go => {   // the interface language list on the page's language drop-down
                // The profile page's component goes on the copy's root; the language list and its
                // changer share one child object made below.
                Component page = Add(go, "ProfilePageViewGlobal");
                if (page == null) return;
                // One child holds both the GenericListView and the LanguesChangerView, so both
                // components are on the same object.
                GameObject languages = Child(go, "_genericListView");
                Component list = Add(languages, "GenericListView");
                EngineHost.SetField(page, "_genericListView", list);
                // The page's _genericListView and the changer's _list point at the same
                // GenericListView instance, so the page and the changer work on one list.
                EngineHost.SetField(Add(languages, "LanguesChangerView"), "_list", list);
            },
            ["ViewPreview._SequencesSelectionPrefab"] = go => {   // the project's language list, which the page fills with the project's languages
                // The sequences page component goes on the copy's root; without it, neither the
                // language child nor the changer is made.
                Component page = Add(go, "SequencesSelectionViewPreview");
                if (page == null) return;
                GameObject languages = Child(go, "_languePlayer");
                Component changer = Add(languages, "LanguesChangerView");
                // _autoInit is set to false on this changer only; the profile page's changer keeps
                // whatever value its component starts with.
                EngineHost.SetField(changer, "_autoInit", false);
                // Here the changer's list is a GenericListView of its own, added to the same
                // "_languePlayer" object as the changer.
                EngineHost.SetField(changer, "_list", Add(languages, "GenericListView"));
                // The page's _languePlayer field holds the changer component, not its GameObject.
                EngineHost.SetField(page, "_languePlayer", changer);
            },
            ["ViewExternalViewer._HeaderMenuExternalViewerPrefab"] = go => {   // the tools toggle shows its button and its panel (InitPanelToolMenu moves [1])
                // The header menu component is added first; the tools toggle is wired only when it
                // exists.
                Component menu = Add(go, "HeaderMenuExternalViewer");
                if (menu == null) return;
                // The tools child carries CustomToggle and SwapGameObject, the two components the
                // toggle needs from its own object.
                GameObject tools = Child(go, "_toolsCustomToggle", "CustomToggle", "SwapGameObject");
                // The show/hide list holds ToolsButtons at index 0 and ToolsPanel at index 1. The
                // entry's note says InitPanelToolMenu moves element [1], so the panel has to stay
                // second.
                EngineHost.SetField(tools.GetComponent("CustomToggle"), "_gameObjectToShowHideList", new List<GameObject> { Child(tools, "ToolsButtons"), Child(tools, "ToolsPanel") });
                // The menu's field receives the CustomToggle component, while the list above holds
                // GameObjects.
                EngineHost.SetField(menu, "_toolsCustomToggle", tools.GetComponent("CustomToggle"));
            },
            ["ViewExternalViewer._toolsMenuExternalViewerPrefab"] = go => {   // each tool's panel is its body, hidden in the menu's content until a tab shows it
                // The tools menu component is added to the copy; its content child and the five
                // bodies are made only when it exists.
                Component menu = Add(go, "ToolsMenuViewExternalViewer");
                if (menu == null) return;
                // All five tool bodies are made under this content object, which the menu also
                // holds in _toolsMenuContentGO.
                GameObject content = Child(go, "_toolsMenuContentGO");
                EngineHost.SetField(menu, "_toolsMenuContentGO", content);
                // Each tuple gives a body field, a panel field and the panel's component type.
                // "_explodeBoyGO" is used as it stands, since it is the name SetField looks up.
                foreach (var (body, panel, type) in new[] {
                    ("_annotationBodyGO", "_annotationToolPanelViewExternalViewer", "AnnotationToolPanelViewExternalViewer"),
                    ("_measureBodyGO", "_measureToolPanelViewExternalViewer", "MeasureToolPanelViewExternalViewer"),
                    ("_cuttingBodyGO", "_crossSectionPanel", "CrossSectionPanel"),
                    ("_explodeBoyGO", "_explodedToolPanelViewExternalViewer", "ExplodedToolPanelViewExternalViewer"),
                    ("_moveComponentBodyGO", "_moveComponentToolPanelViewExternalViewer", "MoveComponentToolPanelViewExternalViewer") }) {
                    // The body object carries its panel component, so one object fills both the
                    // body field and the panel field.
                    GameObject b = Child(content, body, type);
                    // Each body starts hidden; the entry's note says a tab shows it.
                    b.SetActive(false);
                    EngineHost.SetField(menu, body, b);
                    // GetComponent(type) gives back the component that Child just added, so the
                    // panel field points at the body's own component.
                    EngineHost.SetField(menu, panel, b.GetComponent(type));
                }
            },
            ["FooterControlsViewExternalViewer._cameraTransformGizmoPrefab"] = go => {   // the axis gizmo its camera renders into the corner image
                // The axes object is a child of the gizmo camera prefab's copy, so it is present
                // in every copy the footer instantiates.
                Child(go, "Axes", "GizmoOrthonormalCoordinateSystemExternalViewer");
            },
            ["CrossSectionPanel._crossSectionGizmoPrefab"] = go => {   // the plane's gizmo: its pivot turned so that local down is the cut's normal, the handles
                // When the gizmo component cannot be added, none of the pivot, handles or points
                // are made.
                Component gizmo = Add(go, "CrossSectionGizmo");    // (layer 15, triggers: the cut's overlap test leaves them) in a scaled child on the kept side, points A-B and the fixed point along local up
                if (gizmo == null) return;
                // The hierarchy is copy, then pivot "Gizmo", then "Handles". The points hang on
                // the pivot, while the plane and handles hang on the scaled child.
                GameObject pivot = Child(go, "Gizmo");
                GameObject scaled = Child(pivot, "Handles");
                // Each handle is a child of the scaled object with a MeshRenderer and a
                // BoxCollider, placed at its local position.
                GameObject Handle(string name, Vector3 at, Vector3 size) {
                    GameObject h = Child(scaled, name, "MeshRenderer", "BoxCollider");
                    // Layer 15 and isTrigger are set on every handle, as the overlap test in the
                    // note requires.
                    h.layer = 15;
                    h.transform.localPosition = at;
                    ((BoxCollider)h.GetComponent("BoxCollider")).size = size;
                    ((BoxCollider)h.GetComponent("BoxCollider")).isTrigger = true;
                    ((Renderer)h.GetComponent("MeshRenderer")).sharedMaterial = (Material)EngineHost.BlankAsset(typeof(Material), "YellowGizmo");   // the cut's collider update knows the gizmo by it
                    // The handle is returned so each call can hand its object straight to the
                    // matching gizmo field.
                    return h;
                }
                // A point is a bare child of the pivot, placed at the given local position. It is
                // not scaled with the handles.
                GameObject Point(string name, Vector3 at) { GameObject p = Child(pivot, name); p.transform.localPosition = at; return p; }
                EngineHost.SetField(gizmo, "_gizmoTransform", pivot.transform);
                // _gizmoParentTransform is the scaled "Handles" child, while _gizmoTransform is
                // the pivot above it.
                EngineHost.SetField(gizmo, "_gizmoParentTransform", scaled.transform);
                // The background plane is a MeshRenderer child of the scaled object, and the field
                // stores its Transform.
                EngineHost.SetField(gizmo, "_semiTransparentBackgroundPlane", Child(scaled, "Plane", "MeshRenderer").transform);
                // The arrow's box centre is at y 1.5 and its size is 1.5 on y, so it spans y 0.75
                // to 2.25 above the pivot, 0.3 thick.
                EngineHost.SetField(gizmo, "_arrowGameObject", Handle("Arrow", new Vector3(0, 1.5f, 0), new Vector3(0.3f, 1.5f, 0.3f)));
                EngineHost.SetField(gizmo, "_arcXGameObject", Handle("ArcX", new Vector3(1.5f, 0.3f, 0), new Vector3(0.3f, 0.3f, 0.3f)));
                // ArcX sits 1.5 out along x and ArcY 1.5 out along z, both raised 0.3 on y, each a
                // 0.3 cube.
                EngineHost.SetField(gizmo, "_arcYGameObject", Handle("ArcY", new Vector3(0, 0.3f, 1.5f), new Vector3(0.3f, 0.3f, 0.3f)));
                // FixPoint is at local (0, 1, 0), one unit up from the pivot, so the direction
                // from the pivot to it is local up.
                EngineHost.SetField(gizmo, "_fixPointToGetNormal", Point("FixPoint", Vector3.up).transform);
                EngineHost.SetField(gizmo, "_pointA", Point("PointA", Vector3.zero));
                // PointA is at the pivot and PointB one unit above it, so A to B runs along local
                // up with length 1.
                EngineHost.SetField(gizmo, "_pointB", Point("PointB", Vector3.up));
            },
            ["ViewEditor._OptionsPopupViewPrefab:OptionsPopupView"] = OptionsWithoutViewerPicker,
            ["ViewPreview._OptionsPopupViewPrefab:OptionsPopupView"] = OptionsWithoutViewerPicker,
            ["MetadataPopupViewEditor._metadataPropertyPrefab"] = go => {   // a row: the stripe shown on every other row, its title and value
                // A row's children are made in order Stripe, Title, Value, so the stripe is child
                // 0, the title child 1 and the value child 2.
                Child(go, "Stripe", "Image");
                Child(go, "Title", "TextMeshProUGUI", "LayoutElement");
                // Title and Value each carry a TextMeshProUGUI and a LayoutElement.
                Child(go, "Value", "TextMeshProUGUI", "LayoutElement");
            },
            ["CarrouselViewGenerate._carrouselProductButton"] = go => {
                // The description text is made first and the logo second, so they are children 0
                // and 1 of the product button's copy.
                Child(go, "ProductDescriptionText", "TextMeshProUGUI");
                Child(go, "ProductLogo", "RawImage");
            },
        };

        // Objects that a component reads through its own children, wherever the component is.
        static readonly Dictionary<string, Action<GameObject>> s_componentTweaks = new Dictionary<string, Action<GameObject>> {
            ["TooltipView"] = go => {   // Awake: transform.GetChild(0).GetComponent<VerticalLayoutGroup>()
                // If child 0 already has a VerticalLayoutGroup, nothing is added, so applying the
                // entry again adds no second layout.
                if (go.transform.childCount > 0 && go.transform.GetChild(0).GetComponent<UnityEngine.UI.VerticalLayoutGroup>() != null) return;
                // A new layout child is moved to sibling index 0. For a tooltip whose child 0 was
                // a text object, the layout becomes child 0 and the text moves to 1.
                Child(go, "Layout", "VerticalLayoutGroup").transform.SetSiblingIndex(0);
            },
            // the animation panel shows the tab of the group's type
            ["TranslationAnimationTabViewEditor"] = go => go.SetActive(false),
            ["RotationAnimationTabViewEditor"] = go => {   // the multi-pivot toggle sits in its own row (UpdateUI shows or hides the toggle's parent)
                // The tab starts hidden, like the other animation tabs in this table.
                go.SetActive(false);
                Component tab = go.GetComponent("RotationAnimationTabViewEditor");
                // The is pattern rejects a C# null, and Unity's != null also treats a destroyed
                // object as unset. An existing, live toggle is kept as it is.
                if (EngineHost.GetField(tab, "RotationMultiLocalPivotToggle") is Component set && set != null) return;
                // The toggle is a child of "MultiLocalPivotRow", not of the tab. Its parent is
                // that row, which can be shown or hidden without hiding the whole tab.
                EngineHost.SetField(tab, "RotationMultiLocalPivotToggle", Add(Child(Child(go, "MultiLocalPivotRow"), "RotationMultiLocalPivotToggle"), "Toggle"));
            },
            ["AlphaAnimationTabViewEditor"] = go => go.SetActive(false),
            ["BlinkAnimationTabViewEditor"] = go => go.SetActive(false),
            ["AnnotationAnimationTabViewEditor"] = go => go.SetActive(false),
            ["ExplodedViewAnimationViewEditor"] = go => go.SetActive(false),
            ["CrossSectionAnimationViewEditor"] = go => go.SetActive(false),
            ["RulerAnimationTabViewEditor"] = go => go.SetActive(false),
            ["DescriptionPanelViewEditor"] = go => {   // the step's title field above its description field (Tab moves down to it)
                // The panel component is read from the object the tweak was called for; both
                // fields are filled only when no title field is set yet.
                Component panel = go.GetComponent("DescriptionPanelViewEditor");
                if (EngineHost.GetField(panel, "TitleStepInputField") is Component set && set != null) return;
                // The title field is made first and stays at its new object's local position.
                GameObject title = Child(go, "TitleStepInputField", "TMP_InputField");
                GameObject description = Child(go, "DescriptionStepInputField", "TMP_InputField");
                // The description sits 60 units below the title. With the title at local (0, 0,
                // 0), it lands at (0, -60, 0).
                description.transform.localPosition = title.transform.localPosition + Vector3.down * 60;
                EngineHost.SetField(panel, "TitleStepInputField", title.GetComponent("TMP_InputField"));
                // Both fields receive the TMP_InputField components, looked up by type name on the
                // objects just made.
                EngineHost.SetField(panel, "DescriptionStepInputField", description.GetComponent("TMP_InputField"));
            },
            ["LineRenderer"] = go => {   // the lines' material
                var line = go.GetComponent<LineRenderer>();
                // An existing material is kept, and only a LineRenderer with none gets the blank
                // "Line" material.
                if (line.sharedMaterial == null) line.sharedMaterial = (Material)EngineHost.BlankAsset(typeof(Material), "Line");
            },
            ["CrossSectionPanel"] = go => go.SetActive(false),   // shown by its tools menu tab (OnEnable starts the cut)
            ["InstantBarViewExternalViewer"] = go => {   // the row of the pages starts with the add button (the code counts the pages' places from 1)
                // The bar's row and add button are made only when _parentContainerInstantElement
                // holds no live object.
                Component bar = go.GetComponent("InstantBarViewExternalViewer");
                if (EngineHost.GetField(bar, "_parentContainerInstantElement") is GameObject set && set != null) return;
                // The row is a direct child of the bar and lays out its children horizontally.
                GameObject row = Child(go, "_parentContainerInstantElement", "HorizontalLayoutGroup");
                EngineHost.SetField(bar, "_parentContainerInstantElement", row);
                // The add button's parent is the first child made in the row, so it holds index 0.
                // Pages placed after it therefore count their places from 1.
                EngineHost.SetField(bar, "_addNewInstantButtonGameObjectParent", Child(row, "_addNewInstantButtonGameObjectParent"));
            },
            ["ExplodedToolPanelViewExternalViewer"] = go => SliderRange(go, "ExplodedToolPanelViewExternalViewer", "_explodedViewSlider", 1, 3),   // the factor: from 1 (its reset value, the parts in place) outwards
            ["PopupSelectionPanel"] = go => {   // the mask button's label is a child of the button
                // The panel component comes from the object the tweak is called for.
                Component panel = go.GetComponent("PopupSelectionPanel");
                // An existing, live mask button is kept, so the label is never duplicated.
                if (EngineHost.GetField(panel, "MaskObjectButton") is GameObject set && set != null) return;
                GameObject button = Child(go, "MaskObjectButton");
                // The label's LanguageText sits on a child of the button, not on the button
                // itself.
                Child(button, "Label", "LanguageText");
                EngineHost.SetField(panel, "MaskObjectButton", button);
            },
            ["UIPageManagementPanelExternalViewer"] = go => go.SetActive(false),   // shown by the settings menu's Start (UpdateSubPanelSettingGlobal)
            ["CameraAndManipulationControlsView"] = go => {   // the camera speeds (defaults 1, 1 and 3)
                // All three speed sliders share the range 0.1 to 10, which contains the defaults
                // 1, 1 and 3 named in the entry's note.
                foreach (string speed in new[] { "_translationSpeedSlider", "_rotationSpeedSlider", "_zoomSpeedSlider" }) SliderRange(go, "CameraAndManipulationControlsView", speed, 0.1f, 10);
            },
            ["UICamerasPanelExternalViewer"] = go => SliderRange(go, "UICamerasPanelExternalViewer", "_sliderFov", 1, 179),   // a camera's field of view in degrees
            ["ToggleColorChanger"] = go => {   // its "on" colour (Awake removes the component when it has none)
                // The colour is read through reflection, so the cast unboxes the stored Color.
                Component changer = go.GetComponent("ToggleColorChanger");
                // An alpha of 0 counts as no colour set, as in a default Color (0, 0, 0, 0). The
                // replacement is opaque, since Color's three-argument constructor sets alpha to 1,
                // so Awake keeps the component.
                if (((Color)EngineHost.GetField(changer, "_isOnColor")).a == 0) EngineHost.SetField(changer, "_isOnColor", new Color(0.28f, 0.59f, 0.8f));
            },
            ["ColorPickerEnvironment"] = go => {   // the colour images with their outlines; the palette image a colour is picked from, 256 wide
                // The picker component is read from the tweaked object by its type name.
                Component picker = go.GetComponent("ColorPickerEnvironment");
                // A picker whose palette is already a live object is left untouched, so its
                // gradients and palette are never made twice.
                if (EngineHost.GetField(picker, "_colorPalette") is GameObject set && set != null) return;
                foreach (string image in new[] { "_mainGradientImage", "_secondaryGradientImage" })
                    EngineHost.SetField(picker, image, Child(go, image, "Image", "CustomOutline").GetComponent("Image"));
                GameObject palette = Child(go, "_colorPalette", "Image");
                // The palette rectangle is 256 by 256, the same size as the texture Palette()
                // draws, so each texel maps to one unit of the rectangle.
                palette.GetComponent<RectTransform>().sizeDelta = new Vector2(256, 256);
                ((UnityEngine.UI.Image)palette.GetComponent("Image")).sprite = Palette();
                // _colorPalette holds the GameObject, and that is what the guard above tests on a
                // later call.
                EngineHost.SetField(picker, "_colorPalette", palette);
            },
            ["UIColorPanel"] = go => {   // the RGB tab, a child with its input fields; the palette image a colour is picked from;
                // The guard tests RVBTab, so a panel whose RGB tab is set skips the preset buttons
                // and palette as well.
                Component panel = go.GetComponent("UIColorPanel");   // the preset tab's buttons Color1 to Color8 (found by name), their colours in their images
                if (EngineHost.GetField(panel, "RVBTab") is GameObject set && set != null) return;
                // The preset buttons are children of "PresetTab", where the entry's note says they
                // are found by name.
                GameObject presets = Child(go, "PresetTab");
                Color[] colours = { Color.white, Color.black, Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta };
                // The name uses i + 1, so i = 0 makes Color1 in white and i = 7 makes Color8 in
                // magenta. The colour goes on each button's Image.
                for (int i = 0; i < colours.Length; i++) ((UnityEngine.UI.Image)Child(presets, "Color" + (i + 1), "Image", "Button").GetComponent("Image")).color = colours[i];
                EngineHost.SetField(panel, "PresetTab", presets);
                GameObject rvb = Child(go, "RVBTab");
                // The UIRVBTab's own references are filled by EngineHost.FillUnsetReferences. Its
                // numeric input fields are the ones listed under UIRVBTab in s_numericInputs.
                EngineHost.FillUnsetReferences(Add(rvb, "UIRVBTab"));
                EngineHost.SetField(panel, "RVBTab", rvb);
                // The palette image is a child named "textu" with an Image, and it reuses the
                // cached palette sprite.
                GameObject palette = Child(go, "textu", "Image");
                ((UnityEngine.UI.Image)palette.GetComponent("Image")).sprite = Palette();
                // PresetTab, RVBTab and textu each receive their GameObject, not a component.
                EngineHost.SetField(panel, "textu", palette);
            },
        };

        // Input fields that the code reads with float.Parse / int.Parse: in the scene they start at "0".
        static readonly Dictionary<string, string[]> s_numericInputs = new Dictionary<string, string[]> {
            ["CrossSectionPanel"] = new[] { "_inputFieldOrientationX", "_inputFieldOrientationY", "_inputFieldOrientation2X", "_inputFieldOrientation2Y", "_InputFieldMoveSection", "_InputFieldMoveSection2" },
            ["FooterControlsViewExternalViewer"] = new[] { "_inputFieldOrientationX", "_inputFieldOrientationY", "_inputFieldOrientation2X", "_inputFieldOrientation2Y" },
            ["MoveComponentToolPanelViewExternalViewer"] = new[] { "_rotationX", "_rotationY", "_rotationZ", "_translationX", "_translationY", "_translationZ" },
            ["UIRVBTab"] = new[] { "BleuInputField", "LuminositeInputField", "RGBAlphaInputField", "RougeInputField", "SaturationInputField", "TSLAlphaInputField", "TeinteInputField", "VertInputField" },
        };

        // The editor's and the preview's options: the viewer's background colour picker kept hidden (it sets the external viewer's camera).
        static void OptionsWithoutViewerPicker(GameObject go) {
            // Shared by the editor's and the preview's options popups, whose s_tweaks keys carry
            // the ":OptionsPopupView" suffix.
            Component options = Add(go, "OptionsPopupView");
            if (options == null) return;
            // The picker is a child named after the field it fills, carrying
            // ColorPickerEnvironment. Its own s_componentTweaks entry builds its images.
            GameObject picker = Child(go, "_colorPickerEnvironment", "ColorPickerEnvironment");
            // The picker object starts inactive, so it stays hidden in both popups.
            picker.SetActive(false);
            // The field receives the ColorPickerEnvironment component, not its GameObject.
            EngineHost.SetField(options, "_colorPickerEnvironment", picker.GetComponent("ColorPickerEnvironment"));
        }

        // A serialized slider with the range of the values its component sets and reads (a new Slider's is 0..1).
        static void SliderRange(GameObject go, string type, string field, float min, float max) {
            // The component is looked up by type name on the object the tweak was called for.
            Component c = go.GetComponent(type);
            // With as, a field that holds no Slider reads as null, just as an empty one does.
            var slider = EngineHost.GetField(c, field) as UnityEngine.UI.Slider;
            // A missing slider is made on a child named after the field and stored, and the range
            // is then set on it.
            if (slider == null) EngineHost.SetField(c, field, slider = (UnityEngine.UI.Slider)Add(Child(go, field), "Slider"));
            slider.minValue = min;
            // For the exploded factor the range becomes 1 to 3, for the field of view 1 to 179,
            // and for the camera speeds 0.1 to 10.
            slider.maxValue = max;
        }

        // The colour palette's art: 256 x 256 pixels, the hue across, the saturation upwards, full brightness.
        static Sprite Palette() {
            // The sprite is built once and cached in s_palette, so every picker and colour panel
            // shares one texture and one sprite.
            if (s_palette != null) return s_palette;
            // An RGBA32 texture without mipmaps, 256 pixels square, the same size as the palette
            // image's rectangle.
            var texture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++) texture.SetPixel(x, y, Color.HSVToRGB(x / 256f, y / 255f, 1f));
            // SetPixel only changes the CPU copy, and Apply uploads the pixels to the GPU so the
            // sprite shows them.
            texture.Apply();
            // The sprite covers the whole texture with its pivot at the centre, and the assignment
            // both caches and returns it.
            return s_palette = Sprite.Create(texture, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f));
        }
        /// <summary>
        /// Null until Palette() first runs, and then the same sprite for the rest of the run.
        /// </summary>
        static Sprite s_palette;

        /// <summary>
        /// Makes a named child with a RectTransform and then adds each listed component by type
        /// name, in the order given.
        /// </summary>
        static GameObject Child(GameObject parent, string name, params string[] types) {
            // The RectTransform is given at creation, so every child made here is a UI object from
            // the start.
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays is false, so the child sits at local position zero under its
            // parent; the title field of the description panel relies on this.
            go.transform.SetParent(parent.transform, false);
            // Types are added one by one through Add, so a type that Add cannot make does not stop
            // the rest.
            foreach (string t in types) Add(go, t);
            // The child is returned whole, so callers can set fields on it, move it or read a
            // component from it.
            return go;
        }
    }
}
