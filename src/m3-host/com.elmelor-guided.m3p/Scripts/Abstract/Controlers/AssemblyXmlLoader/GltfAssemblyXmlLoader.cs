using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks a loaded assembly XML in step with the scene paths. The order is LoadXml, then for each
/// path RetrieveAndUpdateComponentForPath followed by the store and material calls, then EndLoadXml
/// or DownloadMatFromComponents.
/// </summary>
public class GltfAssemblyXmlLoader
{
    private AssemblyXML _assemblyXml;
    private bool _isDatakitConvert;

    public bool IsDatakitConvert => _isDatakitConvert;

    // Current component ref
    private Dictionary<int, ComponentGltf> _parentComponent = new Dictionary<int, ComponentGltf>();
    /// <summary>
    /// _indexesChild is a stack of sibling counters, one per level below the root. _parentComponent
    /// holds the parent for each level key from 0 to the current level minus 1.
    /// </summary>
    private List<int> _indexesChild = new List<int>();
    private ComponentGltf _currentComponent;
    private int _levelCurrentComponent = -1;
    private bool _currentComponentWasFound => _currentComponent != null;

    //Edge collection, will need to load them after all gameobject are instantiated
    private List<EdgeDataGltf> _edgesCollection;
    private List<MetadataDataGltf> _metadatasCollection;
    private List<MaterialsDataGltf> _materialsCollection;
    private List<int> _disableIdsCollection;

    //Materials animations
    //Store information for animation for each component
    private Dictionary<GameObject, List<MaterialsSWToGenerate>> _matInfoStoredToGenerateAnimations = new Dictionary<GameObject, List<MaterialsSWToGenerate>>();

    //Override color/materials of child
    private int _overrideMatAndColorIndex = -1;
    private int _overrideMatAndColorComponentIndex = -1;

    //Case only Nodes info
    private bool _specialCaseNodeOnly;
    public bool SpecialCaseNodeOnly => _specialCaseNodeOnly; 

    //Define whenever the root node (0) has been treated
    private bool _rootNodeDone = false;

    // Permit to redirect all grabbed component with their ids to the cache one
    // to retrieve correct mesh ids for example
    private Dictionary<int, ComponentGltf> _cachedComponents = new Dictionary<int, ComponentGltf>();
    //Was previously in assembly swModel but need to do in one single shot of time
    static private ConvertGltfXmlMaterialsToMaterialAnimation _converterSWMaterials = new ConvertGltfXmlMaterialsToMaterialAnimation();


    public void LoadXml(string xmlStream)
    {

        try
        {
            // On a parse failure, the error is logged and rethrown before any reset below, so the
            // previous document and collections stay in place.
            _assemblyXml = AssemblyXML.ParseXml(xmlStream);
        }
        catch (Exception e)
        {
            Debug.LogError("m3p Error, Deserialize assembly xml failed " + e.Message + " - " + e.StackTrace);
            xmlStream = null;
            throw;
        }

        // The conversion type must match exactly, including case.
        _isDatakitConvert = _assemblyXml._conversionType == "Datakit";

        _edgesCollection = new List<EdgeDataGltf>();
        _metadatasCollection = new List<MetadataDataGltf>();
        _disableIdsCollection = new List<int>();
        _materialsCollection = new List<MaterialsDataGltf>();

        // Every per-load collection is recreated here because ClearXml nulls them. A loader can be
        // reused only by calling LoadXml again.
        _parentComponent = new Dictionary<int, ComponentGltf>();
        _indexesChild = new List<int>();
        _cachedComponents = new Dictionary<int, ComponentGltf>();
        _matInfoStoredToGenerateAnimations = new Dictionary<GameObject, List<MaterialsSWToGenerate>>();
        // The converter is static, so recreating or clearing it affects every loader instance.
        _converterSWMaterials = new ConvertGltfXmlMaterialsToMaterialAnimation();
        _rootNodeDone = false;
        _overrideMatAndColorIndex = -1;
        _overrideMatAndColorComponentIndex = -1;
        _specialCaseNodeOnly = false;


        if (_assemblyXml != null)
        {
            if (_assemblyXml._component != null
                || (_assemblyXml._nodes != null && _assemblyXml._nodes.Count > 0)
                || (_assemblyXml._listComponent != null && _assemblyXml._listComponent.Count > 0))
            {
                //Specific case : None, means we never went in this component
                _levelCurrentComponent = 0; 

                // Roots are tried in this order: _component, then _nodes, then _listComponent.
                // Only the first one present is used.
                if (_assemblyXml._component != null)
                {
                    _currentComponent = _assemblyXml._component;

                    //Special case for SolidWorks model
                    if (IsSolidworksModel())
                    {
                        // With material -1 and color -2, the root fails the own-material-or-color
                        // test in GetMaterialInfoCurrentComponent, so a SolidWorks root never
                        // becomes an override for its children.
                        _currentComponent._material = -1;
                        _currentComponent._color = -2;
                    }
                }
                else if (_assemblyXml._nodes != null && _assemblyXml._nodes.Count > 0)
                {
                    // With only nodes, one component is built from them, and
                    // RetrieveAndUpdateComponentForPath leaves it current for every path.
                    _currentComponent = new ComponentGltf(_assemblyXml._nodes);
                    _specialCaseNodeOnly = true;
                }
                else if (_assemblyXml._listComponent != null && _assemblyXml._listComponent.Count > 0)
                {
                    _currentComponent = new ComponentGltf(_assemblyXml._listComponent);
                }
            }
        }
    }


    /// <summary>
    /// Call once, after all game objects are created. Edges and the stored material animations are
    /// sent first, and only then does ClearXml null the collections they read. _assemblyXml is
    /// kept, so the type and count getters still answer.
    /// </summary>
    public void EndLoadXml()
    {
        SendEdgeDatatToEdgeModule();
        GenerateMaterialAnimationFromStoredMaterialInfo();
        ClearXml();
    }

    private void ClearXml()
    {
        _parentComponent = null;
        _indexesChild = null;
        _currentComponent = null;
        _edgesCollection = null;
        _disableIdsCollection = null;
        _materialsCollection = null;
        _cachedComponents = null;
        _matInfoStoredToGenerateAnimations= null;
        _metadatasCollection = null;
        _converterSWMaterials = null;
        _rootNodeDone = false;
    }

