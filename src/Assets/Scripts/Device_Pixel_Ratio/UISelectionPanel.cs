/*
 * Shows the selected object's name and switches between the delete and restore buttons according
 * to its deleted state; external viewer mode hides both.
 */
using System;
using TMPro;
using UnityEngine;
using Object = System.Object;

public class UISelectionPanel : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI ObjectName;
	[SerializeField] private GameObject _deleteButton;
	[SerializeField] private GameObject _restoreButton;

	public void UpdateDeleteButton()
	{
		if (AbstractControler.IsExternalViewerMode)
		{
			_deleteButton.SetActive(false);
			_restoreButton.SetActive(false);
		}
		else
		{
			// The explicit cast throws if the selection is not an Object3DElementEditor.
			var isSet = ((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).IsNotDelete();

			_deleteButton.SetActive(isSet);
			_restoreButton.SetActive(!isSet);
		}
	}

	public void SetTitleSelection(string nameSelection)
	{
		ObjectName.text = nameSelection;
	}

	/// <summary>
	/// Passes the inverse of IsNotDelete to SetDelete. If the object then counts as deleted,
	/// everything is deselected before the tree and buttons refresh.
	/// </summary>
	public void OnClickObjectDelete()
	{
		((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).SetDelete(!((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).IsNotDelete(), false);
		ControlerEditor.Instance.ChangeSelection(Object3DElement.ObjectParam.delete);

		if (!((Object3DElementEditor)AbstractControler.AbstractInstance.SelectedObjects).IsNotDelete())
		{
			ControlerEditor.Instance.DeselectAllSelectedObjects(true);
		}

		AbstractView.AbstractInstance.SetTreeViewNodeState();

		UpdateDeleteButton();
	}
}
