using System;
using System.Xml.Serialization;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// The main class that points to the content of a gltf assembly. Its mostly a reflection-(non-)serializable interface of the gltf assembly fileformat
/// </summary>
/// <remarks>
/// It could contain all subcomponents and meta data, if this componentgltf is representing a part (in this case the componentType is "part")
/// 
///  Can also be a proxy (will be representing a child assembly of the current assembly). In this case the proxy component is containing the subcomponents
///  
/// A component can appear several times in an assembly/product (for example a screw)
/// 
/// This would also be represented by a componentgltf, but the content of the component is identical with another component.
/// 
/// In this case the componentgltf will contain material and colour infos, that can overwrite the base material and colour info of the refered component
/// 
/// </remarks>
[XmlTypeAttribute("Component")]
[XmlInclude(typeof(ComponentGltf))]
public class ComponentGltf
{
    /// <summary>
    /// The name of the component
    /// </summary>
    [XmlElement("Name")]
    public string _name;

    /// <summary>
    /// The child component of this component
    /// </summary>
    [XmlElement("Component")]
    [DefaultValue(null)]
    public ComponentGltf _component;

    /// <summary>
    /// The componentType some informations about the component
    /// </summary>
    /// <Remarks>
    /// "Part" - this component represents a part
    /// 
    /// "Proxy" - This component represents another reasembly gltf, containing subcomponents
    /// </Remarks>
    [XmlElement("ComponentType")]
    public string _componentType;

    /// <summary>
    /// Indiciates if the component is visible
    /// </summary>
    [XmlElement("ComponentVisible")]
    [DefaultValue(true)]
    public bool _visible = true;

    /// <summary>
    /// Indicates if the component is missing
    /// </summary>
    [XmlElement("ComponentMissing")]
    [DefaultValue(false)]
    public bool _missing;

    /// <summary>
    /// The color index of the component
    /// </summary>
    [XmlElement("Color")]
    [DefaultValue(-2)]
    public Int32 _color = -2;

    /// <summary>
    /// The material index of the component
    /// </summary>
    [XmlElement("Material")]
    [DefaultValue(-1)]
    public Int32 _material = -1;

    /// <summary>
    /// ID of the component
    /// </summary>
    [XmlElement("ID")]
    public Int32 _id;

    /// <summary>
    /// MeshId of the component (is identical to the referenced mesh)
    /// </summary>
    [XmlElement(ElementName = "MeshId")]
    [DefaultValue(-1)]
    public Int32 _meshId = -1;

    /// <summary>
    /// List of metadatas of the component
    /// </summary>
    [XmlArray("MetaDatas")]
    [DefaultValue(null)]
    public List<MetaDataGltfXml> _listMetaDatas;

    /// <summary>
    /// List of nodes of this component
    /// </summary>
    [XmlArray("Nodes")]
    [DefaultValue(null)]
    public List<NodeGltfXml> _nodes;

    /// <summary>
    /// List of meshes of this componenet
    /// </summary>
    [XmlArray("MeshsList")]
    [DefaultValue(null)]
    public List<MeshGltfXml> _meshsList;

    /// <summary>
    /// List of subcomponents
    /// </summary>
    /// <remarks>
    /// Only proxies could contain subcomponents
    /// </remarks>
    [XmlArray("Components")]
    [DefaultValue(null)]
    public List<ComponentGltf> _listComponent;

    /// <summary>
    /// Indicates if the componentGltf and all contained informations are cached in the file
    /// </summary>
    /// <remarks>
    /// Normally an information (meshes, nodes, colors, materials) should not exist multiple times in a gltf assembly file.
    /// 
    /// E.g: screw appears 3 times. Normally all informations of this screw should appear 1 time at the first position and for the next 2 times only the position and colorinfo of the screw should appear.
    /// 
    /// but in some situations nodes/meshes/colors/materials recognition is not working, so all informations appears 3 times in the assembly file. To minimize unnecessary deserialization of those informations, the cached flag could be set on the componentGltf object
    /// </remarks>
    [XmlElement("Cached")]
    [DefaultValue(false)]
    public bool _cached;

    public ComponentGltf()
    {
    }

    /// <summary>
    /// Constructor with given list of nodes
    /// </summary>
    public ComponentGltf(List<NodeGltfXml> nodes)
    {
        this._nodes = nodes;
    }

    /// <summary>
    /// Constructor with given list of componentgltf objects
    /// </summary>
    public ComponentGltf(List<ComponentGltf> listComponent)
    {
        this._listComponent = listComponent;
    }

    /// <summary>
    /// To find a specific componentgltf object for given index and name.
    /// </summary>
    public ComponentGltf FindComponentInChildrenForIndex(int index, string name)
    {
        if (this._component != null && (this._listComponent == null || this._listComponent != null && this._listComponent.Count == 0))
        {
            return this._component.FindComponentInChildrenForIndex(index, name);
        }

        if (this._listComponent != null)
        {
            if (index > this._listComponent.Count - 1)
            {
                return null;
            }

            return this._listComponent[index];
        }

        return null;
    }

    /// <summary>
    /// Parses the a componentgltf instance out of the xml reader
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public static ComponentGltf ParseXml(XmlReader reader)
    {
        ComponentGltf component = new ComponentGltf();
        if (reader.IsEmptyElement)
        {
            return component;
        }
        var outerDepth = reader.Depth;
        while (reader.Depth == outerDepth)
        {
            reader.Read();
        }
        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case "Name":
                        {
                            component._name = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Component":
                        {
                            component._component = ComponentGltf.ParseXml(reader);
                            break;
                        }
                    case "ComponentType":
                        {
                            component._componentType = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "ComponentVisible":
                        {
                            component._visible = ParseHelper.GetValueAsBool(reader);
                            break;
                        }
                    case "ComponentMissing":
                        {
                            component._missing = ParseHelper.GetValueAsBool(reader);
                            break;
                        }
                    case "Color":
                        {
                            component._color = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "Material":
                        {
                            component._material = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "ID":
                        {
                            component._id = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "MeshId":
                        {
                            component._meshId = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "MetaDatas":
                        {
                            component._listMetaDatas = GltfAssemblyParseHelper.ParseXmlList<MetaDataGltfXml>(reader);
                            break;
                        }
                    case "Nodes":
                        {
                            component._nodes = GltfAssemblyParseHelper.ParseXmlList<NodeGltfXml>(reader);
                            break;
                        }
                    case "MeshsList":
                        {
                            component._meshsList = GltfAssemblyParseHelper.ParseXmlList<MeshGltfXml>(reader);
                            break;
                        }
                    case "Components":
                        {
                            component._listComponent = GltfAssemblyParseHelper.ParseXmlList<ComponentGltf>(reader);
                            break;
                        }
                    case "Cached":
                        {
                            component._cached = ParseHelper.GetValueAsBool(reader);
                            break;
                        }
                }
            }
            reader.Read();
        }
        return component;
    }
}
