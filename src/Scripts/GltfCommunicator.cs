// GltfCommunicator: the client of the document server (EditorConfigConst.DATAKITURL): zipped glb models and Assembly.xml, scene datas, thumbnails and the CAD upload with its conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

// A document as the server describes it (GET documents/{id}): conversion status "converting" | "missing" | "done" | "failed", progress 0..100,
// the definitions it has (sdFile, mdFile, hdFile), its stored files and the files the conversion misses.
[Serializable]
public class DocumentInfo
{
    /// <summary>
    /// The document's server id; ConversionStep keeps it as the running conversion's id, and on
    /// "done" makes it the current document.
    /// </summary>
    public string id;
    public string name;
    /// <summary>
    /// ConversionStep keeps polling only while this is exactly "converting"; "done" and "failed"
    /// end the conversion, and any other value (such as "missing") leaves it open for
    /// SetMissingFileWithPath or IgnoreMissingFileAndForceConvert.
    /// </summary>
    public string status;
    public int progress;
    public string error;
    public bool sdFile;
    public bool mdFile;
    public bool hdFile;
    public bool thumbnail;
    /// <summary>
    /// Names of the stored files; IsViewerHasThumbnail asks for a thumbnail only when the exact
    /// file name is in this list.
    /// </summary>
    public string[] files;
    public string[] missingFiles;
}

/// <summary>
/// Every server call runs as a coroutine on this component, and its result comes back through a
/// callback once the request ends. Calls that depend on one another, such as model then assembly or
/// post then poll, are chained with yield return inside a single coroutine, so they run one after
/// the other.
/// </summary>
public class GltfCommunicator : MonoBehaviour
{
    /// <summary>
    /// Adds no members, so JsonUtility fills the same fields; instances can be passed wherever the
    /// global DocumentInfo is expected, as ReportConversion does.
    /// </summary>
    [Serializable]
    public class DocumentInfo : global::DocumentInfo
    {
    }

    /// <summary>
    /// Carries a request's outcome out of its disposed UnityWebRequest; data and text are kept even
    /// when ok is false, so failures can log the server's answer.
    /// </summary>
    private class Response
    {
        public bool ok;
        public long code;
        public byte[] data;
        public string text;
    }

    // The document the viewer works on ("" in the calls below means this one), and the other names it is known by (publication codes).
    private string _downloadId = string.Empty;
    /// <summary>
    /// Alias to document id, looked up in one step only: an alias that maps to another alias is not
    /// followed further.
    /// </summary>
    private readonly Dictionary<string, string> _documentIds = new Dictionary<string, string>();

    // The model downloaded last: its zip, the glb inside and the assembly XML.
    private byte[] _zipFile = null;
    /// <summary>
    /// The one stream handed out by GetAssemblyGltfStream, rewound on each call; Clear disposes it.
    /// </summary>
    private MemoryStream _glbStream = null;
    private string _assemblyXml = null;

    // The CAD conversion running: its document and who follows its progress.
    private string _conversionId = null;
    /// <summary>
    /// True from the first conversion request until the server answers "done" or "failed" or a
    /// request fails; StopAndDeleteCurrentRunningConversion deletes the document only while it is
    /// true.
    /// </summary>
    private bool _isConverting = false;
    private Callback<global::DocumentInfo> _conversionCallback = null;
    /// <summary>
    /// At most one ConversionStep runs: each method that starts one first stops the one stored
    /// here.
    /// </summary>
    private Coroutine _conversionCoroutine = null;

    /// <summary>
    /// A non-empty override URL wins over the configured one; a trailing slash is added when
    /// missing, so "server/api" becomes "server/api/" and "documents/..." can be appended directly.
    /// </summary>
    private string BaseUrl
    {
        get
        {
            string url = My3DplayerManager.Instance.OverrideServerUrl;
            if (string.IsNullOrEmpty(url))
            {
                url = EditorConfigConst.DATAKITURL;
            }
            return url.EndsWith("/") ? url : url + "/";
        }
    }

