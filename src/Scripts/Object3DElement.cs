using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// A node of an assembly tree that wraps one GameObject, with links to its parent and children, a
/// multi-selection list and the visibility and highlight state.
/// </summary>
public class Object3DElement
{


	/// <summary>
	/// Both flash colours share the same RGB and differ only in alpha (0.75 and 0.25); they are the
	/// two ends passed to FlashingOn.
	/// </summary>
	static protected Color m_flashColor1 = new Color(0f, 0.68f, 0.94f, 0.75f);
	static protected Color m_flashColor2 = new Color(0f, 0.68f, 0.94f, 0.25f);

	/// <summary>
	/// Elements params for UI
	/// </summary>
	public enum ObjectParam
	{
		visibility = 0,
		highlight = 1,
		highlightColor = 2,
		delete = 3,
		color = 4,
		material = 5,
		light = 6,
		masked = 7
	}

	//Represent the object in the three viewport
	protected GameObject m_ref3DObject = null;

	//Represent the node of a subAssembly
	protected Object3DElement m_parent = null;

	//All the childs of this object
	protected List<Object3DElement> m_childs = null;
	
	//If the object is selected. To don't change if you are selected param
	protected bool m_isSelected = false;
	
	//selections for the multi select
	protected List<Object3DElement> m_selection;

	protected bool m_hasMesh = true;
	protected bool m_isNotMasked = true;
	protected string m_objectName = "none" ;
	/// <summary>
	/// Cache for GetRecursiveName. An empty string means it has not been computed yet.
	/// </summary>
	protected string m_recursiveName = string.Empty;


	/// <summary>
	/// Empty Constructor for child classes
	/// </summary>
	public Object3DElement()
	{
		m_selection = new List<Object3DElement>();
	}

	/// <summary>
	/// Only used to copy an object.
	/// </summary>
	/// <param name="tocopy">object to be copied</param>
	public Object3DElement(Object3DElement tocopy)
	{
		// The GameObject and parent are shared with the source, not duplicated. Children and the
		// cached path are not copied, so the copy has no children and rebuilds its path on demand.
		m_ref3DObject = tocopy.m_ref3DObject;
		m_parent = tocopy.m_parent;
		m_hasMesh = tocopy.m_hasMesh;
		m_isNotMasked = tocopy.m_isNotMasked;
		m_isSelected = tocopy.m_isSelected;
		m_objectName = tocopy.m_objectName;
		m_selection = new List<Object3DElement>();

		foreach (Object3DElement iter in tocopy.m_selection)
		{
			// The selection is deep-copied through CreateCopy, so each entry keeps its own runtime
			// type.
			m_selection.Add(iter.CreateCopy());
		}
	}

	/// <summary>
	/// Only used to copy an object particularly a selection.
	/// </summary>
	/// <param name="tocopy">object to be copied</param>
	public Object3DElement(List<Object3DElement> tocopy)
	{
		// Only the selection is filled here. The GameObject and parent stay null and the name
		// stays "none".
		m_selection = new List<Object3DElement>();

		foreach (Object3DElement iter in tocopy)
		{
			m_selection.Add(iter.CreateCopy());
		}
	}

	/// <summary>
	/// Create a copy of the current Object3D.
	/// </summary>
	/// <returns></returns>
	public virtual Object3DElement CreateCopy()
	{
		return new Object3DElement(this);
	}



	/// <summary>
	/// Set the object parent
	/// </summary>
	/// <param name="parent">the parent object</param>
	public void SetParentModel(Object3DElement parent)
	{
		m_parent = parent;
	}



	/// <summary>
	/// Add a new child to the object
	/// </summary>
	/// <param name="child">Child object to be added</param>
	public void AddChildModel(Object3DElement child)
	{
		if (m_childs == null)
		{
			m_childs = new List<Object3DElement>();
		}
		m_childs.Add(child);
	}


	/// <summary>
	/// Gets the parent of an object, retrun null if the object is the root
	/// </summary>
	/// <returns>to parent object</returns>
	public Object3DElement GetParentModel()
	{
		return m_parent;
	}


