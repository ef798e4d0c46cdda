/*
 * Defines the shared base for VR controller components. Subclasses supply the raw hardware
 * queries: button state and thumbstick axis for each physical side, the hand and model objects,
 * and the headset type. The base turns these into primary and secondary hand roles and into
 * per-frame events. Each frame Update polls every button and press kind for both hands through the
 * abstract GetControllerButtonState, then invokes whichever public delegate fields match. The only
 * shared state is _primaryHand, and every primary or secondary lookup is derived from it. Changing
 * it through PrimaryHand or ChangePrimaryHand therefore swaps which physical controller feeds
 * which delegates from the next lookup on.
 */
using System;
using UnityEngine;

public abstract class AbstractVRController : MonoBehaviour
{
	#region Input
	#region Enums
	/// <summary>
	/// The order of these members sets the order in which Update checks buttons, because it walks
	/// them with Enum.GetValues.
	/// </summary>
	public enum ButtonTypes
	{
		ButtonA,
		ButtonB,
		StartMenu,
		IndexTrigger,
		MediusTrigger,
		Thumbstick
	};

	/// <summary>
	/// The three kinds are checked independently, so a button can fire both its PressDown and its
	/// Press delegates in one frame if the subclass reports both as true.
	/// </summary>
	public enum ButtonPressTypes
	{
		Press,
		PressDown,
		PressUp
	}

	/// <summary>
	/// Right is the zero value, so _primaryHand starts as Right until something assigns it.
	/// </summary>
	public enum ControllerHand
	{
		Right,
		Left
	};

	/// <summary>
	/// A logical role that is mapped to a physical side through _primaryHand.
	/// </summary>
	public enum HandType
	{
		PrimaryHand,
		SecondaryHand
	};
	#endregion
	
	#region Variables

    /// <summary>
    /// Private and not marked SerializeField, so Unity does not save it with the scene or expose it
    /// in the Inspector.
    /// </summary>
    private ControllerHand _primaryHand;

	#endregion
	#endregion
	#region GETTER/SETTER
	/// <summary>
	/// A plain setter with no validation or notification; the new side is used by the next lookup
	/// or Update pass.
	/// </summary>
	public ControllerHand PrimaryHand
	{
		get => _primaryHand;
		set => _primaryHand = value;
	}

	[SerializeField] protected GameObject _base;
	/// <summary>
	/// Virtual so that a subclass can point FixedBase at another object, while Base always returns
	/// the serialized _base.
	/// </summary>
	public virtual GameObject FixedBase => _base;
	public GameObject Base => _base;

	[SerializeField] private GameObject _head;
	public GameObject Head => _head;

	[SerializeField] private SpriteRenderer _fadeSpriteRenderer;
	public SpriteRenderer FadeSpriteRenderer => _fadeSpriteRenderer;
	#endregion
	#region Input
	
	/// <summary>
	/// There is one public delegate per button, hand role and press kind, 36 in all. Callers
	/// subscribe with +=, and Update invokes a field only when GetControllerButtonState reports
	/// that combination as true. Fields left null are skipped.
	/// </summary>
	public VrControllerDelegate m_buttonAPrimaryControllerOnPressUp;
	public VrControllerDelegate m_buttonBPrimaryControllerOnPressUp;
	public VrControllerDelegate m_startMenuPrimaryControllerOnPressUp;
	public VrControllerDelegate m_indexTriggerPrimaryControllerOnPressUp;
	public VrControllerDelegate m_mediusTriggerPrimaryControllerOnPressUp;
	public VrControllerDelegate m_thumbstickPrimaryControllerOnPressUp;
	public VrControllerDelegate m_buttonAPrimaryControllerOnPressDown;
	public VrControllerDelegate m_buttonBPrimaryControllerOnPressDown;
	public VrControllerDelegate m_startMenuPrimaryControllerOnPressDown;
	public VrControllerDelegate m_indexTriggerPrimaryControllerOnPressDown;
	public VrControllerDelegate m_mediusTriggerPrimaryControllerOnPressDown;
	public VrControllerDelegate m_thumbstickPrimaryControllerOnPressDown;
	public VrControllerDelegate m_buttonAPrimaryControllerOnPress;
	public VrControllerDelegate m_buttonBPrimaryControllerOnPress;
	public VrControllerDelegate m_startMenuPrimaryControllerOnPress;
	public VrControllerDelegate m_indexTriggerPrimaryControllerOnPress;
	public VrControllerDelegate m_mediusTriggerPrimaryControllerOnPress;
	public VrControllerDelegate m_thumbstickPrimaryControllerOnPress;
	
