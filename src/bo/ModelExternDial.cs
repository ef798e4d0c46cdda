/*
 * Serializable settings grouped into user, mode and server parts, each deriving from
 * ModelBackEndGeneric of its own type.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class ModelExternDial : ModelBackEndGeneric<ModelExternDial>
{
    public ModelExternDialUser user;
    public ModelExternDialMode mode;
    public ModelExternDialServer server;

    /// <summary>
    /// A freshly constructed instance starts with all three groups present, so their fields can be
    /// filled without null checks.
    /// </summary>
    public ModelExternDial()
    {
        user = new ModelExternDialUser();
        mode = new ModelExternDialMode();
        server = new ModelExternDialServer();
    }
}

[Serializable]
public class ModelExternDialUser : ModelBackEndGeneric<ModelExternDialUser>
{
    public string Email;
    public string Langague;
    public string Token;
}

[Serializable]
public class ModelExternDialMode : ModelBackEndGeneric<ModelExternDialMode>
{
    public string LaunchInfo;
    public string LaunchMode;
    public bool HideTreeView;
    public bool HideTools;
}

[Serializable]
public class ModelExternDialServer : ModelBackEndGeneric<ModelExternDialServer>
{
    public string BackendURL;
    public string BACKEND_DATAKIT_CONVERTER_URL;
    public string TFTURL;
}