	/// <summary>
	/// Get all the object childs.
	/// </summary>
	/// <returns>the list of object childs</returns>
	public List<Object3DElement> GetChilds()
	{
		// Created lazily so callers never get null. The returned list is the live one, so adding
		// to it adds children.
		if (m_childs == null)
		{
			m_childs = new List<Object3DElement>();
			return m_childs;
		}

		return m_childs;
	}

    /// <summary>
    /// Depth-first walk in pre-order. It does not include this element's own GameObject, and a
    /// child without a GameObject adds a null entry.
    /// </summary>
    public void GetAllChildGameObjects(List<GameObject> result)
    {
        if (GetChilds().Count > 0)
        {
            foreach (Object3DElement child in GetChilds())
            {
                result.Add(child.GetGameObject());
                child.GetAllChildGameObjects(result);
            }
        }
    }

    public string GetRecursiveName()
	{
		// Computed once and cached, so a later SetName or SetParentModel does not change it.
		// Example: root "A" with child "B" gives "A/B".
		if(m_recursiveName == string.Empty)
		{
			if(m_parent != null)
			{
				m_recursiveName = m_parent.GetRecursiveName() + "/" + m_objectName;
			}
			else
			{
				m_recursiveName = m_objectName;
			}
		}
		return m_recursiveName;
	}
	/// <summary>
	/// Sets the name.
	/// </summary>
	/// <param name="name">Name.</param>
	public void SetName(string name)
	{
		m_objectName = name;
	}

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <returns>The name.</returns>
	public string GetName()
    {
        return m_objectName;
    }

    /// <summary>
    /// Each %Title% token is replaced by this element's metadata value. Tokens with no value become
    /// " - ", then #name# is replaced. Example: "%Ref% #name#" with Ref=12 on "Bolt" gives "12
    /// Bolt", and with no metadata gives " -  Bolt".
    /// </summary>
    public string ParseNameWithFilter(string filter, bool isHeadAssembly = false)
    {
        return CheckHasCurrentPropriety(CheckProprietyTitle(filter), filter).Replace("#name#", (!isHeadAssembly) ? m_objectName : AbstractModel.AssemblyName);
    }

    private string CheckHasCurrentPropriety(List<string> proprietyTitle, string filter)
    {
        string ret = filter;
        if (AbstractControler.AbstractInstance.HasMetadaForGameObjectPath(GetRecursiveName()))
        {
            List<Metadata> datas = AbstractControler.AbstractInstance.GetMetadataForObject(GetRecursiveName());
            foreach (Metadata data in datas)
            {
                if (proprietyTitle.Contains("%" + data.Title + "%"))
                {
                    ret = ret.Replace("%" + data.Title + "%", data.Value);
                }
            }
        }
        // This runs after the metadata pass, so only tokens still present are turned into " - ".
        foreach (string metadata in proprietyTitle)
        {
            ret = ret.Replace(metadata, " - ");
        }
        return ret;
    }

    private List<string> CheckProprietyTitle(string text)
    {
        List<string> results = new List<string>();
        // The lazy match keeps "%a% x %b%" as two tokens instead of one spanning both.
        Match match = new Regex("\\%(.*?)\\%").Match(text);
        while (match.Success)
        {
            results.Add("%" + match.Groups[1].Value + "%");
            match = match.NextMatch();
        }
        return results;
    }