    #region ids
    /// <summary>
    /// An alias is replaced by its document id; an empty id resolves to the current one, so it
    /// leaves _downloadId as it is.
    /// </summary>
    public void SetDownloadId(string id)
    {
        _downloadId = ResolveId(id);
    }

    // LocalProjectsManager: a publication code stands for this document.
    public void AddDocumentIdAlias(string alias, string documentId)
    {
        // Empty names and an alias equal to its own id are ignored; adding an alias again
        // overwrites its earlier target.
        if (!string.IsNullOrEmpty(alias) && !string.IsNullOrEmpty(documentId) && alias != documentId)
        {
            _documentIds[alias] = documentId;
        }
    }

    /// <summary>
    /// Example: after AddDocumentIdAlias("P1", "D9"), "P1" gives "D9", an unknown "D3" is returned
    /// unchanged, and "" gives the current document, which may itself be empty; callers treat an
    /// empty result as an error.
    /// </summary>
    private string ResolveId(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return _downloadId;
        }
        string documentId;
        return _documentIds.TryGetValue(id, out documentId) ? documentId : id;
    }

    private string DocumentUrl(string id)
    {
        // Escaping keeps an id containing "/" or spaces as a single path segment.
        return BaseUrl + "documents/" + Uri.EscapeDataString(id);
    }
    #endregion

    #region scene datas
    /// <summary>
    /// onError is called both when no document id resolves and when the GET fails; onDatas gets the
    /// response body as text.
    /// </summary>
    public void GetDatasForDocumentId(Callback onError, Callback<string> onDatas, string documentId = "")
    {
        string id = ResolveId(documentId);
        if (string.IsNullOrEmpty(id))
        {
            onError?.Invoke();
            return;
        }
        StartCoroutine(Request("GET", DocumentUrl(id) + "/datas", null, null, (Response r) =>
        {
            if (r.ok)
            {
                onDatas?.Invoke(r.text);
            }
            else
            {
                onError?.Invoke();
            }
        }));
    }

    public void SendDatas(string datas, Callback onError, Callback onDone, string documentId = "")
    {
        string id = ResolveId(documentId);
        if (string.IsNullOrEmpty(id))
        {
            onError?.Invoke();
            return;
        }
        // A null datas string is sent as an empty UTF-8 body.
        StartCoroutine(Request("PUT", DocumentUrl(id) + "/datas", Encoding.UTF8.GetBytes(datas ?? ""), "text/plain; charset=utf-8", (Response r) =>
        {
            if (r.ok)
            {
                onDone?.Invoke();
            }
            else
            {
                onError?.Invoke();
            }
        }));
    }
    #endregion

    #region models
    public void GetInfosForDocumentId(string documentId, Callback<DocumentInfo> callback)
    {
        StartCoroutine(GetInfos(ResolveId(documentId), callback));
    }

    /// <summary>
    /// The callback is always invoked: with null when the id is empty, the request fails or the
    /// JSON cannot be read.
    /// </summary>
    private IEnumerator GetInfos(string id, Callback<DocumentInfo> callback)
    {
        DocumentInfo info = null;
        if (!string.IsNullOrEmpty(id))
        {
            yield return Request("GET", DocumentUrl(id), null, null, (Response r) => { info = ParseInfo(r); });
        }
        callback?.Invoke(info);
    }

    // The model of the document in one definition (or, unless onlyThisVersion, another one when it lacks it) and its Assembly.xml, kept in memory:
    // GetAssemblyGltfStream and GetAssemblyXml give them.
    public void DownloadModelAndUnzip(string documentId, Callback onDone, Callback onError, ModelVersion version, bool onlyThisVersion)
    {
        StartCoroutine(DownloadModelAndUnzipCoroutine(ResolveId(documentId), onDone, onError, version, onlyThisVersion));
    }

    private IEnumerator DownloadModelAndUnzipCoroutine(string id, Callback onDone, Callback onError, ModelVersion version, bool onlyThisVersion)
    {
        // Clearing first means a failed download leaves no earlier model behind, and it lets the
        // check after each attempt see only a zip from this download.
        Clear();
        if (string.IsNullOrEmpty(id))
        {
            onError?.Invoke();
            yield break;
        }

        // The asked definition is tried first, then the others in SD, MD, HD order; for example MD
        // without onlyThisVersion tries MD, SD, HD and stops at the first zip received.
        List<ModelVersion> versions = new List<ModelVersion>() { version };
        if (!onlyThisVersion)
        {
            foreach (ModelVersion other in new ModelVersion[] { ModelVersion.SD, ModelVersion.MD, ModelVersion.HD })
            {
                if (other != version)
                {
                    versions.Add(other);
                }
            }
        }
        foreach (ModelVersion v in versions)
        {
            yield return Request("GET", ModelUrl(id, v), null, null, (Response r) => { if (r.ok) _zipFile = r.data; });
            if (_zipFile != null)
            {
                break;
            }
        }
        string assembly = null;
        // The assembly is requested even when no model zip came, but the check below then fails
        // either way.
        yield return Request("GET", DocumentUrl(id) + "/assembly", null, null, (Response r) => { if (r.ok) assembly = UnzipAssemblyXml(r.data); });

        // The glb is taken as the zip's first entry, whatever its name.
        _glbStream = _zipFile != null ? UnzipFirstEntry(_zipFile) : null;
        _assemblyXml = assembly;
        // Model and assembly are both required; on failure Clear drops whichever one did arrive,
        // so the getters never return half a download.
        if (_glbStream == null || string.IsNullOrEmpty(_assemblyXml))
        {
            Debug.LogWarning("Model or assembly of the document " + id + " can't be downloaded");
            Clear();
            onError?.Invoke();
            yield break;
        }
        onDone?.Invoke();
    }

    // The Assembly.xml (kept in memory) then the zips of the definitions asked, each given to onZip to be stored.
    public void DownloadZippedModelsAndAssemblyXmlToStoreIt(string documentId, bool downloadSD, bool downloadMD, bool downloadHD, Callback<byte[], ModelVersion> onZip, Callback onDone, Callback onError)
    {
        StartCoroutine(DownloadZippedModelsCoroutine(ResolveId(documentId), downloadSD, downloadMD, downloadHD, onZip, onDone, onError));
    }

    private IEnumerator DownloadZippedModelsCoroutine(string id, bool downloadSD, bool downloadMD, bool downloadHD, Callback<byte[], ModelVersion> onZip, Callback onDone, Callback onError)
    {
        Clear();
        if (string.IsNullOrEmpty(id))
        {
            onError?.Invoke();
            yield break;
        }
        string assembly = null;
        // Without an assembly no model zip is downloaded at all.
        yield return Request("GET", DocumentUrl(id) + "/assembly", null, null, (Response r) => { if (r.ok) assembly = UnzipAssemblyXml(r.data); });
        if (string.IsNullOrEmpty(assembly))
        {
            onError?.Invoke();
            yield break;
        }
        _assemblyXml = assembly;

        // The flags line up by index with the versions array below.
        bool[] wanted = new bool[] { downloadSD, downloadMD, downloadHD };
        ModelVersion[] versions = new ModelVersion[] { ModelVersion.SD, ModelVersion.MD, ModelVersion.HD };
        for (int i = 0; i < versions.Length; i++)
        {
            if (!wanted[i])
            {
                continue;
            }
            byte[] zip = null;
            yield return Request("GET", ModelUrl(id, versions[i]), null, null, (Response r) => { if (r.ok) zip = r.data; });
            // The first definition that fails ends the download with onError, even though earlier
            // definitions were already passed to onZip.
            if (zip == null)
            {
                onError?.Invoke();
                yield break;
            }
            onZip?.Invoke(zip, versions[i]);
        }
        // When no definition is asked for, only the assembly is fetched and onDone follows.
        onDone?.Invoke();
    }

    private string ModelUrl(string id, ModelVersion version)
    {
        // The enum name in lower case forms the path, so SD gives ".../model/sd".
        return DocumentUrl(id) + "/model/" + version.ToString().ToLowerInvariant();
    }

    public Stream GetAssemblyGltfStream()
    {
        if (_glbStream != null)
        {
            // Rewinding lets each importer read the glb from its start, even after an earlier load
            // consumed the stream.
            _glbStream.Position = 0;
        }
        return _glbStream;
    }

    public string GetAssemblyXml()
    {
        return _assemblyXml;
    }

    public void CleanAssemblyXml()
    {
        // Frees the xml text only; the glb stream is untouched.
        _assemblyXml = null;
    }

    public void ClearZipFile()
    {
        _zipFile = null;
    }

    // Drops the model in memory (the document id stays: the viewer still saves its datas and thumbnail to it).
    public void Clear()
    {
        _zipFile = null;
        _assemblyXml = null;
        // Disposing makes any stream already returned by GetAssemblyGltfStream unusable.
        if (_glbStream != null)
        {
            _glbStream.Dispose();
            _glbStream = null;
        }
    }

    private static MemoryStream UnzipFirstEntry(byte[] zip)
    {
        try
        {
            // The archive also disposes the wrapped MemoryStream, so the entry is copied into a
            // fresh stream that outlives it.
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                if (archive.Entries.Count == 0)
                {
                    return null;
                }
                MemoryStream ms = new MemoryStream();
                using (Stream s = archive.Entries[0].Open())
                {
                    s.CopyTo(ms);
                }
                // Rewound so the importer starts reading at the glb header.
                ms.Position = 0;
                return ms;
            }
        }
        catch (InvalidDataException e)
        {
            Debug.LogWarning("Bad model zip: " + e.Message);
            return null;
        }
    }

    private static string UnzipAssemblyXml(byte[] zip)
    {
        try
        {
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                // An entry named exactly "Assembly.xml" is preferred, else the first entry; an
                // empty archive gives null.
                ZipArchiveEntry entry = archive.GetEntry("Assembly.xml");
                if (entry == null && archive.Entries.Count > 0)
                {
                    entry = archive.Entries[0];
                }
                if (entry == null)
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        catch (InvalidDataException e)
        {
            Debug.LogWarning("Bad assembly zip: " + e.Message);
            return null;
        }
    }
    #endregion

    #region thumbnails
    public void GetThumbnail(string documentId, string fileName, Callback<Texture2D> callback)
    {
        string id = ResolveId(documentId);
        if (string.IsNullOrEmpty(id))
        {
            callback?.Invoke(null);
            return;
        }
        // The file name is escaped so it stays a single path segment.
        StartCoroutine(Request("GET", DocumentUrl(id) + "/files/" + Uri.EscapeDataString(fileName), null, null, (Response r) =>
        {
            // ToTexture gives null for an empty or undecodable body, so callback gets null for any
            // failure.
            callback?.Invoke(r.ok ? ToTexture(r.data) : null);
        }));
    }

    // The thumbnail when the document has one, else null.
    public void IsViewerHasThumbnail(string documentId, string fileName, Callback<Texture2D> callback)
    {
        string id = ResolveId(documentId);
        // Two requests in sequence: the document's info first, then the file only when its name is
        // listed.
        GetInfosForDocumentId(id, (DocumentInfo info) =>
        {
            if (info != null && info.files != null && Array.IndexOf(info.files, fileName) >= 0)
            {
                GetThumbnail(id, fileName, callback);
            }
            else
            {
                callback?.Invoke(null);
            }
        });
    }

    // Stores the image as the document's file fileName; callback gets the document id once it is stored.
    public void SendThumbnail(string fileName, byte[] image, string documentId, Callback<string> callback)
    {
        string id = ResolveId(documentId);
        // With no document or image nothing is sent and callback is never invoked; a failed upload
        // is only logged.
        if (string.IsNullOrEmpty(id) || image == null)
        {
            Debug.LogWarning("No document to send the thumbnail to");
            return;
        }
        StartCoroutine(Request("PUT", DocumentUrl(id) + "/files/" + Uri.EscapeDataString(fileName), image, "image/png", (Response r) =>
        {
            if (r.ok)
            {
                callback?.Invoke(id);
            }
            else
            {
                Debug.LogWarning("Thumbnail not sent: " + r.text);
            }
        }));
    }

    private static Texture2D ToTexture(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return null;
        }
        // The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image.
        Texture2D tex = new Texture2D(2, 2);
        return tex.LoadImage(data) ? tex : null;
    }
    #endregion

    #region CAD conversion
    // Sends the CAD file (with an Assembly.xml found beside it) to be converted; onProgress gets the document at each step until "done" or "failed".
    // While it is "missing" files, SetMissingFileWithPath sends them or IgnoreMissingFileAndForceConvert converts without them.
    public void ConvertCADFile(string path, Callback<global::DocumentInfo> onProgress)
    {
        // Any previous conversion is stopped first, and its document deleted if it had not
        // finished.
        StopAndDeleteCurrentRunningConversion();
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            // A missing file is reported as a null document without any request.
            onProgress?.Invoke(null);
            return;
        }
        List<IMultipartFormSection> form = new List<IMultipartFormSection>() { FileSection(path) };
        string directory = Path.GetDirectoryName(path);
        // Example: for "part.stp" the siblings are "Assembly.xml" and "part.xml". For
        // "Assembly.step" both names are "Assembly.xml", and the file-name check adds it only
        // once; a CAD file that is itself one of these xml files is not sent twice.
        foreach (string sibling in new string[] { "Assembly.xml", Path.GetFileNameWithoutExtension(path) + ".xml" })
        {
            string siblingPath = Path.Combine(directory, sibling);
            if (File.Exists(siblingPath) && siblingPath != path && !form.Exists(f => f.fileName == sibling))
            {
                form.Add(FileSection(siblingPath));
            }
        }
        _isConverting = true;
        _conversionCallback = onProgress;
        // The first step posts the form to the documents collection; the answer carries the new
        // document's id.
        _conversionCoroutine = StartCoroutine(ConversionStep(BaseUrl + "documents", form, null));
    }

    public void SetMissingFileWithPath(string path)
    {
        // Only meaningful once a conversion has an id; otherwise the call does nothing and reports
        // nothing.
        if (_conversionId == null || string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return;
        }
        // The earlier polling is replaced by a new step that posts the file and polls again, still
        // reporting to the callback given to ConvertCADFile.
        StopConversionCoroutine();
        _isConverting = true;
        _conversionCoroutine = StartCoroutine(ConversionStep(DocumentUrl(_conversionId) + "/files", new List<IMultipartFormSection>() { FileSection(path) }, null));
    }

    public void IgnoreMissingFileAndForceConvert()
    {
        if (_conversionId == null)
        {
            return;
        }
        StopConversionCoroutine();
        _isConverting = true;
        _conversionCoroutine = StartCoroutine(ConversionStep(null, null, DocumentUrl(_conversionId) + "/convert?ignoreMissing=true"));
    }

    // Leaving the new-player page: a conversion not finished is stopped and its document deleted.
    public void StopAndDeleteCurrentRunningConversion()
    {
        StopConversionCoroutine();
        // Documents whose conversion ended with "done" or "failed" are kept on the server.
        if (_isConverting && !string.IsNullOrEmpty(_conversionId))
        {
            DeleteFromServer(_conversionId);
        }
        _isConverting = false;
        _conversionId = null;
        // Clearing the callback stops any further progress report from reaching the old caller.
        _conversionCallback = null;
    }

    public void DeleteFromServer(string documentId)
    {
        if (string.IsNullOrEmpty(documentId))
        {
            return;
        }
        // The deletion is not awaited; a failure is only logged.
        StartCoroutine(Request("DELETE", DocumentUrl(documentId), null, null, (Response r) =>
        {
            if (!r.ok)
            {
                Debug.LogWarning("Document " + documentId + " not deleted: " + r.text);
            }
        }));
    }

    private void StopConversionCoroutine()
    {
        if (_conversionCoroutine != null)
        {
            StopCoroutine(_conversionCoroutine);
            _conversionCoroutine = null;
        }
    }

    // One request of the conversion (multipart to formUrl, or an empty POST to postUrl), then polls the document while it converts.
    private IEnumerator ConversionStep(string formUrl, List<IMultipartFormSection> form, string postUrl)
    {
        DocumentInfo info = null;
        if (form != null)
        {
            byte[] boundary = UnityWebRequest.GenerateBoundary();
            byte[] sections = UnityWebRequest.SerializeFormSections(form, boundary);
            // The closing boundary "\r\n--<boundary>--" is appended to the serialized sections,
            // and the same boundary goes into the Content-Type below, so the raw upload forms a
            // complete multipart body.
            byte[] terminate = Encoding.UTF8.GetBytes("\r\n--" + Encoding.UTF8.GetString(boundary) + "--");
            byte[] body = new byte[sections.Length + terminate.Length];
            Buffer.BlockCopy(sections, 0, body, 0, sections.Length);
            Buffer.BlockCopy(terminate, 0, body, sections.Length, terminate.Length);
            yield return Request("POST", formUrl, body, "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary), (Response r) => { info = ParseInfo(r); });
        }
        else
        {
            yield return Request("POST", postUrl, new byte[0], "application/json", (Response r) => { info = ParseInfo(r); });
        }

        // Each "converting" answer is reported and polled again one second later; the loop ends on
        // any other status or on a failed request, which leaves info null.
        while (info != null && info.status == "converting")
        {
            _conversionId = info.id;
            ReportConversion(info);
            yield return new WaitForSeconds(1f);
            yield return Request("GET", DocumentUrl(info.id), null, null, (Response r) => { info = ParseInfo(r); });
        }
        // The step is ending, so no coroutine is recorded as running any more.
        _conversionCoroutine = null;
        if (info != null)
        {
            _conversionId = info.id;
        }
        // A status such as "missing" keeps _isConverting and _conversionId, so a follow-up call
        // can continue and leaving the page still deletes the document.
        if (info == null || info.status == "done" || info.status == "failed")
        {
            _isConverting = false;
        }
        if (info != null && info.status == "done")
        {
            // A finished conversion becomes the current document, so later calls with an empty id
            // target it.
            _downloadId = info.id;
        }
        // The final report; null tells the caller the request failed or its answer could not be
        // read.
        ReportConversion(info);
    }

    private void ReportConversion(DocumentInfo info)
    {
        _conversionCallback?.Invoke(info);
    }

    private static MultipartFormFileSection FileSection(string path)
    {
        // Every file goes under the form field "file", told apart by its file name.
        return new MultipartFormFileSection("file", File.ReadAllBytes(path), Path.GetFileName(path), "application/octet-stream");
    }
    #endregion

    #region requests
    private static DocumentInfo ParseInfo(Response r)
    {
        // A failed request or an empty body gives null without trying to parse.
        if (!r.ok || string.IsNullOrEmpty(r.text))
        {
            return null;
        }
        try
        {
            return JsonUtility.FromJson<DocumentInfo>(r.text);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Bad document info " + r.text + ": " + e.Message);
            return null;
        }
    }

    private IEnumerator Request(string method, string url, byte[] body, string contentType, Callback<Response> onDone)
    {
        Response response = new Response();
        using (UnityWebRequest www = new UnityWebRequest(url, method))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            if (body != null)
            {
                www.uploadHandler = new UploadHandlerRaw(body);
                www.uploadHandler.contentType = contentType;
                // The content type is set both on the upload handler and as a request header.
                www.SetRequestHeader("Content-Type", contentType);
            }
            www.SetRequestHeader("Accept", "application/json, text/plain, */*");

            yield return www.SendWebRequest();

            response.code = www.responseCode;
            // Only a Success result counts as ok; connection errors and HTTP error codes both give
            // false.
            response.ok = www.result == UnityWebRequest.Result.Success;
            response.data = www.downloadHandler.data;
            response.text = www.downloadHandler.text;
            if (!response.ok)
            {
                Debug.LogWarning("Document server " + method + " " + url + " failed: " + www.responseCode + " " + www.error);
            }
        }
        // Invoked after the request is disposed, for success and failure alike, so every caller
        // learns the outcome through its Response.
        onDone?.Invoke(response);
    }
    #endregion
}
