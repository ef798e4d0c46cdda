/*
 * Records an object's local position, local rotation and an optional transparency, and identifies
 * the object by a hash of its name path. An instance is filled in one of four ways: from XML
 * through ParseXml, by copying, from explicit values, or from a live GameObject. SetTransform
 * writes the stored pose back and, when alpha is set, changes every child material. A transparency
 * of -1 means "leave materials alone". UpdateTransformSetterPositionAndRotation refreshes the
 * stored pose from an object without touching the hash or alpha.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class TransformSetter
{
    /// <summary>
    /// -1 until a hash is set by a constructor or parsed from XML.
    /// </summary>
    [XmlElement("IdHashObject")]
    public int _hashNameObject = -1;

    [XmlElement("LocalPosition")]
    public Vector3 _localPosition;

    [XmlElement("LocalRotation")]    
    public Quaternion _localRotation;

    /// <summary>
    /// -1 is the sentinel that makes SetTransform skip all material changes.
    /// </summary>
    [XmlElement("Transparency")]
    public float _transparencyAlpha = -1;

    /// <summary>
    /// Not serialized; set only by the GameObject constructor and by SetTransform, and not carried
    /// over by the copy constructor.
    /// </summary>
    [XmlIgnore]
    public GameObject _gameobject;

    public TransformSetter() { }

    public TransformSetter(TransformSetter toCopy)
    {
        _hashNameObject = toCopy._hashNameObject;
        _localPosition = toCopy._localPosition;
        _localRotation = toCopy._localRotation;
        _transparencyAlpha = toCopy._transparencyAlpha;
    }

    public TransformSetter(int hash, Vector3 localPosition, Quaternion localRotation, float alpha = -1)
    {
        _hashNameObject = hash;
        _localPosition = localPosition;
        _localRotation = localRotation;
        _transparencyAlpha = alpha;
    }

    public TransformSetter(GameObject gameobject)
    {
        // Animator.StringToHash of the recursive name path gives the same int for the same path,
        // so objects are matched by their place in the hierarchy.
        _hashNameObject = Animator.StringToHash(Utils.GetRecursiveNamePath(gameobject));
        _localPosition = gameobject.transform.localPosition;
        _localRotation = gameobject.transform.localRotation;
        _transparencyAlpha = -1;
        _gameobject = gameobject;
    }

    public void UpdateTransformSetterPositionAndRotation(GameObject gameobject)
    {
        _localPosition = gameobject.transform.localPosition;
        _localRotation = gameobject.transform.localRotation;
    }

    public virtual void SetTransform(GameObject gameobject, bool alphaOnly = false)
    {
        if (gameobject != null)
        {
            // alphaOnly leaves position and rotation untouched and only applies transparency.
            if (!alphaOnly)
            {
                gameobject.transform.localPosition = _localPosition;
                gameobject.transform.localRotation = _localRotation;
            }

            
            if (_transparencyAlpha != -1)
            {
                // Passing true includes inactive children, so hidden parts also get the new alpha.
                List<Renderer> renderList = gameobject.GetComponentsInChildren<Renderer>(true).ToList();
                if (renderList != null && renderList.Count > 0)
                {
                    foreach (var mat in renderList)
                    {
                        // Renderer.materials gives this renderer its own material instances, so
                        // changes do not affect shared materials.
                        foreach (var item in mat.materials)
                        {
                            // Only exactly 1 switches to opaque; any other value, e.g. 0.5 or 0,
                            // uses transparent mode.
                            if (_transparencyAlpha == 1)
                            {
                                Utils.SetRenderMode(item, Utils.RenderingMode.Opaque);
                            }
                            else
                            {
                                Utils.SetRenderMode(item, Utils.RenderingMode.Transparent);
                            }
                            // Keeps the material's RGB and replaces only the alpha.
                            item.color = new Color(item.color.r, item.color.g, item.color.b, _transparencyAlpha);
                        }
                    }
                }
            }
            // Remembers the last object this setter was applied to.
            _gameobject = gameobject;
        }
        else
        {
            // A null object only logs the hash; no stored state changes.
            Debug.LogWarning("Can't fin gameobject for hashname " + _hashNameObject);
        }
    }

    public virtual TransformSetter CreateCopy()
    {
        return new TransformSetter(this);
    }

    public static TransformSetter ParseXml(XmlReader reader)
    {
        TransformSetter transform = new TransformSetter();

        int iCurrentDepth = reader.Depth;

        while (reader.Depth == iCurrentDepth)
        {
            reader.Read();
        }

        while (reader.Depth > iCurrentDepth)
        {
            if ((reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement))
            {
                switch (reader.Name)
                {
                    case "IdHashObject":
                        {
                            transform._hashNameObject = ParseHelper.GetValueAsInt(reader);
                            break;
                        }
                    case "LocalPosition":
                        {
                            transform._localPosition = ParseHelper.GetValueAsVector3(reader);
                            break;
                        }

                    case "LocalRotation":
                        {
                            transform._localRotation = ParseHelper.GetValueAsQuaternion(reader);
                            break;
                        }
                    case "Transparency":
                        {
                            transform._transparencyAlpha = ParseHelper.GetValueAsFloat(reader);
                            break;
                        }
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        return transform;
    }
}
