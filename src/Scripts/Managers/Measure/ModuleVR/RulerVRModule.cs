/*
 * Adapts the ruler measuring flow to VR, where a laser pointer on the hand controller picks points
 * each frame. Update works as a small state machine driven by base-class flags. While a first or
 * second point is being chosen, a laser hit on a Default-layer object sets the edge entity and
 * shows a dotted-cross preview, and a trigger release commits the point. After the second point,
 * _isSettingRulerPoint switches to offset mode, where the ruler shift follows the laser until
 * another trigger release ends the ruler. The laser is built on demand by the LaserPointer
 * property or by StartNewRuler, and Stop destroys it.
 */
using UnityEngine;

public class RulerVRModule : RulerModule
{
    /// <summary>
    /// Stays null until InstanceLaserPointer runs. Stop destroys the object without clearing the
    /// field, but once the destruction completes, Unity's overloaded null check reports the field
    /// as null, so the next access builds a new laser.
    /// </summary>
    private LaserPointerMy3dPlayer _laserPointer;
    public LaserPointerMy3dPlayer LaserPointer
    {
        get
        {
            if (_laserPointer == null)
            {
                InstanceLaserPointer();
            }
            return _laserPointer;
        }
    }

    /// <summary>
    /// The laser is green over a Default-layer hit while points are being picked, and always green
    /// during offset mode; it is red when nothing valid is hit.
    /// </summary>
    Color _laserOn3DObjectColor = Color.green;
    Color _laserOutColor = Color.red;

    public override void StartNewRuler()
    {
        base.StartNewRuler();
        // The laser is created only if missing, so calling StartNewRuler again does not stack a
        // second laser on the controller.
        if (_laserPointer == null)
        {
            InstanceLaserPointer();
        }
    }

    public override void Stop()
    {
        base.Stop();
        if (_laserPointer != null)
        {
            // Removes the laser's whole GameObject, not just its component.
            GameObject.Destroy(_laserPointer.gameObject);
        }
    }

