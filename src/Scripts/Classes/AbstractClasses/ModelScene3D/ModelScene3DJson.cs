/*
 * Keeps the file name, id and placement of a legacy model entry so older projects still load their
 * settings; it never loads geometry itself, and ModelScene3DGlb can be built from it to do so.
 */
using System.Xml;
using UnityEngine;

[System.Obsolete("Used for tft 3D model, now we use GLB format, Keep it to keep the filename and id for old my3dplayer tft model")]
[System.Serializable]
public class ModelScene3DJson : ModelScene3DSource
{
	public ModelScene3DJson():base()
	{
	}

	public ModelScene3DJson(string modelName, bool isDownloadTextureOnly = false) : base()
	{
		m_fileName = modelName;
		m_id = modelName;
	}

	/// <summary>
	/// Shares the same scene object as the original.
	/// </summary>
	public ModelScene3DJson(ModelScene3DJson toCopy) : base()
	{
		m_fileName = toCopy.m_fileName;
		m_id = toCopy.m_id;
		m_defaultVisibility = toCopy.m_defaultVisibility;
		m_isInBoundingBox = toCopy.m_isInBoundingBox;
		m_parentObj = toCopy.m_parentObj;
		m_position = toCopy.m_position;
		m_rotation = toCopy.m_rotation;
		m_scale = toCopy.m_scale;
		m_sourceObject = toCopy.m_sourceObject;
	}

	public override ModelScene3DSource CreateCopy()
	{
		return new ModelScene3DJson(this);
	}

	/// <summary>
	/// Nothing is loaded for this legacy type.
	/// </summary>
	public override bool LoadObject()
	{
		return false;
	}

	/// <summary>
	/// Reads the same child elements as the GLB version; empty or unknown elements leave defaults,
	/// the unknown ones with a warning.
	/// </summary>
	public static new ModelScene3DJson ParseXml(XmlReader reader)
	{
		ModelScene3DJson ret = new ModelScene3DJson();

		// [IMPORTANT] Suppose que l'element courrant est un "Model" element.
		int parentDepth = reader.Depth;

		// Go the next element.
		while (reader.Depth == parentDepth)
			reader.Read();

		while (reader.Depth > parentDepth)
		{
			if (reader.NodeType == XmlNodeType.Element &&
				!reader.IsEmptyElement)
			{
				switch (reader.Name)
				{
					case "FileName":
						ret.m_fileName = ParseHelper.GetValueAsString(reader);
						break;
					case "Id":
						ret.m_id = ParseHelper.GetValueAsString(reader);
						break;
					case "DefaultVisibility":
						ret.m_defaultVisibility = ParseHelper.GetValueAsBool(reader);
						break;
					case "IsInBoundingBox":
						ret.m_isInBoundingBox = ParseHelper.GetValueAsBool(reader);
						break;
					case "Parent":
						ret.m_parentObj = ParseHelper.GetValueAsString(reader);
						break;
					case "Position":
						ret.m_position = ParseHelper.GetValueAsVector3(reader);
						break;
					case "Rotation":
						ret.m_rotation = ParseHelper.GetValueAsVector3(reader);
						break;
					case "Scale":
						ret.m_scale = ParseHelper.GetValueAsVector3(reader);
						break;
					default:
						Debug.LogWarning("reader.Name not found " + reader.Name);
						break;
				}
			}

			reader.Read();
		}

		return ret;
	}
}
