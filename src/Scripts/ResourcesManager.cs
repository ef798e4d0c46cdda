/*
 * Central loader for text, textures, cubemaps and images, reached through a lazily created
 * singleton that also hosts the backend and glTF communicators and picks the server from
 * command-line flags. Text requests go into LoadQueue and are drained one per frame by a single
 * coroutine guarded by loaderStarted. Texture and cubemap requests read asset bundles cached under
 * the platform's streaming-assets path, downloading and saving them first when they are absent.
 * Server textures and images are deduplicated by name through TextureLoader and ImageLoader lists,
 * which call back into TextureDowloaded and ImageDowloaded when a download ends. Most results
 * reach callers through callbacks, and failures often arrive as error strings from ThrowDebug or
 * as blank 1x1 textures.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using System.Net;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// Manage all <see cref="BaseObject3D"/> resources defined the <see cref="BaseTool"/> objects
/// </summary>
public class ResourcesManager : MonoBehaviour
{
  /// <summary>
  /// Return instance of ResourcesManager, if manager doesn't exist,
  /// a new instance is created with BackendComminucator
  /// </summary>
  public static ResourcesManager Instance
  {
    get
    {
      // Lazily builds a GameObject carrying this manager and both communicators; the static
      // communicator getters return null until this getter has run once.
      if (instance == null)
      {
        var g = new GameObject("ResourcesManager");
        instance = g.AddComponent<ResourcesManager>();
        // The server defaults to Prod; -OnPreProd is tested after -OnDev, so it wins when both
        // flags appear on the command line.
        EditorConfigConst.SERVER = EditorConfigConst.ServerType.Prod;
        BCinstance = g.AddComponent<BackendCommunicator>();
        gltfInstance = g.AddComponent<GltfCommunicator>();
        if (Environment.CommandLine.Contains("-OnDev"))
        {
          EditorConfigConst.SERVER = EditorConfigConst.ServerType.Dev;
        }

        if (Environment.CommandLine.Contains("-OnPreProd"))
        {
          EditorConfigConst.SERVER = EditorConfigConst.ServerType.Preprod;
        }

        // DontDestroyOnLoad applies only in play mode, so outside it the object is left in the
        // scene.
        if (Application.isPlaying)
          DontDestroyOnLoad(g);
      }

      return instance;
    }
  }

  /// <summary>
  /// Getter saint
  /// </summary>
  public static BackendCommunicator backendCommunicator
  {
    get
    {
      return BCinstance;
    }
  }

  public static GltfCommunicator GltfCommunicator
  {
    get
    {
      return gltfInstance;
    }
  }

  private static BackendCommunicator BCinstance;
  private static GltfCommunicator gltfInstance;
  static ResourcesManager instance = null;

  /// <summary>
  /// Each call loads a material from Resources and discards the reference; nothing is stored, so
  /// the only effect is that these assets get loaded.
  /// </summary>
  private void InitFakeMaterialsToLoadShader()
  {
    Resources.Load("DONOTDELETE/DONOTDELETE_BasicColor TextureLoad", typeof(Material));
    Resources.Load("DONOTDELETE/DONOTDELETE_BasicColor TextureLoad 1", typeof(Material));
    Resources.Load("DONOTDELETE/DONOTDELETE_BasicColor TextureLoad 2", typeof(Material));
    Resources.Load("DONOTDELETE/DONOTDELETE_BasicColor TextureLoad 3", typeof(Material));
    Resources.Load("DONOTDELETE/DONOTDELETE_BasicColor DONOTDELETE_FlippedSphere", typeof(Material));
    Resources.Load("DONOTDELETE /DONOTDELETE_BasicColor DONOTDELETE_FlippedSphereFBX", typeof(Material));
  }

  /// <summary>
  /// Getter saint
  /// </summary>
  public Material baseMaterial
  {
    get
    {
      // Loaded from Resources on first use and cached; assigning null through the setter makes the
      // next read load it again.
      if (_baseMaterial == null)
        _baseMaterial = Resources.Load("DONOTDELETE/DONOTDELETE_BasicColor", typeof(Material)) as Material;
      return _baseMaterial;
    }

    set
    {
      _baseMaterial = value;
    }
  }

  private Material _baseMaterial;

  /// <summary>
  /// One queued LoadText request; LoadTextCoroutine reads its fields back from LoadQueue[0].
  /// </summary>
  public struct ToLoad
  {
    public locationType st_locType;
    public string st_loc;
    public string st_fileName;
    public Callback<string> st_cbfunc;
  }

  /// <summary>
  /// Where a file lives. LoadTextCoroutine has no case for NULL or prefabURLweb and reports them
  /// through ThrowDebug(1), while LoadTextureCoroutine has no case for them either and never calls
  /// its callback.
  /// </summary>
  public enum locationType
  {
    NULL,
    projectStreamingAssets,
    resource,
    streamingAssets,
    persistentDataPath,
    localFolder,
    web,
    prefabURLweb,
  }

  public int totalLoaded = 0;
  public int nbLoaded = 0;
  public int count = 0;

  /// <summary>
  /// Clear Manager of unneeded object
  /// </summary>
  public void Clear()
  {
    // The collections are created lazily by the loaders, so each may still be null here.
    texturesList?.Clear();
    textureLoaderList?.Clear();
    imageLoaderList?.Clear();
    GltfCommunicator?.Clear();
  }

  /// <summary>
  /// Holds ToLoad items in arrival order; the front item is removed only after it has been
  /// dispatched.
  /// </summary>
  public ArrayList LoadQueue = new ArrayList();
  /// <summary>
  /// True while LoadTextCoroutine is draining LoadQueue, so further LoadText calls only enqueue.
  /// </summary>
  public bool loaderStarted = false;

  private List<ModelScene3DSource> m_ModelAsync = new List<ModelScene3DSource>();

  public void Init()
  {
    Clear();
  }

  /// <summary>
  /// Cache from texture name to texture, filled by LoadTexture(string) and created on its first
  /// call.
  /// </summary>
  public  Dictionary<string, UnityEngine.Texture> texturesList;
  public List<TextureLoader> textureLoaderList;
  public List<ImageLoader> imageLoaderList;

  /// <summary>
  /// Wraps routine so that a caller yielding on this iterator resumes only once routine, run on
  /// this component, has finished.
  /// </summary>
  public IEnumerator CoroutineStarterWithWait(IEnumerator routine)
  {
    yield return StartCoroutine(routine);
  }

  #region Text
  /// <summary>
  /// Load  Text like XML or any config file in Normal file. Allow you to load file from any location types defin by locationType
  /// </summary>
  /// <param name="lType">the <see cref="locationType"/> of the file</param>
  /// <param name="loc">the location of your directory</param>
  /// <param name="fileName">the file name</param>
  /// <param name="cbfunc">the function to call after that the file is loaded</param>
  public void LoadText(locationType lType, string loc, string fileName, Callback<string> cbfunc, bool isJson3D = false)
  {
    // The request is always queued; the coroutine is started only when no drain is running, and it
    // overwrites its arguments with the queue's front item, so every request is served from
    // LoadQueue.
    LoadQueue.Add(new ToLoad() { st_locType = lType, st_loc = loc, st_fileName = fileName, st_cbfunc = cbfunc });
    if (!loaderStarted)
      StartCoroutine(LoadTextCoroutine(lType, loc, fileName, cbfunc, isJson3D));
  }

  private IEnumerator LoadTextCoroutine(locationType locType, string loc, string fileName, Callback<string> cbfunc, bool isJson3D = false)
  {
    // The first frame wait is skipped only when the starting request is a resource load.
    loaderStarted = true;
    if (locType != locationType.resource)
    {
      yield return new WaitForEndOfFrame();
    }

    // One request per pass with a frame wait between passes, so a queue of three items needs at
    // least three frames.
    while (LoadQueue.Count > 0)
    {
      string sPath = string.Empty;
      locType = ((ToLoad)LoadQueue[0]).st_locType;
      loc = ((ToLoad)LoadQueue[0]).st_loc;
      fileName = ((ToLoad)LoadQueue[0]).st_fileName;
      cbfunc = ((ToLoad)LoadQueue[0]).st_cbfunc;
      bool blFullPath = false;
      bool blIO = false;
      TextAsset txtAsset;
      switch (locType)
      {
        case locationType.resource:
          {
            // Resources paths take no extension: "cfg.v2.txt" becomes "cfg", with everything from
            // the first dot dropped.
            if (fileName.Contains("."))
              fileName = fileName.Split('.')[0];
            // Resource loads call back here with the text or a "File Not Found" message; sPath is
            // built below but not used, because neither flag is set.
            txtAsset = Resources.Load<TextAsset>(loc + "/" + fileName);
            if (txtAsset != null)
              cbfunc(txtAsset.text);
            else
              cbfunc(ThrowDebug(2, fileName));
          }
          break;
        case locationType.streamingAssets:
          sPath = Application.streamingAssetsPath;
          blIO = true;
          break;
        case locationType.projectStreamingAssets:
          sPath = Application.streamingAssetsPath + "/" + ModelPreview.Instance.ProjectName;
          blIO = true;
          break;
        case locationType.persistentDataPath:
          sPath = Application.persistentDataPath;
          blIO = true;
          break;
        case locationType.localFolder:
          {
            // A loc with a drive such as "C:/data" is used as an absolute path; otherwise it is
            // taken relative to Application.dataPath.
            sPath = loc.Contains(":/") ? "" : Application.dataPath;
            blIO = true;
          }
          break;
        case locationType.web:
          {
            sPath = string.Empty;
            if (!loc.Contains("://"))
              sPath = "http://";
            blFullPath = true;
          }
          break;
        default:
          // Unhandled types hand the callback an error string, then reach path building with
          // neither flag set, so nothing else happens for them.
          cbfunc(ThrowDebug(1, ""));
          break;
      }

      // A slash is added unless sPath is empty or already ends with one; e.g. streamingAssets, loc
      // "Configs", file "a.json" gives streamingAssetsPath/Configs/a.json.
      if (loc != "")
        sPath += (sPath == "" || sPath.EndsWith("/") ? "" : "/") + loc;
      if (fileName != "")
        sPath += "/" + fileName;
      // File reads answer synchronously, with the text or the "File Not Found" string from
      // LoadIOFileText.
      if (blIO)
        cbfunc(LoadIOFileText(sPath));
      // Web loads run as a separate coroutine, so their callback may arrive after later queued
      // requests have already been answered.
      if (blFullPath)
        StartCoroutine(LoadWebText(sPath, cbfunc));

      LoadQueue.RemoveAt(0);
      yield return new WaitForEndOfFrame();
    }
    // Cleared only once the queue is empty; a LoadText call after this point starts a new drain.
    loaderStarted = false;
    yield return null;
  }

  /// <summary>
  /// Fetches s and passes its body, HTML-entity-decoded, to cbfunc; on connection or protocol
  /// errors the callback receives the "Can't read www" message instead.
  /// </summary>
  public IEnumerator LoadWebText(string s, Callback<string> cbfunc)
  {
    using UnityWebRequest www = UnityWebRequestTexture.GetTexture(s);
    yield return www.SendWebRequest();
    if ((www.result == UnityWebRequest.Result.ConnectionError) || (www.result == UnityWebRequest.Result.ProtocolError))
    {
      Debug.LogWarning("Error get text request " + s + " " + www.error);
      cbfunc(ThrowDebug(3, s));
    }
    else
    {
      cbfunc(System.Net.WebUtility.HtmlDecode(www.downloadHandler.text));
    }
    www.Dispose();
  }

  /// <summary>
  /// Load a Texture from url, affect to material
  /// </summary>
  public void LoadTextureFromM3PServer(Material mat, string textureType, string texName, Callback<Material, string, Texture> callbackfunc)
  {
    // Requests are deduplicated by texName: the first creates a TextureLoader, which starts
    // downloading at once; later ones wait on that loader or, once its texture exists, are
    // answered immediately.
    if (textureLoaderList == null)
    {
      textureLoaderList = new List<TextureLoader>();
    }
    TextureLoader tl = textureLoaderList.Find(o => o.textureName == texName);
    if (tl == null)
    {
      textureLoaderList.Add(new TextureLoader(texName, new TextureToAffectElement(callbackfunc, mat, textureType), TextureDowloaded));
    }
    else
    {
      if (tl.texture == null)
      {
        tl.TextureToAffectList.Add(new TextureToAffectElement(callbackfunc, mat, textureType));
      }
      else
      {
        callbackfunc(mat, textureType, tl.texture);
      }
    }
  }

  /// <summary>
  /// Called by each TextureLoader when its download ends. For every order value issued so far,
  /// loaders are visited in list order and the sweep stops at the first one still downloading; e.g.
  /// with A done, B pending, C done, only A's waiting elements are served now and C's wait for a
  /// later call.
  /// </summary>
  public void TextureDowloaded()
  {
    for (int i = 0; i < TextureToAffectElement.numberLoaded; i++)
    {
      foreach (TextureLoader tl in textureLoaderList)
      {
        if (!tl.blIsDL)
        {
          break;
        }
        else
        {
          tl.SetTextureToAll(i);
        }
      }
    }
  }

  /// <summary>
  /// Returns the cached texture, or loads the first asset of the bundle stored under the streaming
  /// Textures/MaterialTextures folder; returns null and caches nothing when no such file exists.
  /// </summary>
  public Texture LoadTexture(string textureName)
  {
    Texture correctTexture = null;
    if (texturesList == null)
    {
      texturesList = new Dictionary<string, Texture>();
    }
    texturesList.TryGetValue(textureName, out correctTexture);

    if (correctTexture != null)
    {
      return correctTexture;
    }
    else
    {
      string sPath = Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/MaterialTextures/" + textureName;
      if (System.IO.File.Exists(sPath))
      {
        var myLoadedAssetBundle = AssetBundle.LoadFromFile(sPath);
        correctTexture = myLoadedAssetBundle.LoadAsset(myLoadedAssetBundle.GetAllAssetNames()[0]) as Texture2D;
        // Unload(false) frees the bundle but keeps the loaded texture alive.
        myLoadedAssetBundle.Unload(false);
        texturesList.Add(textureName, correctTexture);
      }
    }
    return correctTexture;
  }

  /// <summary>
  /// A missing bundle is downloaded and saved, with the callback invoked from that coroutine later;
  /// a present one is loaded and handed back within this call.
  /// </summary>
  public void LoadCubeMap(string cubemapName, Callback<Cubemap> callbackfunc)
  {
    string sPath = Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/CubeMaps/" + cubemapName;
    if (!System.IO.File.Exists(sPath))
    {
      Instance.StartCoroutine(DownloadCubeMapAndSave(cubemapName, "CubeMaps", callbackfunc));
    }
    else
    {
      Cubemap cubemap = null;
      if (System.IO.File.Exists(sPath))
      {
        var myLoadedAssetBundle = AssetBundle.LoadFromFile(sPath);
        cubemap = myLoadedAssetBundle.LoadAsset(myLoadedAssetBundle.GetAllAssetNames()[0]) as Cubemap;
        myLoadedAssetBundle.Unload(false);
      }
      callbackfunc(cubemap);
    }
  }

  /// <summary>
  /// Loads a cubemap bundle straight into memory from the download URL without saving it; the
  /// callback gets null when the request fails.
  /// </summary>
  public IEnumerator DownloadCubeMapFromServer(string cubemapName, Callback<Cubemap> callbackfunc)
  {
    Cubemap cb = null;
    string uri = EditorConfigConst.M3PURLDL + cubemapName;
    Debug.Log(uri);

    using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(uri))
    {
      yield return www.SendWebRequest();
      if ((www.result == UnityWebRequest.Result.ConnectionError) || (www.result == UnityWebRequest.Result.ProtocolError))
      {
        Debug.LogWarning("Error get request " + uri + " " + www.error);
      }
      else
      {
        var a = DownloadHandlerAssetBundle.GetContent(www);
        cb = a.LoadAsset(a.GetAllAssetNames()[0]) as Cubemap;
        a.Unload(false);
        yield return new WaitForEndOfFrame();
      }
      www.Dispose();
    }

    callbackfunc(cb);
  }

  /// <summary>
  /// Downloads the platform-specific bundle, writes it to the streaming path and loads its first
  /// asset as a cubemap. The callback runs only when the file was missing on entry, and receives
  /// null if the request failed or the file appeared during the download.
  /// </summary>
  public IEnumerator DownloadCubeMapAndSave(string cubemapName, string FolderType, Callback<Cubemap> callbackfunc)
  {
    Cubemap cb = null;
    string pathToSavePackage = Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/" + FolderType + "/" + cubemapName;
    if (!File.Exists(pathToSavePackage))
    {
      // For folders other than CubeMaps the first segment of the name becomes a subfolder:
      // "wood/oak" under MaterialTextures creates /Textures/MaterialTextures/wood.
      Utils.CreateDirectory("/Textures/" + FolderType + "/" + ((FolderType != "CubeMaps") ? cubemapName.Split('/').First() : ""));
      if (AbstractControler.IsModelViewerMode)
      {
        ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFDownloadTexture");
      }
      else if (AbstractControler.IsExternalViewerMode)
      {
        ViewExternalViewer.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFDownloadTexture");
      }
      string uri = EditorConfigConst.M3PURLDL + Utils.ComposeTexturePathForCurrentPlatform(cubemapName, FolderType);

      using (UnityWebRequest www = UnityWebRequest.Get(uri))
      {
        yield return www.SendWebRequest();
        if ((www.result == UnityWebRequest.Result.ConnectionError) || (www.result == UnityWebRequest.Result.ProtocolError))
        {
          Debug.LogWarning("Error get request " + uri + " " + www.error);
        }
        else
        {
          // Checked again because another request may have written the same file while this one
          // was downloading.
          if (!File.Exists(pathToSavePackage))
          {
            File.WriteAllBytes(pathToSavePackage, www.downloadHandler.data);
            var myLoadedAssetBundle = AssetBundle.LoadFromFile(pathToSavePackage);
            cb = myLoadedAssetBundle.LoadAsset(myLoadedAssetBundle.GetAllAssetNames()[0]) as Cubemap;
            myLoadedAssetBundle.Unload(false);
          }
          yield return new WaitForEndOfFrame();
        }
        www.Dispose();
      }
      if (callbackfunc != null)
      {
        callbackfunc(cb);
      }
    }
  }

  /// <summary>
  /// Load a Texture from url, affect to material
  /// </summary>
  public void LoadImageFromM3PServer(string texName, string FolderType, Callback<Texture2D> callbackfunc)
  {
    // Images follow the same deduplication as textures, keyed by the composed platform path, so
    // requests that map to the same path share one download.
    if (imageLoaderList == null)
    {
      imageLoaderList = new List<ImageLoader>();
    }
    if (FolderType == "MaterialIcons")
    {
      // Icon names keep only their first and last underscore parts: "wood_dark_oak" becomes
      // "wood/oak".
      string[] tabTextureName = texName.Split('_');
      texName = tabTextureName[0] + "/" + tabTextureName[tabTextureName.Length - 1];
    }
    texName = Utils.ComposeTexturePathForCurrentPlatform(texName, FolderType);

    ImageLoader il = imageLoaderList.Find(o => o.imageName == texName);
    if (il == null)
    {
      imageLoaderList.Add(new ImageLoader(texName, new ImageToAffectElement(callbackfunc), ImageDowloaded));
    }
    else
    {
      if (il.image == null)
      {
        il.ImageToAffectList.Add(new ImageToAffectElement(callbackfunc));
      }
      else
      {
        callbackfunc(il.image);
      }
    }
  }

  /// <summary>
  /// Same sweep as TextureDowloaded, stopping at the first ImageLoader still downloading; since
  /// ImageLoader.SetImageToAll ignores i, the first pass already serves every waiting element of
  /// each finished loader before that point.
  /// </summary>
  public void ImageDowloaded()
  {
    for (int i = 0; i < ImageToAffectElement.numberLoaded; i++)
    {
      foreach (ImageLoader il in imageLoaderList)
      {
        if (!il.blIsDL)
        {
          break;
        }
        else
        {
          il.SetImageToAll(i);
        }
      }
    }
  }

  #endregion

  #region Image

  /// <summary>
  /// Load  Texture (.png, jpg ect)  from any location types defined by locationType
  /// </summary>
  public void LoadTexture(locationType lType, string loc, string fileName, Callback<Texture2D> cbfunc)
  {
    // Unlike LoadText there is no queue: each call starts its own coroutine.
    StartCoroutine(LoadTextureCoroutine(lType, loc, fileName, cbfunc));
  }

  private IEnumerator LoadTextureCoroutine(locationType locType, string loc, string fileName, Callback<Texture2D> cbfunc)
  {
    string sPath = string.Empty;
    switch (locType)
    {
      case locationType.resource:
        {
          if (fileName.Contains("."))
            fileName = fileName.Split('.')[0];
          // A missing resource never invokes the callback.
          Texture2D correctTexture = Resources.Load(loc + "/" + fileName) as Texture2D;
          if (correctTexture != null)
            cbfunc(correctTexture);
          break;
        }
      case locationType.streamingAssets:
        sPath = Application.streamingAssetsPath;
        if (loc != "")
          sPath += "/" + loc;
        if (fileName != "")
          sPath += "/" + fileName;
        cbfunc(LoadIOFileTexture(sPath));
        break;
      case locationType.projectStreamingAssets:
        sPath = Application.streamingAssetsPath + "/" + ModelPreview.Instance.ProjectName;
        if (loc != "")
          sPath += "/" + loc;
        if (fileName != "")
          sPath += "/" + fileName;
        cbfunc(LoadIOFileTexture(sPath));
        break;
      case locationType.persistentDataPath:
        sPath = Application.persistentDataPath;
        if (loc != "")
          sPath += "/" + loc;
        if (fileName != "")
          sPath += "/" + fileName;
        cbfunc(LoadIOFileTexture(sPath));
        break;
      case locationType.localFolder:
        {
          string multipleDrive = ":/";
          // A drive-qualified loc is used as is; otherwise it is relative to Application.dataPath.
          if (loc.Contains(multipleDrive))
          {
            sPath = string.Empty;
            if (loc != "")
              sPath += loc;
            if (fileName != "")
              sPath += "/" + fileName;
            cbfunc(LoadIOFileTexture(sPath));
            break;
          }
          else
          {
            sPath = Application.dataPath;
            if (loc != "")
              sPath += "/" + loc;
            if (fileName != "")
              sPath += "/" + fileName;
            cbfunc(LoadIOFileTexture(sPath));
            break;
          }
        }
      case locationType.web:
        {
          sPath = string.Empty;
          if (!loc.Contains("://"))
            sPath = "http://";
          if (loc != "")
            sPath += loc;
          if (fileName != "")
            sPath += fileName;
          StartCoroutine(LoadWebTexture(sPath, cbfunc));
          break;
        }
    }
    // One frame after dispatch, assets no longer referenced are unloaded.
    yield return new WaitForEndOfFrame();
    Resources.UnloadUnusedAssets();
    yield return null;
  }

  /// <summary>
  /// On failure the callback gets a blank 1x1 texture instead of nothing.
  /// </summary>
  public IEnumerator LoadWebTexture(string s, Callback<Texture2D> cbfunc)
  {
    using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(s))
    {
      yield return www.SendWebRequest();
      if ((www.result == UnityWebRequest.Result.ConnectionError) || (www.result == UnityWebRequest.Result.ProtocolError))
      {
        Debug.LogWarning("Error get texture request " + s + " " + www.error);
        cbfunc(new Texture2D(1, 1));
      }
      else
      {
        cbfunc(((DownloadHandlerTexture)www.downloadHandler).texture);
      }
      www.Dispose();
    }
  }

  /// <summary>
  /// Texture2D.LoadImage resizes the 1x1 placeholder to the decoded image; a missing file yields
  /// the blank 1x1 texture.
  /// </summary>
  public Texture2D LoadIOFileTexture(string s)
  {
    if (File.Exists(s))
    {
      Texture2D tex = new Texture2D(1, 1);
      tex.LoadImage(File.ReadAllBytes(s));
      return tex;
    }
    else
    {
      return new Texture2D(1, 1);
    }
  }

  #endregion

  /// <summary>
  /// A missing file returns the "File Not Found" message as if it were the content, so callers must
  /// inspect the text to tell the cases apart.
  /// </summary>
  public static string LoadIOFileText(string s)
  {
    if (File.Exists(s))
    {
      return File.ReadAllText(s);
    }
    else
    {
      return ThrowDebug(2, s);
    }
  }

  /// <summary>
  /// Returns false after logging for resource, web and other unsupported types; otherwise the file
  /// is written through SaveIOFileText.
  /// </summary>
  public bool SaveText(locationType locType, string loc, string fileName, string texts)
  {
    string sPath = string.Empty;
    bool blIO = false;
    switch (locType)
    {
      case locationType.resource:
        ThrowDebug(2, fileName);
        return false;
      case locationType.streamingAssets:
        sPath = Application.streamingAssetsPath;
        blIO = true;
        break;
      case locationType.persistentDataPath:
        sPath = Application.persistentDataPath;
        if (loc != "")
          sPath += "/" + loc;
        // Only persistentDataPath creates the target folder first; sPath is then reset so loc is
        // appended once below, e.g. loc "saves" gives persistentDataPath/saves/fileName.
        if (!Directory.Exists(sPath))
        {
          Directory.CreateDirectory(sPath);
        }
        sPath = Application.persistentDataPath;
        blIO = true;
        break;
      case locationType.localFolder:
        {
          sPath = loc.Contains(":/") ? "" : Application.dataPath;
          blIO = true;
          break;
        }
      case locationType.web:
        ThrowDebug(5, "");
        return false;
      default:
        ThrowDebug(1, "");
        return false;

    }

    // No slash is inserted before a drive-qualified loc, because sPath is empty in that case.
    if (loc != "")
      sPath += (sPath == "" ? "" : "/") + loc;
    if (fileName != "")
      sPath += "/" + fileName;
    if (blIO)
    {
      return SaveIOFileText(sPath, texts);
    }
    return true;
  }
  /// <summary>
  /// Overwrites fp with t plus a line terminator; returns true whenever no exception is thrown.
  /// </summary>
  public bool SaveIOFileText(string fp, string t)
  {
    StreamWriter tfile = new StreamWriter(fp);
    tfile.WriteLine(t);
    tfile.Flush();
    tfile.Close();
    return true;
  }
  /// <summary>
  /// Logs the message for code i and returns it so callers can pass it on as a result; codes 1 to 5
  /// log as errors, any other code as a plain log.
  /// </summary>
  public static string ThrowDebug(int i, string s = "")
  {
    switch (i)
    {
      case 1:
        Debug.LogError("Can't find location Type, please check it " + s);
        return "Can't find location Type, please check it " + s;
      case 2:
        Debug.LogError("File Not Found " + s);
        return "File Not Found " + s;
      case 3:
        Debug.LogError("Can't read www " + s);
        return "Can't read www " + s;
      case 4:
        Debug.LogError("Not Supported in Webplayer " + s);
        return "Not Supported in Webplayer " + s;
      case 5:
        Debug.LogError("Save Not Supported on this method" + s);
        return "Save Not Supported on this method" + s;
      default:
        Debug.Log("UnitifiedError, please Contact the support " + s);
        return "UnitifiedError, please Contact the support " + s;
    }
  }

  /// <summary>
  /// Raised by FireT3DResourcesLoadFinished; listeners attach directly to this static delegate.
  /// </summary>
  public static Action T3DResourcesLoadFinished;

  public static GameObject _nullGameObject;

  public static void FireT3DResourcesLoadFinished()
  {
    if (T3DResourcesLoadFinished != null)
      T3DResourcesLoadFinished();
  }

  /// <summary>
  /// Appends the models to m_ModelAsync; nothing in this class removes them.
  /// </summary>
  public void AddAsyncLoadModel(List<ModelScene3DSource> m_asyncAdd)
  {
    m_ModelAsync.AddRange(m_asyncAdd);
  }

  /// <summary>
  /// Blocks the calling thread while opening the service status file on the download server; any
  /// exception, such as a timeout or HTTP error, yields false.
  /// </summary>
  public bool IsInternetConnected()
  {
    try
    {
      using var client = new WebClient();
      using (client.OpenRead(EditorConfigConst.M3PURLDL + "ServiceStatus/ServiceStatus.json"))
      {
        return true;
      }
    }
    catch
    {
      return false;
    }
  }
}
