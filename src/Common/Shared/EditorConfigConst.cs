// The server URLs and flags, read from StreamingAssets/settings.json: each URL is relative to "Server" (the servers' replacement on 127.0.0.1) unless absolute; the environment variable M3P_SERVER or EditorConfigConst.Server moves them all.
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class EditorConfigConst
{
    public enum ServerType
    {
        Prod,
        Dev,
        Preprod,
        LocalHost
    }

    // The kind of server the app believes it talks to (statistics are sent in Prod only).
    public static ServerType SERVER = ServerType.Prod;

    private class Settings
    {
        public string Server = "";
        public string M3PURL = "";
        public string M3PURLDL = "";
        public string M3PURLPUBLICATION = "";
        public string DATAKITURL = "";
        public string M3VURL_PREFIX = "";
        public string LOGINBACKEND = "";
        public string PASSWORDBACKEND = "";
        public string LOGINPREVIEWBACKEND = "";
        public string PASSWORDPREVIEWBACKEND = "";
        public bool PUSH_ON_BACKEND;
    }

    private static Settings _settings;
    private static string _server;

    private static Settings Current
    {
        get
        {
            if (_settings == null)
            {
                _settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "settings.json")));
            }
            return _settings;
        }
    }

    // The base URL the relative URLs hang from: set here, else M3P_SERVER, else the settings file.
    public static string Server
    {
        get
        {
            string server = _server ?? Environment.GetEnvironmentVariable("M3P_SERVER");
            return string.IsNullOrEmpty(server) ? Current.Server : server;
        }
        set { _server = value; }
    }

    private static string Url(string value)
    {
        if (Uri.IsWellFormedUriString(value, UriKind.Absolute))
        {
            return value;
        }
        string server = Server;
        return (server.EndsWith("/") ? server : server + "/") + value;
    }

    // The M3P backend's REST API (ends with "/").
    public static string M3PURL => Url(Current.M3PURL);
    public static string M3PURL_PROD => M3PURL;
    // The static download site (News, Products, ServiceStatus, VersionControl, textures).
    public static string M3PURLDL => Url(Current.M3PURLDL);
    public static string M3PURLDL_PROD => M3PURLDL;
    public static string M3PURLDL_DEV => M3PURLDL;
    // The public viewer page; a publication code is appended.
    public static string M3PURLPUBLICATION => Url(Current.M3PURLPUBLICATION);
    // The document server (zipped models, scene data, thumbnails, conversion).
    public static string DATAKITURL => Url(Current.DATAKITURL);
    // The start of the m3v web viewer's address.
    public static string M3VURL_PREFIX => Url(Current.M3VURL_PREFIX);

    public static string LOGINBACKEND => Current.LOGINBACKEND;
    public static string PASSWORDBACKEND => Current.PASSWORDBACKEND;
    public static string LOGINPREVIEWBACKEND => Current.LOGINPREVIEWBACKEND;
    public static string PASSWORDPREVIEWBACKEND => Current.PASSWORDPREVIEWBACKEND;

    // Whether the step editor writes converted (old-format) steps back to the backend.
    public static bool PUSH_ON_BACKEND => Current.PUSH_ON_BACKEND;
}
