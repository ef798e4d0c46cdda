// Stand-in for UnityGLTF's GLTFSceneImporter (UnityGLTF): reads a real glTF/glb stream with SharpGLTF and builds the node hierarchy (names, TRS, meshes, blank materials, colliders) under SceneParent; each building step is virtual so that a subclass can hook into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GLTF;
using SharpGLTF.Schema2;
using UnityEngine;
using Mesh = UnityEngine.Mesh;
using Material = UnityEngine.Material;
using SMesh = SharpGLTF.Schema2.Mesh;
using SNode = SharpGLTF.Schema2.Node;

namespace UnityGLTF {
    public partial class GLTFSceneImporter : IDisposable {
        public enum ColliderType { None, Box, Mesh, MeshConvex }

        protected readonly string _gltfFileName;
        protected ImportOptions _options;
        protected ModelRoot _model;
        readonly Dictionary<int, Mesh> _meshCache = new Dictionary<int, Mesh>();
        readonly Dictionary<int, List<int>> _meshPrimitives = new Dictionary<int, List<int>>();
        readonly Dictionary<int, Material> _materialCache = new Dictionary<int, Material>();

        public Transform SceneParent { get; set; }
        public ColliderType Collider { get; set; }
        /// <summary>
        /// MaximumLod, Timeout and IsMultithreaded are only stored in this stub and change nothing,
        /// whereas UnityGLTF reads them while loading.
        /// </summary>
        public int MaximumLod { get; set; } = 300;
        public int Timeout { get; set; } = 8;
        public bool IsMultithreaded { get; set; }
        public string CustomShaderName { get; set; }
        public GameObject LastLoadedScene { get; protected set; }

        public GLTFSceneImporter(string gltfFileName, ImportOptions options) {
            _gltfFileName = gltfFileName;
            _options = options;
        }

        // The parsed glTF model, for subclasses (null before LoadSceneAsync and after Dispose).
        protected ModelRoot Model { get { return _model; } }

        // Loads the scene (the default one when sceneIndex < 0) under SceneParent. The work is done when this
        // returns; the result is an enumerator for a coroutine to yield on. A file that cannot be read leaves
        // nothing in the scene and logs the error.
        public IEnumerator LoadSceneAsync(int sceneIndex = -1, bool showSceneObj = true) {
            LastLoadedScene = null;
            GameObject sceneObj = null;
            try {
                LoadModel();
                sceneObj = ConstructScene(sceneIndex, showSceneObj);
                LastLoadedScene = sceneObj;
            } catch (Exception e) {
                Debug.LogError("UnityGLTF: cannot load '" + _gltfFileName + "': " + e.Message);
                if (sceneObj != null) UnityEngine.Object.Destroy(sceneObj);
                LastLoadedScene = null;
            }
            return Done();
        }

        static IEnumerator Done() {
            yield break;
        }

        protected virtual void LoadModel() {
            if (_model != null) return;
            if (_options == null || _options.DataLoader == null) throw new GLTFLoadException("ImportOptions.DataLoader is not set");
            // The data loader's task is waited on through Result, so the caller blocks until the
            // stream is ready, unlike UnityGLTF, which awaits it.
            Stream stream = _options.DataLoader.LoadStreamAsync(_gltfFileName).Result;
            if (stream == null) throw new GLTFLoadException("the data loader gave no stream");
            ReadSettings settings = new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix };
            try {
                if (stream.CanSeek) stream.Position = 0;
                // Only the binary glb container is parsed here, so a JSON .gltf file fails and is
                // reported as not a readable glb; UnityGLTF reads both forms.
                _model = ModelRoot.ReadGLB(stream, settings);
            } catch (Exception e) when (!(e is GLTFLoadException)) {
                throw new GLTFLoadException("not a readable glb: " + e.Message, e);
            }
        }

        // Builds the scene object and its nodes; SceneParent (when set) becomes its parent.
        protected virtual GameObject ConstructScene(int sceneIndex, bool showSceneObj) {
            Scene scene = sceneIndex >= 0 ? _model.LogicalScenes[sceneIndex] : (_model.DefaultScene ?? (_model.LogicalScenes.Count > 0 ? _model.LogicalScenes[0] : null));
            if (scene == null) throw new GLTFLoadException("the file has no scene");

            GameObject sceneObj = new GameObject(GetSceneName(scene));
            sceneObj.SetActive(false);
            if (SceneParent != null) sceneObj.transform.SetParent(SceneParent, false);
            OnSceneCreated(sceneObj, scene.LogicalIndex);

            foreach (SNode node in scene.VisualChildren) ConstructNode(node.LogicalIndex, sceneObj.transform);

            sceneObj.AddComponent<InstantiatedGLTFObject>();
            // ModelScene3D.IsSceneModel looks for the marker on the parent the model was loaded under
            if (SceneParent != null && SceneParent.GetComponent<InstantiatedGLTFObject>() == null) SceneParent.gameObject.AddComponent<InstantiatedGLTFObject>();

            OnSceneConstructed(sceneObj);
            sceneObj.SetActive(showSceneObj);
            return sceneObj;
        }