    /// <summary>
    /// The search includes the object itself and inactive children, and returns the first match in
    /// hierarchy order, or null.
    /// </summary>
    public static GameObject getChildGameObjectWithTag(GameObject fromGameObject, string tageName)
	{
		//We will search into all child transform thanks GetComponentInChildren
		foreach (Transform aChild in fromGameObject.transform.GetComponentsInChildren<Transform>(true))
		{
			//We will check with the CompareTag if the tag is .same
			if (aChild.gameObject.CompareTag(tageName))
			{
				return aChild.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets the object of the actual Object3DElement
	/// </summary>
	/// <param name="g">the GameObject to be set</param>
	public void SetGameObject(GameObject g, bool updateName = true)
	{
		m_ref3DObject = g;
        if (updateName)
        {
            SetName(m_ref3DObject.name);
        }
	}


	/// <summary>
	/// Gets the GameObjectof the actual Object3DElement in the three viewport
	/// </summary>
	/// <returns>The game object.</returns>
	public GameObject GetGameObject()
	{
		return m_ref3DObject;
	}

	/// <summary>
	/// Gets the recursive parent.
	/// </summary>
	/// <returns>The recursive parent.</returns>
	public Transform GetRecursiveParent()
	{
		if (m_parent != null)
		{
			return m_parent.GetRecursiveParent();
		}
		else
		{
			return m_ref3DObject.transform;
		}
	}

	/// <summary>
	/// Gets the parent transform.
	/// </summary>
	/// <returns>The parent transform.</returns>
	public Transform GetParentTransform()
	{
		if (m_parent != null)
		{
			return m_parent.GetGameObject().transform;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Determines whether this instance is first node.
	/// </summary>
	/// <returns><c>true</c> if this instance is first node; otherwise, <c>false</c>.</returns>
	public bool IsFirstNode()
	{
		return (m_parent == null);
	}

	#region Selection
    
	/// <summary>
	/// Gets all selections.
	/// </summary>
	/// <returns>The selections.</returns>
	public List<Object3DElement> GetSelections()
	{
		return m_selection;
	}

	/// <summary>
	/// Sets if the model is selected or not.
	/// </summary>
	/// <param name="b">Select if true, deselect if false.</param>
	public virtual void SetSelected(bool b, bool highlight = true)
	{
		m_isSelected = b;
		// A fully transparent material (alpha 0) always disables picking. Otherwise the collider
		// follows the mask state.
		if (m_ref3DObject.GetComponent<Collider>() != null && m_ref3DObject.GetComponent<Renderer>() != null)
		{
			if (m_ref3DObject.GetComponent<Renderer>().material.color.a == 0)
			{
				m_ref3DObject.GetComponent<Collider>().enabled = false;
			}
			else
			{
				m_ref3DObject.GetComponent<Collider>().enabled = m_isNotMasked;
			}
		}
        // Both branches highlight according to m_isSelected; the flag only changes
        // impactAllHighlight.
        if (highlight)
        {
            SetHighlighted(m_isSelected);
        } else
        {
            SetHighlighted(m_isSelected, false);
        }
	}

	public virtual void SetHighlighted(bool isHighlight, bool impactAllHighlight = true, bool stoptBlueHighlight = false)
    {
        // The external viewer uses the outline component and everything else uses flashing. Each
        // component is added on first use, and stoptBlueHighlight only affects the outline path.
        if(My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            if (!m_ref3DObject.GetComponent<CustomQuickOutline>())
            {
                m_ref3DObject.AddComponent<CustomQuickOutline>();
            }

            if (isHighlight && !stoptBlueHighlight)
            {
                m_ref3DObject.GetComponent<CustomQuickOutline>().ActiveHighlight(true);
                
            }
            else
            {
                m_ref3DObject.GetComponent<CustomQuickOutline>().StopHighlight(true);
            }
        } else
        {
            if (!m_ref3DObject.GetComponent<HighlightableObject>())
            {
                m_ref3DObject.AddComponent<HighlightableObject>();
            }

            if (isHighlight)
            {
                m_ref3DObject.GetComponent<HighlightableObject>().FlashingOn(m_flashColor1, m_flashColor2, 0.75f);
            }
            else
            {
                m_ref3DObject.GetComponent<HighlightableObject>().FlashingOff();
            }
        }
      
    }

    /// <summary>
    /// Only the outline component is stopped; flashing started by SetHighlighted keeps running.
    /// </summary>
    public void RemoveHighlightOfSelectedElements()
    {
        if (m_ref3DObject.GetComponent<CustomQuickOutline>())
        {
            m_ref3DObject.GetComponent<CustomQuickOutline>().StopHighlight(true);
        }
    }

	/// <summary>
	/// Add a mesh collider
	/// </summary>
	public void AddCollider(bool CheckAlpha = false)
	{
		// An existing collider is left as is. The alpha check applies only to a newly added
		// collider and needs a MeshRenderer when m_hasMesh is true.
		MeshCollider col = m_ref3DObject.GetComponent<MeshCollider>();
		if (col == null)
		{
			col = m_ref3DObject.AddComponent<MeshCollider>();
			if (CheckAlpha && m_hasMesh)
			{
				col.enabled = (m_ref3DObject.GetComponent<MeshRenderer>().material.color.a == 0 ? false : true);
			}
		}
	}

	/// <summary>
	/// Sets if it is linked to a 3D Geometry.
	/// </summary>
	/// <param name="b"> if true. The elements is linked to one or more geometry or not. </param>
	public void SetHasMesh(bool b)
	{
		m_hasMesh = b;
	}

	/// <summary>
	/// Sets if the elment is linked to a 3D Geometry thanks to the mesh filter.
	/// </summary>
	/// <param name="mf">the mesh filter.</param>
	public void SetHasMesh(MeshFilter mf)
	{
		if (mf == null)
		{
			m_hasMesh = false;
		}
		else
		{
			// A mesh with zero vertices counts as no mesh.
			if (mf.mesh.vertexCount > 0)
				m_hasMesh = true;
			else
				m_hasMesh = false;
		}
	}


	/// <summary>
	/// Determines whether this instance has mesh.
	/// </summary>
	/// <returns><c>true</c> if this instance has mesh; otherwise, <c>false</c>.</returns>
	public bool HasMesh()
	{
		return m_hasMesh;
	}

	/// <summary>
	/// Sets the game object masked or not (visible or not)
	/// </summary>
	/// <param name="isNotMasked">If the gameobject is not masked</param>
	/// <param name="updateXml">If updateXml</param>
	public virtual void SetMasked(bool isNotMasked, bool updateXml = false)
	{
		// The flag is stored even when there is no GameObject, and children are forced to this
		// element's value.
		m_isNotMasked = isNotMasked;
		if (m_ref3DObject != null)
		{
			if (m_ref3DObject.GetComponent<Renderer>() != null)
			{
				m_ref3DObject.GetComponent<Renderer>().enabled = m_isNotMasked;
				if(m_ref3DObject.GetComponent<Collider>() != null)
				{
					if (m_ref3DObject.GetComponent<Renderer>().material.color.a == 0)
					{
						m_ref3DObject.GetComponent<Collider>().enabled = false;
					}
					else
					{
						m_ref3DObject.GetComponent<Collider>().enabled = m_isNotMasked;
					}
				}
				// This toggles every MeshRenderer below this GameObject, including those belonging
				// to child elements.
				foreach (MeshRenderer child in m_ref3DObject.gameObject.GetComponentsInChildren<MeshRenderer>())
				{
					child.enabled = m_isNotMasked;
				}
			}
			else
			{
				// With no Renderer on the object itself, its descendant renderers are left
				// untouched.
				m_hasMesh = false;
			}
		}
		if (m_childs != null)
		{
			foreach (Object3DElement ito in m_childs)
			{
				ito.SetMasked(m_isNotMasked, updateXml);
			}
		}
	}

	/// <summary>
	/// Return if the element is masked or not
	/// </summary>
	/// <returns>true if the element is not masked</returns>
	public bool IsMasked()
	{
		// Returns true when the element is visible, despite the method name.
		return m_isNotMasked;
	}

	/// <summary>
	/// Return if the element has a texture which is a collada texture
	/// </summary>
	/// <returns></returns>
	public virtual bool IsColladaTextured()
    {
        return IsColladaTextureOnAnyObjects(this);
    }

    /// <summary>
    /// Scans the whole subtree without stopping early. Every element in it must have a GameObject.
    /// </summary>
    private bool IsColladaTextureOnAnyObjects(Object3DElement object3D)
    {
        bool ret = false;
        Renderer render = object3D.m_ref3DObject.GetComponent<Renderer>();
        if (render != null)
        {
            for (int i = 0; i < render.materials.Length; i++)
            {
                if (Utils.IsTextureDAE(render.materials[i]))
                {
                    ret = true;
                }
            }
        }
        if (object3D.m_childs != null)
        {
            foreach (Object3DElement c in object3D.m_childs)
            {
                if (IsColladaTextureOnAnyObjects(c))
                {
                    ret = true;
                }
            }
        }
        return ret;
    }

	#endregion
}
