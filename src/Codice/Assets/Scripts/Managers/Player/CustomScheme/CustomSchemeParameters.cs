/*
 * A serializable record of five fields: a type, publication id, server and two flags for hiding UI
 * parts.
 */
using System;
using UnityEngine;

using Newtonsoft.Json;

[Serializable]
public class CustomSchemeParameters
{
    public string type;
    public string publicationId;
    public string server;
    public bool hideTreeView;
    public bool hideTools;
}
