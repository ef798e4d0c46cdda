/*
 * SetActive targets the first child of the scene-objects root, saves its children's assembly
 * transforms and explodes along all three axes. Update adds joystick x × 0.1 each frame to the
 * distance factor, clamped to 1–5; for example, 2 with x = 0.5 gives 2.05. Because && binds
 * tighter than ||, Update also runs in preview mode while the external viewer is opening.
 */
using UnityEngine;

public class ExplodedViewVRModule : ExplodedViewModule
{
    private float _factorMultiplierAxisVR = 0.1f;

    public override void SetActive(bool active)
    {
        _target = ModelScene3D.SceneObjects.transform.GetChild(0).gameObject.transform;

        ControlerPreview.Instance.SaveAssemblyTransformForGameObjectChildren(_target.gameObject);

        _axis = Vector3.one;

        base.SetActive(active);
    }

	public void Update () {
        if (AbstractControler.IsPreviewSandBoxVRMode && _isModuleActive && _target != null || (AbstractControler.Mode == UserMode.Preview && ControlerPreview.Instance.IsOpeningExternalViewer) )
        {
            Vector2 joystickValue = VRManager.Instance.GetAxis(AbstractVRController.HandType.PrimaryHand);
            if (joystickValue != Vector2.zero)
            {
                if (joystickValue.magnitude > 0.1 && Mathf.Abs(joystickValue.x) > 0.2)
                {
                    UpdateExplodedValue(Mathf.Clamp(_distanceFactor + (joystickValue.x * _factorMultiplierAxisVR), 1, 5));
                }
            }
        }
    }

    private void UpdateExplodedValue(float factorValue)
    {
        VRManager.Instance.SetFloorAndCeilingTransparent();
        ExplodeWithParameters(_target.gameObject, _axis, factorValue);
    }
}
