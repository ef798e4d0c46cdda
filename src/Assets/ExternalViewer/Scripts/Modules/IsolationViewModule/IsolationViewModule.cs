/*
 * Fades every mesh under the first child of the scene root that is not in the current selection,
 * and restores it afterwards. InIsolationMode builds one ParameterMaterials per faded renderer.
 * That record stores each material's alpha and "_Mode" value and the collider's enabled state,
 * then switches the materials to fade. OutIsolationMode replays those records and empties the
 * list. When edges are shown, edge renderers are hidden instead of faded, unless their parent
 * object is selected.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ParameterMaterials
{
    private Collider            _collider;
    private bool                _colliderState;
    private List<Material>      _materials    = new List<Material>();
    private List<float>         _alphas       = new List<float>();
    private List<int>           _renderMode   = new List<int>();

    /// <summary>
    /// The three lists are filled together, so index i refers to the same material in each;
    /// SetBackToBasicMaterial relies on this.
    /// </summary>
    public ParameterMaterials(MeshRenderer renderer)
    {
        // A renderer without a Collider leaves _collider null, and collider handling is then
        // skipped.
        _collider = renderer.transform?.GetComponent<Collider>();

        if (_collider != null)
        {
            _colliderState = _collider.enabled;
        }

        foreach (Material material in renderer.materials)
        {
            _materials.Add(material);
            _alphas.Add(material.color.a);
            // The shader's "_Mode" float is stored as an int so it can be handed back to
            // Utils.SetRenderMode.
            _renderMode.Add((int)material.GetFloat("_Mode"));
        }
    }

    public void SetToFade()
    {
        foreach (Material material in _materials)
        {
            Utils.SetRenderMode(material, RenderingMode.Fade);
            // Caps alpha at 0.1: an alpha of 0.8 becomes 0.1, while 0.05 stays 0.05.
            material.color = new Color(material.color.r, material.color.g, material.color.b, material.color.a < 0.1f ? material.color.a : 0.1f);

            if (_collider != null)
            {
                // A disabled collider is ignored by physics raycasts, so faded parts cannot be
                // hit.
                _collider.enabled = false;
            }
        }
    }

    public void SetBackToBasicMaterial()
    {
        for (int i = 0; i < _materials.Count; i++)
        {
            // Restores the mode and alpha recorded at construction, matched by index.
            Utils.SetRenderMode(_materials[i], _renderMode[i]);
            _materials[i].color = new Color(
                _materials[i].color.r,
                _materials[i].color.g,
                _materials[i].color.b,
                _alphas[i]);

            if (_collider != null)
            {
                // Puts back the enabled state seen at construction, not simply true.
                _collider.enabled = _colliderState;
            }
        }
    }
}

public class IsolationViewModule : MonoBehaviour
{
    // --- Members

    private MeshRenderer[]                 _childMainObjectArray;
    private bool                           _isolationIsActive;
    private List<ParameterMaterials>       _parameterMaterialObject = new List<ParameterMaterials>();

    // --- Getter / Setter

    public bool IsolationIsActive
    {
        get { return _isolationIsActive; }
    }

    // --- Public Functions

    public void InIsolationMode()
    {
        _parameterMaterialObject.Clear();
        // Only renderers under the first child of the scene root are considered.
        _childMainObjectArray = ModelScene3D.SceneObjects.transform.GetChild(0).gameObject.GetComponentsInChildren<MeshRenderer>();

        _isolationIsActive = true;
        List<GameObject> _allSelectedGameObjects = AbstractControler.AbstractInstance.GetSelectionGameObjectList();

        bool edgesAreshow = AbstractControler.AbstractInstance.IsShowEgde();

        foreach (MeshRenderer meshRend in _childMainObjectArray)
        {
            // Edge renderers are checked through their parent, since the selection holds the part
            // and not its edge object.
            if (edgesAreshow && meshRend.CompareTag("Edge"))
            {
                if (!_allSelectedGameObjects.Contains(meshRend.transform.parent.gameObject))
                {
                    meshRend.gameObject.SetActive(false);
                }
            }
            else
            {
                // When edges are not shown, edge renderers also land here and are faded like any
                // other part.
                if (!_allSelectedGameObjects.Contains(meshRend.gameObject))
                {
                    ParameterMaterials parameterMaterial = new ParameterMaterials(meshRend);
                    _parameterMaterialObject.Add(parameterMaterial);
                    parameterMaterial.SetToFade();
                }
            }
        }
    }

    public void OutIsolationMode()
    {
        foreach (var parameterMaterial in _parameterMaterialObject)
        {
            parameterMaterial.SetBackToBasicMaterial();
        }

        //---> To reevaluate edges positions
        if (AbstractControler.AbstractInstance.IsShowEgde())
        {
            AbstractControler.AbstractInstance.ShowHideEdges();
            AbstractControler.AbstractInstance.ShowHideEdges();
        }

        _parameterMaterialObject.Clear();
        _isolationIsActive = false;
    }
}
