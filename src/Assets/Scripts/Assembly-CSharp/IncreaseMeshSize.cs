/*
 * Scales a mesh's vertices on each axis every frame, using ScaleX, ScaleY and ScaleZ. It then
 * recalculates the bounds, and the normals too when RecalculateNormals is set.
 */
using UnityEngine;

public class IncreaseMeshSize : MonoBehaviour
{
    public bool RecalculateNormals;
    public float ScaleX = 1;
    public float ScaleY = 1;
    public float ScaleZ = 1;

    private Vector3[] _baseVertices;

    public void Update()
    {
        var mesh = GetComponent<MeshFilter>().mesh;

        // The unscaled vertices are captured once and every later frame scales from them. Without
        // this the factors would compound: ScaleX 2 would double the width every frame instead of
        // holding it at twice the original.
        if (_baseVertices == null)
            _baseVertices = mesh.vertices;

        var vertices = new Vector3[_baseVertices.Length];
        for (var i = 0; i < vertices.Length; i++)
        {
            var vertex = _baseVertices[i];
            vertex.x *= ScaleX;
            vertex.y *= ScaleY;
            vertex.z *= ScaleZ;
            vertices[i] = vertex;
        }

        mesh.vertices = vertices;

        if (RecalculateNormals)
            mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }
}
