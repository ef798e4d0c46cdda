/*
 * Merges this object's child meshes into one mesh on its own MeshFilter and MeshRenderer when it
 * starts. Start runs up to three passes in order, each gated by a public flag. AdvancedMerge
 * groups child submeshes by shared material. The Combine pass makes one submesh per child submesh,
 * keeps that submesh's material, and hides the children. The Static pass hands the children to
 * Unity's static batching. When both AdvanceCombine and Combine are set, the Combine pass replaces
 * the mesh and materials AdvancedMerge assigned.
 */
using UnityEngine;
using System.Collections.Generic;
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshCombine2 : MonoBehaviour
{
    public bool Static = true;
    public bool Combine = true;

    public bool AdvanceCombine;
    // Use this for initialization
    void Start()
    {
        if (AdvanceCombine)
            AdvancedMerge();

        if (Combine)
        {
            Quaternion currentRotation = transform.rotation;  //save current rotation
            Vector3 currentPosition = transform.position; //save current position on world
            // With the root at zero pose, each child's localToWorldMatrix maps its vertices into
            // the root's local space; the saved pose is put back after combining.
            transform.rotation = Quaternion.identity; //caculate with root rotation value is 0
            transform.position = Vector3.zero; //reset position
            // Leaves out the root's own MeshFilter so its current mesh is not merged into itself.
            MeshFilter[] meshFilters = System.Array.FindAll(GetComponentsInChildren<MeshFilter>(), mf => mf.transform != transform);
            Mesh finalMesh = new Mesh();
            finalMesh.name = gameObject.name;
            List<CombineInstance> combine = new List<CombineInstance>();
            List<Material> materials = new List<Material>();
            for (int i = 0; i < meshFilters.Length; i++)
            {
                Material[] matsInObj = meshFilters[i].GetComponent<MeshRenderer>().materials;
                // Stops at the smaller of submesh count and material count, so a child with three
                // submeshes and two materials adds only submeshes 0 and 1; this keeps the
                // materials list index-aligned with the combine list.
                for (int subMeshIndex = 0; subMeshIndex < meshFilters[i].sharedMesh.subMeshCount && subMeshIndex < matsInObj.Length; subMeshIndex++)
                {
                    CombineInstance ci = new CombineInstance();
                    ci.subMeshIndex = subMeshIndex;
                    ci.mesh = meshFilters[i].sharedMesh;
                    ci.transform = meshFilters[i].transform.localToWorldMatrix;
                    combine.Add(ci);
                    materials.Add(matsInObj[subMeshIndex]);
                }
                meshFilters[i].gameObject.SetActive(false);
            }
            // Passing false keeps each entry as its own submesh, so submesh k draws with
            // materials[k].
            finalMesh.CombineMeshes(combine.ToArray(), false);
            GetComponent<MeshFilter>().sharedMesh = finalMesh;
            transform.rotation = currentRotation;
            transform.position = currentPosition;
            gameObject.SetActive(true);
            gameObject.AddComponent<MeshCollider>();
            gameObject.GetComponent<MeshRenderer>().materials = materials.ToArray();
        }

        if (Static)
        {
            // Only direct children are gathered, and this object is used as the static batch root.
            GameObject[] children = new GameObject[transform.childCount];
            int i = 0;
            foreach (Transform child in transform)
                children[i++] = child.gameObject;
            StaticBatchingUtility.Combine(children, this.gameObject);
        }
    }

    public void AdvancedMerge()
    {
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        List<Material> distinctMaterials = new List<Material>();

        // Collects each distinct shared material in first-seen order; a material's position in
        // this list becomes its submesh index in the final mesh.
        foreach (MeshRenderer mFilter in GetComponentsInChildren<MeshRenderer>())
        {
            if (mFilter.transform != this.transform)
            {
                foreach (Material mat in mFilter.sharedMaterials)
                {
                    if (!distinctMaterials.Contains(mat))
                        distinctMaterials.Add(mat);
                }
            }
        }

        List<Mesh> subMeshes = new List<Mesh>();
        foreach (Material mat in distinctMaterials)
        {
            List<CombineInstance> combineInstances = new List<CombineInstance>();
            foreach (MeshFilter mFilter in meshFilters)
            {
                if (mFilter.transform != this.transform)
                {
                    MeshRenderer meshRenderer = mFilter.GetComponent<MeshRenderer>();
                    if (meshRenderer == null)
                        continue;
                    Material[] mats = meshRenderer.sharedMaterials;
                    // The material slot index doubles as the submesh index, pairing slot i with
                    // submesh i.
                    for (var i = 0; i < mats.Length; i++)
                    {
                        if (mats[i] != mat)
                            continue;

                        CombineInstance ci = new CombineInstance();

                        ci.mesh = mFilter.sharedMesh;
                        ci.subMeshIndex = i; //important
                        // Identity keeps vertices in each child mesh's own space, without the
                        // child's position, rotation or scale.
                        ci.transform = Matrix4x4.identity;
                        combineInstances.Add(ci);
                    }
                }
            }
            Mesh subMesh = new Mesh();
            // Passing true merges every part using this material into a single submesh.
            subMesh.CombineMeshes(combineInstances.ToArray(), true);
            subMeshes.Add(subMesh);
        }

        List<CombineInstance> finalCombine = new List<CombineInstance>();
        foreach (Mesh msh in subMeshes)
        {
            CombineInstance ci = new CombineInstance();
            ci.mesh = msh;
            ci.subMeshIndex = 0; //important
            ci.transform = Matrix4x4.identity;
            finalCombine.Add(ci);
        }

        Mesh finalMesh = new Mesh();
        // Passing false keeps one submesh per material mesh; children using materials A, B and A
        // give two submeshes, matched to A and B below.
        finalMesh.CombineMeshes(finalCombine.ToArray(), false);
        GetComponent<MeshFilter>().sharedMesh = finalMesh;
        GetComponent<MeshRenderer>().sharedMaterials = distinctMaterials.ToArray();
    }
}