    //Retrieve current assemblyxml component with path node and clean the components not on path
    //
    //path to gltf = "s_1/n_0/n_0/n_n/CAO[x,y];
    //With gltf and sw => 0 should always refer to the assembly model data compared to n_X which represent child
    //With Datakit => => 0 should always refer to the assembly model data ID compared to ch_X which represent child
    public void RetrieveAndUpdateComponentForPath(string pathNode)
    {

        //Order is ... level 3 then level 2 component
        //And do not count the scene node as model data
        if (_specialCaseNodeOnly)
        {
            // In nodes-only mode, the single component built in LoadXml stays current for every
            // path.
            return;
        }

        // Depth is the number of '/' in the path. "s_1/n_0/n_2" is level 2, and a bare root such
        // as "s_1" is level 0, which leaves the state untouched.
        int currentLevel = Utils.FindOccurenceCharInString(pathNode, '/');
        if (currentLevel > 0)
        {
            // Under a component that was not found, paths at the same or a deeper level are
            // skipped without changing the level, so that whole subtree is ignored. Only a path
            // back at a shallower level resumes the walk.
            if (_currentComponent == null && _levelCurrentComponent <= currentLevel)
            {
                return;
            }

            //Reset override color and material if next level is reach
            if (_overrideMatAndColorComponentIndex >= currentLevel)
            {
                // An override set by a component at level L applies only to deeper paths. Reaching
                // level L or above means its subtree has been left, so the override is dropped
                // before the next lookup.
                _overrideMatAndColorComponentIndex = -1;
                _overrideMatAndColorIndex = -1;
            }


            //Same level, do nothing except retrieve last parent
            if (_levelCurrentComponent == currentLevel)
            {
                // A sibling is searched from the shared parent. Parents are keyed by level, and
                // key L-1 holds the parent of level L.
                _currentComponent = _parentComponent[_levelCurrentComponent - 1];
            }
            //Lower level, need to go back
            else if (_levelCurrentComponent > currentLevel)
            {
                // Parents and counters are popped until the stack matches the new depth. Example:
                // going from level 3 to level 1 removes parents 2 and 1, pops two counters, and
                // restarts from parent 0 with the level-1 counter.
                while (_levelCurrentComponent > currentLevel)
                {
                    _parentComponent.Remove(_levelCurrentComponent - 1);
                    _indexesChild.RemoveAt(_indexesChild.Count - 1);
                    _levelCurrentComponent--;
                    _currentComponent = _parentComponent[_levelCurrentComponent - 1];
                }
            }
            //Higher level, go to new only if not 0
            else if (_levelCurrentComponent < currentLevel)
            {
                // Going deeper pushes the current component as the parent of the new level, with a
                // counter of -1 that the increment below turns into 0. Only one level is pushed,
                // so a path may be at most one level deeper than the previous path.
                _parentComponent.Add(_levelCurrentComponent, _currentComponent);
                _indexesChild.Add(-1);
            }

            // Each level keeps a sibling counter. After this increment it is the position of the
            // path among its parent's children, so paths must arrive depth-first and in child
            // order. Example: "s_1/n_0" followed by "s_1/n_1" selects children 0 and 1 of the
            // root.
            _indexesChild[_indexesChild.Count - 1] = _indexesChild[_indexesChild.Count - 1] + 1;
            _currentComponent = _currentComponent.FindComponentInChildrenForIndex(_indexesChild[_indexesChild.Count - 1], pathNode);

            //Modify current component to has same id if it has been route and cached
            if (_currentComponent != null)
            {
                //Add id to disable list, need this to recheck later because of the naming
                if (!_currentComponent._visible && !_disableIdsCollection.Contains(_currentComponent._id))
                {
                    // Hidden state is tracked by id, so every component sharing the id of a hidden
                    // one reports hidden in IsCurrentComponentHidden.
                    _disableIdsCollection.Add(_currentComponent._id);
                }

                // The first non-cached occurrence of an id is kept. Later components flagged
                // _cached are swapped for it, so they reuse its mesh ids and data. A cached
                // component seen before any non-cached one with its id stays as it is.
                if (!_currentComponent._cached && !_cachedComponents.ContainsKey(_currentComponent._id))
                {
                    _cachedComponents.Add(_currentComponent._id, _currentComponent);
                }
                else if (_currentComponent._cached)
                {
                    ComponentGltf cachedComponent = null;
                    _cachedComponents.TryGetValue(_currentComponent._id, out cachedComponent);
                    if (cachedComponent != null)
                    {
                        _currentComponent = cachedComponent;
                    }
                }
            }


            //Update to current new level
            _levelCurrentComponent = currentLevel;
        }
    }

    //Main method to call after Load XML with current SW metadata
    public void StoreMetadataForCurrentElement(string pathNode)
    {
        if (_currentComponentWasFound)
        {
            //New Metadata, need to update on current level
            if (_currentComponent._listMetaDatas != null && _currentComponent._listMetaDatas.Count > 0)
            {
                // Metadata is stored per occurrence with its component id, and the send below
                // reads back the entry just added.
                _metadatasCollection.Add(new MetadataDataGltf(_currentComponent._id, _currentComponent._listMetaDatas));
                SendMetadataToModelScene(GetCleanMetadataPathNode(pathNode), _metadatasCollection[_metadatasCollection.Count - 1].MetaDataGltfXmls);
            }
            //No metadata in component, but previously find some -> reused it
            else
            {
                // A component without metadata of its own, such as a cached duplicate, reuses the
                // first entry stored for its id.
                int index = GetIndexMetadataForId(_currentComponent._id);
                if (index != -1)
                {
                    SendMetadataToModelScene(GetCleanMetadataPathNode(pathNode), _metadatasCollection[index].MetaDataGltfXmls);
                }
            }
        }
    }

    private string GetCleanMetadataPathNode(string pathNode)
    {
        if (_rootNodeDone)
        {
            // The first segment is replaced by "0". Example: "s_1/n_0/n_2" becomes "0/n_0/n_2".
            return "0" + pathNode.Remove(0, pathNode.IndexOf("/"));
        }
        else
        {
            //Root reference
            if (!pathNode.Contains("/"))
            {
                // Only the first path seen may lack a '/', and it maps to the root "0". Later
                // paths must contain a '/' for Remove to succeed.
                _rootNodeDone = true;
                return "0";
            }

            _rootNodeDone = true;
            return "0" + pathNode.Remove(0, pathNode.IndexOf("/"));
        }
    }

