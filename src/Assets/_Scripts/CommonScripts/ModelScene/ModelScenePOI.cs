/*
 * Holds the state of one scene point of interest: camera, interface, 3D scene and marker
 * sub-models, plus editor data that is excluded from XML and JSON. The static defaultState records
 * the first instance constructed since the last ResetDefaultStates, and that instance is set up
 * differently from later ones. Data comes in through XmlSerializer in LoadFromText, through the
 * hand-written reader walk in ParseXml, or from a back-end step through UpdatePoiWithBackEndStep.
 * GetXMLFragsDefaultState writes the serializable part back out as an XML fragment, and
 * ModelScenePOIMedia records one attachment.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Class which represents the model of a scene POI
/// </summary>
[XmlRoot("DefaultState")]
[System.Serializable]
public class ModelScenePOI
{
	// --- INDIVIDUAL MODEL MEMBERS ---

	#region members
	[XmlElement ("Id")]
	public string m_id = "Default";
	[XmlElement("Camera")]
    /// <summary>
    /// This object define camera properties like camera positions ,projection (perspecti / orthographic) speed and limits
    /// </summary>
    public ModelSceneCamera m_sceneCameraModel;
	[XmlElement("Interface")]
	public ModelSceneInterface m_sceneInterfaceModel = new ModelSceneInterface();
	[XmlElement("Scene3D")]
	public ModelScene3D m_scene3DModel = new ModelScene3D();
	[XmlElement("Markers")]
	public ModelSceneMarker m_sceneMarkerModel;

	/// <summary>
	/// Editor data that neither serializer writes. It is filled from a back-end step, and the copy
	/// constructor carries it over only in editor mode.
	/// </summary>
	[JsonIgnore]
	[XmlIgnore]
	public string _name;
	[JsonIgnore]
	[XmlIgnore]
	public int _sortId;
	[JsonIgnore]
	[XmlIgnore]
	public string _complementaryInformation;
	[JsonIgnore]
	[XmlIgnore]
	public List<ModelScenePOIMedia> _medias;

	[JsonIgnore]
	[XmlIgnore]
	public bool allreadyPlayAnimation = false;
	#endregion

	/// <summary>
	/// The default state of the model. if it exist ONLY THIS CAN BE IN A SCENE (ScenePOI) at the same time.
	/// It reset camera limits whever it change. It store here some information that possibly change.<para/>
	/// </summary>
	private static  ModelScenePOI defaultState;

	// --- CONSTRUCTORS ---
  
	public ModelScenePOI()
	{
		// XmlSerializer also calls this constructor, so deserialized instances count too. The
		// first instance keeps the interface and 3D models from the field initializers. It gets a
		// camera model only in model viewer or external viewer mode, and its marker model stays
		// null until parsing or deserialization sets one.
		if (defaultState == null)
		{
			defaultState = this;
			if (AbstractControler.IsModelViewerMode || AbstractControler.IsExternalViewerMode)
			{
				m_sceneCameraModel = new ModelSceneCamera();
			}
		}
		else
		{
			// Later instances get their own fresh camera, interface, 3D and marker models, which
			// replace the objects the field initializers created.
			if (m_sceneCameraModel == null)
				m_sceneCameraModel = new ModelSceneCamera();
			m_sceneInterfaceModel = new ModelSceneInterface();
			m_scene3DModel = new ModelScene3D();
			m_sceneMarkerModel = new ModelSceneMarker();
		}
    }

	/// <summary>
	/// Deep-copies each non-null sub-model through its own copy constructor. If the source's
	/// interface or 3D model is null, the initializer defaults remain. This constructor never reads
	/// or sets defaultState.
	/// </summary>
	public ModelScenePOI( ModelScenePOI toCopy )
	{
        m_id = toCopy.m_id;

        if (toCopy.m_sceneCameraModel != null)
		    m_sceneCameraModel = new ModelSceneCamera(toCopy.m_sceneCameraModel);

		if (toCopy.m_sceneInterfaceModel != null)
			m_sceneInterfaceModel = new ModelSceneInterface(toCopy.m_sceneInterfaceModel);

		if (toCopy.m_scene3DModel != null)
			m_scene3DModel = new ModelScene3D(toCopy.m_scene3DModel);

		if (toCopy.m_sceneMarkerModel != null)
			m_sceneMarkerModel = new ModelSceneMarker(toCopy.m_sceneMarkerModel);
		if(AbstractControler.IsEditorMode)
		{
			_name = toCopy._name;
			_sortId = toCopy._sortId;
			_complementaryInformation = toCopy._complementaryInformation;
			// The copy always gets a new list, empty when the source has no medias, so the two
			// instances never share one list.
			_medias = new List<ModelScenePOIMedia>();
			if (toCopy._medias != null)
			{
				foreach (var media in toCopy._medias)
				{
					_medias.Add(new ModelScenePOIMedia(media));
				}
			}
		}
	}

	public void RecalculateLimits()
	{
		ModelLimits.RecalculateLimits();
	}

	/// <summary>
	/// Never returns null. Without a camera model or its limits, this returns a freshly constructed
	/// ModelLimits.
	/// </summary>
	public ModelLimits GetModelLimits()
	{
		if (m_sceneCameraModel != null && m_sceneCameraModel.Limits != null)
		{
			return m_sceneCameraModel.Limits;
		}
		return new ModelLimits();
	}

	public List<ModelSceneMediaMarker> GetMedias()
	{
		return m_sceneMarkerModel.CheckPOIMedias();
	}

	/// <summary>
	/// Replaces name, sort id, complementary information, medias and 3D annotations with the step's
	/// values. A null step leaves everything untouched. Each attachment becomes a media whose id is
	/// the attachment's storageId.
	/// </summary>
	public void UpdatePoiWithBackEndStep(ModelBackEndStep step)
	{
		if(step != null)
		{
			_name = step.name;
			_sortId = step.Id;
			_complementaryInformation = step.complementaryInformation;
			_medias = new List<ModelScenePOIMedia>();
			if (step.attachments != null && step.attachments.Count >0 )
			{
				foreach (var m in step.attachments)
				{
					_medias.Add(new ModelScenePOIMedia(m.storageId, m.name, m.contentType, m.progress));
				}
			}
			m_scene3DModel._annotations = new List<ModelBackEndAnnotation>();
			if (step.annotations != null && step.annotations.Count > 0)
			{
				foreach (var annotation in step.annotations)
				{
					// Annotations without nameLang are dropped, so the annotation list can end up
					// shorter than the step's list.
					if (annotation.nameLang != null)
					{
						m_scene3DModel._annotations.Add(new ModelBackEndAnnotation(annotation));
					}
				}
			}
		}
	}

	/// <summary>
	/// Refreshes only the media list from the step's attachments and leaves name, sort id and
	/// annotations as they were.
	/// </summary>
	public void UpdatePoiMediaWithBackEndStep(ModelBackEndStep step)
	{
		if (step != null)
		{
			_medias = new List<ModelScenePOIMedia>();
			if (step.attachments != null && step.attachments.Count > 0)
			{
				foreach (var m in step.attachments)
				{
					_medias.Add(new ModelScenePOIMedia(m.storageId, m.name, m.contentType, m.progress));
				}
			}
		}
	}

	/// <summary>
	/// DEPRECATED should only be used for PointOfInterest FIRST step
	/// </summary>
	public void InitDefaultState()
	{
		if (m_scene3DModel != null)
			m_scene3DModel.UpdateDeleteObjects();
		BroadcastMarkers();
	}

	public void CleanDefaultState()
	{
		m_id = "Default";
		Clean();
    }
    
	/// <summary>
	/// Once this is cleared, the next ModelScenePOI constructed becomes the new default state. The
	/// camera model's own defaults are reset at the same time.
	/// </summary>
	public static void ResetDefaultStates()
	{
		defaultState = null;
	    ModelSceneCamera.ResetDefaultStates();
	}

	/// <summary>
	/// Expects non-null camera, interface and 3D models. It clears the camera settings, keeping
	/// camera positions only in external viewer mode, points the interface back to the built-in
	/// resource layouts, drops the markers and strips the temporary sw-material content.
	/// </summary>
	public void Clean()
	{
		if (!AbstractControler.IsExternalViewerMode)
		{
			m_sceneCameraModel.m_cameraPositions = null;
		}
		m_sceneCameraModel.m_modelProjectionType = null;
		m_sceneCameraModel.m_speeds = null;
		m_sceneCameraModel.m_limits = null;
		m_sceneCameraModel.m_controls = null;

		m_sceneInterfaceModel.m_uiXmlFileName = "Default3D";
		m_sceneInterfaceModel.m_interfaceLocalization = "resource";
		m_sceneInterfaceModel.m_styleXmlFileName = string.Empty;
		m_sceneInterfaceModel.m_styleLocalization = string.Empty;
		m_sceneInterfaceModel.m_LoadingScreenXmlFileName = "LoadingScreen";
		m_sceneInterfaceModel.m_LoadingScreenLocalization = "resource";


		m_sceneMarkerModel = null;

		// Removes only material animations flagged ISswMaterial. Animations of other types stay in
		// the list.
		m_scene3DModel.m_animations.RemoveAll(anim => anim.GetType() == typeof(ModelScene3DMaterialAnimation) && ((ModelScene3DMaterialAnimation)anim).ISswMaterial);
		m_scene3DModel.m_objects.RemoveAll(obj => obj.IsTemporarySwMaterialObject);
	}

	public void ComputeUnitMeasure()
	{
		m_scene3DModel.m_unit = MeasureUnit.mm;
	} 

	/// <summary>
	/// Serializes with root "DefaultState", without an XML declaration and with an empty namespace
	/// mapping. The result is a bare element fragment with no xsi or xsd attributes.
	/// </summary>
	public string GetXMLFragsDefaultState()
	{
		MemoryStream ms = new MemoryStream();

		XmlSerializer xs = new XmlSerializer( typeof(ModelScenePOI), new XmlRootAttribute("DefaultState") );
        // Control second parameter to prevent no default namespace 'xmlns:xsi', 'xmlns:xsd'
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("", "");

		XmlWriterSettings settings = new XmlWriterSettings();
		settings.OmitXmlDeclaration = true;
		settings.Encoding = Encoding.UTF8;
		XmlWriter xw = XmlWriter.Create(ms , settings );
		xs.Serialize( xw, this, ns );
		// Rewinds the stream the writer filled so that the reader starts at the first byte.
		ms.Position = 0;
		string XMLStringData;
		using( StreamReader sr = new StreamReader( ms ) )
		{
			XMLStringData = sr.ReadToEnd();
		}
		return XMLStringData;
	}

	/// <summary>
	/// Strips special characters, then deserializes. The "as" cast yields null if the result is not
	/// a ModelScenePOI.
	/// </summary>
	public static  ModelScenePOI LoadFromText(string text)
	{
		// deserialize from string
		text = Utils.GetCleanedSpecialCharacterString(text); // Special character delete
		XmlSerializer serializer = new XmlSerializer( typeof(ModelScenePOI) );
		XmlReaderSettings readerSettings = new XmlReaderSettings();
		// DTDs are rejected and the null resolver means no external resources are fetched while
		// reading.
		readerSettings.DtdProcessing = DtdProcessing.Prohibit;
		readerSettings.XmlResolver = null;
		return serializer.Deserialize( XmlReader.Create( new StringReader( text ), readerSettings ) ) as ModelScenePOI;
	}

	// --- PARSING METHODS ---

	public static ModelScenePOI ParseXml( XmlReader reader )
	{
		ModelScenePOI modelScene = new ModelScenePOI();

		// Walks forward from the current element at depth d. It first skips nodes still at depth
		// d, such as the start tag, then handles every deeper node until the reader comes back to
		// depth d.
		int element_Depth = reader.Depth;

		while( reader.Depth == element_Depth )
			reader.Read();

		while( reader.Depth > element_Depth )
		{
			// Empty elements are skipped, so sub-models keep their constructor defaults when their
			// element is empty.
			if( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement )
			{
				switch( reader.Name )
				{
					case "Id": modelScene.m_id = Utils.SpecialCaracterHandle( ParseHelper.GetValueAsString( reader ),false ); break;
					case "Camera": modelScene.m_sceneCameraModel = ModelSceneCamera.ParseXml( reader ); break;
					case "Interface": modelScene.m_sceneInterfaceModel = ModelSceneInterface.ParseXml( reader ); break;
					case "Scene3D": modelScene.m_scene3DModel = ModelScene3D.ParseXml( reader ); break;
					case "Markers": modelScene.m_sceneMarkerModel = ModelSceneMarker.ParseXml( reader ); break;
					default :
					Debug.LogWarning("reader.Name not found "+ reader.Name); break;
				}
			}
			reader.Read();
		}
		return modelScene;
	}

	public void BroadcastMarkers()
	{
		if (m_sceneMarkerModel != null)
			m_sceneMarkerModel.BroadcastAllMarkers();
	}
    
}

/// <summary>
/// Record of one attachment: storage id, display name, content type and progress.
/// </summary>
public class ModelScenePOIMedia
{
	public string _id;
	public string _name;
	public string _contentType;
	public float _progress;

	public ModelScenePOIMedia()
	{

	}
	public ModelScenePOIMedia(ModelScenePOIMedia toCopy)
	{
		_id = toCopy._id;
		_name = toCopy._name;
		_contentType = toCopy._contentType;
	}
	public ModelScenePOIMedia(string id, string name, string contentType, float progress)
	{
		_id = id;
		_name = name;
		_contentType = contentType;
		_progress = progress;
	}
}
