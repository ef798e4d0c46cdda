/*
 * Loads a GLB-based 3D model into the scene, either from a zip already stored under the persistent
 * data path or from a zip that the shared GltfCommunicator downloads and extracts. LoadObject
 * picks the source; the download path comes back through DownloadAndExtractZipDone, which runs
 * LoadGlbOnScene for a full load or only the assembly XML and material download when
 * _assemblyXmlLoadOnly was set by GetFromXml or DownloadOnlineZipToStoreAndDownloadMatFromXml.
 * LoadGlbOnScene feeds the GLB stream and assembly XML to a custom scene importer, parents the
 * result under ModelScene3D.SceneObjects, then LoadModelComplete applies the stored transform and
 * signals completion one frame later. ParseXml builds an instance from a serialized "Model"
 * element.
 */
using System.IO.Compression;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityGLTF;
using System.Threading;

[System.Serializable]
public class ModelScene3DGlb : ModelScene3DSource
{
	/// <summary>
	/// Created lazily in LoadGlbOnScene as a DefaultImporterFactory and cast back to that type
	/// there, so any factory assigned here must be of that type.
	/// </summary>
	ImporterFactory m_modelLoader;

	/// <summary>
	/// When true, a finished download only reads the assembly XML and downloads materials instead
	/// of building the scene.
	/// </summary>
	private bool _assemblyXmlLoadOnly = false;
	Callback _endDownloadMat;
	/// <summary>
	/// Decided in LoadObject; selects reading zips from disk versus taking streams from
	/// GltfCommunicator, and whether the communicator's zip is cleared afterwards.
	/// </summary>
	private bool _isLocalFile = false;
	private bool _useMultithread = false;

	public ModelScene3DGlb() : base()
	{
	}

	public ModelScene3DGlb(string modelName) : base()
	{
		m_id = modelName;
		m_fileName = modelName;
	}

	/// <summary>
	/// Copies the serialized settings of a legacy JSON model but not its scene object, so the new
	/// instance finds or loads its own.
	/// </summary>
	public ModelScene3DGlb(ModelScene3DJson toCopy) : base()
	{
		m_fileName = toCopy.m_fileName;
		m_id = toCopy.m_id;
		m_defaultVisibility = toCopy.m_defaultVisibility;
		m_isInBoundingBox = toCopy.m_isInBoundingBox;
		m_parentObj = toCopy.m_parentObj;
		m_position = toCopy.m_position;
		m_rotation = toCopy.m_rotation;
		m_scale = toCopy.m_scale;
	}

