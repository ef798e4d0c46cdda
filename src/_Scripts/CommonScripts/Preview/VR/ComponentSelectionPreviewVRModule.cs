/*
 * Lets one VR controller pick up, move and turn model parts in preview sandbox VR mode. InitHand
 * must run before Update: it creates the laser and the trigger collider on the hand and sizes the
 * maximum carry distance from the model's pan limits. Update runs a small state machine. In Hand,
 * touching a part highlights it, and releasing the trigger grabs and snaps it. Pressing with
 * nothing touched switches to Laser, where the ray highlights parts and a release grabs the part
 * it hit. In ObjectManipulation, the part is parented under a container on the controller and
 * steered with the joystick until the trigger is released. _currentObject and _currentElement are
 * shared by highlighting and holding.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Module qui permet la s?lection et le d?placement d'objet dans une sc?ne 3D en VR
/// </summary>
public class ComponentSelectionPreviewVRModule : AbstractComponentSelectionModule
{
    public enum SelectionVRState
    {
        Laser,
        Hand,
        ObjectManipulation,
        None
    }

    private Color _laserManipulatingObhjectColor = Color.blue;
    private Color _laserOn3DObjectColor = Color.green;
    private Color _laserOutColor = Color.red;


    private AbstractVRController.HandType _currentHand;
    private LaserPointerMy3dPlayer _laserPointer;
    private bool _isSideTriggerPressed = false;
    private Object3DElement _currentElement;
    private GameObject _currentObject;
    private ColliderController _colliderController;

    private SelectionVRState _currentState = SelectionVRState.Hand;

    /// <summary>
    /// Joystick translation speeds in distance per second at full deflection, multiplied by the
    /// axis value and _speedTranslateFactor.
    /// </summary>
    private float _speedTranslateForward = 2000;
    private float _speedTranslateBackward = 2700;
    private float _speedTranslateFactor = 1;
    private float _rotationSpeed = 2;

    private float _distanceMinObjectFromController;
    private float _distanceMaxObjectFromController;
    /// <summary>
    /// Closest local z distance the held part's container may have in front of the controller
    /// model.
    /// </summary>
    private float _distanceTopController = 0.15f;

    /// <summary>
    /// Child of the controller model that carries the held part. Its local z is the carry distance.
    /// </summary>
    private GameObject _objectContainer;

    /// <summary>
    /// Child of the container at its local origin. Rotation pivots around it, and the laser end is
    /// drawn to it.
    /// </summary>
    private GameObject _objectCenter;
    /// <summary>
    /// Local offset, computed in TakeObject, at which a snapped part is placed inside the
    /// container.
    /// </summary>
    private Vector3 _localCenter = Vector3.zero;

    private Transform _handModelTransform;

    /// <summary>
    /// True once the part has been reset to _localCenter with identity rotation.
    /// </summary>
    private bool _isSnaped = false;


    /// <summary>
    /// Assumes _virtualSelectedObject was created as an Object3DElementPreview, as
    /// CreateVirtualSelectedObject does.
    /// </summary>
    private Object3DElementPreview _virtualSelectedObjectPreview
    {
        get
        {
            return (Object3DElementPreview)_virtualSelectedObject;
        }
    }

	#region accessors

	public SelectionVRState CurrentState
    {
        get
        {
            return _currentState;
        }
    }


	#endregion
	
	#region initialization

	/// <summary>
	/// A held part is released first so that it goes back to its own parent. Destroying the
	/// container while the part is still its child would destroy the part too.
	/// </summary>
	public void OnDestroy()
    {
        if (_currentState == SelectionVRState.ObjectManipulation)
            RemoveSelectedElementForHand();
        UnHighlightCurrentHighlightedElement();

        // -- Clean up laser (we don't want it in edit mode or when in discovery mode)
        if (_laserPointer != null)
            Destroy(_laserPointer.gameObject);

        if (_objectContainer != null)
            Destroy(_objectContainer);

        if (_objectCenter != null)
            Destroy(_objectCenter);

        _currentElement = null;
        _currentObject = null;

        UnHighlightCurrentHighlightedElement();
        RemoveColliderFromHand();
    }

    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Max distance is the full diagonal of the pan-limit box divided by ScaleVR. For example,
    /// limits of ±100, ±50 and ±100 give half sizes 100, 50 and 100, magnitude 150, doubled to 300.
    /// With ScaleVR 100 that is 3, and the speed factor clamp(3/10, 1, 4) is 1. A max distance of
    /// 60 gives a factor of 4.
    /// </summary>
    public void InitHand(AbstractVRController.HandType hand)
    {
        _currentElement = null;
        _currentObject = null;
        _currentHand = hand;


        InstantiateLaser();
        AddColliderToHand();

        ModelLimits limits = ModelPreview.Instance.Scene.GetCurrentModelLimits();

        float xSize = (limits.GetPanXmax() - limits.GetPanXmin()) / 2;
        float zSize = (limits.GetPanZmax() - limits.GetPanZmin()) / 2;
        float ySize = (limits.GetPanYmax() - limits.GetPanYmin()) / 2;
        _distanceMaxObjectFromController = (new Vector3(xSize, ySize, zSize).magnitude*2)/ VRManager.Instance.ScaleVR;

        _speedTranslateFactor = Mathf.Clamp(_distanceMaxObjectFromController / 10, 1, 4);
    }
	#endregion

	#region updates

	/// <summary>
	/// Selection works only in sandbox VR, with no ruler, exploded-view or cross-section module
	/// active, no loading screen and, for the secondary hand, its menu closed. In any other case, a
	/// held part is dropped.
	/// </summary>
	public override void Update()
    {
        if (AbstractControler.IsPreviewSandBoxVRMode
            && !ControlerPreview.Instance.IsRulerModuleActive()
            && !ControlerPreview.Instance.IsExplodedViewModuleActive()
            && !ControlerPreview.Instance.IsCrossSectionModuleActive()
            && !AbstractView.AbstractInstance.IsLoadingScreen
            && ( _currentHand != AbstractVRController.HandType.SecondaryHand ||
                (_currentHand == AbstractVRController.HandType.SecondaryHand && !ViewPreview.Instance.IsSecondaryHandMenuOpen())))
        {
            if (_currentState == SelectionVRState.ObjectManipulation)
            {
                // Releasing the trigger drops the part and returns to Hand. _currentObject is then
                // null, so the steering below is skipped that frame.
                if (VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.MediusTrigger, AbstractVRController.ButtonPressTypes.PressUp, _currentHand))
                {
                    RemoveSelectedElementForHand();
                }
                if (_currentObject!=null)
                {
                    UpdateSelectedObjectWithControll();
                    // The laser is drawn from the controller to the held part's pivot only while
                    // the part is snapped and has been pushed beyond the minimum distance.
                    if(_isSnaped)
                    {
                        if(_objectContainer.transform.localPosition.z > _distanceMinObjectFromController)
                        {
                            _laserPointer.UpdateLaserEndpositionOnly(_objectCenter.transform.position);
                            _laserPointer.SetColor(_laserManipulatingObhjectColor);
                            _laserPointer.ShowHideLineRenderer(true);
                        }
                        else
                        {
                            _laserPointer.ShowHideLineRenderer(false);
                        }
                    }
                }

                // Cleared so that the next trigger press in Hand state arms the laser again.
                _isSideTriggerPressed = false;
            }
            else
            {
                if (_currentState == SelectionVRState.Laser)
                {
                    // Press reports the trigger while it is held and PressUp reports its release.
                    // The laser line is switched on only once per hold.
                    bool triggerDown = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.MediusTrigger, AbstractVRController.ButtonPressTypes.Press, _currentHand);
                    bool sideTriggerUp = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.MediusTrigger, AbstractVRController.ButtonPressTypes.PressUp, _currentHand);

                    if (triggerDown)
                    {
                        if(!_isSideTriggerPressed)
                        {
                            //Active laser
                            _laserPointer.ShowHideLineRenderer(true);
                            _isSideTriggerPressed = true;
                        }
                    }

                    if (_isSideTriggerPressed)
                    {
                        _laserPointer.UpdateLaserPointer();

                        // Only hits on the Default layer count as model parts: they turn the ray
                        // green and highlight the hit part. Any other hit, or no hit, turns the
                        // ray red and clears the highlight.
                        if (_laserPointer.LastHitPoint.transform != null)
                        {
                            if (_laserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("Default"))
                            {
                                RaycastHit hit = _laserPointer.LastHitPoint;
                                _laserPointer.SetColor(_laserOn3DObjectColor);
                                HighlightObject(hit.collider.gameObject);
                            }
                            else
                            {
                                HighlightObject(null);
                                _laserPointer.SetColor(_laserOutColor);
                            }
                        }
                        else
                        {
                            HighlightObject(null);
                            _laserPointer.SetColor(_laserOutColor);
                        }
                    }

                    if (sideTriggerUp)
                    {
                        _isSideTriggerPressed = false;
                        //Deactive laser
                        _laserPointer.ShowHideLineRenderer(false);

                        UnHighlightCurrentHighlightedElement();

                        // On release, the last Default-layer hit is grabbed without snapping, so
                        // it stays where it is in the world.
                        if (_laserPointer.LastHitPoint.transform != null)
                        {
                            if (_laserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("Default"))
                            {
                                RaycastHit hit = _laserPointer.LastHitPoint;
                                HighlightObject(null);
                                OnClickOnObject(hit.collider.gameObject);
                            }
                        }
                    }
                }
                else if(_currentState == SelectionVRState.Hand)
                {
                    bool triggerDown = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.MediusTrigger, AbstractVRController.ButtonPressTypes.Press, _currentHand);
                    bool triggerUp = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.MediusTrigger, AbstractVRController.ButtonPressTypes.PressUp, _currentHand);
                    // The trigger switches to Laser only when the hand is touching nothing. When a
                    // part is touched (set by the collision callback), the release grabs it with
                    // snapping.
                    if (triggerDown && _currentObject == null)
                    {
                        if (!_isSideTriggerPressed)
                        {
                            //Active laser
                            _laserPointer.ShowHideLineRenderer(true);
                            _isSideTriggerPressed = true;
                            _currentState = SelectionVRState.Laser;
                        }
                    }

                    if (_currentObject!=null)
                    {
                        if (triggerUp)
                        {
                            _isSideTriggerPressed = false;
                            OnClickOnObject(_currentObject, true);
                        }
                    }
                }
            }
        }
        else
        {
            if(_currentObject!=null)
            {
                RemoveSelectedElementForHand();
            }
            _isSideTriggerPressed = false;
        }

	}

    /// <summary>
    /// A null object drops whatever is held. Otherwise the object is taken into the hand.
    /// </summary>
    private void OnClickOnObject(GameObject gameObjectSelected, bool snap = false)
    {
        if (AbstractControler.IsPreviewSandBoxVRMode)
        {
            if (gameObjectSelected != null)
            {
                AddGameobjectAsSelectedElementForHand(gameObjectSelected, snap);
            }
            else
            {
                RemoveSelectedElementForHand();
            }
        }
    }

	#endregion
	/// <summary>
	/// Highlighting the same object again does nothing. A different object first clears the
	/// previous highlight. _currentObject is set even when no Object3DElement matches it.
	/// </summary>
	private void HighlightObject(GameObject newObjectToHighlight)
    {
        if (newObjectToHighlight != null)
        {
            if (_currentObject != newObjectToHighlight)
            {
                UnHighlightCurrentHighlightedElement();

                _currentObject = newObjectToHighlight;

                _currentElement = AbstractControler.AbstractInstance.GetObject3DElementForGameObject(_currentObject);
                if (_currentElement != null)
                {
                    _currentElement.SetHighlighted(true, true);
                }
            }
        }
        else
        {
            UnHighlightCurrentHighlightedElement();
        }
    }

    private void UnHighlightCurrentHighlightedElement()
    {
        //Unh current 
        if (_currentElement != null)
        {
            _currentElement.SetHighlighted(false, true);
        }

        _currentElement = null;
        _currentObject = null;
    }

    /// <summary>
    /// A different object first drops the held one, then looks up its element. If the lookup fails,
    /// the method returns before taking anything, and the state stays unchanged.
    /// </summary>
    private void AddGameobjectAsSelectedElementForHand(GameObject gameObjectSelected, bool snap = false)
    {
        if (_currentObject == null || (_currentObject!=null && _currentObject != gameObjectSelected))
        {
            RemoveSelectedElementForHand();

            _currentElement = AbstractControler.AbstractInstance.GetObject3DElementForGameObject(gameObjectSelected);

            if (_currentElement == null)
            {
                // erreur pas d'object3D pour le gameobject
                return;
            }

            _currentElement.SetSelected(true, true);

            _currentElement.SetSelected(false, true);


            _currentObject = gameObjectSelected;
        }

        TakeObject(gameObjectSelected, snap);
        _currentState = SelectionVRState.ObjectManipulation;
    }

    /// <summary>
    /// Releases the part only when an element is known. The container is moved back to the
    /// controller origin so that the next grab starts there.
    /// </summary>
    private void RemoveSelectedElementForHand()
    {
        if (_currentElement != null)
        {
            _currentElement.SetSelected(false, true);
            ReleaseObject();
        }
        _currentObject = null;
        _currentElement = null;

        if (_objectContainer != null)
        {
            _objectContainer.transform.localPosition = Vector3.zero;
            _objectContainer.transform.localRotation = Quaternion.identity;
        }

        _currentState = SelectionVRState.Hand;
    }

    /// <summary>
    /// The container and pivot are created once and reused, attached to this hand's controller
    /// model. The part must have a MeshCollider with a shared mesh, whose bounds set _localCenter.
    /// </summary>
    private void TakeObject(GameObject gameObjectSelected, bool snap = false)
    {
        if(gameObjectSelected != null)
        {
            _currentObject = gameObjectSelected;
            if(_objectContainer == null)
            {
                _objectContainer = new GameObject("ObjectSelectedContainer");
                _handModelTransform = VRManager.Instance.VrController.GetControllerModelByHandType(_currentHand).transform;
            }

            _objectContainer.transform.SetParent(_handModelTransform, false);

        	if (_objectCenter == null)
        	{
        		_objectCenter = new GameObject("ObjectSelectedCenter");
        	}

            _objectCenter.transform.SetParent(_objectContainer.transform, false);

            Bounds objectSelectedLocalBoudns = gameObjectSelected.GetComponent<MeshCollider>().sharedMesh.bounds;

            Vector3 objectSelectedCenter = objectSelectedLocalBoudns.center;

            // Bounds are turned into container units by dividing by ScaleVR, with y negated.
            objectSelectedCenter = new Vector3(objectSelectedCenter.x / VRManager.Instance.ScaleVR, -objectSelectedCenter.y / VRManager.Instance.ScaleVR, objectSelectedCenter.z / VRManager.Instance.ScaleVR);
            

            float objectSelectedDepth = objectSelectedLocalBoudns.size.z / (2 * VRManager.Instance.ScaleVR);

            // Z is moved so that the value is never negative. For example, with ScaleVR 100, a
            // center z of 20 and a size z of 100 give 0.2 and a depth of 0.5. Since 0.2 − 0.5 < 0,
            // z becomes 0.5 + 0.2 = 0.7. A center of 80 with a size of 40 gives 0.8 − 0.2 = 0.6.
            if((objectSelectedCenter.z - objectSelectedDepth)<0)
            {
                objectSelectedCenter = new Vector3(objectSelectedCenter.x, objectSelectedCenter.y, (objectSelectedDepth) + Mathf.Abs(objectSelectedCenter.z));
            }
            else
            {
                objectSelectedCenter = new Vector3(objectSelectedCenter.x, objectSelectedCenter.y, (objectSelectedCenter.z - objectSelectedDepth));
            }

            _distanceMinObjectFromController = _distanceTopController;

            _localCenter = objectSelectedCenter;

            _objectContainer.transform.localPosition = new Vector3(0, 0, _distanceMinObjectFromController);
            // Reparenting keeps the world pose, so an unsnapped part stays where it was when
            // grabbed.
            gameObjectSelected.transform.SetParent(_objectContainer.transform, true);

            if (snap)
                Snap();

            _isSnaped = snap;
        }
    }

    /// <summary>
    /// When not snapping to the controller, the container is first moved along its forward axis to
    /// the part's projected distance, clamped to the allowed range. This keeps the snap from
    /// pulling the part back to the hand.
    /// </summary>
    private void Snap(bool toController = true)
    {
        if(!toController)
        {
            Vector3 localPosSlanted = Utils.ProjectPointOnLineWithDirection(_objectContainer.transform.position, _objectContainer.transform.forward, _currentObject.transform.position);
            float distSlanted = _objectContainer.transform.InverseTransformPoint(localPosSlanted).z;
            _objectContainer.transform.localPosition = new Vector3(0, 0, Mathf.Clamp(distSlanted, _distanceMinObjectFromController, _distanceMaxObjectFromController));
        }

        _currentObject.transform.localRotation = Quaternion.identity;
        _currentObject.transform.localPosition = _localCenter;
        _isSnaped = true;

    }

    private void UpdateSelectedObjectWithControll()
    {
        // Input below a magnitude of 0.1 is ignored, and each axis must also exceed 0.2 on its
        // own. The first deliberate move snaps an unsnapped part.
        Vector2 axisValue = VRManager.Instance.GetAxis(_currentHand);

        if (axisValue != Vector2.zero && axisValue.magnitude > 0.1)
        {
            if(Mathf.Abs(axisValue.y) > 0.2)
            {

                if (!_isSnaped)
                    Snap(false);

                // For example, y = 0.5 with factor 1 gives 2000 × 0.5 = 1000 forward, and y = −0.5
                // gives 2700 × −0.5 = −1350. The result is scaled by deltaTime and then clamped
                // between the min and max distances.
                float speed = (axisValue.y > 0 ? _speedTranslateForward : _speedTranslateBackward) * axisValue.y * _speedTranslateFactor;
                _objectContainer.transform.Translate(speed * Vector3.forward * Time.deltaTime, Space.Self);
                Vector3 localPosition = _objectContainer.transform.localPosition;

                _objectContainer.transform.localPosition = new Vector3(0, 0, Mathf.Clamp(localPosition.z, _distanceMinObjectFromController, _distanceMaxObjectFromController));

            }

            if (Mathf.Abs(axisValue.x) > 0.2)
            {
                if (!_isSnaped)
                    Snap(false);


                // Turns the part around the pivot about the controller's forward axis by −x × 2
                // degrees each frame. This step does not use deltaTime.
                _currentObject.transform.RotateAround(_objectCenter.transform.position, _objectContainer.transform.forward, -axisValue.x * _rotationSpeed);
            }
        }
    }

    /// <summary>
    /// Returns the part to its element's parent, or to the scene-objects root when the element has
    /// none. The world pose is kept, so the part stays where it was dropped.
    /// </summary>
    private void ReleaseObject()
    {
        if (_currentObject != null)
        {
            Transform firstParentTransform = _currentElement.GetParentTransform();

            if(firstParentTransform == null)
            {
                firstParentTransform = ModelScene3D.SceneObjects.transform;
            }

            _currentObject.transform.SetParent(firstParentTransform);

            _laserPointer.ShowHideLineRenderer(false);
        }
    }
	#region methods

	/// <summary>
	/// The laser prefab is instantiated under this hand's controller, starts hidden and raycasts
	/// with collisions. If the controller is missing, only a warning is logged.
	/// </summary>
	private void InstantiateLaser()
    {
        GameObject controller = VRManager.Instance.VrController.GetControllerByHandType(_currentHand);

        if(controller!=null)
        {
            Transform transformController = controller.transform;

            _laserPointer = ((GameObject)Instantiate(Resources.Load("Interface/Prefabs/VR/Laser"), transformController)).GetComponent<LaserPointerMy3dPlayer>();
            _laserPointer.Init(_currentHand);
            _laserPointer.ChangeLaserMode(LaserPointerMode.Ray);
            _laserPointer.ChangeCollisionMode(TeleportCollisionMode.Collide);
            _laserPointer.ShowHideLineRenderer(false);

        }else
        {
            Debug.LogWarning("Can't get hand " + _currentHand.ToString());
        }
    }

    /// <summary>
    /// A kinematic, gravity-free rigidbody and a convex trigger mesh collider let Unity raise
    /// trigger events between the hand and model parts. Those events arrive through the collision
    /// callbacks below.
    /// </summary>
    private void AddColliderToHand()
    {
        GameObject hand = VRManager.Instance.VrController.GetControllerModelByHandType(_currentHand);

        Rigidbody rb = hand.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = true;

        MeshCollider collider = hand.AddComponent<MeshCollider>();
        collider.convex = true;
        collider.isTrigger = true;

        _colliderController = hand.AddComponent<ColliderController>();
        _colliderController.SetCallbackOnEnterAndExit(OnStartCollideWithController, OnStopCollideWithController);
    }

    /// <summary>
    /// Removes the three components that AddColliderToHand added to the hand.
    /// </summary>
    private void RemoveColliderFromHand()
    {
        if(_colliderController != null)
        {
            if (_colliderController.GetComponent<Rigidbody>() != null)
            {
                Destroy(_colliderController.GetComponent<Rigidbody>());
            }

            if (_colliderController.GetComponent<MeshCollider>() != null)
            {
                Destroy(_colliderController.GetComponent<MeshCollider>());
            }

            Destroy(_colliderController);
        }
    }

    /// <summary>
    /// Touching changes the highlight only in Hand state, so it does not interfere with the laser
    /// or a held part.
    /// </summary>
    private void OnStartCollideWithController(GameObject collidingObject)
    {
        if(_currentState == SelectionVRState.Hand)
        {
            HighlightObject(collidingObject);
        }
    }

    private void OnStopCollideWithController(GameObject collidingObject)
    {
        if (_currentState == SelectionVRState.Hand)
        {
            UnHighlightCurrentHighlightedElement();
        }
    }

	public override void CreateVirtualSelectedObject()
	{
		// The group is masked only if every element is masked. The center is the mean position:
		// for example, two parts at (0,0,0) and (2,0,0) give (1,0,0).
		_virtualSelectedObject = new Object3DElementPreview(_selectionList);

        base.CreateVirtualSelectedObject();

        bool wasMasked = true;
        foreach (Object3DElementPreview element in _selectionList)
        {
            wasMasked &= element.IsMasked();
            
            m_selectionCenter += element.GetGameObject().transform.position;
        }

        m_selectionCenter /= _selectionList.Count;

        _virtualSelectedObjectPreview.SetMasked(wasMasked, false);
        
	}

    /// <summary>
    /// The mouse handlers and AddObjectsSelection do nothing here. Selection comes from controller
    /// input in Update.
    /// </summary>
    protected override void OnLeftClickOnObject(GameObject gameObject)
	{
	}

	protected override void OnLeftDownClickOnObject(GameObject gameObject)
	{
    }

	protected override void OnRightClickOnObject(GameObject gameObject)
	{
    }

	public override void AddObjectsSelection(List<GameObject> _listGameObject)
	{
	}

	#endregion

}
