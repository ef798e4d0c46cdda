/*
 * Highlights a renderer: it appends outline mask and fill materials and tints the object's own
 * material instances, including emission, with the manager's highlight color. Stopping the
 * highlight restores the saved base colors and trims the appended materials. Start skips objects
 * named "Edge"; otherwise Init spreads the component to children and, for renderers outside the UI
 * layer, subscribes to CommonCallbacks so color changes and global on/off requests reach
 * ChangeColor and ForceChangeState. Per-mesh smoothed normals are computed once per mesh, recorded
 * in a static set, and written into UV channel 3. They can also be baked into serialized lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomQuickOutline : MonoBehaviour
{

	/// <summary>
	/// Setting OutlineMode, OutlineColor or OutlineWidth also sets needsUpdate.
	/// </summary>
	public Mode OutlineMode
	{
		get { return outlineMode; }
		set { outlineMode = value; needsUpdate = true; }
	}

	public Color OutlineColor
	{
		get { return outlineColor; }
		set { outlineColor = value; needsUpdate = true; }
	}

	public float OutlineWidth
	{
		get { return outlineWidth; }
		set { outlineWidth = value; needsUpdate = true; }
	}

	[Header("Optional")]
	private bool precomputeOutline;

	/// <summary>
	/// bakeKeys and bakeValues form parallel lists: bakeValues[i] holds the smoothed normals for
	/// mesh bakeKeys[i]. OnValidate clears both whenever their counts differ.
	/// </summary>
	[SerializeField] [HideInInspector] private List<Mesh> bakeKeys = new List<Mesh>();
	[SerializeField] [HideInInspector] private List<ListVector3> bakeValues = new List<ListVector3>(); 
	
	private Renderer renderer;
	private Material outlineMaskMaterial;
	private Material outlineFillMaterial;

	private Mode outlineMode = Mode.SilhouetteOnly;
	private Color outlineColor = Color.clear;
	private float outlineWidth = 2f;
	
	/// <summary>
	/// Index-aligned with _allMaterials and captured in Init before any tint, so StopHighlight can
	/// restore each material's original color.
	/// </summary>
	private List<Color> _baseColors = new List<Color>();
	/// <summary>
	/// The material count before the mask and fill are appended. StopHighlight removes every
	/// material beyond this count.
	/// </summary>
	private int _baseNumberOfMaterials = 0;

	/// <summary>
	/// Static across all instances, so a mesh shared by many objects is smoothed and has its
	/// submeshes combined only once per session.
	/// </summary>
	static HashSet<Mesh> registeredMeshes = new HashSet<Mesh>();

	private bool needsUpdate;

	private Material[] _allMaterials;

	private bool _isActive = false;

	void Start()
	{
		if (gameObject.name == "Edge")
		{
			Destroy(this);
			return;
		}
        
		Init();
	}

	private void Init()
	{
		SetHighlightColorOnChildren();

		// Layer 5 is Unity's built-in UI layer. Such objects, and objects without a Renderer,
		// still propagate to their children above but subscribe to nothing.
		if (gameObject.layer == 5 || !GetComponent<Renderer>() )
			return;
		
		CommonCallbacks.SubscribeHighlightColorChange(ChangeColor);
		CommonCallbacks.SubscribePlayerPrefAndUIReset(ChangeColor);
		// _allMaterials is still null here, so SwitchColorState returns early; this call only
		// loads outlineColor for the tint applied below.
		ChangeColor();

		
		renderer = GetComponent<Renderer>();
		// Renderer.materials hands back per-renderer instances, so the tinting below does not
		// alter materials shared with other objects.
		_allMaterials = renderer.materials;

		for (int i = 0; i < _allMaterials.Length; i++)
		{
			_baseColors.Add(_allMaterials[i].color);
		}
		_baseNumberOfMaterials = renderer.materials.Length;
		outlineMaskMaterial = Instantiate(Resources.Load<Material>(@"Materials/OutlineMask"));
		outlineFillMaterial = Instantiate(Resources.Load<Material>(@"Materials/OutlineFill"));

		outlineMaskMaterial.name = "OutlineMask";
		outlineFillMaterial.name = "OutlineFill";

		LoadSmoothNormals();

		needsUpdate = true;

		var materials = renderer.sharedMaterials.ToList();

		materials.Add(outlineMaskMaterial);
		materials.Add(outlineFillMaterial);

		// The mask and fill come after the object's own materials. CombineSubmeshes gives them a
		// submesh that covers every triangle to draw.
		renderer.materials = materials.ToArray();

		_isActive = true;
		// Applies the tint now that _allMaterials and _baseColors are filled.
		SwitchColorState();

		CommonCallbacks.SubscribeHighlightForceChangeState(ForceChangeState);
    }

	void SetHighlightColorOnChildren()
	{
		if (transform.childCount > 0)
		{
			foreach (Transform child in transform)
			{
				if (child.name == "Edge")
				{
					// break ends the loop, so children that follow the first "Edge" child are not
					// processed.
					break;
				}

				if (!child.GetComponent<CustomQuickOutline>())
				{
					// A newly added component runs its own Start and Init. An existing one is
					// reactivated and subscribes ForceChangeState again.
					child.gameObject.AddComponent<CustomQuickOutline>();
				}
				else
				{
					child.GetComponent<CustomQuickOutline>().ActiveHighlight(true);
                }
			}
		}
	}

	void StopHighlightColorOnChildren()
	{
		if (transform.childCount > 0)
		{
			foreach (Transform child in transform)
			{
				if (child.GetComponent<CustomQuickOutline>())
				{
					child.GetComponent<CustomQuickOutline>().StopHighlight(true);
				}
			}
		}
	}

	/// <summary>
	/// Re-appends the mask and fill, reapplies the tint and recurses into children. Passing false,
	/// as ForceChangeState does, leaves the ForceChangeState subscription as it is.
	/// </summary>
	public void ActiveHighlight(bool subscribeCallback = true)
	{

		if (subscribeCallback)
		{
			CommonCallbacks.SubscribeHighlightForceChangeState(ForceChangeState);
		}

		_isActive = true;

		if (renderer != null)
		{
			var materials = renderer.sharedMaterials.ToList();

			materials.Add(outlineMaskMaterial);
			materials.Add(outlineFillMaterial);

			renderer.materials = materials.ToArray();
		}

		CommonCallbacks.SubscribeHighlightColorChange(ChangeColor, false);
		CommonCallbacks.SubscribeHighlightColorChange(ChangeColor);
		SwitchColorState();

		SetHighlightColorOnChildren();
	}

	/// <summary>
	/// Restores the base colors first, then trims the material array back to _baseNumberOfMaterials
	/// and recurses into children. Example: two base materials plus mask and fill give four; the
	/// loop removes index 3, then index 2.
	/// </summary>
	public void StopHighlight(bool unSubscribeCallback = true)
	{
		if(unSubscribeCallback)
		{
			CommonCallbacks.SubscribeHighlightForceChangeState(ForceChangeState, false);
        }
		
		_isActive = false;
        SwitchColorState();

		if (renderer != null)
		{
			var materials = renderer.sharedMaterials.ToList();

			for (int i = (materials.Count-1); i >= _baseNumberOfMaterials; i--)
			{
				materials.RemoveAt(i);
			}

			renderer.materials = materials.ToArray();
		}

		StopHighlightColorOnChildren();
	}

	void OnValidate()
	{
		needsUpdate = true;

		// && binds tighter than ||, so the lists are cleared when precompute is off and data
		// exists, or when the two lists are misaligned.
		if (!precomputeOutline && bakeKeys.Count != 0 || bakeKeys.Count != bakeValues.Count)
		{
			bakeKeys.Clear();
			bakeValues.Clear();
		}

		if (precomputeOutline && bakeKeys.Count == 0)
		{
			Bake();
		}
	}

	void OnDestroy()
	{
		CommonCallbacks.SubscribeHighlightForceChangeState(ForceChangeState, false);
		CommonCallbacks.SubscribeHighlightColorChange(ChangeColor, false);
		CommonCallbacks.SubscribePlayerPrefAndUIReset(ChangeColor, false);
	}

	/// <summary>
	/// Does nothing until Init has captured the materials. When active, it sets the fill's
	/// _OutlineColor and gives each material the outline color with emission at 2^-2 = 0.25 of it.
	/// Example: (1, 0.5, 0, 1) gives emission (0.25, 0.125, 0, 0.25).
	/// </summary>
	public void SwitchColorState()
	{
		if(_allMaterials == null)
		{
			return;
		}

		if (_isActive)
		{
			outlineFillMaterial.SetColor("_OutlineColor", outlineColor);

			for (int i = 0; i < _allMaterials.Length; i++)
			{
				_allMaterials[i].color = outlineColor;
				_allMaterials[i].EnableKeyword("_EMISSION");
				_allMaterials[i].SetColor("_EmissionColor", outlineColor * Mathf.Pow(2, -2));
			}
		}
		else
		{

			// Restores color from _baseColors and turns off the emission keyword; the emission
			// color value set while active stays on the material.
			for (int i = 0; i < _allMaterials.Length; i++)
			{
				_allMaterials[i].color = _baseColors[i];
				_allMaterials[i].DisableKeyword("_EMISSION");
			}
		}
	}

	void ChangeColor()
	{
		ColorUtility.TryParseHtmlString(My3DplayerManager.Instance.HightlightColorWithAlpha, out outlineColor);
		SwitchColorState();
	}

	/// <summary>
	/// Passes false so that global on/off requests neither add nor remove the ForceChangeState
	/// subscription itself.
	/// </summary>
	void ForceChangeState(bool active)
	{
		if (active)
		{
			ActiveHighlight(false);
		}
		else
		{
			StopHighlight(false);
		}
	}

	/// <summary>
	/// Collects each distinct shared mesh on this object and its children once, and stores its
	/// smoothed normals in the serialized bake lists.
	/// </summary>
	void Bake()
	{
		var meshes = new HashSet<Mesh>();

		foreach (var meshFilter in GetComponentsInChildren<MeshFilter>())
		{
			if (meshes.Add(meshFilter.sharedMesh))
			{
				var smoothNormals = SmoothNormals(meshFilter.sharedMesh);

				bakeKeys.Add(meshFilter.sharedMesh);
				bakeValues.Add(new ListVector3() { data = smoothNormals });
			}
		}
	}

	/// <summary>
	/// For each mesh not yet in registeredMeshes, uses the baked normals when the mesh is a bake
	/// key and otherwise computes them, then writes them into UV channel 3. Skinned meshes get a
	/// zero-filled uv4 (the same channel) instead of smoothed normals. Both kinds get
	/// CombineSubmeshes when a renderer is found.
	/// </summary>
	void LoadSmoothNormals()
	{
		foreach (var meshFilter in GetComponentsInChildren<MeshFilter>())
		{
			if (registeredMeshes.Add(meshFilter.sharedMesh))
			{
				var index = bakeKeys.IndexOf(meshFilter.sharedMesh);
				var smoothNormals = (index >= 0) ? bakeValues[index].data : SmoothNormals(meshFilter.sharedMesh);
				
				meshFilter.sharedMesh.SetUVs(3, smoothNormals);
				
				Renderer renderer = meshFilter.GetComponent<Renderer>();

				if (renderer != null)
				{
					CombineSubmeshes(meshFilter.sharedMesh, renderer.sharedMaterials);
				}
			}
		}

		foreach (var skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			if (registeredMeshes.Add(skinnedMeshRenderer.sharedMesh))
			{
				skinnedMeshRenderer.sharedMesh.uv4 = new Vector2[skinnedMeshRenderer.sharedMesh.vertexCount];
				CombineSubmeshes(skinnedMeshRenderer.sharedMesh, skinnedMeshRenderer.sharedMaterials);
			}
		}
	}

	/// <summary>
	/// Groups vertices whose positions are exactly equal, sums their normals, normalizes the sum
	/// and writes it back to every member. Example: normals (1,0,0) and (0,1,0) at one point both
	/// become about (0.707, 0.707, 0). Vertices alone at their position keep their own normal.
	/// </summary>
	List<Vector3> SmoothNormals(Mesh mesh)
	{
		var groups = mesh.vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index)).GroupBy(pair => pair.Key);
		var smoothNormals = new List<Vector3>(mesh.normals);

		foreach (var group in groups)
		{
			if (group.Count() == 1)
			{
				continue;
			}

			var smoothNormal = Vector3.zero;

			foreach (var pair in group)
			{
				if (pair.Value >= 0 && pair.Value <= smoothNormals.Count && smoothNormals.Count != 0)
                {
					smoothNormal += smoothNormals[pair.Value];
                }
				
			}

			smoothNormal.Normalize();

			foreach (var pair in group)
			{
				if (pair.Value >= 0 && pair.Value <= smoothNormals.Count && smoothNormals.Count != 0)
				{
					smoothNormals[pair.Value] = smoothNormal;
				}
			}
		}

		return smoothNormals;
	}

	/// <summary>
	/// Appends one submesh holding all of the mesh's triangles. Unity draws materials beyond the
	/// submesh count with the last submesh, so the appended mask and fill then cover the whole
	/// mesh. Example: 2 submeshes with 2 materials become 3 submeshes, and the third holds both
	/// triangle sets. The method skips meshes with one submesh, meshes with more submeshes than
	/// materials, and meshes whose last submesh is not triangles.
	/// </summary>
	void CombineSubmeshes(Mesh mesh, Material[] materials)
	{
		if (mesh.subMeshCount == 1)
		{
			return;
		}

		if (mesh.subMeshCount > materials.Length)
		{
			return;
		}

		if (mesh.GetTopology(mesh.subMeshCount - 1) != MeshTopology.Triangles)
		{
			return;
		}

		mesh.subMeshCount++;
		mesh.SetTriangles(mesh.triangles, mesh.subMeshCount - 1);
	}

	/// <summary>
	/// Wraps the list so that a list of lists can be serialized, since Unity does not serialize
	/// nested lists directly.
	/// </summary>
	[System.Serializable]
	private class ListVector3
	{
		public List<Vector3> data;
	}

	public enum Mode
	{
		OutlineAll,
		OutlineVisible,
		OutlineHidden,
		OutlineAndSilhouette,
		SilhouetteOnly
	}
}
