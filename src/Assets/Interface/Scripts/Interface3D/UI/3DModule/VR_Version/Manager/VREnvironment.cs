// The VR room around the model (scene object "VREnvironment"): a floor, a ceiling and walls sized on the model, a 3D menu room, and a floor and ceiling that turn transparent.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds and drives a box-shaped room around the 3D model in VR. InitEnvironments sets the size to
/// a default, prepares the floor and ceiling with a layer, a material and a thin collider, lays the
/// parts out and hides everything. The scale and position methods then change the shared _size or
/// the transform and rerun Layout, which keeps the parts in line with the pivot. The show methods
/// switch between the room and the 3D menu, and the transparency methods flip each material between
/// fade and opaque, restoring alphas kept in a dictionary.
/// </summary>
public class VREnvironment : MonoBehaviour
{
    #region Fields
    // The room of the 3D scene and the room of the menu.
    [SerializeField] private GameObject _environment3D;
    [SerializeField] private GameObject _menu3D;

    // Unit-sized parts, pivot at the centre of the floor: the floor and the ceiling are 1x1 in XZ, the walls a 1x1x1 box.
    [SerializeField] private MeshRenderer _floor;
    [SerializeField] private MeshRenderer _ceiling;
    [SerializeField] private GameObject _walls;

    [SerializeField] private float _transparentAlpha = 0.2f;
    [SerializeField] private Vector3 _defaultSize = new Vector3(7500f, 7500f, 7500f);

    private Vector3 _size;
    private bool _isFloorTransparent;
    private bool _isCeilingTransparent;
    /// <summary>
    /// Keys are the materials read from each renderer's materials, which are that renderer's own
    /// instances; values are the alpha to restore when the part turns plain.
    /// </summary>
    private readonly Dictionary<Material, float> _plainAlphas = new Dictionary<Material, float>();
    #endregion

    #region Properties
    public float SizeX => _size.x;
    public float SizeZ => _size.z;
    public float FloorY => transform.position.y;
    public float CeilingY => transform.position.y + _size.y;
    public bool IsFloorTransparent => _isFloorTransparent;
    public bool IsCeilingTransparent => _isCeilingTransparent;
    #endregion

    #region Init
    public void InitEnvironments()
    {
        // Must run before the properties or Layout are used: _size is zero until here or until
        // ResetScaleEnvironment sets it.
        _size = _defaultSize;
        InitPart(_floor, "VRTP");
        InitPart(_ceiling, "VREnvironment");
        if (_walls != null)
        {
            _walls.layer = LayerMask.NameToLayer("VREnvironment");
        }
        // Runs after InitPart has recorded the alphas, so plain restores each material's starting
        // alpha and both transparency flags start false.
        SetFloorPlain();
        SetCeilingPlain();
        Layout();
        HideAllEnvironment();
    }

    // The part is hit by the teleport laser on its layer: it needs a material to fade and a collider.
    private void InitPart(MeshRenderer part, string layer)
    {
        if (part == null)
            return;
        part.gameObject.layer = LayerMask.NameToLayer(layer);
        if (part.sharedMaterial == null)
        {
            part.sharedMaterial = new Material(Shader.Find("Standard"));
        }
        foreach (Material material in part.materials)
        {
            if (!_plainAlphas.ContainsKey(material))
            {
                _plainAlphas.Add(material, material.color.a);
            }
        }
        if (part.GetComponent<Collider>() == null)
        {
            BoxCollider box = part.gameObject.AddComponent<BoxCollider>();
            // One unit wide and deep like the mesh, so the floor's XZ scale stretches it over the
            // whole room; the centre offset puts its top face on the pivot plane, -0.0005 + 0.0005
            // = 0.
            box.size = new Vector3(1f, 0.001f, 1f);
            box.center = new Vector3(0f, -0.0005f, 0f);
        }
    }
    #endregion

