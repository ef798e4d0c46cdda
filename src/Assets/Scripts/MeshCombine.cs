/*
 * On start, merges the meshes of this object's descendants into one mesh on its own MeshFilter and
 * gives each child submesh its material. It then hides the source children and adds a
 * MeshCollider. If Static is set, it next static-batches the direct children under this object.
 * The Combine and Static flags switch these two steps on and off.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshCombine : MonoBehaviour
{
    public bool Static = true;
    public bool Combine = true;

    void Start()
    {
        if (Combine)
        {
            // The root is moved to the origin with no rotation so that each child's
            // localToWorldMatrix is measured relative to the root; the saved pose is restored
            // after combining.
            Quaternion currentRotation = transform.rotation;
            Vector3 currentPosition = transform.position;
            transform.rotation = Quaternion.identity;
            transform.position = Vector3.zero;

            // GetComponentsInChildren lists this object's own MeshFilter first, and Skip(1) drops
            // it so the target mesh is not combined into itself.
            MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>().Skip(1).ToArray();
            Mesh finalMesh = new Mesh();
            finalMesh.name = gameObject.name;
            List<CombineInstance> combine = new List<CombineInstance>();
            List<Material> materials = new List<Material>();
            for (int i = 0; i < meshFilters.Length; i++)
            {
                // Children named "Edge" are left out of the merge and stay active.
                if (meshFilters[i].gameObject.name == "Edge")
                    continue;


                // One combine entry is added per submesh and its material is added at the same
                // index, so the material list follows combine order.
                for (int j = 0; j < meshFilters[i].mesh.subMeshCount; j++)
                {
                    if (meshFilters[i].mesh.GetSubMesh(j).topology == MeshTopology.Lines)
                    {
                        Debug.Log(meshFilters[i].mesh.GetSubMesh(j).topology);
                    }
                    CombineInstance ci = new CombineInstance();
                    ci.mesh = meshFilters[i].sharedMesh;
                    ci.subMeshIndex = j;
                    ci.transform = meshFilters[i].transform.localToWorldMatrix;
                    combine.Add(ci);
                    materials.Add(meshFilters[i].gameObject.GetComponent<MeshRenderer>().materials[j]);
                }
                meshFilters[i].gameObject.SetActive(false);
            }
            finalMesh.CombineMeshes(combine.ToArray());
            GetComponent<MeshFilter>().sharedMesh = finalMesh;
            GetComponent<MeshFilter>().mesh.RecalculateBounds();
            GetComponent<MeshFilter>().mesh.RecalculateNormals();
            GetComponent<MeshFilter>().mesh.Optimize();
            GetComponent<MeshRenderer>().materials = materials.ToArray();

            transform.rotation = currentRotation;
            transform.position = currentPosition;
            gameObject.SetActive(true);

            // Added only after the combined mesh has been assigned to the MeshFilter.
            gameObject.AddComponent<MeshCollider>();
        }

        if (Static)
        {
            GameObject[] children = new GameObject[transform.childCount];
            int i = 0;
            foreach (Transform child in transform)
                children[i++] = child.gameObject;
            StaticBatchingUtility.Combine(children, this.gameObject);
        }
    }
}
