using System;
using System.Xml.Serialization;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;


/// <summary>
/// Contains all meta informations of a componentgltf (or xmlnode in a product gltf file)
/// </summary>
/// <example>
/// For a product gltf. Informations like drawing-number, item name can be contained here
/// 
/// For a component gltf. Informations like drawing number, meterial can be contained here
/// 
/// 
/// </example>
[XmlTypeAttribute("MetaData")]
public class MetaDataGltfXml
{
    /// <summary>
    /// The title of the (meta-)information
    /// </summary>
    [XmlElement("Title")]
    [DefaultValue(null)]
    public string _title;

    /// <summary>
    /// The value of the meta information
    /// </summary>
    [XmlElement("Value")]
    [DefaultValue(null)]
    public string _value;

    /// <summary>
    /// The category the meta informationis belongs to, it could be empty
    /// </summary>
    [XmlElement("Category")]
    [DefaultValue(null)]
    public string _category;

    public MetaDataGltfXml()
    {
    }

    /// <summary>
    /// Constructor with given title, value, category
    /// </summary>
    public MetaDataGltfXml(string title, string value, string category)
    {
        this._title = title;
        this._value = value;
        this._category = category;
    }
    /// <summary>
    /// Parses the metadata instance out of the xml reader
    /// </summary>
    public static MetaDataGltfXml ParseXml(XmlReader reader)
    {
        MetaDataGltfXml metaData = new MetaDataGltfXml();
        if (reader.IsEmptyElement)
        {
            return metaData;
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
                    case "Title":
                        {
                            metaData._title = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Value":
                        {
                            metaData._value = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Category":
                        {
                            metaData._category = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                }
            }
            reader.Read();
        }
        return metaData;
    }
}

/// <summary>
/// Info of a product node (or componentgltf). A node combines informations of childnodes/components with meshes
/// </summary>
[XmlTypeAttribute("Node")]
public class NodeGltfXml
{
    /// <summary>
    /// The id of the node (will point to a mesh)
    /// </summary>
    [XmlElement("NodeID")]
    [DefaultValue(-1)]
    public int _id;

    /// <summary>
    /// The name of the node
    /// </summary>
    [XmlElement("Name")]
    public string _name;

    /// <summary>
    /// The color index of the node
    /// </summary>
    [XmlElement("Color")]
    [DefaultValue(-2)]
    public Int32 _color = -2;

    /// <summary>
    /// The material index of the node
    /// </summary>
    [XmlElement("Material")]
    [DefaultValue(-1)]
    public Int32 _material = -1;

    /// <summary>
    /// The childnode reference
    /// </summary>
    [XmlElement("Node")]
    [DefaultValue(null)]
    public NodeGltfXml _node;

    /// <summary>
    /// The list of meshes
    /// </summary>
    [XmlArray("MeshsList")]
    [DefaultValue(null)]
    public List<MeshGltfXml> _meshsList;

    public NodeGltfXml()
    {
    }

    /// <summary>
    /// Constructor with given name and edges
    /// </summary>
    /// <param name="name">the name of the node</param>
    /// <param name="edges">the edges</param>
    public NodeGltfXml(string name, List<EdgeGltfXml> edges)
    {
        this._name = name;

        if (edges != null)
        {
            this._meshsList = new List<MeshGltfXml>();
            this._meshsList.Add(new MeshGltfXml(edges));
        }
    }

    /// <summary>
    /// True if the node contains edges
    /// </summary>
    public bool HasEdges()
    {
        if (this._meshsList != null && this._meshsList.Count > 0)
        {
            return this._meshsList.Exists(mesh =>
            {
                return mesh._edges != null && mesh._edges.Count > 0;
            });
        }

        return false;
    }