	/// <summary>
	/// Mirrors the primary set; which physical controller feeds these fields follows from
	/// _primaryHand.
	/// </summary>
	public VrControllerDelegate m_buttonASecondaryControllerOnPressUp;
	public VrControllerDelegate m_buttonBSecondaryControllerOnPressUp;
	public VrControllerDelegate m_startMenuSecondaryControllerOnPressUp;
	public VrControllerDelegate m_indexTriggerSecondaryControllerOnPressUp;
	public VrControllerDelegate m_mediusTriggerSecondaryControllerOnPressUp;
	public VrControllerDelegate m_thumbstickSecondaryControllerOnPressUp;
	public VrControllerDelegate m_buttonASecondaryControllerOnPressDown;
	public VrControllerDelegate m_buttonBSecondaryControllerOnPressDown;
	public VrControllerDelegate m_startMenuSecondaryControllerOnPressDown;
	public VrControllerDelegate m_indexTriggerSecondaryControllerOnPressDown;
	public VrControllerDelegate m_mediusTriggerSecondaryControllerOnPressDown;
	public VrControllerDelegate m_thumbstickSecondaryControllerOnPressDown;
	public VrControllerDelegate m_buttonASecondaryControllerOnPress;
	public VrControllerDelegate m_buttonBSecondaryControllerOnPress;
	public VrControllerDelegate m_startMenuSecondaryControllerOnPress;
	public VrControllerDelegate m_indexTriggerSecondaryControllerOnPress;
	public VrControllerDelegate m_mediusTriggerSecondaryControllerOnPress;
	public VrControllerDelegate m_thumbstickSecondaryControllerOnPress;

	/// <summary>
	/// An empty hook for subclasses; nothing in this class calls it.
	/// </summary>
	public virtual void Init()
	{
	}

