/*
 * Implements the controller base without real input. Buttons always report false and the axis
 * stays zero, so the inherited Update never fires a delegate, and both hands always count as
 * instantiated. The serialized hand objects serve as both controllers and models, and the headset
 * reports as Emulated.
 */
using UnityEngine;

public class EmulatorController : AbstractVRController {

	#region Input
	[SerializeField] private GameObject _leftHand;
	[SerializeField] private GameObject _rightHand;
	#endregion

	public override Vector2 GetAxis(ControllerHand hand)
	{
		return Vector2.zero;
	}

	public override bool GetControllerButtonState(ButtonTypes buttonType, ButtonPressTypes pressType, ControllerHand hand)
    {
		return false;
	}

    public override bool IsControllerLeftHandInstantiate()
    {
		return true;
    }

    public override bool IsControllerRightHandInstantiate()
    {
		return true;
	}

    public override GameObject GetControllerLeftHand()
    {
		return _leftHand;
    }

    public override GameObject GetControllerRightHand()
    {
		return _rightHand;
    }

    public override GameObject GetControllerModelLeftHand()
    {
		return _leftHand;
    }

    public override GameObject GetControllerModelRightHand()
    {
		return _rightHand;
	}

    public override HeadsetType GetCurrentHeadsetType()
    {
		return HeadsetType.Emulated;
	}
}