        protected virtual string GetSceneName(Scene scene) {
            if (!string.IsNullOrEmpty(scene.Name)) return scene.Name;
            if (!string.IsNullOrEmpty(_gltfFileName)) return Path.GetFileNameWithoutExtension(_gltfFileName);
            return "GLTFScene";
        }

        protected string GetNodeName(int nodeIndex) {
            SNode node = _model.LogicalNodes[nodeIndex];
            return string.IsNullOrEmpty(node.Name) ? "Node" + nodeIndex : node.Name;
        }

        // glTF mesh index of a node, or -1.
        protected int GetNodeMeshIndex(int nodeIndex) {
            SMesh mesh = _model.LogicalNodes[nodeIndex].Mesh;
            return mesh == null ? -1 : mesh.LogicalIndex;
        }

        // Creates the node's object (name, local TRS), its mesh, then its children.
        protected virtual GameObject ConstructNode(int nodeIndex, Transform parent) {
            SNode node = _model.LogicalNodes[nodeIndex];
            GameObject nodeObj = new GameObject(GetNodeName(nodeIndex));
            nodeObj.transform.SetParent(parent, false);
            SetTransform(nodeObj.transform, node);
            OnNodeCreated(nodeObj, nodeIndex);

            if (node.Mesh != null) ConstructMesh(nodeObj, nodeIndex, node.Mesh.LogicalIndex);
            foreach (SNode child in node.VisualChildren) ConstructNode(child.LogicalIndex, nodeObj.transform);

            OnNodeConstructed(nodeObj, nodeIndex);
            return nodeObj;
        }

        // glTF is right-handed, Unity left-handed: z is mirrored.
        protected static void SetTransform(Transform t, SNode node) {
            System.Numerics.Matrix4x4 m = node.LocalMatrix;
            System.Numerics.Vector3 s, p;
            System.Numerics.Quaternion r;
            if (!System.Numerics.Matrix4x4.Decompose(m, out s, out r, out p)) {
                s = System.Numerics.Vector3.One; r = System.Numerics.Quaternion.Identity; p = m.Translation;
            }
            // The mirror is on z here, whereas UnityGLTF flips the x axis, so results differ in
            // sign from the real importer: a node at glTF (1, 2, 3) lands at (1, 2, -3) here and
            // at (-1, 2, 3) there.
            t.localPosition = new Vector3(p.X, p.Y, Neg(p.Z));
            t.localRotation = new Quaternion(Neg(r.X), Neg(r.Y), r.Z, r.W);
            t.localScale = new Vector3(s.X, s.Y, s.Z);
        }

        // Mirrors a coordinate without making -0 (which would print as "-0").
        protected static float Neg(float v) {
            return v == 0f ? 0f : -v;
        }

        // Adds MeshFilter, MeshRenderer (one material per primitive) and the collider to a node.
        protected virtual void ConstructMesh(GameObject nodeObj, int nodeIndex, int meshIndex) {
            Mesh mesh = GetOrBuildMesh(meshIndex);
            List<int> primitiveIds = _meshPrimitives[meshIndex];
            SMesh gmesh = _model.LogicalMeshes[meshIndex];

            MeshFilter filter = nodeObj.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            MeshRenderer renderer = nodeObj.AddComponent<MeshRenderer>();
            Material[] materials = new Material[primitiveIds.Count];
            for (int i = 0; i < primitiveIds.Count; i++) {
                SharpGLTF.Schema2.Material gmat = gmesh.Primitives[primitiveIds[i]].Material;
                materials[i] = ConstructMaterial(gmat == null ? -1 : gmat.LogicalIndex, nodeObj, meshIndex, primitiveIds[i]);
            }
            renderer.sharedMaterials = materials;

            ConstructCollider(nodeObj, mesh);
            OnMeshConstructed(nodeObj, nodeIndex, meshIndex, mesh, primitiveIds);
        }

