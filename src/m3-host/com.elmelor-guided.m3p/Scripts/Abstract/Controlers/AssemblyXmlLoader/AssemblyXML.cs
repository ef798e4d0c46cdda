// AssemblyXML: the root of a gltf assembly file (Assembly.xml), read with the *GltfXml parsers; colour and render info tables by id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Root of the assembly xml given beside a glb:
/// &lt;Assembly&gt; ConversionType ("Datakit" or the producer), AssemblyType (file type of the source: sldasm, sldprt...),
/// HeadAssemblyOnly, MaterialCount, RenderInfos/RenderInfo, ColorInfosTable/Color ("r;g;b;a", 0-255), then the
/// head Component (or a Components list, or a Nodes list only).
/// Colour and render info ids are 1-based: id n is the n-th entry of its table, 0 and below mean none.
/// </summary>
[XmlRoot("Assembly")]
public class AssemblyXML
{
    [XmlElement("ConversionType")]
    public string _conversionType = "";

    [XmlElement("AssemblyType")]
    public string _assemblyType = "";

    [XmlElement("HeadAssemblyOnly")]
    public bool _headAssemblyOnly;

    [XmlElement("MaterialCount")]
    public int _materialCount = -1;

    [XmlArray("RenderInfos")]
    public List<RenderInfoGltfXml> _materialList;

    [XmlElement("ColorInfosTable")]
    public ColorInfoTableGltfXml _colorList;

    [XmlElement("Component")]
    public ComponentGltf _component;

    [XmlArray("Components")]
    public List<ComponentGltf> _listComponent;

    [XmlArray("Nodes")]
    public List<NodeGltfXml> _nodes;

    public static AssemblyXML ParseXml(string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            throw new ArgumentException("Assembly xml is empty");
        }

        XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true, IgnoreWhitespace = true };
        using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
        {
            reader.MoveToContent();
            return ParseXml(reader);
        }
    }

    // Reads the element the reader is on (the root, whatever its name) and its children.
    public static AssemblyXML ParseXml(XmlReader reader)
    {
        AssemblyXML assembly = new AssemblyXML();
        if (reader.IsEmptyElement)
        {
            return assembly;
        }

        int outerDepth = reader.Depth;
        if (reader.Depth == outerDepth)
        {
            reader.Read();
        }
        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "ConversionType":
                        assembly._conversionType = ParseHelper.GetValueAsString(reader);
                        break;
                    case "AssemblyType":
                        assembly._assemblyType = ParseHelper.GetValueAsString(reader);
                        break;
                    case "HeadAssemblyOnly":
                        assembly._headAssemblyOnly = ParseHelper.GetValueAsBool(reader);
                        break;
                    case "MaterialCount":
                        assembly._materialCount = ParseHelper.GetValueAsInt(reader);
                        break;
                    case "RenderInfos":
                        assembly._materialList = GltfAssemblyParseHelper.ParseXmlList<RenderInfoGltfXml>(reader);
                        break;
                    case "ColorInfosTable":
                        assembly._colorList = ColorInfoTableGltfXml.ParseXml(reader);
                        break;
                    case "Component":
                        assembly._component = ComponentGltf.ParseXml(reader);
                        break;
                    case "Components":
                        assembly._listComponent = GltfAssemblyParseHelper.ParseXmlList<ComponentGltf>(reader);
                        break;
                    case "Nodes":
                        assembly._nodes = GltfAssemblyParseHelper.ParseXmlList<NodeGltfXml>(reader);
                        break;
                }
            }
            reader.Read();
        }
        return assembly;
    }

    public RenderInfoGltfXml GetRenderInfoForId(int id)
    {
        if (_materialList == null || id < 1 || id > _materialList.Count)
        {
            return null;
        }
        return _materialList[id - 1];
    }

    // A render info that names a material (a texture to load), not one that only carries a colour.
    public bool ExistAndIsNotColorRenderInfoForId(int id)
    {
        RenderInfoGltfXml renderInfo = GetRenderInfoForId(id);
        return renderInfo != null && !string.IsNullOrEmpty(renderInfo._label) && !Utils.Parse255Color(renderInfo._label).HasValue;
    }

    public Color? GetColorForId(int id)
    {
        if (_colorList == null || _colorList._colors == null || id < 1 || id > _colorList._colors.Count)
        {
            return null;
        }
        return _colorList.GetColorForIndex(id - 1);
    }
}