	/// <summary>
	/// Polls 6 buttons times 3 press kinds for each hand, which is 36 queries per frame. For
	/// example, with _primaryHand set to Left and the left A button released this frame, the
	/// PressUp check for PrimaryHand resolves to the left side and invokes
	/// m_buttonAPrimaryControllerOnPressUp. A subclass that overrides Update must call
	/// base.Update(), or no delegate fires.
	/// </summary>
	protected virtual void Update()
	{
		foreach (ButtonTypes buttonType in Enum.GetValues(typeof(ButtonTypes)))
		{
			foreach (ButtonPressTypes pressType in Enum.GetValues(typeof(ButtonPressTypes)))
			{
				// Primary is checked before secondary for each combination, so primary handlers
				// run first for a given button and press kind.
				if (GetControllerButtonState(buttonType, pressType, HandType.PrimaryHand))
				{
					switch (buttonType)
					{
						case ButtonTypes.ButtonA:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_buttonAPrimaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_buttonAPrimaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_buttonAPrimaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.ButtonB:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_buttonBPrimaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_buttonBPrimaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_buttonBPrimaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.StartMenu:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_startMenuPrimaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_startMenuPrimaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_startMenuPrimaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.IndexTrigger:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_indexTriggerPrimaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_indexTriggerPrimaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_indexTriggerPrimaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.MediusTrigger:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_mediusTriggerPrimaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_mediusTriggerPrimaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_mediusTriggerPrimaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.Thumbstick:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_thumbstickPrimaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_thumbstickPrimaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_thumbstickPrimaryControllerOnPressUp);
									break;
							}
							break;
					}
				}

				// This is not an else branch, so both hands can fire for the same combination in
				// the same frame.
				if (GetControllerButtonState(buttonType, pressType, HandType.SecondaryHand))
				{
					switch (buttonType)
					{
						case ButtonTypes.ButtonA:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_buttonASecondaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_buttonASecondaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_buttonASecondaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.ButtonB:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_buttonBSecondaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_buttonBSecondaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_buttonBSecondaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.StartMenu:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_startMenuSecondaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_startMenuSecondaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_startMenuSecondaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.IndexTrigger:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_indexTriggerSecondaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_indexTriggerSecondaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_indexTriggerSecondaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.MediusTrigger:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_mediusTriggerSecondaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_mediusTriggerSecondaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_mediusTriggerSecondaryControllerOnPressUp);
									break;
							}
							break;
						case ButtonTypes.Thumbstick:
							switch (pressType)
							{
								case ButtonPressTypes.Press:
									CallDelegateNonNull(m_thumbstickSecondaryControllerOnPress);
									break;
								case ButtonPressTypes.PressDown:
									CallDelegateNonNull(m_thumbstickSecondaryControllerOnPressDown);
									break;
								case ButtonPressTypes.PressUp:
									CallDelegateNonNull(m_thumbstickSecondaryControllerOnPressUp);
									break;
							}
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// The null-conditional call skips fields with no subscribers. An exception thrown by a handler
	/// propagates out of Update and skips the remaining checks for that frame.
	/// </summary>
	private void CallDelegateNonNull(VrControllerDelegate delegateToCall)
	{
		delegateToCall?.Invoke();
	}
	#region Type of headset
	/// <summary>
	/// Each concrete controller reports which headset it drives.
	/// </summary>
	public abstract HeadsetType GetCurrentHeadsetType();
	#region ControllerResearch

	/// <summary>
	/// Any value other than Left, including the default Right, resolves to the right controller.
	/// </summary>
	public GameObject GetPrimaryHand()
	{
		return _primaryHand == ControllerHand.Left
												 ? GetControllerLeftHand()
												 : GetControllerRightHand();
	}

	/// <summary>
	/// Always returns the side opposite to GetPrimaryHand.
	/// </summary>
	public GameObject GetSecondaryHand()
	{
		return (_primaryHand == ControllerHand.Left
													   ? GetControllerRightHand()
													   : GetControllerLeftHand());
	}

	/// <summary>
	/// Returns null only for a value outside the two declared members, such as an int cast to
	/// ControllerHand.
	/// </summary>
	public virtual GameObject GetControllerByHand(ControllerHand hand)
	{
		switch (hand)
		{
			case ControllerHand.Right:
				return GetControllerRightHand();
			case ControllerHand.Left:
				return GetControllerLeftHand();
		}

		return null;
	}

	public virtual GameObject GetControllerByHandType(HandType hand)
	{
		switch (hand)
		{
			case HandType.PrimaryHand:
				return GetPrimaryHand();
			case HandType.SecondaryHand:
				return GetSecondaryHand();
		}

		return null;
	}

	/// <summary>
	/// Uses the same side rule as GetPrimaryHand, but returns model objects instead of controller
	/// objects.
	/// </summary>
	public GameObject GetPrimaryHandModel()
    {
		return _primaryHand == ControllerHand.Left
												 ? GetControllerModelLeftHand()
												 : GetControllerModelRightHand();
	}

	public GameObject GetSecondaryHandModel()
	{
		return (_primaryHand == ControllerHand.Left
													   ? GetControllerModelRightHand()
													   : GetControllerModelLeftHand());
	}

	public virtual GameObject GetControllerModelByHand(ControllerHand hand)
	{
		switch (hand)
		{
			case ControllerHand.Right:
				return GetControllerModelRightHand();
			case ControllerHand.Left:
				return GetControllerModelLeftHand();
		}

		return null;
	}

	public virtual GameObject GetControllerModelByHandType(HandType hand)
	{
		switch (hand)
		{
			case HandType.PrimaryHand:
				return GetPrimaryHandModel();
			case HandType.SecondaryHand:
				return GetSecondaryHandModel();
		}

		return null;
	}

	/// <summary>
	/// Runs a case-sensitive substring test on the object name. "controller_right" gives Right,
	/// while "RightController", or any name without lowercase "right", gives Left. A null argument
	/// throws NullReferenceException.
	/// </summary>
	public virtual ControllerHand GetControllerModelHand(GameObject controllerModel)
    {
		return controllerModel.name.Contains("right") ? ControllerHand.Right : ControllerHand.Left;
    }

	/// <summary>
	/// Subclasses report whether each side's controller object exists; this class never calls these
	/// itself.
	/// </summary>
	public abstract bool IsControllerLeftHandInstantiate();
	public abstract bool IsControllerRightHandInstantiate();

	public abstract GameObject GetControllerLeftHand();

	public abstract GameObject GetControllerRightHand();

	public abstract GameObject GetControllerModelLeftHand();

	public abstract GameObject GetControllerModelRightHand();
	#endregion

	/// <summary>
	/// By default this queries a primary-hand release. HandType is translated to a physical side
	/// before the abstract overload is called; for example, SecondaryHand with _primaryHand set to
	/// Right becomes Left.
	/// </summary>
	public bool GetControllerButtonState(ButtonTypes buttonType, ButtonPressTypes pressType = ButtonPressTypes.PressUp, HandType hand = HandType.PrimaryHand)
	{
		return GetControllerButtonState(buttonType, pressType, hand == HandType.PrimaryHand ? _primaryHand : GetSecondaryControllerHand());
	}

	/// <summary>
	/// Update queries each press kind separately, so the result for one kind drives only that
	/// kind's delegate.
	/// </summary>
	public abstract bool GetControllerButtonState(ButtonTypes buttonType, ButtonPressTypes pressType, ControllerHand hand);

	/// <summary>
	/// Applies the same HandType-to-side translation as GetControllerButtonState, then reads the
	/// subclass's per-side axis.
	/// </summary>
	public Vector2 GetAxis(HandType hand = HandType.PrimaryHand)
	{
		return GetAxis(hand == HandType.PrimaryHand ? _primaryHand : GetSecondaryControllerHand());
	}

	/// <summary>
	/// Applies GetSecondaryHand's rule to ControllerHand values: a Left primary gives Right, and
	/// anything else gives Left.
	/// </summary>
	private ControllerHand GetSecondaryControllerHand()
	{
		return   _primaryHand != ControllerHand.Left ? ControllerHand.Left : ControllerHand.Right;
	}

	public abstract Vector2 GetAxis(ControllerHand hand);

	public bool IsAxisTouched(HandType hand = HandType.PrimaryHand)
	{
		return IsAxisTouched(hand == HandType.PrimaryHand ? _primaryHand : GetSecondaryControllerHand());
	}

	/// <summary>
	/// By default this reports no touch, so the HandType overload also returns false unless a
	/// subclass overrides this.
	/// </summary>
	public virtual bool IsAxisTouched(ControllerHand hand)
	{
		return false;
	}

	/// <summary>
	/// Toggles between the two sides; any value that is not Left becomes Left.
	/// </summary>
	public virtual void ChangePrimaryHand()
    {
		if(_primaryHand == ControllerHand.Left)
        {
			_primaryHand = ControllerHand.Right;
		}
        else
        {
			_primaryHand = ControllerHand.Left;
		}
	}

	/// <summary>
	/// Sets the side directly, even when it matches the current one.
	/// </summary>
	public virtual void ChangePrimaryHand(ControllerHand hand)
    {
		_primaryHand = hand;
	}

	/// <summary>
	/// By default every hand counts as detected; overrides can report a missing controller.
	/// </summary>
	public virtual bool IsControllerHandDetected(ControllerHand hand)
    {
		return true;
    }
	#endregion
	#endregion
}
