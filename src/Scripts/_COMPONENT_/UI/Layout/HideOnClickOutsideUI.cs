/*
 * Closes this UI when a mouse button is released outside its rectangle, and toggles it open or
 * closed from a button through animator triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Object = UnityEngine.Object;
public class HideOnClickOutsideUI : MonoBehaviour
{
	[SerializeField]
	private Animator _animator;

	[SerializeField]
	private string _triggerName = string.Empty;

    [SerializeField]
    private UnityEvent _actionOnClick;

    private void Update()
    {
		if(Input.GetMouseButtonUp(0) ||Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
		{
			// A null camera means the rectangle is tested in screen-space overlay coordinates.
			if(!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition, null))
			{
				// Only listeners added in the Inspector count here, so with no configured trigger
				// and no such listeners the object is simply deactivated.
				if((_animator!= null && _triggerName != string.Empty) || (_actionOnClick != null && _actionOnClick.GetPersistentEventCount() > 0))
				{
					if(_actionOnClick != null)
					{
                        _actionOnClick.Invoke();
					}
					if (_animator != null && _triggerName != string.Empty)
					{
						_animator.SetTrigger(_triggerName);
					}
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
		}
    }

	public void OnClickOnButtonToOpen()
	{
		// States other than Open, Close and Idle on layer 0 ignore the click.
		if(_animator!= null)
		{
			if(_animator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
			{
				_animator.SetTrigger("Close");
			}
			else if(_animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
			{
				_animator.SetTrigger("Open");
			}
			else if(_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				_animator.SetTrigger("Open");
			}
		}
	}
}
