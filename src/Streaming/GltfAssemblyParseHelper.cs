/*
 * Reads the children of the XML element the reader is on and builds a list of one model type,
 * chosen by the generic type argument. Each child whose element name matches that type is passed
 * to the type's own ParseXml, and all other children are skipped. The loop stops when the reader
 * climbs back to the starting depth.
 */
using System.Collections.Generic;
using System.Xml;

public static class GltfAssemblyParseHelper
{
    public static List<T> ParseXmlList<T>(XmlReader reader) where T : class
    {
        List<T> ret = new List<T>();
        int currentDepth = reader.Depth;
        // An empty element such as <List/> has no children and no end tag, so returning here keeps
        // the reader from moving on into the sibling elements.
        if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
        {
            return ret;
        }
        // Moves past the start element until the reader reaches content one level deeper.
        while (reader.Depth == currentDepth)
        {
            reader.Read();
        }
        while (reader.Depth > currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case "Node":
                        // Matching the element name is not enough, because the child is parsed
                        // only when T is the matching type, so a Mesh child found while reading a
                        // Node list is skipped.
                        if (typeof(T) == typeof(NodeGltfXml))
                        {
                            ret.Add(NodeGltfXml.ParseXml(reader) as T);
                        }
                        break;
                    case "Component":
                        if (typeof(T) == typeof(ComponentGltf))
                        {
                            ret.Add(ComponentGltf.ParseXml(reader) as T);
                        }
                        break;
                    case "RenderInfo":
                        if (typeof(T) == typeof(RenderInfoGltfXml))
                        {
                            ret.Add(RenderInfoGltfXml.ParseXml(reader) as T);
                        }
                        break;
                    case "Mesh":
                        if (typeof(T) == typeof(MeshGltfXml))
                        {
                            ret.Add(MeshGltfXml.ParseXml(reader) as T);
                        }
                        break;
                    case "MetaData":
                        if (typeof(T) == typeof(MetaDataGltfXml))
                        {
                            ret.Add(MetaDataGltfXml.ParseXml(reader) as T);
                        }
                        break;
                    case "Edge":
                        if (typeof(T) == typeof(EdgeGltfXml))
                        {
                            ret.Add(EdgeGltfXml.ParseXml(reader) as T);
                        }
                        break;
                    case "Face":
                        if (typeof(T) == typeof(FaceGltfXml))
                        {
                            ret.Add(FaceGltfXml.ParseXml(reader) as T);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Runs after every node, including after a child parser returns, and the loop ends
            // once the depth falls back to the starting level.
            reader.Read();
        }
        return ret;
    }
}
