/*
 * Holds a cross-section plane, given as a forward axis and a point, as a timeline transform entry,
 * and reads it back from XML. SetTransform ignores the object it is given and writes global shader
 * state instead. ParseXml builds a setter by walking the child elements of the reader's current
 * node.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Class used to store transform modifications of a game object in timeline
/// </summary>
public class GlobalTransformSetter : TransformSetter
{
   /// <summary>
   /// These element names match the ones ParseXml reads, so serialized output and the manual parser
   /// use the same names.
   /// </summary>
   [XmlElement("CrossSectionAxisFwd")]
   public Vector3 _crossSectionAxisFwd;
   
   [XmlElement("CrossSectionPosition")]
   public Vector3 _crossSectionPosition;

   #region CONSTRUCTORS

   public GlobalTransformSetter() : base() 
   {
   }

   /// <summary>
   /// Copies the cross-section axis and position from toCopy; CreateCopy uses this constructor.
   /// </summary>
   public GlobalTransformSetter(GlobalTransformSetter toCopy) : base()
   {
       _crossSectionAxisFwd = toCopy._crossSectionAxisFwd ;
       _crossSectionPosition = toCopy._crossSectionPosition;
   }
   
   public GlobalTransformSetter(Vector3 axisFwd, Vector3 position) : base()
   {
       _crossSectionAxisFwd = axisFwd;
       _crossSectionPosition = position;
       
       Debug.Log("Create inverse bal " + _crossSectionPosition);
   }

   #endregion

   /// <summary>
   /// Both parameters are unused. The values are global and stay set until something else changes
   /// them, and the keyword enables the CLIP_PLANE variant in shaders that declare it.
   /// </summary>
   public override void SetTransform(GameObject gameobject, bool alphaOnly = false)
   {
       Shader.SetGlobalVector("_SectionPlane", _crossSectionAxisFwd);
       Shader.SetGlobalVector("_SectionPoint", _crossSectionPosition);
       Shader.EnableKeyword("CLIP_PLANE");
       Shader.SetGlobalFloat("_BackfaceExtrusion", 1);
   }
   
   public GlobalTransformSetter CreateCopy()
   {
       return new GlobalTransformSetter(this);
   }

   #region PARSE

   /// <summary>
   /// Reader current xml node and fill accordingly
   /// </summary>.
   public new static GlobalTransformSetter ParseXml(XmlReader reader)
   {
       var setter = new GlobalTransformSetter();
       // The first loop reads until the depth changes, which steps into the children, and the
       // second loop runs while inside them. For example, starting on <Setter> at depth 2, reading
       // stops on a child at depth 3, and the loop ends on </Setter> back at depth 2.
       var initialDepth = reader.Depth;
       while (reader.Depth == initialDepth)
           reader.Read();
       while (reader.Depth > initialDepth)
       {
           if (reader.NodeType == XmlNodeType.Element)
           {
               // Empty elements carry no value, so they are logged and skipped like unknown names.
               if (!reader.IsEmptyElement)
               {
                   switch (reader.Name)
                   {
                       case "IdHashObject":
                           setter._hashNameObject = ParseHelper.GetValueAsInt(reader);
                           break;
                       case "LocalPosition":
                           setter._localPosition = ParseHelper.GetValueAsVector3(reader);
                           break;
                       case "LocalRotation":
                           setter._localRotation = ParseHelper.GetValueAsQuaternion(reader);
                           break;
                       case "Transparency":
                           setter._transparencyAlpha = ParseHelper.GetValueAsFloat(reader);
                           break;
                       case "CrossSectionAxisFwd":
                           setter._crossSectionAxisFwd = ParseHelper.GetValueAsVector3(reader);
                           break;
                       case "CrossSectionPosition":
                           setter._crossSectionPosition = ParseHelper.GetValueAsVector3(reader);
                           break;
                       default:
                           Debug.LogWarning("reader.Name not found " + reader.Name);
                           break;
                   }
               }
               else
               {
                   Debug.LogWarning("reader.Name not found " + reader.Name);
               }
           }
           // Moves to the next node so that the depth check can end the loop.
           reader.Read();
       }
       
       return setter;
   }

   #endregion
}
