/*
 * Reads typed values from an XmlReader that is positioned on an element's start tag. The scalar
 * readers skip ahead to the first text node and convert it with XmlConvert, which uses
 * culture-independent formats. The composite readers for colors, vectors, quaternions and lists
 * walk the nodes below the starting element. They hand each recognised child to a scalar reader,
 * or to another composite reader for nested values. Every helper leaves the reader on a closing
 * tag, so the caller's own Read moves on to the next node without skipping a sibling.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public static class ParseHelper
{
    public static string GetValueAsString(XmlReader reader)
    {
        // A self-closing element has no text, so it yields an empty string without moving the
        // reader; otherwise the text is read and the reader stops on the closing tag after it.
        if (reader.IsEmptyElement)
        {
            return string.Empty;
        }
        while (reader.NodeType != XmlNodeType.Text)
        {
            reader.Read();
        }
        return reader.ReadString();
    }

    /// <summary>
    /// Unlike the string reader, there is no empty-element check here. XmlConvert.ToInt32 accepts
    /// only invariant digits with an optional sign, and it throws on other text or on values beyond
    /// Int32 range.
    /// </summary>
    public static int GetValueAsInt(XmlReader reader)
    {
        while (reader.NodeType != XmlNodeType.Text)
        {
            reader.Read();
        }
        return XmlConvert.ToInt32(reader.ReadString());
    }
    
    /// <summary>
    /// XmlConvert.ToBoolean accepts true, false, 1 or 0 after trimming whitespace; other text, such
    /// as True, throws a FormatException.
    /// </summary>
    public static bool GetValueAsBool(XmlReader reader)
    {
        while (reader.NodeType != XmlNodeType.Text)
        {
            reader.Read();
        }
        return XmlConvert.ToBoolean(reader.ReadString());
    }

    public static float GetValueAsFloat(XmlReader reader)
    {
        while (reader.NodeType != XmlNodeType.Text)
        {
            reader.Read();
        }
        // The text is parsed as a double and then narrowed, so a value like 1e39 fits a double but
        // becomes positive infinity as a float. INF, -INF and NaN are accepted in their XML Schema
        // spelling.
        return (float)XmlConvert.ToDouble(reader.ReadString());
    }

    public static Color GetValueAsColor(XmlReader reader)
    {
        // Starts from opaque black (0,0,0,1), so channels with no child keep those values:
        // <color><r>1</r></color> gives (1,0,0,1), and a missing a stays 1.
        Color color = Color.black;
        int _currentDepth;
        _currentDepth = reader.Depth;
        // Steps off the start tag to the first node inside the element, which is usually
        // whitespace or the first child.
        while (reader.Depth == _currentDepth)
            reader.Read();
        // Runs until the reader climbs back to the starting depth, which is the element's closing
        // tag. Self-closing children are skipped and keep their default, and a repeated channel is
        // overwritten by the later one.
        while (reader.Depth > _currentDepth) {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                switch (reader.Name) {
                    case "r":
                        color.r = GetValueAsFloat(reader);
                        break;
                    case "g":
                        color.g = GetValueAsFloat(reader);
                        break;
                    case "b":
                        color.b = GetValueAsFloat(reader);
                        break;
                    case "a":
                        color.a = GetValueAsFloat(reader);
                        break;
                }
            }
            // After a channel is read the reader sits on that child's closing tag, and this Read
            // moves past it.
            reader.Read();
        }
        return color;
    }

    public static Vector3 GetValueAsVector3(XmlReader reader)
    {
        // Uses the same walk as the color reader; an absent x, y or z stays 0.
        Vector3 vector3 = Vector3.zero;
        int _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "x":
                        vector3.x = GetValueAsFloat(reader);
                        break;
                    case "y":
                        vector3.y = GetValueAsFloat(reader);
                        break;
                    case "z":
                        vector3.z = GetValueAsFloat(reader);
                        break;
                }
            }
            reader.Read();
        }
        return vector3;
    }
    
    public static Vector3? GetValueAsNullableVector3(XmlReader reader)
    {
        Vector3? nullableVector3 = null;
        Vector3 vector3 = Vector3.zero;   
        bool isAssigned = false;
        int _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "x":
                        vector3.x = GetValueAsFloat(reader);
                        isAssigned = true;
                        break;
                    case "y":
                        vector3.y = GetValueAsFloat(reader);
                        isAssigned = true;
                        break;
                    case "z":
                        vector3.z = GetValueAsFloat(reader);
                        isAssigned = true;
                        break;
                }
            }
            reader.Read();
        }
        // Null comes back only when no non-empty x, y or z child was read; a lone <y>2</y> gives
        // (0,2,0), not null.
        if (isAssigned)
        {
            nullableVector3 = vector3;
        }
        return nullableVector3;
    }

    public static Vector2 GetValueAsVector2(XmlReader reader)
    {
        Vector2 vector2 = Vector2.zero;
        int _currentDepth;
        _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "x":
                        vector2.x = GetValueAsFloat(reader);
                        break;
                    case "y":
                        vector2.y = GetValueAsFloat(reader);
                        break;
                }
            }
            reader.Read();
        }
        return vector2;
    }

    public static Quaternion GetValueAsQuaternion(XmlReader reader)
    {
        // Starts from identity (0,0,0,1). Components are set directly with no normalisation, so
        // the result holds exactly the four numbers in the XML.
        Quaternion quaternion = Quaternion.identity;
        int _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "x":
                        quaternion.x = GetValueAsFloat(reader);
                        break;
                    case "y":
                        quaternion.y = GetValueAsFloat(reader);
                        break;
                    case "z":
                        quaternion.z = GetValueAsFloat(reader);
                        break;
                    case "w":
                        quaternion.w = GetValueAsFloat(reader);
                        break;
                    // eulerAngles, in degrees, replaces all four components through Unity's
                    // setter, so children apply in document order. An x after eulerAngles
                    // overwrites one component of that rotation, while eulerAngles after x
                    // discards it. The nested call returns on the eulerAngles closing tag, which
                    // the Read below steps past.
                    case "eulerAngles":
                        quaternion.eulerAngles = GetValueAsVector3(reader);
                        break;
                }
            }
            reader.Read();
        }
        return quaternion;
    }

    public static List<string> GetValueAsListString(XmlReader reader)
    {
        List<string> listString = new List<string>();
        int _currentDepth;
        _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            // Every non-empty child becomes one item whatever its name, in document order;
            // self-closing children are dropped rather than added as empty strings.
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                listString.Add(GetValueAsString(reader));
            }
            reader.Read();
        }
        return listString;
    }
    
    public static List<float> GetValueAsListFloat(XmlReader reader)
    {
        List<float> listFloat = new List<float>();
        int _currentDepth;
        _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                // A child whose text does not parse as a float throws, and the list built so far
                // is not returned.
                listFloat.Add(GetValueAsFloat(reader));
            }
            reader.Read();
        }
        return listFloat;
    }
    
    public static List<int> GetValueAsListInt(XmlReader reader)
    {
        List<int> listInt = new List<int>();
        int _currentDepth;
        _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                // Items are converted with XmlConvert.ToInt32, so a decimal such as 2.5 throws
                // instead of being truncated.
                listInt.Add(GetValueAsInt(reader));
            }
            reader.Read();
        }
        return listInt;
    }

    public static List<Vector3> GetValueAsListVector3(XmlReader reader)
    {
        List<Vector3> listVector3 = new List<Vector3>();
        int _currentDepth;
        _currentDepth = reader.Depth;
        while (reader.Depth == _currentDepth)
            reader.Read();
        while (reader.Depth > _currentDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                // Each child is parsed as its own vector from x, y and z grandchildren. The nested
                // call ends on the child's closing tag, so the Read below moves to the next child.
                listVector3.Add(GetValueAsVector3(reader));
            }
            reader.Read();
        }
        return listVector3;
    }
}