        Mesh GetOrBuildMesh(int meshIndex) {
            if (_meshCache.TryGetValue(meshIndex, out Mesh cached)) return cached;
            SMesh gmesh = _model.LogicalMeshes[meshIndex];
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int[]> submeshes = new List<int[]>();
            List<int> primitiveIds = new List<int>();
            bool allNormals = true, allUvs = true;

            // Only POSITION, NORMAL and TEXCOORD_0 are read here, so vertex colours, tangents,
            // further uv sets, skins and morph targets are dropped, while UnityGLTF imports them.
            foreach (MeshPrimitive prim in gmesh.Primitives) {
                Accessor posAcc = prim.GetVertexAccessor("POSITION");
                if (posAcc == null) continue;
                List<int> tris = new List<int>();
                int baseVertex = vertices.Count;
                foreach (var (a, b, c) in prim.GetTriangleIndices()) {
                    // reversed winding, with the z mirror
                    tris.Add(baseVertex + a); tris.Add(baseVertex + c); tris.Add(baseVertex + b);
                }
                if (tris.Count == 0) continue;

                foreach (System.Numerics.Vector3 v in posAcc.AsVector3Array()) vertices.Add(new Vector3(v.X, v.Y, Neg(v.Z)));
                Accessor nAcc = prim.GetVertexAccessor("NORMAL");
                if (nAcc != null) foreach (System.Numerics.Vector3 n in nAcc.AsVector3Array()) normals.Add(new Vector3(n.X, n.Y, Neg(n.Z)));
                else allNormals = false;
                Accessor uvAcc = prim.GetVertexAccessor("TEXCOORD_0");
                if (uvAcc != null) foreach (System.Numerics.Vector2 uv in uvAcc.AsVector2Array()) uvs.Add(new Vector2(uv.X, 1f - uv.Y));
                else allUvs = false;

                submeshes.Add(tris.ToArray());
                primitiveIds.Add(prim.LogicalIndex);
            }

            Mesh mesh = new Mesh();
            mesh.name = string.IsNullOrEmpty(gmesh.Name) ? "Mesh" + meshIndex : gmesh.Name;
            if (vertices.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            if (allNormals && normals.Count == vertices.Count) mesh.SetNormals(normals);
            if (allUvs && uvs.Count == vertices.Count) mesh.SetUVs(0, uvs);
            mesh.subMeshCount = submeshes.Count;
            for (int i = 0; i < submeshes.Count; i++) mesh.SetTriangles(submeshes[i], i);
            if (!(allNormals && normals.Count == vertices.Count)) mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            _meshCache[meshIndex] = mesh;
            _meshPrimitives[meshIndex] = primitiveIds;
            return mesh;
        }

        // A blank engine material with the glTF base colour (materialIndex -1: the glTF default material).
        protected virtual Material ConstructMaterial(int materialIndex, GameObject nodeObj, int meshIndex, int primitiveIndex) {
            if (_materialCache.TryGetValue(materialIndex, out Material cached)) return cached;
            Shader shader = string.IsNullOrEmpty(CustomShaderName) ? null : Shader.Find(CustomShaderName);
            if (shader == null) shader = Shader.Find("Standard");
            // Only the base colour factor is copied; textures, metallic, roughness, emission and
            // alpha mode are not applied, unlike the PBR materials UnityGLTF builds.
            Material mat = new Material(shader);
            Color color = Color.white;
            string name = "Default";
            if (materialIndex >= 0) {
                SharpGLTF.Schema2.Material gmat = _model.LogicalMaterials[materialIndex];
                name = string.IsNullOrEmpty(gmat.Name) ? "Material" + materialIndex : gmat.Name;
                MaterialChannel? baseColor = gmat.FindChannel("BaseColor");
                if (baseColor.HasValue) {
                    System.Numerics.Vector4 c = baseColor.Value.Color;
                    color = new Color(c.X, c.Y, c.Z, c.W);
                }
            }
            mat.name = name;
            mat.color = color;
            _materialCache[materialIndex] = mat;
            return mat;
        }

        protected virtual void ConstructCollider(GameObject nodeObj, Mesh mesh) {
            switch (Collider) {
                case ColliderType.Box:
                    BoxCollider box = nodeObj.AddComponent<BoxCollider>();
                    box.center = mesh.bounds.center;
                    box.size = mesh.bounds.size;
                    break;
                case ColliderType.Mesh:
                case ColliderType.MeshConvex:
                    MeshCollider mc = nodeObj.AddComponent<MeshCollider>();
                    mc.sharedMesh = mesh;
                    mc.convex = Collider == ColliderType.MeshConvex;
                    break;
            }
        }

        // Hooks for subclasses, called while the scene is built, in this order:
        // OnSceneCreated, then per node (depth first) OnNodeCreated, OnMeshConstructed (nodes with a mesh),
        // the children, OnNodeConstructed; last OnSceneConstructed (the scene object is still inactive then).
        protected virtual void OnSceneCreated(GameObject sceneObj, int sceneIndex) { }
        protected virtual void OnNodeCreated(GameObject nodeObj, int nodeIndex) { }
        protected virtual void OnMeshConstructed(GameObject nodeObj, int nodeIndex, int meshIndex, Mesh mesh, List<int> primitiveIds) { }
        protected virtual void OnNodeConstructed(GameObject nodeObj, int nodeIndex) { }
        protected virtual void OnSceneConstructed(GameObject sceneObj) { }

        public virtual void Dispose() {
            _model = null;
            _meshCache.Clear();
            _meshPrimitives.Clear();
            _materialCache.Clear();
        }
    }
}