    //Get Metadata index for given component id
    private int GetIndexMetadataForId(int id)
    {
        for (int i = 0; i < _metadatasCollection.Count; i++)
        {
            if (_metadatasCollection[i].Id == id)
            {
                return i;
            }
        }
        return -1;
    }


    //Set Metadata into Model scene new data model
    //Path will refer to the SW path components
    //Simplify it will have no meshes or nodes reference only Component and Child component
    private void SendMetadataToModelScene(string path, List<Metadata> metadatas)
    {
        AbstractControler.AbstractInstance.AddMetadata(path, metadatas);
    }

    //Special method to retrieve material info of current component if any where gltf data
    //indexNode is for Datakit, Case given a part "germanFlag", when multiple mesh for one component. Having a node id -> gameobject for structure before not efficient enough
    public MaterialComponentInfo GetMaterialInfoCurrentComponent(GameObject gameObject, int indexNode = -1, int meshId = -1, List<Tuple<int, int>> facesColorAndMatIds = null)
    {
        // For non-Datakit data this returns null when no node names a real material. Otherwise it
        // returns an instance, possibly empty, that may be the same object stored in
        // _materialsCollection.
        MaterialComponentInfo materialCurrentComponent = new MaterialComponentInfo();

        //Find material/color in components
        Color? colorCurrentComponent = null;
        string materialLabelCurrentComponent = null;

        // This is read before the call below may register a new override, so the component that
        // sets an override is not itself marked as overridden.
        bool isOverride = _overrideMatAndColorIndex != -1 ? true : false;

        //n_kpg appearance reference to not modify
        if (_currentComponentWasFound)
        {
            //GLTF classic child concept
            if (!_isDatakitConvert)
            {
                // Only node-level body info is gathered here. It is stored and returned only when
                // at least one node names a render info that is not a plain color, so color-only
                // nodes give null. This branch returns before the override block, so overrides
                // never apply to non-Datakit data.
                bool hasFaceMaterial = false;
                if (_currentComponent._nodes != null && _currentComponent._nodes.Count > 0)
                {
                    for (int i = 0; i < _currentComponent._nodes.Count; i++)
                    {
                        ExtractMaterialAndColorInfoFromNode(materialCurrentComponent, _currentComponent._nodes[i]);
                        if (ExistAndIsNotColorRenderInfoForId(_currentComponent._nodes[i]._material))
                        {
                            hasFaceMaterial = true;
                        }
                    }
                }

                if (hasFaceMaterial && materialCurrentComponent.HasInfo)
                {
                    _materialsCollection.Add(new MaterialsDataGltf(_currentComponent._id, GetMeshIdForCurrentComponent(meshId), materialCurrentComponent));
                    return materialCurrentComponent;
                }

                return null;
            }
            //Datakit concept
            else
            {
                // Color is set at -2 if it has been modified, we should never go in this case
                if (ExistAndIsNotColorRenderInfoForId(_currentComponent._material) || _currentComponent._color != -2)
                {
                    // Only color ids above 0 are looked up. A color of -1 or 0 passes the test
                    // above through the material alone and adds no color.
                    if (_currentComponent._color > 0)
                    {
                        colorCurrentComponent = GetColorFromColorTableForId(_currentComponent._color);
                    }

                    if (ExistAndIsNotColorRenderInfoForId(_currentComponent._material))
                    {
                        materialLabelCurrentComponent = GetMaterialLabelFromRenderInfoForId(_currentComponent._material);
                    }

                    materialCurrentComponent.AddPartMatColor(colorCurrentComponent, materialLabelCurrentComponent);

                    //Only store if has values
                    _materialsCollection.Add(new MaterialsDataGltf(_currentComponent._id, GetMeshIdForCurrentComponent(meshId), materialCurrentComponent));

                    if (!isOverride)
                    {
                        // The first Datakit component with its own material or color becomes the
                        // override for its descendants. It is recorded by its level and by its
                        // index in _materialsCollection, and nested components do not replace it
                        // while it is active.
                        _overrideMatAndColorComponentIndex = _levelCurrentComponent;
                        //Override incoming with color
                        _overrideMatAndColorIndex = _materialsCollection.Count - 1;
                    }
                }
                else if (_currentComponent._nodes != null && _currentComponent._nodes.Count > 0)
                {
                    bool isMatFound = false;
                    // With a mesh id, the node holding that mesh is found. When that node has a
                    // single mesh, index 0 is used without comparing ids, since the node is
                    // already known to contain it.
                    if (meshId != -1)
                    {
                        //Search for right node
                        int indexNodeCorresponding = _currentComponent._nodes.FindIndex(node => node._meshsList != null && node._meshsList.Exists(mesh => mesh._meshId == meshId));

                        if (indexNodeCorresponding != -1)
                        {
                            //Then for if has material 
                            int indexMeshCorresponding = 0;
                            if (_currentComponent._nodes[indexNodeCorresponding]._meshsList.Count > 1)
                            {
                                indexMeshCorresponding = _currentComponent._nodes[indexNodeCorresponding]._meshsList.FindIndex(mesh => mesh._meshId == meshId);
                            }

                            if (indexMeshCorresponding != -1)
                            {
                                ExtractMaterialAndColorInfoFromNode(materialCurrentComponent, _currentComponent._nodes[indexNodeCorresponding]);
                                ExtractMaterialAndColorInfoFromFaces(materialCurrentComponent, _currentComponent._nodes[indexNodeCorresponding]._meshsList[indexMeshCorresponding]._faces);

                                isMatFound = true;
                            }
                        }
                        else
                        {
                            Debug.LogError("Node not found with Mesh Id, should never happened");
                        }
                    }


                    if (!isMatFound)
                    {
                        // This fallback runs when no mesh id matched. Every node is read, or only
                        // the node at indexNode. indexNode is also used as a mesh index inside
                        // that node when in range; otherwise the first mesh is read.
                        for (int i = 0; i < _currentComponent._nodes.Count; i++)
                        {
                            if (indexNode == -1 || (indexNode > -1 && i == indexNode))
                            {
                                ExtractMaterialAndColorInfoFromNode(materialCurrentComponent, _currentComponent._nodes[i]);
                                if (_currentComponent._nodes[i]._meshsList != null && _currentComponent._nodes[i]._meshsList.Count > 0)
                                {
                                    if (indexNode != -1 && _currentComponent._nodes[i]._meshsList.Count > 0 && indexNode < _currentComponent._nodes[i]._meshsList.Count)
                                    {
                                        ExtractMaterialAndColorInfoFromFaces(materialCurrentComponent, _currentComponent._nodes[i]._meshsList[indexNode]._faces);

                                    }
                                    else
                                    {
                                        ExtractMaterialAndColorInfoFromFaces(materialCurrentComponent, _currentComponent._nodes[i]._meshsList[0]._faces);
                                    }
                                }
                            }
                        }
                    }

                    if (materialCurrentComponent.HasInfo)
                    {
                        _materialsCollection.Add(new MaterialsDataGltf(_currentComponent._id, GetMeshIdForCurrentComponent(meshId), materialCurrentComponent));
                    }
                }

                //Only for datakit
                //Case Only Head Assembly
                if (_assemblyXml._headAssemblyOnly)
                {
                    //Extract from current level
                    bool isFaceDataMatched = false;
                    if (_currentComponent._meshsList != null && _currentComponent._meshsList.Count > 0)
                    {
                        if (_currentComponent._meshsList.Count == 1)
                        {
                            // With a single mesh, the faces count as matched even when no tuple
                            // produced face data.
                            isFaceDataMatched = ExtractMaterialAndColorInfoFromFaces(materialCurrentComponent, facesColorAndMatIds, _currentComponent._meshsList[0]._faces);
                            isFaceDataMatched = true;
                        }
                        else if(meshId > -1)
                        {
                            // With several meshes, only a mesh id can pick the faces. Without one,
                            // nothing is extracted here.
                            for (int i = 0; i < _currentComponent._meshsList.Count; i++)
                            {
                                if (_currentComponent._meshsList[i]._faces != null && _currentComponent._meshsList[i]._meshId == meshId)
                                {
                                    isFaceDataMatched = ExtractMaterialAndColorInfoFromFaces(materialCurrentComponent, facesColorAndMatIds, _currentComponent._meshsList[i]._faces);
                                }
                            }
                        }

                        if (materialCurrentComponent.HasInfo && isFaceDataMatched)
                        {
                            // Adding is skipped when the last stored entry already has this
                            // component id, such as an entry added earlier in this call.
                            if (_materialsCollection.Count == 0 || (_materialsCollection.Count > 0 && _materialsCollection[_materialsCollection.Count - 1].Id != _currentComponent._id))
                            {
                                _materialsCollection.Add(new MaterialsDataGltf(_currentComponent._id, GetMeshIdForCurrentComponent(meshId), materialCurrentComponent));

                            }
                        }
                    }
                }

                //Store from collection when not override and has info
                if (_overrideMatAndColorIndex == -1 && !materialCurrentComponent.HasInfo)
                {
                    // With no active override and no info of its own, a component reuses the first
                    // info stored for its id. Later game objects of the same component therefore
                    // get the same info.
                    int matIndex = _materialsCollection.FindIndex(m => m.Id == _currentComponent._id);
                    if (matIndex != -1 && _materialsCollection[matIndex].Infos != null)
                    {
                        materialCurrentComponent = _materialsCollection[matIndex].Infos;
                    }
                }
            }
        }

        //Need to assign override info if gameobject has no value and is not long branch child
        if (isOverride)
        {
            // The override applies unless a node index was given and the current component is the
            // one that registered it, so per-node lookups on the override owner keep their own
            // data. When no component was found, the override still applies.
            if (indexNode == -1 || !_currentComponentWasFound || _materialsCollection[_overrideMatAndColorIndex].Id != _currentComponent._id)
            {
                if (_materialsCollection[_overrideMatAndColorIndex].Infos != null)
                {
                    // The stored instance itself is returned, not a copy, so SetAsOverride acts on
                    // the shared collection entry.
                    materialCurrentComponent = _materialsCollection[_overrideMatAndColorIndex].Infos;
                    materialCurrentComponent.SetAsOverride();
                }
            }
        }

        return materialCurrentComponent;
    }

