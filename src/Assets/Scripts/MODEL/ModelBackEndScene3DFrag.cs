/*
 * Pairs a step id with a 3D scene string and converts the pair to and from JSON with JsonUtility;
 * parse errors reach the caller because nothing here catches them.
 */
using System;
using UnityEngine;
[Serializable]
public class ModelBackEndScene3DFrag
{
    public int stepId;
    public string scene3DString;

    public ModelBackEndScene3DFrag(int id, string scene3dstr)
    {
        stepId = id;
        scene3DString = scene3dstr;
    }

    public string Serialize()
    {
        return JsonUtility.ToJson(this);
    }

    public static ModelBackEndScene3DFrag Deserialize(string json)
    {
        return JsonUtility.FromJson<ModelBackEndScene3DFrag>(json);
    }
}