    /// <summary>
    /// Parses the node out of the xml reader stream
    /// </summary>
    public static NodeGltfXml ParseXml(XmlReader reader)
    {
        NodeGltfXml node = new NodeGltfXml();
        if (reader.IsEmptyElement)
        {
            return node;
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
                    case "NodeID":
                        {
                            node._id = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "Name":
                        {
                            node._name = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Color":
                        {
                            node._color = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "Material":
                        {
                            node._material = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "Node":
                        {
                            node._node = NodeGltfXml.ParseXml(reader);
                            break;
                        }
                    case "MeshsList":
                        {
                            node._meshsList = GltfAssemblyParseHelper.ParseXmlList<MeshGltfXml>(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return node;
    }
}

/// <summary>
/// info of a 3d mesh. A mesh will point to edges and faces
/// </summary>
[XmlTypeAttribute("Mesh")]
public class MeshGltfXml
{
    /// <summary>
    /// The id of the mesh
    /// </summary>
    [XmlElement(ElementName = "MeshId")]
    [DefaultValue(-1)]
    public Int32 _meshId = -1;

    /// <summary>
    /// List of edges for this mesh
    /// </summary>
    [XmlArray("Edges")]
    [DefaultValue(null)]
    public List<EdgeGltfXml> _edges;

    /// <summary>
    /// A list of faces for this mesh
    /// </summary>
    [XmlArray("Faces")]
    [DefaultValue(null)]
    public List<FaceGltfXml> _faces;

    public MeshGltfXml()
    {
    }

    /// <summary>
    /// Constructor with given edges
    /// </summary>
    public MeshGltfXml(List<EdgeGltfXml> edges)
    {
        this._edges = edges;
    }

    /// <summary>
    /// True if the mesh contains edges
    /// </summary>
    public bool HasEdges()
    {
        return this._edges != null && this._edges.Count > 0;
    }


    public static MeshGltfXml ParseXml(XmlReader reader)
    {
        MeshGltfXml mesh = new MeshGltfXml();
        if (reader.IsEmptyElement)
        {
            return mesh;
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
                    case "MeshId":
                        {
                            mesh._meshId = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "Edges":
                        {
                            mesh._edges = GltfAssemblyParseHelper.ParseXmlList<EdgeGltfXml>(reader);
                            break;
                        }
                    case "Faces":
                        {
                            mesh._faces = GltfAssemblyParseHelper.ParseXmlList<FaceGltfXml>(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return mesh;
    }
}

/// <summary>
/// A single face info
/// </summary>
[XmlTypeAttribute("Face")]
public class FaceGltfXml
{
    /// <summary>
    /// The id of the face
    /// </summary>
    [XmlElement("ID")]
    public Int32 _id;

    /// <summary>
    /// The color index of the face
    /// </summary>
    [XmlElement("Color")]
    [DefaultValue(-2)]
    public Int32 _color = -2;

    /// <summary>
    /// The material index of the face
    /// </summary>
    [XmlElement("Material")]
    [DefaultValue(-1)]
    public Int32 _material = -1;

    public FaceGltfXml()
    {
    }

    /// <summary>
    /// Constructor with given color and material
    /// </summary>
    public FaceGltfXml(int color, int material)
    {
        this._color = color;
        this._material = material;
    }
    public static FaceGltfXml ParseXml(XmlReader reader)
    {
        FaceGltfXml face = new FaceGltfXml();
        if (reader.IsEmptyElement)
        {
            return face;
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
                    case "Color":
                        {
                            face._color = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "Material":
                        {
                            face._material = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "ID":
                        {
                            face._id = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return face;
    }
}


[XmlTypeAttribute("RenderInfo")]
public class RenderInfoGltfXml
{
    [XmlElement("label")]
    public string _label;
    public RenderInfoGltfXml()
    {
    }

    /// <summary>
    /// Constructor with given label
    /// </summary>
    public RenderInfoGltfXml(string label)
    {
        this._label = label;
    }
    /// <summary>
    /// Parses the rendeinfo instance out of the xml reader
    /// </summary>
    public static RenderInfoGltfXml ParseXml(XmlReader reader)
    {
        RenderInfoGltfXml renderInfo = new RenderInfoGltfXml();
        if (reader.IsEmptyElement)
        {
            return renderInfo;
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
                    case "label":
                        {
                            renderInfo._label = ParseHelper.GetValueAsString(reader);
                            break;
                        }                 
                }
            }
            reader.Read();
        }
        return renderInfo;
    }
}

/// <summary>
/// Stores all colors and its 32-bit id beeing used in the gltf assembly
/// </summary>
[XmlTypeAttribute("ColorInfosTable")]
public class ColorInfoTableGltfXml
{
    [XmlIgnore]
    private Dictionary<int, Color?> _convertedColor = new Dictionary<int, Color?>();

    /// <summary>
    /// complete list of all colors as string. r;g;b;a (0-255)
    /// </summary>
    /// <example>
    /// colors[1] = "57;108;172;255"
    /// 
    /// The 2. color is 57,108.172,255 -> with its id 1
    /// </example>
    [XmlElement("Color")]
    public List<string> _colors;

    public ColorInfoTableGltfXml()
    {
        this._colors = new List<string>();
    }

    /// <summary>
    /// Adds a new color to the list -> the index of the color is the current count of the list -1
    /// </summary>
    public void AddColorToTable(Color color)
    {
        Color32 color255 = color;
        this._colors.Add(color255.r.ToString() + ";" + color255.g.ToString() + ";" + color255.b.ToString() + ";" + color255.a.ToString());
    }

    /// <summary>
    /// Searches for a color for given id (index of the list)
    /// </summary>
    public Color? GetColorForIndex(Int32 index)
    {
        Color? foundColor = new Nullable<Color>();
        if (!this._convertedColor.ContainsKey(index))
        {
            foundColor = Utils.Parse255Color(this._colors[index]);
            this._convertedColor.Add(index, foundColor);
        }
        else
        {
            this._convertedColor.TryGetValue(index, out foundColor);
        }

        return foundColor;
    }

    public static ColorInfoTableGltfXml ParseXml(XmlReader reader)
    {
        ColorInfoTableGltfXml colorTable = new ColorInfoTableGltfXml();
        if (reader.IsEmptyElement)
        {
            return colorTable;
        }
        var outerDepth = reader.Depth;
        while (reader.Depth == outerDepth)
        {
            reader.Read();
        }
        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Color")
            {
                if (colorTable._colors == null) colorTable._colors = new List<string>();
                colorTable._colors.Add(ParseHelper.GetValueAsString(reader));
            }

            reader.Read();
        }

        return colorTable;
    }
}

//edge gltf

/// <summary>
/// An edge containes a geometry (only on exists in each edge definition at the same time
/// </summary>
/// <remarks>
/// Edges could contain information about colors, materials, geometry
/// </remarks>
[XmlTypeAttribute("Edge")]
public class EdgeGltfXml
{
    /// <summary>
    /// A line of an edge
    /// </summary>
    [XmlElement(ElementName = "Line")]
    public LineGltfXml _line;

    /// <summary>
    /// A circle defnition of an edge
    /// </summary>
    [XmlElement(ElementName = "Circle")]
    public CircleGltfXml _circle;

    /// <summary>
    /// A ellipse defnition of an edge
    /// </summary>
    [XmlElement(ElementName = "Ellipse")]
    public EllipseGltfXml _ellipse;

    /// <summary>
    /// A spline(curve) defnition of an edge
    /// </summary>
    [XmlElement(ElementName = "CurveTft")]
    public CurveTftGltfXml _curveTft;

    /// <summary>
    /// A polyline defnition of an edge
    /// </summary>
    [XmlElement(ElementName = "Polyline")]
    public PolylineGltfXml _polyline;

    /// <summary>
    /// A hyperbola defnition of an edge
    /// </summary>
    [XmlElement(ElementName = "Hyperbola")]
    public HyperbolaGltfXml _hyperbola;

    /// <summary>
    /// A parabola defnition of an edge
    /// </summary>
    [XmlElement(ElementName = "Parabola")]
    public ParabolaGltfXml _parabola;

    public EdgeGltfXml()
    {
    }

    public static EdgeGltfXml ParseXml(XmlReader reader)
    {
        EdgeGltfXml edge = new EdgeGltfXml();
        if (reader.IsEmptyElement)
        {
            return edge;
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
                    case "Line":
                        {
                            edge._line = LineGltfXml.ParseXml(reader);
                            break;
                        }
                    case "Circle":
                        {
                            edge._circle = CircleGltfXml.ParseXml(reader);
                            break;
                        }
                    case "Ellipse":
                        {
                            edge._ellipse = EllipseGltfXml.ParseXml(reader);
                            break;
                        }
                    case "CurveTft":
                        {
                            edge._curveTft = CurveTftGltfXml.ParseXml(reader);
                            break;
                        }
                    case "Polyline":
                        {
                            edge._polyline = PolylineGltfXml.ParseXml(reader);
                            break;
                        }
                    case "Hyperbola":
                        {
                            edge._hyperbola = HyperbolaGltfXml.ParseXml(reader);
                            break;
                        }
                    case "Parabola":
                        {
                            edge._parabola = ParabolaGltfXml.ParseXml(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return edge;
    }
}

/// <summary>
/// A line definiton. A Line contains all points to draw the line
/// </summary>
[XmlTypeAttribute("Line")]
public class LineGltfXml
{
    /// <summary>
    /// All the points in this fromat: x;y;z
    /// </summary>
    [XmlElement(ElementName = "Pnt")]
    public List<string> _points;

    public LineGltfXml()
    {
    }

    public static LineGltfXml ParseXml(XmlReader reader)
    {
        LineGltfXml line = new LineGltfXml();
        if (reader.IsEmptyElement)
        {
            return line;
        }
        var outerDepth = reader.Depth;
        while (reader.Depth == outerDepth)
        {
            reader.Read();
        }

        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Pnt")
            {
                if (line._points == null) line._points = new List<string>();
                line._points.Add(ParseHelper.GetValueAsString(reader));
            }

            reader.Read();
        }

        return line;
    }
}

/// <summary>
/// A circle defnition. If the IsArc flag is true, only start and end point properties are filled and a circle segment is drawn
/// </summary>
[XmlTypeAttribute("Circle")]
public class CircleGltfXml
{
    /// <summary>
    /// The id of the circle
    /// </summary>
    [XmlElement(ElementName = "ID")]
    public string _id;

    /// <summary>
    /// The center point: x;y;z
    /// </summary>
    [XmlElement(ElementName = "Center")]
    public string _center;

    /// <summary>
    /// X direction vector: x;y;z
    /// </summary>
    [XmlElement(ElementName = "XDir")]
    public string _xDir;

    /// <summary>
    /// y direction vector: x;y;z
    /// </summary>
    [XmlElement(ElementName = "YDir")]
    public string _yDir;

    /// <summary>
    /// Z direction vector: x;y;z
    /// </summary>
    [XmlElement(ElementName = "ZDir")]
    public string _zDir;

    /// <summary>
    /// radius
    /// </summary>
    [XmlElement(ElementName = "Radius")]
    public string _radius;

    /// <summary>
    /// Indicates if the circle is an arc
    /// </summary>
    [XmlElement(ElementName = "IsArc")]
    public bool _isArc;

    /// <summary>
    /// Start point of the arc : x;y;z
    /// </summary>
    [XmlElement(ElementName = "ArcStartPoint")]
    public string _arcStartPoint;

    /// <summary>
    /// End point of the arc: x;y;z
    /// </summary>
    [XmlElement(ElementName = "ArcEndPoint")]
    public string _arcEndPoint;

    public CircleGltfXml()
    {
    }

    /// <summary>
    /// Parses the circle/arc out of the xmlReader
    /// </summary>
    public static CircleGltfXml ParseXml(XmlReader reader)
    {
        CircleGltfXml circle = new CircleGltfXml();
        if (reader.IsEmptyElement)
        {
            return circle;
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
                    case "ID":
                        {
                            circle._id = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Center":
                        {
                            circle._center = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "XDir":
                        {
                            circle._xDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "YDir":
                        {
                            circle._yDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "ZDir":
                        {
                            circle._zDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Radius":
                        {
                            circle._radius = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "IsArc":
                        {
                            circle._isArc = ParseHelper.GetValueAsBool(reader);
                            break;
                        }
                    case "ArcStartPoint":
                        {
                            circle._arcStartPoint = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "ArcEndPoint":
                        {
                            circle._arcEndPoint = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return circle;
    }
}

/// <summary>
/// An ellipse definition. An ellipse can also be an ellipsegment if partial is set
/// </summary>
[XmlTypeAttribute("Ellipse")]
public class EllipseGltfXml
{
    [XmlElement(ElementName = "ID")]
    public string _id;

    /// <summary>
    /// Center of the ellipse: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "Center")]
    public string _center;

    /// <summary>
    /// X direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "XDir")]
    public string _xDir;

    /// <summary>
    /// Y direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "YDir")]
    public string _yDir;

    /// <summary>
    /// Z direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "ZDir")]
    public string _zDir;

    /// <summary>
    /// Major radius size
    /// </summary>
    [XmlElement(ElementName = "MajorRadius")]
    public string _majorRadius;

    /// <summary>
    /// Minor radius size
    /// </summary>
    [XmlElement(ElementName = "MinorRadius")]
    public string _minorRadius;

    /// <summary>
    /// Flag if the ellipse is partial -> an ellipsesegment will be drawn
    /// </summary>
    [XmlElement(ElementName = "IsPartial")]
    public bool _isPartial;

    /// <summary>
    /// Start point of the ellipsesegment format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "PartialStartPoint")]
    public string _partialStartPoint;

    /// <summary>
    /// End point of the ellipsesegment format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "PartialEndPoint")]
    public string _partialEndPoint;

    public EllipseGltfXml()
    {
    }

    /// <summary>
    /// Parses the ellipse out of the xmlreader
    /// </summary>
    public static EllipseGltfXml ParseXml(XmlReader reader)
    {
        EllipseGltfXml ellipse = new EllipseGltfXml();
        if (reader.IsEmptyElement)
        {
            return ellipse;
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
                    case "ID":
                        {
                            ellipse._id = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "Center":
                        {
                            ellipse._center = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "XDir":
                        {
                            ellipse._xDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "YDir":
                        {
                            ellipse._yDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "ZDir":
                        {
                            ellipse._zDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "MajorRadius":
                        {
                            ellipse._majorRadius = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "MinorRadius":
                        {
                            ellipse._minorRadius = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "IsPartial":
                        {
                            ellipse._isPartial = ParseHelper.GetValueAsBool(reader);
                            break;
                        }
                    case "PartialStartPoint":
                        {
                            ellipse._partialStartPoint = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "PartialEndPoint":
                        {
                            ellipse._partialEndPoint = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return ellipse;
    }
}

/// <summary>
/// A spline(curve) definiton. The spline contains alls its point to draw the curve
/// </summary>
[XmlTypeAttribute("CurveTft")]
public class CurveTftGltfXml
{
    /// <summary>
    /// All the points header: format : x;y;z
    /// </summary>
    [XmlElement(ElementName = "Pnt")]
    public List<string> _points;

    public CurveTftGltfXml()
    {
    }

    /// <summary>
    /// Parses the curve out ot the xmlreader
    /// </summary>
    public static CurveTftGltfXml ParseXml(XmlReader reader)
    {
        CurveTftGltfXml curveTft = new CurveTftGltfXml();
        if (reader.IsEmptyElement)
        {
            return curveTft;
        }
        var outerDepth = reader.Depth;
        while (reader.Depth == outerDepth)
        {
            reader.Read();
        }
        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Pnt")
            {
                if (curveTft._points == null) curveTft._points = new List<string>();
                curveTft._points.Add(ParseHelper.GetValueAsString(reader));
            }

            reader.Read();
        }

        return curveTft;
    }
}

/// <summary>
/// A orthogonal polyline definition. The orthogonal polyline contains all its points to render the polyline
/// </summary>
[XmlTypeAttribute("Polyline")]
public class PolylineGltfXml
{
    /// <summary>
    /// All the points header: format : x;y;z
    /// </summary>
    [XmlElement(ElementName = "Pnt")]
    public List<string> _points;

    public PolylineGltfXml()
    {
    }

    public static PolylineGltfXml ParseXml(XmlReader reader)
    {
        PolylineGltfXml polyline = new PolylineGltfXml();
        if (reader.IsEmptyElement)
        {
            return polyline;
        }
        var outerDepth = reader.Depth;
        while (reader.Depth == outerDepth)
        {
            reader.Read();
        }
        while (reader.Depth > outerDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Pnt")
            {
                if (polyline._points == null) polyline._points = new List<string>();
                polyline._points.Add(ParseHelper.GetValueAsString(reader));
            }

            reader.Read();
        }

        return polyline;
    }
}

/// <summary>
/// A hyperbola definition. If the ImageAxis has a value, only a incohate form of the hyperbola will be rendered
/// </summary>
[XmlTypeAttribute("Hyperbola")]
public class HyperbolaGltfXml
{
    /// <summary>
    /// Center point of the hyperbola format : x;y;z
    /// </summary>
    [XmlElement(ElementName = "Center")]
    public string _center;

    /// <summary>
    /// X direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "XDir")]
    public string _xDir;

    /// <summary>
    /// Y direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "YDir")]
    public string _yDir;

    /// <summary>
    /// Z direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "ZDir")]
    public string _zDir;

    /// <summary>
    /// Major semiaxis size
    /// </summary>
    [XmlElement(ElementName = "SemiAxis")]
    public string _semiAxis;

    /// <summary>
    /// Image semiaxis size
    /// </summary>
    [XmlElement(ElementName = "SemiImageAxis")]
    public string _semiImageAxis;

    public HyperbolaGltfXml()
    {
    }

    /// <summary>
    /// Parses the hyperbola out of the xmlreader
    /// </summary>
    public static HyperbolaGltfXml ParseXml(XmlReader reader)
    {
        HyperbolaGltfXml hyperbola = new HyperbolaGltfXml();
        if (reader.IsEmptyElement)
        {
            return hyperbola;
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
                    case "Center":
                        {
                            hyperbola._center = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "XDir":
                        {
                            hyperbola._xDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "YDir":
                        {
                            hyperbola._yDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "ZDir":
                        {
                            hyperbola._zDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "SemiAxis":
                        {
                            hyperbola._semiAxis = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "SemiImageAxis":
                        {
                            hyperbola._semiImageAxis = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return hyperbola;
    }
}

/// <summary>
/// A parabola definition
/// </summary>
[XmlTypeAttribute("Parabola")]
public class ParabolaGltfXml
{
    /// <summary>
    /// Center point of the parabola format : x;y;z
    /// </summary>
    [XmlElement(ElementName = "Center")]
    public string _center;

    /// <summary>
    /// X direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "XDir")]
    public string _xDir;

    /// <summary>
    /// Y direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "YDir")]
    public string _yDir;

    /// <summary>
    /// Z direction vector: format: x;y;z
    /// </summary>
    [XmlElement(ElementName = "ZDir")]
    public string _zDir;

    /// <summary>
    /// Focal distance of the parabola
    /// </summary>
    [XmlElement(ElementName = "FocalDistance")]
    public string _semiAxis;

    public ParabolaGltfXml()
    {
    }

    /// <summary>
    /// Parses the parabola out of the xmlreader
    /// </summary>
    public static ParabolaGltfXml ParseXml(XmlReader reader)
    {
        ParabolaGltfXml parabola = new ParabolaGltfXml();
        if (reader.IsEmptyElement)
        {
            return parabola;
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
                    case "Center":
                        {
                            parabola._center = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "XDir":
                        {
                            parabola._xDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "YDir":
                        {
                            parabola._yDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "ZDir":
                        {
                            parabola._zDir = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                    case "FocalDistance":
                        {
                            parabola._semiAxis = ParseHelper.GetValueAsString(reader);
                            break;
                        }
                }
            }

            reader.Read();
        }

        return parabola;
    }
}
