/*
 * Per-name download helpers used by ResourcesManager. A TextureLoader starts on construction,
 * makes sure the texture bundle is saved under the platform streaming path, loads it through
 * ResourcesManager.LoadTexture, then marks itself done and calls back so
 * ResourcesManager.TextureDowloaded can hand the texture to each waiting TextureToAffectElement.
 * An ImageLoader instead loads its bundle straight into memory and serves its waiting
 * ImageToAffectElement callbacks the same way. Both element types count their instances in a
 * static numberLoaded that ResourcesManager uses as the bound of its delivery loops.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using System.Linq;

public class TextureLoader
{
  private AssetBundle myLoadedAssetBundle;

  public string textureName;
  public Texture texture;
  public List<TextureToAffectElement> TextureToAffectList;

  /// <summary>
  /// Set once the download attempt ends, whether or not it succeeded; after a failed request
  /// texture stays null.
  /// </summary>
  public bool blIsDL = false;

  public TextureLoader(string texName, TextureToAffectElement ttaeToAdd, Callback cbTextureDL = null)
  {
    textureName = texName;
    TextureToAffectList = new List<TextureToAffectElement>();
    TextureToAffectList.Add(ttaeToAdd);

    // The coroutine runs on the manager's GameObject, so the download starts as soon as the loader
    // is constructed.
    ResourcesManager.Instance.StartCoroutine(DownloadTextureAndSaveTexture("MaterialTextures", cbTextureDL));
  }

  /// <summary>
  /// Download and assign provided asset, load in memory bundle
  /// </summary>
  public IEnumerator DownloadTexture(Callback cbTextureDL)
  {

    if (AbstractControler.IsModelViewerMode)
    {
      ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFDownloadTexture");
    }
    else if (AbstractControler.IsExternalViewerMode)
    {
      ViewExternalViewer.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFDownloadTexture");
    }

    // Loads the bundle directly from the download URL without saving it, unlike
    // DownloadTextureAndSaveTexture.
    string uri = EditorConfigConst.M3PURLDL + textureName;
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
        texture = a.LoadAsset(a.GetAllAssetNames()[0]) as Texture2D;
        a.Unload(false);
        yield return new WaitForEndOfFrame();
      }
      www.Dispose();
    }
    // Marked done even after a failed request, leaving texture unchanged for the waiting elements.
    blIsDL = true;
    if (cbTextureDL != null)
      cbTextureDL();
  }

  public IEnumerator DownloadTextureAndSaveTexture(string FolderType, Callback cbTextureDL = null)
  {
    // When the bundle is already on disk the network is skipped and the texture comes from the
    // manager's cache.
    string pathToSavePackage = Utils.GetStreamingAssetPathForCurrentPlatform() + "/Textures/" + FolderType + "/" + textureName;
    if (!File.Exists(pathToSavePackage))
    {
      Utils.CreateDirectory("/Textures/" + FolderType + "/" + ((FolderType != "CubeMaps") ? textureName.Split('/').First() : ""));
      if (AbstractControler.IsModelViewerMode)
      {
        ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFDownloadTexture");
      }
      else if (AbstractControler.IsExternalViewerMode)
      {
        ViewExternalViewer.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFDownloadTexture");
      }
      string uri = EditorConfigConst.M3PURLDL + Utils.ComposeTexturePathForCurrentPlatform(textureName, FolderType);

      using (UnityWebRequest www = UnityWebRequest.Get(uri))
      {
        yield return www.SendWebRequest();
        if ((www.result == UnityWebRequest.Result.ConnectionError) || (www.result == UnityWebRequest.Result.ProtocolError))
        {
          Debug.LogWarning("Error get request " + uri + " " + www.error);
        }
        else
        {
          if (!File.Exists(pathToSavePackage))
          {
            // The bundle is written first because LoadTexture reads it back from this same path.
            File.WriteAllBytes(pathToSavePackage, www.downloadHandler.data);
            this.texture = ResourcesManager.Instance.LoadTexture(textureName);
          }
          yield return new WaitForEndOfFrame();
        }
        www.Dispose();
      }
    }
    else
      this.texture = ResourcesManager.Instance.LoadTexture(textureName);
    blIsDL = true;
    if (cbTextureDL != null)
      cbTextureDL();
  }

  public void SetTextureToAll()
  {
    foreach (TextureToAffectElement ttae in TextureToAffectList)
    {
      ttae.callback(ttae.mat, ttae.textureType, texture);
    }
    TextureToAffectList.Clear();
  }
  /// <summary>
  /// Serves only elements whose global order equals i and drops them afterwards; elements of other
  /// orders stay queued for their own pass.
  /// </summary>
  public void SetTextureToAll(int i)
  {
    foreach (TextureToAffectElement ttae in TextureToAffectList)
    {
      if (ttae.order == i)
      {
        ttae.callback(ttae.mat, ttae.textureType, texture);
        ttae.textureApply = true;
      }
    }
    TextureToAffectList.RemoveAll(t => t.textureApply);
  }
}
public class TextureToAffectElement
{
  /// <summary>
  /// Global counter across all loaders; each new element takes the current value as its order, so
  /// orders are unique and increasing.
  /// </summary>
  public static int numberLoaded = 0;
  public Callback<Material, string, Texture> callback;
  public Material mat;
  public string textureType;
  public int order;
  public bool textureApply;

  public TextureToAffectElement(Callback<Material, string, Texture> callbackfunc, Material ma, string tType)
  {
    callback = callbackfunc;
    mat = ma;
    textureType = tType;
    order = numberLoaded;
    numberLoaded++;
  }
}

public class ImageLoader
{
  public string imageName;
  public Texture2D image;
  public List<ImageToAffectElement> ImageToAffectList;

  public bool blIsDL = false;

  public ImageLoader(string texName, ImageToAffectElement ttaeToAdd, Callback cbImageDL)
  {
    imageName = texName;
    ImageToAffectList = new List<ImageToAffectElement>();
    ImageToAffectList.Add(ttaeToAdd);

    ResourcesManager.Instance.StartCoroutine(DownloadImage(cbImageDL));
  }
  /// <summary>
  /// Download and assign provided asset, load in memory bundle
  /// </summary>
  public IEnumerator DownloadImage(Callback cbImageDL)
  {

    string uri = EditorConfigConst.M3PURLDL + imageName;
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
        image = a.LoadAsset(a.GetAllAssetNames()[0]) as Texture2D;
        a.Unload(false);
        yield return new WaitForEndOfFrame();
      }
      www.Dispose();
    }
    blIsDL = true;
    cbImageDL();
  }

  public void SetImageToAll()
  {
    foreach (ImageToAffectElement ttae in ImageToAffectList)
    {
      ttae.callback(image);
    }
    ImageToAffectList.Clear();
  }
  /// <summary>
  /// Serves every waiting element whatever i is, then removes them all.
  /// </summary>
  public void SetImageToAll(int i)
  {
    foreach (ImageToAffectElement ttae in ImageToAffectList)
    {
      ttae.callback(image);
      ttae.imageApply = true;
    }
    ImageToAffectList.RemoveAll(t => t.imageApply);
  }
}

public class ImageToAffectElement
{
  /// <summary>
  /// Counts created elements; no order is stored per element.
  /// </summary>
  public static int numberLoaded = 0;
  public Callback<Texture2D> callback;
  public bool imageApply;

  public ImageToAffectElement(Callback<Texture2D> callbackfunc)
  {
    callback = callbackfunc;
    numberLoaded++;
  }
}