    //Need to call it before creating path, if has info please do not use in other methods
    private void ExtractMaterialAndColorInfoFromNode(MaterialComponentInfo materialInfo, NodeGltfXml node)
    {
        Color? materialColor = null;
        string materialLabel = null;

        // Color is set at -2 if it hasn't been modified, we should never go in case where we assign a color but mat is set to 
        if (node._color != -2 || ExistAndIsNotColorRenderInfoForId(node._material))
        {
            // Color -2 means unmodified. A node passes with any other color or with a real
            // material, and color ids below 1 add no color.
            if (node._color > 0)
            {
                materialColor = GetColorFromColorTableForId(node._color);
            }

            if (ExistAndIsNotColorRenderInfoForId(node._material))
            {
                materialLabel = GetMaterialLabelFromRenderInfoForId(node._material);
            }

            materialInfo.AddBodyMatColor(materialColor, materialLabel);
        }
    }

    //Need to call it before creating path, if has info please do not use in other methods
    private void ExtractMaterialAndColorInfoFromFaces(MaterialComponentInfo materialInfo, List<FaceGltfXml> faces, int indexFace = -1)
    {
        // An indexFace of -1 reads every face; any other value reads only that index. Each
        // qualifying face adds its own entry.
        if (faces != null)
        {
            Color? materialColor = null;
            string materialLabel = null;

            for (int i = 0; i < faces.Count; i++)
            {
                if(indexFace == -1 || i == indexFace)
                {
                    // Color is set at -2 if it hasn't been modified, we should never go in case where we assign a color but faces wasn't search for it's own mat
                    if (ExistAndIsNotColorRenderInfoForId(faces[i]._material) || faces[i]._color != -2)
                    {
                        // The values are reset per face so nothing carries over from the previous
                        // face.
                        materialColor = null;
                        materialLabel = null;

                        if (ExistAndIsNotColorRenderInfoForId(faces[i]._material))
                        {
                            materialLabel = GetMaterialLabelFromRenderInfoForId(faces[i]._material);
                        }

                        if (faces[i]._color > 0)
                        {
                            materialColor = GetColorFromColorTableForId(faces[i]._color);
                        }

                        materialInfo.AddFaceMatColor(materialColor, materialLabel);
                    }
                }
            }
        }
    }

