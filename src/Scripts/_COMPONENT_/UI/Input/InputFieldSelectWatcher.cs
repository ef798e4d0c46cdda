/*
 * Tracks, through one static flag shared by all instances, whether an input field carrying this
 * component is currently selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class InputFieldSelectWatcher : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	private static bool _isSelected = false;
	public static bool IsSelected
	{
		get
		{
			return _isSelected;
		}
	}
	public void OnSelect(BaseEventData eventData)
	{
	    _isSelected = true;
	}

	public void OnDeselect(BaseEventData eventData)
	{
	    _isSelected = false;
	}


}