    protected override void Update()
    {
        // Point-picking phase: one of the two selection flags set by the base class is active.
        if (_isSelectingFirstPoint || _isSelectingSecondPoint)
        {
            // The laser is refreshed before LastHitPoint is read below, so the hit reflects this
            // frame's hand pose.
            LaserPointer.UpdateLaserPointer();

            // A hit counts only when it has a transform and its object sits on the "Default"
            // layer; anything else goes to the red-laser branch.
            if (LaserPointer.LastHitPoint.transform != null && LaserPointer.LastHitPoint.transform.gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                
                RaycastHit lastHit = LaserPointer.LastHitPoint;
                // Only when EdgeOnPositionOver returns false is the hit stored as a Point entity,
                // using the hit's normal rounded by Utils.RoundVector3.
                if (!AbstractControler.AbstractInstance.EdgeOnPositionOver(LaserPointer.transform.position, lastHit.point, lastHit.collider.gameObject, true))
                {
                    AbstractControler.AbstractInstance.SetEdgeEntityParameter(lastHit.collider.gameObject, lastHit.point, Utils.RoundVector3(lastHit.normal), EntityType.Point);
                }

                LaserPointer.SetColor(_laserOn3DObjectColor);

                // True only on the frame the primary hand's index trigger is released (PressUp),
                // so holding the trigger commits nothing.
                bool click = VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.IndexTrigger, AbstractVRController.ButtonPressTypes.PressUp, AbstractVRController.HandType.PrimaryHand);

                // While the second point is chosen, the preview line is stretched to the current
                // hit every frame, including the frame of the click.
                if (_isSelectingSecondPoint)
                {
                    SetLineRendererBetweenPoints(lastHit.point);
                }

                if (click)
                {
                    if (_isSelectingFirstPoint)
                    {                     
                        // Committing a first point destroys every earlier ruler preview and
                        // empties the list before the new point is set, so previous rulers do not
                        // stay in the scene.
                        foreach (RulerPreview r in _rulers)
                        {
                            GameObject.Destroy(r.gameObject);
                        }
                        _rulers.Clear();
                        SetFirstPointOld(lastHit);
                        DestroyCrossDotted();
                    }
                    else if (_isSelectingSecondPoint)
                    {
                        SetSecondPoint(lastHit);
                        _isSettingRulerPoint = true; // the offset step: SelectPointNumber has no case 3 (SelectPointNumberOld has)
                        DestroyCrossDotted();
                    }
                }
                else
                {
                    // Without a click, the dotted cross is redrawn at the stored edge entity's
                    // position and orientation, which the calls above may have just updated.
                    CreateTemporyDynamicCrossDotted(lastHit.collider.gameObject, GetEdgeEntityParameter().position, GetEdgeEntityParameter().orientation);
                }
            }
            else
            {
                // Nothing valid is under the laser, so it turns red and any cross preview is
                // removed.
                LaserPointer.SetColor(_laserOutColor);
                DestroyCrossDotted();
            }
        }
        else if (_isSettingRulerPoint)
        {
            // Offset phase: the laser stays green whatever it hits, and the shift follows the
            // hand.
            LaserPointer.UpdateLaserPointer();

            LaserPointer.SetColor(_laserOn3DObjectColor);

            UpdateRulerShift();

            if (VRManager.Instance.VrController.GetControllerButtonState(AbstractVRController.ButtonTypes.IndexTrigger, AbstractVRController.ButtonPressTypes.PressUp, AbstractVRController.HandType.PrimaryHand))
            {
                // A trigger release ends the ruler and hides the laser line; the laser object
                // itself is kept for the next ruler.
                EndRulerOld();
                _laserPointer.ShowHideLineRenderer(false);
            }
        }
    }

    /// <summary>
    /// Update L'emplacement du shift sur VR en fonction de la position du point laser de l'utilisateur
    /// Besoin de le projeter en fonction de l'alignement (soit en fonction du segment, soit sur la normale liée au point de base cliqué par l'utilisateur)
    /// </summary>
    protected override void UpdateRulerShift()
    {
        // Récupérer la position du Shift
        Vector3 originLaser = VRManager.Instance.VrController.GetPrimaryHand().transform.position;
        // The ray starts at the primary hand and points along its local forward axis.
        Vector3 dirLaser = VRManager.Instance.VrController.GetPrimaryHand().transform.TransformDirection(Vector3.forward);

        // The distance from the first point to the laser sets how far along the ray the target
        // lies. For example, a first point 2 units from the laser puts newShiftPoint 2 units ahead
        // of the hand.
        float distance = Vector3.Distance(_firstPointGlobalPosition, LaserPointer.transform.position);

        Vector3 newShiftPoint = originLaser + distance * dirLaser;

        // Stays zero when _rulerType matches none of the three cases, so the ruler is then given
        // no offset.
        Vector3 lastShiftPosition = Vector3.zero;

        // Récupérer la position du Shift en fonction dans quel view le shift doit être changé
        Debug.Log(_rulerType);
        if (_rulerType == RulerPreview.RulerType.BetweenPoints)
        {
            // The result picks the projection axis: the FixedBase up vector when true, and its
            // negative right vector otherwise.
            bool directionUp = Utils.IsVerticalBiggerBetweenPoints(_firstPointGlobalPosition, _secondPointGlobalPosition);

            // The target is projected onto the axis through the first point, and the shift is that
            // projected point's offset from the first point.
            Vector3 projectionPoint = GetProjectionPointOnCameraUpFromLaserPosition(_firstPointGlobalPosition, newShiftPoint, directionUp);
            GetProjectionPointOnCameraUpFromLaserPosition(_secondPointGlobalPosition, newShiftPoint, directionUp);

            lastShiftPosition = projectionPoint - _firstPointGlobalPosition;
        }
        else if (_rulerType == RulerPreview.RulerType.LineEdge)
        {
            // For a straight edge, the offset is measured along the stored normal from the
            // midpoint of the two points.
            Vector3 midPoint = (_firstPointGlobalPosition + _secondPointGlobalPosition) / 2;

            // Requires _orientationNormalLocal to hold a value; reading .Value on an empty
            // nullable throws InvalidOperationException. The same holds for CurveEdge below.
            Vector3 projectionPoint = GetProjectionPointOnOrientationFromLaserPosition(midPoint, _orientationNormalLocal.Value, newShiftPoint);
            
            lastShiftPosition = projectionPoint - midPoint;
        }
        else if (_rulerType == RulerPreview.RulerType.CurveEdge)
        {
            // For a curved edge, the second point is the anchor instead of the midpoint.
            Vector3 projectionPoint = GetProjectionPointOnOrientationFromLaserPosition(_secondPointGlobalPosition, _orientationNormalLocal.Value, newShiftPoint);
            lastShiftPosition = projectionPoint - _secondPointGlobalPosition;
        }
        SetShiftAndUpdatePositionsRuler(lastShiftPosition);
    }

    /// <summary>
    /// Permet depuis la position du laser VR de récupérer le point projeté sur l'orientation de la caméra VR (vers le haut par défaut)
    /// </summary>
    /// <param name="positionFirstPoint"></param>
    /// <param name="position"></param>
    /// <param name="upDirection"></param>
    /// <returns></returns>
    private Vector3 GetProjectionPointOnCameraUpFromLaserPosition(Vector3 positionFirstPoint, Vector3 position, bool upDirection = true)
    {
        // The segment runs from the base point to one unit of the chosen FixedBase axis beyond it.
        return Utils.ProjectPointOnSegment(position, positionFirstPoint, positionFirstPoint + (upDirection ? VRManager.Instance.FixedBase.transform.up : -VRManager.Instance.FixedBase.transform.right));
    }

    /// <summary>
    /// Permet depuis la position du laser VR de récupérer le point projeté sur l'orientation donnée
    /// </summary>
    /// <param name="positionFirstPoint"></param>
    /// <param name="orientation"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    private Vector3 GetProjectionPointOnOrientationFromLaserPosition(Vector3 positionFirstPoint, Vector3 orientation, Vector3 position)
    {
        // The segment runs from the base point to the base point plus the orientation vector, so
        // the length of that vector sets the segment length.
        return Utils.ProjectPointOnSegment(position, positionFirstPoint, positionFirstPoint + orientation);
    }

    protected override float GetSizeLineRenderer(Vector3 position)
    {
        // The line width grows with distance from the camera, so it looks about the same on
        // screen: at 2 units the width is 0.01.
        return Utils.GetDistanceFromCamera(position) / 200f;
    }

    protected override float GetSizeCrossDotted()
    {
        // The cross size follows the same rule at a coarser divisor: at 1.5 units from the camera
        // it is 0.02.
        return Utils.GetDistanceFromCamera(GetEdgeEntityParameter().position) / 75f;
    }

    #region Laser
    public void InstanceLaserPointer()
    {
        // Loads the laser prefab from Resources and parents it to the right-hand controller. The
        // as-cast gives null if the loaded asset is not a GameObject.
        _laserPointer = (Instantiate(Resources.Load("Interface/Prefabs/VR/Laser"), VRManager.Instance.VrController.GetControllerRightHand().transform) as GameObject).GetComponent<LaserPointerMy3dPlayer>();
        // The laser is set up for the primary hand as a colliding ray with its line visible, which
        // is the state Update relies on.
        _laserPointer.Init(AbstractVRController.HandType.PrimaryHand);
        _laserPointer.ChangeLaserMode(LaserPointerMode.Ray);
        _laserPointer.ChangeCollisionMode(TeleportCollisionMode.Collide);
        _laserPointer.ShowHideLineRenderer(true);
    }
    #endregion
}
