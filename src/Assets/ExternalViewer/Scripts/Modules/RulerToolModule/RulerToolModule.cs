/*
 * Holds one face hit by the ruler tool: the object hit, a mesh object created for that face, the
 * hit triangle's index, the face normal and the world hit point.
 */
using UnityEngine;
using UnityEngine.Rendering;

public struct RulerToolFaceStruct
{
    public GameObject HitGameObject;
    public GameObject CreatedMeshFace;
    public int        TriangleIndexHit;
    public Vector3    FaceNormal;
    public Vector3    HitPoint;

    public RulerToolFaceStruct(GameObject hitGameObject, GameObject createdMeshFace, int triangleIndexHit, Vector3 faceNormal, Vector3 hitPoint)
    {
        HitGameObject    = hitGameObject;
        CreatedMeshFace  = createdMeshFace;
        TriangleIndexHit = triangleIndexHit;
        FaceNormal       = faceNormal;
        HitPoint         = hitPoint;
    }
}
