/*
 * Pairs a step id with a camera string and converts the pair to and from JSON with JsonUtility;
 * parse errors are not caught here.
 */
using System;
using UnityEngine;
[Serializable]
public class ModelBackEndCameraFrag
{
    public int stepId;
    public string cameraString;

    public ModelBackEndCameraFrag(int id, string camstr)
    {
        stepId = id;
        cameraString = camstr;
    }

    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }

    public static ModelBackEndCameraFrag Deserialize(string json)
    {
        return JsonUtility.FromJson<ModelBackEndCameraFrag>(json);
    }
}