	/// <summary>
	/// The copy shares the same scene object and importer factory as the original rather than
	/// duplicating them.
	/// </summary>
	public ModelScene3DGlb(ModelScene3DGlb toCopy) : base()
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
		m_modelLoader = toCopy.m_modelLoader;
	}

	public override ModelScene3DSource CreateCopy()
	{
		return new ModelScene3DGlb(this);
	}

	/// <summary>
	/// Only starts the load: the local coroutine or the download both finish asynchronously, and
	/// the result arrives through LoadModelComplete rather than through the return value.
	/// </summary>
	public override bool LoadObject()
	{
		// Only the model viewer in a new or assembly-update player downloads online; every other
		// mode reads the files already stored locally.
		if (AbstractControler.IsModelViewerMode && (My3DplayerManager.Instance.IsNewPlayer || My3DplayerManager.Instance.IsUpdateAssemblyPlayer))
			_isLocalFile = false;
		else
			_isLocalFile = true;

		if (_isLocalFile)
			ResourcesManager.Instance.StartCoroutine(LoadGlbOnScene());
		else
		{
			ResourcesManager.Instance.Init();
			ResourcesManager.GltfCommunicator.DownloadModelAndUnzip(m_id, DownloadAndExtractZipDone, DownloadError, ModelVersion.MD, false);
		}

		return false;
	}

	/// <summary>
	/// Clears the communicator's download state before sending the user back to the main menu.
	/// </summary>
	private void DownloadError()
	{
		ResourcesManager.GltfCommunicator.Clear();
		AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_LoadingFailedMissingFile", AbstractControler.AbstractInstance.BackToMainMenu, "INTERNALM3PSYSAZA_Close");
	}

	/// <summary>
	/// Launch download and get assembly xml data.
	/// </summary>
	/// <param name="callbackZip">Callback to get the zip data</param>
	/// <param name="callbackEnd">Callback at the end</param>
	public void GetFromXml(bool downloadSD, bool downloadMD, bool downloadHD, Callback<byte[], ModelVersion> callbackZip = null, Callback callbackEnd = null, Callback callbackError = null)
	{
		_endDownloadMat = callbackEnd;
		_assemblyXmlLoadOnly = true;
		ResourcesManager.Instance.Init();
		ResourcesManager.GltfCommunicator.DownloadZippedModelsAndAssemblyXmlToStoreIt(m_id, downloadSD, downloadMD, downloadHD, callbackZip, DownloadAndExtractZipDone, callbackError);
	}

	/// <summary>
	/// Reports which of the SD, MD and HD files exist for this id; a null document info is reported
	/// as all three missing.
	/// </summary>
	public void GetConvertStatusForAllDefinitions(Callback<bool, bool, bool> callback = null)
	{
		ResourcesManager.GltfCommunicator.GetInfosForDocumentId(m_id, (GltfCommunicator.DocumentInfo documentInfo) =>
		{
			if (documentInfo != null)
				callback?.Invoke(documentInfo.sdFile, documentInfo.mdFile, documentInfo.hdFile);
			else
				callback?.Invoke(false, false, false);
		});
	}

	public void DownloadOnlineZipToStoreAndDownloadMatFromXml(bool downloadSD, bool downloadMD, bool downloadHD, Callback<byte[], ModelVersion> callbackZip = null, Callback callbackEnd = null, Callback callbackError = null)
	{
		_endDownloadMat = callbackEnd;
		_assemblyXmlLoadOnly = true;
		ResourcesManager.Instance.Init();
		ResourcesManager.GltfCommunicator.DownloadZippedModelsAndAssemblyXmlToStoreIt(m_id, downloadSD, downloadMD, downloadHD, callbackZip, DownloadAndExtractZipDone, callbackError);
	}

	/// <summary>
	/// Callback for both download routes; the flag set before the download decides what follows.
	/// </summary>
	void DownloadAndExtractZipDone()
	{
		if (_assemblyXmlLoadOnly == false)
			ResourcesManager.Instance.StartCoroutine(DisplayLoadingAndLoadGlbOnScene());
		else
		{
			DeserializeAssemblyXmlAndLoadMatOnly();
		}
	}
	public void ApplyTransform()
	{
		// Falls back to the first child of the scene root, since _modelId is 0, when no object was
		// recorded yet.
		if (m_sourceObject == null && ModelScene3D.SceneObjects.transform.childCount > 0)
		{
			m_sourceObject = ModelScene3D.SceneObjects.transform.GetChild(_modelId).gameObject;
		}

		if (m_sourceObject != null)
		{
			// Only position and rotation are applied here; scale is set in LoadModelComplete so
			// the sign of x can be kept.
			m_sourceObject.transform.position = m_position;
			Quaternion rotation = Quaternion.Euler(m_rotation);
			m_sourceObject.transform.rotation = rotation;
		}
		else
		{
			Debug.LogWarning("m_sourceObject is null in ModelScene3DGlb");
		}
	}
	IEnumerator DisplayLoadingAndLoadGlbOnScene()
	{
		AbstractView.AbstractInstance?.SetLoadingScreenInfoId("INTERNALM3PSYSAZA_Uncompress3DModel");
		// Two end-of-frame waits let the loading text be drawn before the blocking decompression
		// and import start.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		ResourcesManager.Instance.StartCoroutine(LoadGlbOnScene(ResourcesManager.GltfCommunicator.GetAssemblyGltfStream()));
	}

	int _modelId = 0;

    /// <summary>
    /// Loads the scene from a glb stream, or from the local zip file when the model is local.
    /// </summary>
    /// <param name="streamGlb">Stream of the glb data</param>
    public IEnumerator LoadGlbOnScene(Stream streamGlb = null)
	{
		Debug.Log("StreamGlB : " + streamGlb);
		ImportOptions options = new ImportOptions();
		{
			GLTFSceneImporterM3PCustom sceneImporter = null;
			bool success = true;

			if (m_modelLoader == null)
			{
				m_modelLoader = ScriptableObject.CreateInstance<DefaultImporterFactory>();
			}

			if (_isLocalFile)
			{
				string path = "";

				// Requested definition: Low gives "_sd", Medium "_md", High "_hd".
				string definition = "_sd";
				Debug.Log("My3DplayerManager.Instance.ModelDefinitionSettings " + My3DplayerManager.Instance.ModelDefinitionSettings.ToString());
				switch (My3DplayerManager.Instance.ModelDefinitionSettings)
				{
					case My3DplayerManager.Definition.Medium: definition = "_md"; break;
					case My3DplayerManager.Definition.High: definition = "_hd"; break;
				}

				path = GetGlbPath(ResourcesManager.locationType.persistentDataPath, "", m_id, definition);

				// Fallback chain when the requested file is absent: "_md", then "_hd", then "_sd".
				// For example a High setting with only an SD zip on disk tries "_hd", "_md", "_hd"
				// again and ends on "_sd".
				if (!File.Exists(path))
				{
					Debug.LogWarning("The Sd resolution of the model is not here we try to take the md definition");
					path = GetGlbPath(ResourcesManager.locationType.persistentDataPath, "", m_id, "_md");
					if (!File.Exists(path))
					{
						Debug.LogWarning("The md resolution of the model is not here we try to take the hd definition");
						path = GetGlbPath(ResourcesManager.locationType.persistentDataPath, "", m_id, "_hd");
					}
				}
				if (!File.Exists(path))
				{
					Debug.LogWarning("No resolution find need to to something");
					Debug.Log("Take the sd resolution");
					path = GetGlbPath(ResourcesManager.locationType.persistentDataPath, "", m_id, "_sd");
				}

				if (My3DplayerManager.Instance.ModelDefinitionSettings != My3DplayerManager.Definition.Low)
				{
					if (!File.Exists(path))
					{
						Debug.Log("OKLM");

						path = GetGlbPath(ResourcesManager.locationType.persistentDataPath, "", m_id, "_sd");
					}
				}

				Debug.Log(path + definition);

				// When no zip matched, GetGlbPath returns the Models3D directory itself, which
				// File.Exists reports as missing, so the error popup is shown.
				if (!File.Exists(path))
				{
					Debug.LogError("LoadGlbOnScene no local model file found in " + path);
					AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_LoadingFailedMissingFile", AbstractControler.AbstractInstance.BackToMainMenu, "INTERNALM3PSYSAZA_Close");
					yield break;
				}

				// The suffix passed here is the requested definition, even when a fallback file
				// was chosen above.
				streamGlb = DecompressGlbZip(File.ReadAllBytes(path), definition);
			}

			if (streamGlb != null)
			{
				// The importer reads the GLB from memory through this loader; the same loader is
				// cleared after import.
				options.DataLoader = new UnityGLTF.Loader.StreamLoader(streamGlb);

				sceneImporter = ((DefaultImporterFactory)m_modelLoader).CreateCustomSceneImporter(m_id, options);
			}
			else
			{
				Debug.LogError("LoadGlbOnScene streamGlb is null");
				AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_LoadingFailedMissingFile", AbstractControler.AbstractInstance.BackToMainMenu, "INTERNALM3PSYSAZA_Close");
				if (_isLocalFile == false)
				{
					ResourcesManager.GltfCommunicator.ClearZipFile();
				}
				yield break;
			}

			if (_isLocalFile)
			{
				string assemblyXmlPath = "";
				// Without a definition argument, GetGlbPath skips the zip search and resolves
				// "<root>/Models3D/Assembly.zip".
				assemblyXmlPath = GetGlbPath(ResourcesManager.locationType.persistentDataPath, "", "Assembly.zip");
				string resultXML = DecompressXmlZip(File.ReadAllBytes(assemblyXmlPath));
				if (!string.IsNullOrEmpty(resultXML))
				{
					// The importer takes the assembly XML to create the metadata game objects; the
					// local string is dropped and collected right away to release the text.
					sceneImporter.InitAssemblyXml(resultXML);
					resultXML = null;
					System.GC.Collect();
				}
				else
				{
					Debug.LogError("Assembly xml file empty or null when loaded in local !");
				}
			}
			else
			{
				Debug.Log("Before XML importer");

				//Give it the xml to create gameobject for metadata
				sceneImporter.InitAssemblyXml(ResourcesManager.GltfCommunicator.GetAssemblyXml());
				Debug.Log("After XML importer");

				//Clean the unused ressource as it's memory else

				ResourcesManager.GltfCommunicator.CleanAssemblyXml();
			}

			//Parent the new mesh to the scene to activate the visuals
			sceneImporter.SceneParent = ModelScene3D.SceneObjects.transform;
			// Mesh colliders are always requested, but they are only instantiated in editor or
			// external viewer mode.
			sceneImporter.Collider = GLTFSceneImporter.ColliderType.Mesh;
			sceneImporter.MaximumLod = 300;
			sceneImporter.Timeout = 8;
			sceneImporter.IsMultithreaded = _useMultithread;
			sceneImporter.InstantiateCollider = AbstractControler.IsEditorMode || AbstractControler.IsExternalViewerMode;

			Shader shader = Shader.Find("CrossSection/Standard");
			// The custom shader name is left null when "CrossSection/Standard" is not found.
			sceneImporter.CustomShaderName = (shader ? shader.name : null);

			Debug.Log("Before Load Scene Async");
			yield return sceneImporter.LoadSceneAsync(-1, true);
			Debug.Log("After Load Scene Async");

			// Success is judged only by the scene root having a child after import.
			if (ModelScene3D.SceneObjects.transform.childCount > 0)
			{
				Debug.Log("Assembly Glb load success");
				// The imported root keeps its original name in AbstractModel.AssemblyName and is
				// renamed to the model index, "0" here.
				m_sourceObject = ModelScene3D.SceneObjects.transform.GetChild(_modelId).gameObject;
				AbstractModel.AssemblyName = m_sourceObject.name;
				m_sourceObject.name = _modelId.ToString();
			}
			else
			{
				success = false;
				Debug.LogError("Assembly load failed");
				//here error loading assembly
				AbstractView.AbstractInstance.ShowMessagePopupSimpleButton("INTERNALM3PSYSAZA_Error", "INTERNALM3PSYSAZA_LoadingFailedExistingFile", AbstractControler.AbstractInstance.BackToMainMenu, "INTERNALM3PSYSAZA_Close");
			}

			// The loader is always set once this point is reached, since a null stream exits
			// earlier; completion runs only on success.
			if (options.DataLoader != null)
			{
				sceneImporter?.Dispose();
				options.DataLoader = null;

				if (success)
					LoadModelComplete();
			}
		}

		//if in Local PlayerSysaza or in ModelVIewer we don't download any file from online.

		if (_isLocalFile == false)
		{
			// Online loads release the downloaded zip in every case that reaches here, including a
			// failed import.
			ResourcesManager.GltfCommunicator.ClearZipFile();
		}
	}

	private void LoadModelComplete()
	{
		// In preview, external viewer and step editor modes the resources manager is cleared once
		// the model is in the scene.
		if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode || AbstractControler.IsStepEditorMode)
		{
			ResourcesManager.Instance.Clear();
		}

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		ApplyTransform();
		bool isScaleNegative = m_sourceObject.transform.localScale.x < 0f;
		// Keeps the mirroring already on the imported object: with localScale.x of -1 and m_scale
		// of (2, 2, 2), the result is (-2, 2, 2).
		m_sourceObject.transform.localScale = new Vector3((isScaleNegative ? -1 : 1) * m_scale.x, m_scale.y, m_scale.z);
		Debug.Log("Model Loaded, elapsed time = " + (Time.realtimeSinceStartup - AbstractModel._time).ToString());
		ResourcesManager.Instance.StartCoroutine(WaitAndCallLoadComplete());
	}

	/// <summary>
	/// Waits one frame so the new object is fully in place before listeners are notified; only
	/// preview and external viewer also get the "_MODEL_LOADED_" broadcast.
	/// </summary>
	IEnumerator WaitAndCallLoadComplete()
	{
		yield return new WaitForEndOfFrame();
		ResourcesManager.FireT3DResourcesLoadFinished();
		// For editor, nothing to do, for others we send the feedback
		if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
		{
			Messenger.Broadcast("_MODEL_LOADED_");
		}
	}

	/// <summary>
	/// Builds "&lt;base&gt;/&lt;rootDir&gt;/Models3D[/loc][/fileName]", where rootDir depends on
	/// the running mode; the web location returns fileName unchanged.
	/// </summary>
	string GetGlbPath(ResourcesManager.locationType lType, string loc, string fileName, string definition = null, string descriptionId = null)
	{
		string path = "";
		// "-1" stays as the folder name for streaming assets when no mode matches.
		string rootDir = "-1";
		switch (lType)
		{
			case ResourcesManager.locationType.projectStreamingAssets:
				if (AbstractControler.IsExternalViewerMode)
				{
					rootDir = m_id;
				}
				else if (AbstractControler.IsPreviewMode)
				{
					rootDir = ModelPreview.Instance.ProjectName;
					if (ModelPreview.Instance.ProjectName == "PROJECT_SELECTION")
						rootDir = LocalProjectsManager.Instance.PlayerId;
				}
				else if (AbstractControler.IsEditorMode)
				{
					rootDir = ModelEditor.Instance.PlayerId;
				}
				else if (AbstractControler.IsGlobalMode)
				{
					rootDir = LocalProjectsManager.Instance.PlayerId;
				}
				path = Application.streamingAssetsPath + "/" + rootDir + "/Models3D";
				if (loc != "") path += "/" + loc;
				if (fileName != "") path += "/" + fileName;
				break;
			case ResourcesManager.locationType.web:
				path = fileName;
				break;
			case ResourcesManager.locationType.persistentDataPath:
				if (AbstractControler.IsExternalViewerMode)
				{
					rootDir = m_id;
					//if the project 3D don't have a filename for the zip we take the publication id.
					if (string.IsNullOrEmpty(rootDir))
						rootDir = My3DplayerManager.Instance.PublicationId;
				}
				else if (AbstractControler.IsPreviewMode)
				{
					rootDir = ModelPreview.Instance.ProjectName;
					Debug.Log(rootDir);

					if (rootDir == "PROJECT_SELECTION")
						rootDir = LocalProjectsManager.Instance.PlayerId;

					// A numeric project id registered as an associated model lives under
					// "AssociatedModels/", e.g. "AssociatedModels/1234/Models3D".
					if (Utils.IsDigitsOnly(rootDir))
					{
						if (LocalProjectsManager.Instance.IsAssociatedModel(rootDir))
							rootDir = "AssociatedModels/" + rootDir;
					}
				}
				else if (AbstractControler.IsEditorMode)
				{
					rootDir = ModelEditor.Instance.PlayerId;
				}
				else if (AbstractControler.IsGlobalMode)
				{
					rootDir = LocalProjectsManager.Instance.PlayerId;
				}
				else
				{
					rootDir = "";
				}
				path = Application.persistentDataPath + "/" + rootDir + "/Models3D";

				// With a definition, fileName is replaced by a zip in that folder whose name
				// contains the suffix; if several match, the last one enumerated wins, and if none
				// matches, the path stays at the folder.
				if (!string.IsNullOrEmpty(definition))
				{
					DirectoryInfo dir = new DirectoryInfo(path);
					FileInfo[] info = dir.GetFiles("*.zip");
					fileName = "";
					foreach (FileInfo f in info)
					{
						if (f.Name.Contains(definition))
						{
							fileName = f.Name;
						}
						else
						{
							Debug.LogWarning("Can't find the good definition");
						}
					}
				}

				if (loc != "") path += "/" + loc;
				if (fileName != "") path += "/" + fileName;
				break;
			default:
				// Unknown location types report through ResourcesManager and return an empty path.
				ResourcesManager.ThrowDebug(1, "");
				break;
		}
		return path;
	}

	/// <summary>
	/// Returns the text of the first entry named "Assembly.xml", or null when the archive has none.
	/// </summary>
	string DecompressXmlZip(byte[] zip)
	{
		AbstractView.AbstractInstance?.SetLoadingScreenInfoId("INTERNALM3PSYSAZA_WaitingUnzipfiles");

		using (var readerStream = new MemoryStream(zip))
		{
			using (var archive = new System.IO.Compression.ZipArchive(readerStream))
			{
				for (int i = 0; i < archive.Entries.Count; i++)
				{
					ZipArchiveEntry entry = archive.Entries[i];

					using (Stream stream = entry.Open())
					{
						Debug.Log("Decompress local " + entry.Name);

						if (entry.Name == "Assembly.xml")
						{
							StreamReader reader = new StreamReader(stream);
							return reader.ReadToEnd();
						}
					}
				}
			}
		}

        zip = null;
		return null;
	}

	/// <summary>
	/// Copies the first entry of the archive into a new MemoryStream and returns it; an empty
	/// archive gives null.
	/// </summary>
	MemoryStream DecompressGlbZip(byte[] zip, string extension = "")
	{
		AbstractView.AbstractInstance?.SetLoadingScreenInfoId("INTERNALM3PSYSAZA_WaitingUnzipfiles");

		using (var readerStream = new MemoryStream(zip))
		{
			using (var archive = new System.IO.Compression.ZipArchive(readerStream))
			{
				for (int i = 0; i < archive.Entries.Count; i++)
				{
					ZipArchiveEntry entry = archive.Entries[i];

					using (Stream stream = entry.Open())
					{
						Debug.Log("Decompress local " + entry.Name);

						MemoryStream ms = new MemoryStream();

						stream.CopyTo(ms); 

						return ms;
					}
				}
			}
		}

        zip = null;
		return null;
	}

	/// <summary>
	/// Material-only route: parses the assembly XML, downloads materials for its components, clears
	/// the communicator, then invokes the end callback once and drops it. With empty XML only an
	/// error is logged and the callback is not called.
	/// </summary>
	private void DeserializeAssemblyXmlAndLoadMatOnly()
	{
		//Give it the xml to create gameobject for metadata
		string xml = ResourcesManager.GltfCommunicator.GetAssemblyXml();
		if (!string.IsNullOrEmpty(xml))
		{
			var xmlLoader = new GltfAssemblyXmlLoader();
			xmlLoader.LoadXml(xml);
			xml = null;

			ResourcesManager.GltfCommunicator.CleanAssemblyXml();
			AbstractView.AbstractInstance?.SetLoadingScreenInfoId("INTERNALM3PSYSAZA_NOTIFDownloadTexture");

			xmlLoader.DownloadMatFromComponents();

			ResourcesManager.GltfCommunicator.Clear();
            System.GC.Collect();
			if (_endDownloadMat != null)
				_endDownloadMat();
			_endDownloadMat = null;
		}
		else
		{
			Debug.LogError("Assembly xml is null !");
		}
	}

	/// <summary>
	/// Hides the base ParseXml and returns a GLB model built from the reader's "Model" element.
	/// </summary>
	public static new ModelScene3DGlb ParseXml(XmlReader reader)
	{
		ModelScene3DGlb ret = new ModelScene3DGlb();

		// [IMPORTANT] Suppose que l'element courrant est un "Model" element.
		int parentDepth = reader.Depth;

		// Go the next element.
		while (reader.Depth == parentDepth)
			reader.Read();

		while (reader.Depth > parentDepth)
		{
			// Empty child elements are skipped, so their fields keep the constructor defaults.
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