    //Need to call it before creating path, if has info please do not use in other methods
    //At the end Will have in materials
    //Material if Domain > 2, Otherwise Color
    private bool ExtractMaterialAndColorInfoFromFaces(MaterialComponentInfo materialInfo, List<Tuple<int, int>> facesColorAndMatIds, List<FaceGltfXml> facesXml)
    {
        // Item1 is a color id and Item2 a material id. A color above -2 takes precedence, and its
        // material is read from the face with that color. Otherwise, a material id of 0 or more
        // gets its color from the face with that material. Returns true when any tuple added an
        // entry; a null tuple list returns false.
        bool hasFaceDataMatched = false;
        if (facesColorAndMatIds != null)
        {
            Color? materialColor = null;
            string materialLabel = null;
            int indexMat = -1;
            int indexColor = -1;

            //Main problem is that color can correspond to one material thinking it's color only
            //if material is above 2 domain, we have to pick it, if not use color
            for (int i = 0; i < facesColorAndMatIds.Count; i++)
            {
                // Color is set at -2 if it hasn't been modified, we should never go in case where we assign a color but faces wasn't search for it's own mat
                if (facesColorAndMatIds[i].Item1 > -2)
                {
                    materialColor = null;
                    materialLabel = null;
                    // When several faces share the color, the last one wins.
                    indexMat = FindMatIdInFacesFromColorId(facesColorAndMatIds[i].Item1, facesXml);
                    if (indexMat != -1 && ExistAndIsNotColorRenderInfoForId(indexMat))
                    {
                        materialLabel = GetMaterialLabelFromRenderInfoForId(indexMat);
                    }

                    // Entries of -1 and 0 pass the test above but look up no color.
                    if (facesColorAndMatIds[i].Item1 > 0)
                    {
                        materialColor = GetColorFromColorTableForId(facesColorAndMatIds[i].Item1);
                    }

                    materialInfo.AddFaceMatColor(materialColor, materialLabel);
                    hasFaceDataMatched = true;
                }
                else if (facesColorAndMatIds[i].Item2 > -1)
                {
                    materialColor = null;
                    materialLabel = null;
                    indexColor = FindColorIdInFacesFromMatId(facesColorAndMatIds[i].Item2, facesXml);
                    if (indexColor != -1)
                    {
                        materialColor = GetColorFromColorTableForId(indexColor);
                    }

                    if (ExistAndIsNotColorRenderInfoForId(facesColorAndMatIds[i].Item2))
                    {
                        materialLabel = GetMaterialLabelFromRenderInfoForId(facesColorAndMatIds[i].Item2);
                    }

                    materialInfo.AddFaceMatColor(materialColor, materialLabel);
                    hasFaceDataMatched = true;

                }
            }
        }
        return hasFaceDataMatched;
    }

    //Find mat Id inside faces for color
    private int FindMatIdInFacesFromColorId(int colorId, List<FaceGltfXml> facesXml)
    {
        int materialId = -1;
        try
        {
            // A null face list throws inside the loop; the exception is caught and logged, and -1
            // is returned.
            for (int i = 0; i < facesXml.Count; i++)
            {
                if (facesXml[i]._color == colorId)
                {
                    materialId = facesXml[i]._material;
                }
            }
        }
        catch (Exception)
        {
            Debug.LogError("Problem find mat Id In Faces Color Id");
        }

        return materialId;
    }

    //Find color Id inside faces for material
    private int FindColorIdInFacesFromMatId(int matId, List<FaceGltfXml> facesXml)
    {
        int colorId = -1;
        // The loop condition makes a null list safe. The last matching face wins, and -1 means no
        // face matched.
        for (int i = 0; facesXml != null && i < facesXml.Count; i++)
        {
            if (facesXml[i]._material == matId)
            {
                colorId = facesXml[i]._color;
            }
        }
        return colorId;
    }

    //GLB GETTER
    //Need to call it before creating path, if has info please do not use in other methods
    //Get subproperty info
    private void ExtractMaterialAndColorInfoFromGlbMat(MaterialComponentInfo materialInfo, List<Tuple<int, int>> facesColorAndMatIds)
    {
        Color? materialColor = null;
        string materialLabel = null;
        for (int i = 0; i < facesColorAndMatIds.Count; i++)
        {
            // We search in any case to retrieve values
            if (ExistAndIsNotColorRenderInfoForId(facesColorAndMatIds[i].Item2) || facesColorAndMatIds[i].Item1 != -2)
            {
                materialColor = null;
                materialLabel = null;
                if (ExistAndIsNotColorRenderInfoForId(facesColorAndMatIds[i].Item2))
                {
                    materialLabel = GetMaterialLabelFromRenderInfoForId(facesColorAndMatIds[i].Item2);
                }

                if (facesColorAndMatIds[i].Item1 > 0)
                {
                    materialColor = GetColorFromColorTableForId(facesColorAndMatIds[i].Item1);
                }

                materialInfo.AddFaceMatColor(materialColor, materialLabel);
            }
        }
    }

