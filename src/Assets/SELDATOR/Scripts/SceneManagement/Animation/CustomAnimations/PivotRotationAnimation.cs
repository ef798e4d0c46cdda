/*
 * Rotates the object it is attached to around a pivot point, which is given in the local space of
 * a pivot object, or of the object itself when none is passed. With a global reference it turns
 * about a fixed axis through that point. With a local reference InitAnimation first creates a
 * temporary child of the pivot object, and the rotation uses that child's forward axis; Kill
 * destroys that child. Each AnimateObject value is passed to RotateAround as degrees.
 */
using System;
using UnityEngine;

public class PivotRotationAnimation : CustomAbstractAnimation
{
    // GameObject support the Animation
    private GameObject _pivotGameObject;
    private Vector3 _pivotVectorLocal;
    private Vector3 _orientation;
    private static GameObject _rotationFolder;
    private GameObject _pivotPointTempGameObject;

    private ModelScene3DRotateAnimation.OrientationAxisReference _orientationAxisRef;

    private Vector3 _previousPosition;

    public void Init(float delay, float duration, GameObject pivotGameObject, Vector3 pivotVectorLocal, Vector3 Orientation, ModelScene3DRotateAnimation.OrientationAxisReference orientationAxisReference, float angle)
    {
        // Null pivot object falls back to the animated object itself.
        _pivotGameObject = pivotGameObject == null ? gameObject : pivotGameObject;
        _pivotVectorLocal = pivotVectorLocal;
        _orientation = Orientation;
        _delay = delay;
        _value = angle; //Angle rotation
        _duration = duration;
        _orientationAxisRef = orientationAxisReference;
        if (_orientationAxisRef == ModelScene3DRotateAnimation.OrientationAxisReference.GlobalRef)
        {
            // Global axes have y and z negated, e.g. (0,1,0) becomes (0,-1,0).
            _orientation = new Vector3(Orientation.x, -Orientation.y, -Orientation.z);
        }
    }

    public override void InitAnimation()
    {
        if (_orientationAxisRef != ModelScene3DRotateAnimation.OrientationAxisReference.GlobalRef)
        {
            CreateRotationPoint();
        }

        base.InitAnimation();
    }

    protected override void AnimateObject(float value, bool stop = false)
    {
        // NaN values are ignored so the transform is never corrupted.
        if (!Single.IsNaN(value)) //because of 3DWarehouse mode 90%Ui bug
        {
            switch (_orientationAxisRef)
            {
                case ModelScene3DRotateAnimation.OrientationAxisReference.GlobalRef:
                    // The pivot point is recomputed each call, so it follows the pivot object if
                    // it moves.
                    gameObject.transform.RotateAround(_pivotGameObject.transform.TransformPoint(_pivotVectorLocal), _orientation, value);
                    break;

                case ModelScene3DRotateAnimation.OrientationAxisReference.LocalRef:
                    // Axis is the temporary object's forward direction, set from
                    // Euler(_orientation) under the pivot object's rotation.
                    gameObject.transform.RotateAround(_pivotPointTempGameObject.transform.position, _pivotPointTempGameObject.transform.forward, value);
                    break;
            }
        }
    }


    public override void Kill()
    {
        if (_orientationAxisRef != ModelScene3DRotateAnimation.OrientationAxisReference.GlobalRef && _pivotPointTempGameObject != null)
        {
            Destroy(_pivotPointTempGameObject);
        }

        base.Kill();
    }

    private void CreateRotationPoint()
    {
        // Created only once per component; later InitAnimation calls reuse it.
        if (_pivotPointTempGameObject == null)
        {
            _pivotPointTempGameObject = new GameObject("RotationPoint" + gameObject.name);
            // Mirrored on x before parenting.
            _pivotPointTempGameObject.transform.localScale = new Vector3(-1, 1, 1);
            _pivotPointTempGameObject.transform.parent = _pivotGameObject.transform;
            _pivotPointTempGameObject.transform.localPosition = _pivotVectorLocal;
            _pivotPointTempGameObject.transform.localRotation = Quaternion.Euler(_orientation);
        }
    }
}
