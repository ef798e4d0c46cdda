// Stand-in for Unity's AssetBundle and its web request: Unity's bundle format can't be read here, so a bundle holds
// one asset named after its file: the image if the bytes are a PNG/JPG (a Texture2D), else a blank Cubemap.
using System;
using System.IO;
using UnityEngine.Networking;

namespace UnityEngine {
    public partial class AssetBundle : Object {
        byte[] m_bytes;
        string m_assetName;
        Object m_asset;

        AssetBundle() { }

        internal static AssetBundle FromBytes(byte[] bytes, string assetName) =>
            bytes == null ? null : new AssetBundle { m_bytes = bytes, m_assetName = assetName ?? "asset", name = assetName ?? "asset" };

        public static AssetBundle LoadFromFile(string path) {
            if (!File.Exists(path)) {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path).ToLowerInvariant());
        }

        public static AssetBundle LoadFromMemory(byte[] binary) => FromBytes(binary, "asset");

        public string[] GetAllAssetNames() => new[] { m_assetName };

        public Object LoadAsset(string name) {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (!string.Equals(name, m_assetName, StringComparison.OrdinalIgnoreCase)) return null;
            if (m_asset == null) {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(m_bytes)) {
                    tex.name = m_assetName;
                    m_asset = tex;
                } else {
                    m_asset = new Cubemap(64, TextureFormat.RGBA32, false) { name = m_assetName };
                }
            }
            return m_asset;
        }

        public void Unload(bool unloadAllLoadedObjects) {
            if (unloadAllLoadedObjects && m_asset != null) Destroy(m_asset);
            m_bytes = null;
        }
    }
}

namespace UnityEngine.Networking {
    public sealed partial class DownloadHandlerAssetBundle : DownloadHandler {
        readonly string m_url;
        AssetBundle m_bundle;

        /// <summary>
        /// The crc argument is ignored here. Unity checks a nonzero CRC against the downloaded
        /// bundle and fails the load on a mismatch.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { m_url = url; }

        public AssetBundle assetBundle {
            get {
                if (m_bundle == null && m_data != null) {
                    string file = m_url;
                    try { file = new Uri(m_url).AbsolutePath; } catch (UriFormatException) { }
                    m_bundle = AssetBundle.FromBytes(m_data, System.IO.Path.GetFileNameWithoutExtension(file).ToLowerInvariant());
                }
                return m_bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static partial class UnityWebRequestAssetBundle {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
    }
}
