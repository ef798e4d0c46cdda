// EdgeDataGltf: the edges of one glTF mesh, kept as assembly xml during the import and converted when EdgeModule first draws them; the game objects that show that mesh.
using System.Collections.Generic;
using UnityEngine;

public class EdgeDataGltf
{
    private List<EdgeGltfXml> _edgesXml;
    private List<EdgeGltf> _edges;
    private List<GameObject> _linkedGameObjects = new List<GameObject>();
    private List<int> _meshIds;

    // null until ConvertAndCleanEdgeXml
    public List<EdgeGltf> EdgeGltf { get { return _edges; } set { _edges = value; } }
    public List<GameObject> LinkedgameObjects => _linkedGameObjects;
    // glTF mesh ids of the first object: another node showing the same mesh shares these edges
    public List<int> MeshIds => _meshIds;

    public EdgeDataGltf(GameObject gameObject, List<EdgeGltfXml> edgesXml, List<int> meshIds)
    {
        _edgesXml = edgesXml;
        _meshIds = meshIds != null ? new List<int>(meshIds) : new List<int>();
        AddGameobject(gameObject);
    }

    public void AddGameobject(GameObject gameObject)
    {
        if (gameObject != null && !_linkedGameObjects.Contains(gameObject))
        {
            _linkedGameObjects.Add(gameObject);
        }
    }

    // Converts the xml edges (points "x;y;z" into the mesh's Unity local space, the same for Datakit and other
    // producers), drops those without usable geometry and objects destroyed since. False: nothing left to show.
    public bool ConvertAndCleanEdgeXml(bool isDatakit)
    {
        if (_edges == null)
        {
            _edges = new List<EdgeGltf>();
            if (_edgesXml != null)
            {
                foreach (EdgeGltfXml xml in _edgesXml)
                {
                    EdgeGltf edge = global::EdgeGltf.CreateFromXml(xml);
                    if (edge != null)
                    {
                        _edges.Add(edge);
                    }
                }
            }
            _edgesXml = null;
        }

        _linkedGameObjects.RemoveAll(go => go == null);
        return _edges.Count > 0 && _linkedGameObjects.Count > 0;
    }
}