    //Return index if find mesh Id in material collection, mesh ID should never be 0
    //Idea is to pass only first gameobject into p3d
    private int GetIndexExistingMeshIdFromMaterialCollection(int meshId)
    {
        if (_materialsCollection.Count > 0)
        {
            for (int i = 0; i < _materialsCollection.Count; i++)
            {
                if (_materialsCollection[i].MeshId == meshId)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    //Small helper
    //Take into account : auto assigned (for instance when we convert picking to gltf) , node meshId or passed one from filter
    private int GetMeshIdForCurrentComponent(int meshIndex)
    {
        // The priority is the explicit mesh id, then the component's own mesh id, then the id of
        // its only mesh. With several meshes and no id, -1 is returned because the mesh is
        // ambiguous.
        if (meshIndex != -1)
        {
            return meshIndex;
        }

        if (_currentComponent._meshId != -1)
        {
            return _currentComponent._meshId;
        }

        if (_currentComponent._meshsList != null && _currentComponent._meshsList.Count == 1)
        {
            if (_currentComponent._meshsList[0]._meshId != -1)
            {
                return _currentComponent._meshsList[0]._meshId;
            }
        }
        return -1;
    }

    //Store chain to generate animation from material
    public void CreateAndStoreMaterialAnimationToGenerate(GameObject gameObject, List<MaterialsSWToGenerate> matListToGenerate)
    {
        // Dictionary.Add throws if the same game object is stored twice.
        _matInfoStoredToGenerateAnimations.Add(gameObject, matListToGenerate);
    }

    //Main method to call after all gameobject are instantiate to generate material chain from stored material infos
    private void GenerateMaterialAnimationFromStoredMaterialInfo()
    {
        // This must run before ClearXml nulls the dictionary and the converter, which is why
        // EndLoadXml calls it first.
        if (_matInfoStoredToGenerateAnimations.Count > 0)
        {
            foreach (KeyValuePair<GameObject, List<MaterialsSWToGenerate>> g in _matInfoStoredToGenerateAnimations)
            {
                List<ModelScene3DMaterialAnimation> allMatAnim = _converterSWMaterials.CreateMaterial3DAnimationFrom(g.Key, g.Value);

                for (int i = 0; i < allMatAnim.Count; i++)
                {
                    //Calling this method store the material in the model scene data, and add it to scene controller to be play after 1sec for first one only
                    AbstractControler.AbstractInstance.UpdateModelSceneDefaultStateMaterialAnimation(allMatAnim[i], g.Key);
                }
            }
        }
    }

    public bool IsCurrentComponentHidden()
    {
        return _currentComponentWasFound && _disableIdsCollection.Contains(_currentComponent._id);
    }

    //Edge extraction
    public void StoreEdgesForGameObjectWithCurrentComponent(GameObject gameObject, List<int> primitivesIds, int indexNode = -1, int meshId = -1)
    {
        // Branch order matters: each later case runs only when the earlier, more specific ones did
        // not match.
        if (_currentComponentWasFound)
        {
            if (_isDatakitConvert)
            {
                //Basic case
                if (_currentComponent._nodes != null && indexNode == -1 && _currentComponent._nodes.Count == 1 && _currentComponent._nodes[0] != null && _currentComponent._nodes[0]._meshsList != null && _currentComponent._nodes[0]._meshsList.Count == 1 && _currentComponent._nodes[0].HasEdges())
                {
                    // A single node with one mesh and no node index gives that mesh's edges to the
                    // game object.
                    _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._nodes[0]._meshsList[0]._edges, primitivesIds));
                }
                //Node by node basic case
                else if (_currentComponent._nodes != null && indexNode == -1 && _currentComponent._nodes.Count == 1 && _currentComponent._nodes[0] != null && _currentComponent._nodes[0]._node != null && _currentComponent._nodes[0]._node.HasEdges())
                {
                    // Edges may sit on a node nested in _node, in which case its first mesh is
                    // used.
                    _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._nodes[0]._node._meshsList[0]._edges, primitivesIds));
                }
                else if (_currentComponent._nodes != null && _currentComponent._nodes.Count > 0 && meshId > -1 && ExistMeshIdInCurrentComponent(meshId))
                {
                    // A mesh id found in any node selects that mesh's edges.
                    _edgesCollection.Add(new EdgeDataGltf(gameObject, GetCorrespondingMeshInCurrentComponent(meshId)._edges, primitivesIds));
                }
                //Aggregate in case of multiple json
                else if (_currentComponent._nodes != null && indexNode == -1 && _currentComponent._nodes.Count > 1)
                {
                    // Without a node index, the edges of the first mesh of every node that has
                    // edges are merged into one entry. If no node has edges, the game object joins
                    // an existing entry instead.
                    if (_currentComponent._nodes.Exists(n => n.HasEdges()))
                    {
                        List<EdgeGltfXml> edgesList = new List<EdgeGltfXml>();
                        for (int i = 0; i < _currentComponent._nodes.Count; i++)
                        {
                            if (_currentComponent._nodes[i].HasEdges())
                            {
                                edgesList.AddRange(_currentComponent._nodes[i]._meshsList[0]._edges);
                            }
                        }

                        _edgesCollection.Add(new EdgeDataGltf(gameObject, edgesList, primitivesIds));
                    }
                    else
                    {
                        StoreEdgeForPreviousStoredEdges(gameObject, primitivesIds);
                    }
                }
                //Specific case where we have a index for node list
                else if (_currentComponent._nodes != null && indexNode > -1 && _currentComponent._nodes.Count > 0 && _currentComponent._nodes[0] != null)
                {
                    // indexNode is tried first as a mesh index inside node 0, then as a node
                    // index, then on that node's nested _node.
                    if (_currentComponent._nodes[0].HasEdges() && _currentComponent._nodes[0]._meshsList.Count > indexNode && _currentComponent._nodes[0]._meshsList[indexNode].HasEdges())
                    {
                        _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._nodes[0]._meshsList[indexNode]._edges, primitivesIds));
                    }
                    else if (_currentComponent._nodes.Count > indexNode && _currentComponent._nodes[indexNode].HasEdges())
                    {
                        _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._nodes[indexNode]._meshsList[0]._edges, primitivesIds));
                    }
                    else if (_currentComponent._nodes.Count > indexNode && _currentComponent._nodes[indexNode]._node != null && _currentComponent._nodes[indexNode]._node.HasEdges())
                    {
                        _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._nodes[indexNode]._node._meshsList[0]._edges, primitivesIds));
                    }
                }
                else
                {
                    //Should never reach this point
                    if (_currentComponent._nodes == null && _currentComponent._meshsList != null)
                    {
                        for (int i = 0; i < _currentComponent._meshsList.Count; i++)
                        {
                            if (_currentComponent._meshsList[i]._edges != null)
                            {
                                //Sort to display order
                                if (gameObject.name.Contains("[") && gameObject.name.Contains("]"))
                                {
                                    // A name such as "part[2]" selects mesh 2. A bad or
                                    // out-of-range index is swallowed and nothing is added. Either
                                    // way the method returns at the first mesh with edges, so at
                                    // most one entry is added.
                                    string[] name = gameObject.name.Split('[', ']');
                                    try
                                    {
                                        _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._meshsList[int.Parse(name[1])]._edges, primitivesIds));

                                    }
                                    catch (Exception)
                                    {
                                    }
                                    return;
                                }
                                else
                                {
                                    // Without a bracketed index, every mesh with edges gets its
                                    // own entry for the same game object.
                                    _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._meshsList[i]._edges, primitivesIds));
                                }
                            }
                        }
                    }
                    else
                    {
                        //Try find using meshesIndexes, not 100% efficient as few exception are thrown
                        StoreEdgeForPreviousStoredEdges(gameObject, primitivesIds);
                    }
                }
            }
            else
            {
                //Basic case
                if (_currentComponent._nodes != null && _currentComponent._nodes.Count > 0 && _currentComponent._nodes[0]._meshsList != null && _currentComponent._nodes[0]._meshsList.Count == 1 && _currentComponent._nodes[0].HasEdges())
                {
                    _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._nodes[0]._meshsList[0]._edges, primitivesIds));
                }
                else if (_currentComponent._nodes == null && _currentComponent._meshsList != null && _currentComponent._meshsList.Count > 0 && _currentComponent._meshsList[0]._edges != null)
                {
                    for (int i = 0; i < _currentComponent._meshsList.Count; i++)
                    {
                        _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._meshsList[i]._edges, primitivesIds));
                    }
                }
                else
                {
                    //Try find using meshesIndexes, not 100% efficient as few exception are thrown
                    StoreEdgeForPreviousStoredEdges(gameObject, primitivesIds);
                }
            }
        }
        else
        {
            if (_currentComponent != null && _currentComponent._nodes == null && _currentComponent._meshsList != null && _currentComponent._meshsList.Count > 0 && _currentComponent._meshsList[0]._edges != null)
            {
                for (int i = 0; i < _currentComponent._meshsList.Count; i++)
                {
                    _edgesCollection.Add(new EdgeDataGltf(gameObject, _currentComponent._meshsList[i]._edges, primitivesIds));
                }
            }
            else
            {
                StoreEdgeForPreviousStoredEdges(gameObject, primitivesIds);
            }
        }
    }

    //Try find gameobject index for mesh id so we can add also another container (i.e. mesh duplications)
    //Moreover we can add only container that have been load in the previous one (i.e. not all node[] are load, and only some of them)
    private void StoreEdgeForPreviousStoredEdges(GameObject gameObject, List<int> meshIds)
    {
        if (_edgesCollection.Count > 0)
        {
            // Finds the first entry whose mesh ids contain the first id given and adds the game
            // object to it, so duplicated meshes share edges. The list needs at least one id
            // whenever entries exist. With no match, the game object gets no edges.
            int index = _edgesCollection.FindIndex(e => e.MeshIds.Contains(meshIds[0]));
            if (index != -1)
            {
                _edgesCollection[index].AddGameobject(gameObject);
            }
        }
    }

    //Just Send to edge
    private void SendEdgeDatatToEdgeModule()
    {
        AbstractControler.AbstractInstance.AddEdgesCollectionInEdgeModule(_edgesCollection, _isDatakitConvert);
    }

    //Mesh and children helper
    private MeshGltfXml GetCorrespondingMeshInCurrentComponent(int meshId)
    {
        // This is the same node and mesh lookup as in GetMaterialInfoCurrentComponent. It returns
        // null when the id is not found.
        if (_currentComponentWasFound && _currentComponent._nodes != null && _currentComponent._nodes.Count > 0 && meshId > -1 && meshId != -1)
        {
            //Search for right node
            int indexNodeCorresponding = _currentComponent._nodes.FindIndex(node => node._meshsList != null && node._meshsList.Exists(mesh => mesh._meshId == meshId));

            if (indexNodeCorresponding != -1)
            {
                //Then for if has material 
                int indexMeshCorresponding = 0;
                if (_currentComponent._nodes[indexNodeCorresponding]._meshsList.Count > 1)
                {
                    indexMeshCorresponding = _currentComponent._nodes[indexNodeCorresponding]._meshsList.FindIndex(mesh => mesh._meshId == meshId);
                }

                if (indexMeshCorresponding != -1)
                {
                    return _currentComponent._nodes[indexNodeCorresponding]._meshsList[indexMeshCorresponding];
                }
            }
        }
        return null;
    }

    private bool ExistMeshIdInCurrentComponent(int meshId)
    {
        if (meshId > -1 && _currentComponentWasFound)
        {
            // _nodes must be non-null here; the caller checks it first.
            if (_currentComponent._nodes.Count > 0 && _currentComponent._nodes[0] != null)
            {
                return _currentComponent._nodes.Exists(node => node._meshsList != null && node._meshsList.Exists(mesh => mesh._meshId == meshId));
            }
        }
        return false;
    }
    /// <summary>
    /// An alternative end to a load: requests every material under the _component root, then clears
    /// the collections. Roots given only as _nodes or _listComponent are not walked.
    /// </summary>
    public void DownloadMatFromComponents()
    {
        if (_assemblyXml != null && _assemblyXml._component != null)
        {
            DownloadMaterialForComponentAndChildren(_assemblyXml._component);
        }
        ClearXml();
    }

    /// <summary>
    /// Visits component, node and face materials, then the _listComponent children and the nested
    /// _component, recursing once per level. A label used in several places is requested each time.
    /// </summary>
    private void DownloadMaterialForComponentAndChildren(ComponentGltf component)
    {
        if (component != null)
        {
            if (ExistAndIsNotColorRenderInfoForId(component._material))
            {
                DownloadMaterial(GetMaterialLabelFromRenderInfoForId(component._material));
            }

            if (component._nodes != null && component._nodes.Count > 0)
            {
                for (int j = 0; j < component._nodes.Count; j++)
                {
                    if (ExistAndIsNotColorRenderInfoForId(component._nodes[j]._material))
                    {
                        DownloadMaterial(GetMaterialLabelFromRenderInfoForId(component._nodes[j]._material));
                    }

                    if (component._nodes[j]._meshsList != null && component._nodes[j]._meshsList.Count > 0)
                    {
                        for (int k = 0; k < component._nodes[j]._meshsList.Count; k++)
                        {
                            if (component._nodes[j]._meshsList[k]._faces != null && component._nodes[j]._meshsList[k]._faces.Count > 0)
                            {
                                for (int z = 0; z < component._nodes[j]._meshsList[k]._faces.Count; z++)
                                {

                                    if (ExistAndIsNotColorRenderInfoForId(component._nodes[j]._meshsList[k]._faces[z]._material))
                                    {
                                        DownloadMaterial(GetMaterialLabelFromRenderInfoForId(component._nodes[j]._meshsList[k]._faces[z]._material));
                                    }

                                }
                            }
                        }
                    }
                }
            }

            if (component._listComponent != null && component._listComponent.Count > 0)
            {
                for (int j = 0; j < component._listComponent.Count; j++)
                {
                    DownloadMaterialForComponentAndChildren(component._listComponent[j]);
                }
            }

            if (component._component != null)
            {
                DownloadMaterialForComponentAndChildren(component._component);
            }
        }
    }

    private void DownloadMaterial(string materialName)
    {
        DownloadMaterials(new List<string> { materialName });
    }

    private void DownloadMaterials(List<string> materialNames)
    {
        _converterSWMaterials.DownloadMaterials(materialNames);

    }

    private bool ExistAndIsNotColorRenderInfoForId(int id)
    {
        // Ids of 0 or less never refer to render info, which keeps the -1 and -2 markers out of
        // the lookup.
        return id > 0 && _assemblyXml.ExistAndIsNotColorRenderInfoForId(id);
    }

    private string GetMaterialLabelFromRenderInfoForId(int id)
    {
        return _assemblyXml.GetRenderInfoForId(id)._label;
    }

    private Color? GetColorFromColorTableForId(int id)
    {
        return _assemblyXml.GetColorForId(id);
    }

    public bool IsSolidworksModel()
    {
        // The comparison is case-insensitive, and _assemblyType must be non-null once a document
        // is loaded.
        if (_assemblyXml != null && (_assemblyXml._assemblyType.ToLower() == ("sldasm")  || _assemblyXml._assemblyType.ToLower() == ("sldprt")))
        {
            return true;
        }
        return false;
    }
    public bool IsHeadAssemblyOnly()
    {
        if(_assemblyXml != null)
        {
            return _assemblyXml._headAssemblyOnly;
        }
        return false;
    }

     // Small getter compared to gltf, _anchor, _color, _anchorCount, _anchorText are empty at the moment
    public int GetMaterialCount()
    {
        if (_assemblyXml != null)
        {
            if(_assemblyXml._materialCount != -1)
            {
                if(_assemblyXml._materialList != null)
                {
                    // Counts are one above the list length, matching ids that start at 1 in the
                    // lookups above. Example: 3 materials with a _materialCount of 2 give 4; with
                    // a _materialCount of 6 they give 6. A _materialCount of -1 means no count was
                    // given.
                    return Mathf.Max(_assemblyXml._materialList.Count + 1, _assemblyXml._materialCount );
                }
                else
                {
                    return _assemblyXml._materialCount ;

                }
            }
            else
            {
                if(_assemblyXml._materialList == null)
                {
                    return 0;
                }

                return _assemblyXml._materialList.Count + 1;
            }
        }
        return 0;
    }

    public int GetColorCount()
    {
        if (_assemblyXml != null)
        {
            if(_assemblyXml._colorList == null || _assemblyXml._colorList._colors == null)
            {
                return 0;
            }

            // The same rule applies here: 4 colors give 5.
            return _assemblyXml._colorList._colors.Count + 1;
        }
        return 0;
    }



    private class MetadataDataGltf
    {
        //Cannot try to get child id otherwise.. because of how the structure are organized
        private int _id;
        private List<Metadata> _metaDatas;

        public List<Metadata> MetaDataGltfXmls => _metaDatas;

        public int Id => _id;

        /// <summary>
        /// metaDataGltfXmls must not be null. The caller builds an entry only when the list has
        /// items.
        /// </summary>
        public MetadataDataGltf(int id, List<MetaDataGltfXml> metaDataGltfXmls)
        {
            _id = id;
            _metaDatas = new List<Metadata>();
            for (int i = 0; i < metaDataGltfXmls.Count; i++)
            {
                // Category and title are decoded once; the value goes through CleanHtmlChar.
                _metaDatas.Add(new Metadata(System.Net.WebUtility.HtmlDecode(metaDataGltfXmls[i]._category), System.Net.WebUtility.HtmlDecode(metaDataGltfXmls[i]._title), CleanHtmlChar(metaDataGltfXmls[i]._value)));
            }
        }


        //modified from modelscene3DudtModel.cs to get the same result
        private string CleanHtmlChar(string text)
        {
            // Decoding and then replacing "&lt;" and "&gt;" undoes double encoding:
            // "&amp;lt;b&amp;gt;" becomes "&lt;b&gt;" and then "<b>". The regex then drops
            // one-digit markers, so "a$2$b" becomes "ab", and finally "$>" becomes ">".
            text = System.Net.WebUtility.HtmlDecode(text).Replace("&lt;", "<").Replace("&gt;", ">");

            //pattern with open composer, 
            text = System.Text.RegularExpressions.Regex.Replace(text, @"(\$[0-9]\$)", string.Empty);

            //Pattern with open
            text = text.Replace("$>", ">");
            return text;
        }
    }

    /// <summary>
    /// One stored material record per component occurrence: component id, mesh id, and the info,
    /// which may be the same object returned by GetMaterialInfoCurrentComponent.
    /// </summary>
    private class MaterialsDataGltf
    {
        private int _id;
        private int _meshId;
        private MaterialComponentInfo _infos;
        private bool _isOverrideAssembly;
        public MaterialComponentInfo Infos => _infos;
        public int Id => _id;
        public bool IsOverrideAssembly => _isOverrideAssembly;
        public int MeshId
        {
            get
            {
                return _meshId;
            }
            set
            {
                _meshId = value;
            }
        }
        public MaterialsDataGltf(int id, int meshId, MaterialComponentInfo infos)
        {
            _id = id;
            _meshId = meshId;
            _infos = infos;
        }

        public bool HasMaterialInInfo()
        {
            return _infos != null && _infos.ExistsMaterial();
        }
    }

}
