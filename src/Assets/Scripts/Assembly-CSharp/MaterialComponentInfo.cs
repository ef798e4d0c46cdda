/*
 * Stores optional color and material-name pairs for a component at three levels: one part entry,
 * plus lists of body entries and face entries. The Add methods fill these and set HasInfo.
 * ExistsMaterial reports whether any level names a material, and SetAsOverride only sets a flag.
 * MaterialsSWToGenerate is a separate value type pairing a material index with an optional color
 * and a material name.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public struct MaterialsSWToGenerate
{
    public int _indexMat;
    public Color? _color;
    public string _mat;

    public MaterialsSWToGenerate(int indexMat, Color? color, string mat)
    {
        _indexMat = indexMat;
        _color = color;
        _mat = mat;
    }
}

public class MaterialComponentInfo
{
    /// <summary>
    /// Becomes true on the first Add call of any kind and is never reset, even if the color and the
    /// material are both null.
    /// </summary>
    private bool _hasInfo;
    private bool _isOverrideMaterial;
    private Tuple<Color?, string> _partMaterialColor;
    private List<Tuple<Color?, string>> _bodiesMaterialColor;
    private List<Tuple<Color?, string>> _facesMaterialColor;

    public Tuple<Color?, string> PartMaterialColor
    {
        get { return _partMaterialColor; }
    }

    public List<Tuple<Color?, string>> BodiesMaterialColor
    {
        get { return _bodiesMaterialColor; }
    }

    public List<Tuple<Color?, string>> FacesMaterialColor
    {
        get { return _facesMaterialColor; }
    }

    public bool HasInfo
    {
        get { return _hasInfo; }
    }

    public bool IsOverrideMaterial
    {
        get { return _isOverrideMaterial; }
    }

    public MaterialComponentInfo()
    {

    }

    /// <summary>
    /// Copies the list references rather than the lists, so a later AddBodyMatColor or
    /// AddFaceMatColor on either instance also shows up in the other once the list exists.
    /// </summary>
    public MaterialComponentInfo(MaterialComponentInfo toCopy)
    {
        _hasInfo = toCopy.HasInfo;
        _isOverrideMaterial = toCopy.IsOverrideMaterial;
        _partMaterialColor = toCopy.PartMaterialColor;
        _bodiesMaterialColor = toCopy.BodiesMaterialColor;
        _facesMaterialColor = toCopy.FacesMaterialColor;
    }

    /// <summary>
    /// A second call replaces the previous part entry instead of adding to it.
    /// </summary>
    public void AddPartMatColor(Color? color, string mat)
    {
        _partMaterialColor = new Tuple<Color?, string>(color, mat);
        _hasInfo = true;
    }

    /// <summary>
    /// The list stays null until the first body entry; readers of BodiesMaterialColor must allow
    /// for null.
    /// </summary>
    public void AddBodyMatColor(Color? color, string mat)
    {
        if (_bodiesMaterialColor == null)
            _bodiesMaterialColor = new List<Tuple<Color?, string>>();
        _bodiesMaterialColor.Add(new Tuple<Color?, string>(color, mat));
        _hasInfo = true;
    }

    public void AddFaceMatColor(Color? color, string mat)
    {
        if (_facesMaterialColor == null)
            _facesMaterialColor = new List<Tuple<Color?, string>>();
        _facesMaterialColor.Add(new Tuple<Color?, string>(color, mat));
        _hasInfo = true;
    }

    /// <summary>
    /// An entry counts only when its material name is non-empty; color-only entries such as (red,
    /// "") return false.
    /// </summary>
    public bool ExistsMaterial()
    {
        if (_partMaterialColor != null && !string.IsNullOrEmpty(_partMaterialColor.Item2))
            return true;

        if (_bodiesMaterialColor != null)
        {
            if (_bodiesMaterialColor.Exists(m => !string.IsNullOrEmpty(m.Item2)))
                return true;
        }

        if (_facesMaterialColor != null)
        {
            if (_facesMaterialColor.Exists(m => !string.IsNullOrEmpty(m.Item2)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// One-way: nothing in this class clears the override flag.
    /// </summary>
    public void SetAsOverride()
    {
        _isOverrideMaterial = true;
    }
}
