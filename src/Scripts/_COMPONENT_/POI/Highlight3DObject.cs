/*
 * Tints every material of the MeshRenderer red while highlighted, and restores the colours
 * recorded in Awake when switched off.
 */
using UnityEngine;
using System.Collections.Generic;

public class Highlight3DObject : MonoBehaviour
{
	Material[] _allMaterials;
	private List<Color> _baseColors = new List<Color>();

	private void Awake()
	{
		_allMaterials = gameObject.GetComponent<MeshRenderer>().materials;
		for(int i = 0; i < _allMaterials.Length; i++)
		{
			_baseColors.Add(_allMaterials[i].color);
		}
	}

	public void ChangeHighlightColor()
	{
	}

	public void SwitchHighlightState(bool active)
	{
		if(active)
		{
			for(int i = 0; i < _allMaterials.Length; i++)
			{
				_allMaterials[i].color = Color.red;
			}
		}
		else
		{
			// _baseColors is index-aligned with _allMaterials because both are filled once in the
			// same Awake loop.
			for(int i = 0; i < _allMaterials.Length; i++)
			{
				_allMaterials[i].color = _baseColors[i];
			}
		}
	}
}
