// An entry of the material presets ("Materials/MaterialsToJson"): a material (its '|' description in _matInfo) or a folder of entries; IsSelected and IsReturn are state of the panel, not data.
using System;
using System.Collections.Generic;

[Serializable]
public class MaterialElement
{
    public string _name;
    public bool _isFolder;
    public string _matInfo;
    public List<MaterialElement> _ListMaterialElement;

    private bool _isSelected;
    private bool _isReturn;

    public bool IsSelected
    {
        get { return _isSelected; }
        set { _isSelected = value; }
    }

    // The "back to the parent folder" entry of the panel.
    public bool IsReturn
    {
        get { return _isReturn; }
    }

    public MaterialElement()
    {
        _ListMaterialElement = new List<MaterialElement>();
    }

    public MaterialElement(string name, bool isFolder, string matInfo, List<MaterialElement> listMaterialElement, bool isReturn)
    {
        _name = name;
        _isFolder = isFolder;
        _matInfo = matInfo;
        _ListMaterialElement = listMaterialElement ?? new List<MaterialElement>();
        _isReturn = isReturn;
    }
}
