// GLTFSceneImporterM3PCustom: the project's UnityGLTF importer; while it builds each node it applies the assembly xml (component, hidden state, metadata, material info, edges) through GltfAssemblyXmlLoader.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityGLTF
{
    public class GLTFSceneImporterM3PCustom : GLTFSceneImporter
    {
        private GltfAssemblyXmlLoader _xmlLoader;
        private Transform _sceneRoot;
        private readonly HashSet<GameObject> _hiddenNodes = new HashSet<GameObject>();

        // Colliders on the meshes (editor and external viewer); without them the Collider type is ignored.
        public bool InstantiateCollider { get; set; } = true;

        public GLTFSceneImporterM3PCustom(string gltfFileName, ImportOptions options) : base(gltfFileName, options)
        {
        }

        // The assembly xml of the glb; a file that cannot be read is logged and the model loads without it.
        public void InitAssemblyXml(string xml)
        {
            _xmlLoader = null;
            if (string.IsNullOrEmpty(xml))
            {
                Debug.LogWarning("GLTFSceneImporterM3PCustom: no assembly xml, the model loads without its metadata");
                return;
            }
            try
            {
                GltfAssemblyXmlLoader loader = new GltfAssemblyXmlLoader();
                loader.LoadXml(xml);
                _xmlLoader = loader;
            }
            catch (Exception e)
            {
                Debug.LogError("GLTFSceneImporterM3PCustom: assembly xml ignored, " + e.Message);
            }
        }

        protected override void OnSceneCreated(GameObject sceneObj, int sceneIndex)
        {
            _sceneRoot = sceneObj.transform;
            _hiddenNodes.Clear();
            ApplyComponentToNode(sceneObj);
        }

        protected override void OnNodeCreated(GameObject nodeObj, int nodeIndex)
        {
            ApplyComponentToNode(nodeObj);
        }

        protected override void OnMeshConstructed(GameObject nodeObj, int nodeIndex, int meshIndex, Mesh mesh, List<int> primitiveIds)
        {
            if (_xmlLoader != null)
            {
                Run("material info", nodeObj, () => ApplyMaterialInfo(nodeObj, _xmlLoader.GetMaterialInfoCurrentComponent(nodeObj, -1, meshIndex, null)));
                // the mesh id stands for the edges' owner: another node showing that mesh is linked to the same edges
                Run("edges", nodeObj, () => _xmlLoader.StoreEdgesForGameObjectWithCurrentComponent(nodeObj, new List<int> { meshIndex }, -1, meshIndex));
            }

            if (_hiddenNodes.Contains(nodeObj))
            {
                Renderer renderer = nodeObj.GetComponent<Renderer>();
                if (renderer != null) renderer.enabled = false;
                Collider collider = nodeObj.GetComponent<Collider>();
                if (collider != null) collider.enabled = false;
            }
        }

        protected override void OnSceneConstructed(GameObject sceneObj)
        {
            if (_xmlLoader != null)
            {
                GltfAssemblyXmlLoader loader = _xmlLoader;
                _xmlLoader = null;
                Run("end of the assembly xml", sceneObj, loader.EndLoadXml);
            }
            _hiddenNodes.Clear();
        }

        protected override void ConstructCollider(GameObject nodeObj, Mesh mesh)
        {
            if (InstantiateCollider)
            {
                base.ConstructCollider(nodeObj, mesh);
            }
        }

        // Component of the node's path ("<scene>/<node>/<child>"), its hidden state (a hidden component hides its
        // children too) and its metadata.
        private void ApplyComponentToNode(GameObject nodeObj)
        {
            Transform parent = nodeObj.transform.parent;
            bool hidden = parent != null && _hiddenNodes.Contains(parent.gameObject);
            if (_xmlLoader != null)
            {
                string path = GetNodePath(nodeObj.transform);
                Run("component", nodeObj, () => _xmlLoader.RetrieveAndUpdateComponentForPath(path));
                hidden |= _xmlLoader.IsCurrentComponentHidden();
                Run("metadata", nodeObj, () => _xmlLoader.StoreMetadataForCurrentElement(path));
            }
            if (hidden)
            {
                _hiddenNodes.Add(nodeObj);
            }
        }

        private string GetNodePath(Transform node)
        {
            string path = node.name;
            while (node != _sceneRoot && node.parent != null)
            {
                node = node.parent;
                path = node.name + "/" + path;
            }
            return path;
        }

        // Colours of the part, its bodies and faces on the node's materials (submesh i takes face i, else body i,
        // else the part); named materials are stored to become the node's material animations at the end.
        private void ApplyMaterialInfo(GameObject nodeObj, MaterialComponentInfo info)
        {
            Renderer renderer = nodeObj.GetComponent<Renderer>();
            if (info == null || !info.HasInfo || renderer == null)
            {
                return;
            }

            Material[] materials = renderer.sharedMaterials;
            List<MaterialsSWToGenerate> toGenerate = new List<MaterialsSWToGenerate>();
            for (int i = 0; i < materials.Length; i++)
            {
                Tuple<Color?, string> face = info.FacesMaterialColor != null && i < info.FacesMaterialColor.Count ? info.FacesMaterialColor[i] : null;
                Tuple<Color?, string> body = info.BodiesMaterialColor != null && info.BodiesMaterialColor.Count > 0 ? info.BodiesMaterialColor[i < info.BodiesMaterialColor.Count ? i : 0] : null;
                Tuple<Color?, string> part = info.PartMaterialColor;

                Color? color = face?.Item1 ?? body?.Item1 ?? part?.Item1;
                string label = FirstLabel(face, body, part);

                if (color.HasValue && materials[i] != null)
                {
                    Material material = new Material(materials[i]);
                    material.color = color.Value;
                    if (color.Value.a < 1f)
                    {
                        Utils.SetRenderMode(material, Utils.RenderingMode.Fade);
                    }
                    materials[i] = material;
                }
                if (!string.IsNullOrEmpty(label))
                {
                    toGenerate.Add(new MaterialsSWToGenerate(i, color, label));
                }
            }
            renderer.sharedMaterials = materials;

            if (toGenerate.Count > 0)
            {
                _xmlLoader.CreateAndStoreMaterialAnimationToGenerate(nodeObj, toGenerate);
            }
        }

        private static string FirstLabel(params Tuple<Color?, string>[] infos)
        {
            foreach (Tuple<Color?, string> info in infos)
            {
                if (info != null && !string.IsNullOrEmpty(info.Item2))
                {
                    return info.Item2;
                }
            }
            return null;
        }

        // An assembly xml entry that does not fit the glb is logged; the model still loads.
        private static void Run(string step, GameObject nodeObj, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError("GLTFSceneImporterM3PCustom: " + step + " of '" + nodeObj.name + "' failed, " + e.GetType().Name + ": " + e.Message);
            }
        }

        public override void Dispose()
        {
            _xmlLoader = null;
            _sceneRoot = null;
            _hiddenNodes.Clear();
            base.Dispose();
        }
    }
}
