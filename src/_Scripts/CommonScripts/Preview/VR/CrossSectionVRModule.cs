/*
 * In sandbox VR, while the module is active, the primary-hand joystick's x axis moves the
 * cross-section slider by x × 0.01 each frame, clamped to 0–1. For example, slider 0.5 with x =
 * 0.6 gives 0.506. When the stick returns to zero after moving, the cross section is recomputed
 * once with UpdateCrossSection(true).
 */
using UnityEngine;

public class CrossSectionVRModule : CrossSectionModule {

    private bool _isMovingJoystick = false;

    private float _factorMultiplierAxisVR = 0.01f;

	public void Update()
    {
        if (AbstractControler.IsPreviewSandBoxVRMode)
        {
            if(_isModuleActive)
            {
                Vector2 joystickValue =  VRManager.Instance.GetAxis(AbstractVRController.HandType.PrimaryHand);
                if (joystickValue != Vector2.zero)
                {
                    if (joystickValue.magnitude > 0.1 && Mathf.Abs(joystickValue.x) > 0.2)
                    {
                        _isMovingJoystick = true;
                        ChangeCrossSectionSliderValue(Mathf.Clamp(_sliderPosition + (joystickValue.x * _factorMultiplierAxisVR), 0f, 1f), false);
                    }
                }
                else if(_isMovingJoystick)
                {
                    _isMovingJoystick = false;
                    UpdateCrossSection(true);
                }
            }
        }
    }
}