    #region Scale and position
    public void ResetScaleEnvironment(Vector3 scale)
    {
        _size = scale;
        Layout();
    }

    public void ResetPositionEnvironment(Vector3 position)
    {
        transform.position = position;
        Layout();
    }

    public void MoveOnYaxis(float y)
    {
        transform.position = new Vector3(transform.position.x, y, transform.position.z);
        Layout();
    }

    private void Layout()
    {
        if (_floor != null)
        {
            _floor.transform.position = transform.position;
            // Y stays 1 because the part is flat; with the default size the floor spans 7500 by
            // 7500.
            _floor.transform.localScale = new Vector3(_size.x, 1f, _size.z);
        }
        if (_ceiling != null)
        {
            // The ceiling sits the room's height above the pivot, 7500 units with the default
            // size, which matches what CeilingY reports.
            _ceiling.transform.position = transform.position + Vector3.up * _size.y;
            _ceiling.transform.localScale = new Vector3(_size.x, 1f, _size.z);
        }
        if (_walls != null)
        {
            _walls.transform.position = transform.position;
            _walls.transform.localScale = _size;
        }
    }
    #endregion

    #region Show / hide
    public void HideAllEnvironment()
    {
        ShowParts(false, false);
    }

    public void ShowMenu3D()
    {
        ShowParts(false, true);
    }

    public void Show3DEnvironment()
    {
        ShowParts(true, false);
    }

    private void ShowParts(bool environment3D, bool menu3D)
    {
        if (_environment3D != null) _environment3D.SetActive(environment3D);
        // The floor, ceiling and walls follow the environment flag, so none of the three public
        // callers shows the room and the menu together.
        if (_floor != null) _floor.gameObject.SetActive(environment3D);
        if (_ceiling != null) _ceiling.gameObject.SetActive(environment3D);
        if (_walls != null) _walls.SetActive(environment3D);
        if (_menu3D != null) _menu3D.SetActive(menu3D);
    }
    #endregion

    #region Transparency
    public void SetFloorTransparent()
    {
        SetTransparent(_floor, true);
        _isFloorTransparent = true;
    }

    public void SetFloorPlain()
    {
        SetTransparent(_floor, false);
        _isFloorTransparent = false;
    }

    public void SetCeilingTransparent()
    {
        SetTransparent(_ceiling, true);
        _isCeilingTransparent = true;
    }

    public void SetCeilingPlain()
    {
        SetTransparent(_ceiling, false);
        _isCeilingTransparent = false;
    }

    // Standard shader: the fade blend mode with a low alpha, or back to opaque with the alpha it had.
    private void SetTransparent(MeshRenderer part, bool transparent)
    {
        if (part == null)
            return;
        foreach (Material material in part.materials)
        {
            float plainAlpha;
            if (!_plainAlphas.TryGetValue(material, out plainAlpha))
            {
                plainAlpha = material.color.a;
                _plainAlphas.Add(material, plainAlpha);
            }
            Color color = material.color;
            color.a = transparent ? _transparentAlpha : plainAlpha;
            material.color = color;
            // Mode 2 is the Standard shader's Fade mode: it blends SrcAlpha with OneMinusSrcAlpha
            // and writes no depth. Mode 0 is Opaque, which blends One with Zero and writes depth.
            material.SetFloat("_Mode", transparent ? 2f : 0f);
            material.SetInt("_SrcBlend", transparent ? 5 : 1);
            material.SetInt("_DstBlend", transparent ? 10 : 0);
            material.SetInt("_ZWrite", transparent ? 0 : 1);
            if (transparent)
                material.EnableKeyword("_ALPHABLEND_ON");
            else
                material.DisableKeyword("_ALPHABLEND_ON");
            // 3000 is the Transparent queue, drawn after opaque geometry; -1 returns to the
            // shader's own queue.
            material.renderQueue = transparent ? 3000 : -1;
        }
    }
    #endregion
}
