/*
 * Publication settings attached to a record: code, version, password field, timeout and an enabled
 * flag.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ModelBackEndPublication : ModelBackEndGeneric<ModelBackEndPublication>
{
    public string pubCode;
    public string version;

    public string cryptedPassword;
    public string timeout;
    public bool enabled;
}
