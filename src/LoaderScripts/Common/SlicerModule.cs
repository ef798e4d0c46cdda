using System.Collections;
using System.Collections.Generic;
using BzKovSoft.ObjectSlicer;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Ce module, inspiré de la méthode déjà existante, a été ajouté pour permettre le transfert
/// des objets découpés lorsque l'on redimensionne le modèle principal
/// Cela contrebalance l'héritage de lib externe qu'on ne peut par ailleurs pas modifier
/// </summary>
public class SlicerModule : MonoBehaviour
{
    public bool _isInit;

    private GameObject _slicedGameObject; // GameObject créé lorsque l'on découpe un modèle

    private Color? _currentColor = null;

    /// <summary>
    /// Initialisation du slicer lui permettant de découper le premier modèle
    /// </summary>
    public void InitModule()
    {
        // Guarded so the warm-up slice runs once per component.
        if (!_isInit)
        {
            _isInit = true;
            // A throwaway cube far from the scene is cut synchronously so the slicer is
            // initialised before the first real model cut. Both halves are destroyed in the
            // callback.
            GameObject temporaryObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            temporaryObject.transform.position = new Vector3(-100000, 0, 0);
            ObjectSlicerInitializerObj component = temporaryObject.AddComponent<ObjectSlicerInitializerObj>();
            component.Asynchronously = false;
            System.Action<BzSliceTryResult> actionOnSliceInitializingEnd = x => {
                Destroy(x.outObjectSliced);
                Destroy(temporaryObject);
            };
            component.Slice(new Plane(Vector3.up, Vector3.zero), actionOnSliceInitializingEnd);
        }
    }

    public void SliceMesh(Vector3 position, Vector3 normal, bool updateSliceColor = false, Color? color = null, bool asynchronous = false)
    {
        if (updateSliceColor)
        {
            // The colour changes only when asked. Passing true with a null colour clears it.
            _currentColor = color;
        }
        StartCoroutine(SliceMeshCoroutine(position, normal, asynchronous));
    }

    /// <summary>
    /// Coroutine qui va s'occuper de découper le mesh
    /// </summary>
    /// <param name="position">position du vecteur normal du plan de coupe</param>
    /// <param name="normal">vecteur normal du plan de coupe</param>
    private IEnumerator SliceMeshCoroutine(Vector3 position, Vector3 normal, bool asynchronous = false)
    {
        GameObject objectToSlice = ModelScene3D.SceneObjects; // objet à découper
        // Skipped while a BzSliceableBase is present. The component is removed in the slice
        // callback, which allows the next cut.
        if (objectToSlice.GetComponent<BzSliceableBase>() == null)
        {
            // A mirrored first child (x scale -1) would flip the cut, so the normal is reversed to
            // keep the same side.
            if (objectToSlice.transform.GetChild(0).localScale.x == -1) // si l'objet en enfant de l'objet à découper est inversé
            {
                normal = new Vector3(-normal.x, -normal.y, -normal.z);
            }
            BzSliceableBase sliceableAsync = objectToSlice.AddComponent<BzSliceableBase>();
            sliceableAsync.Asynchronously = asynchronous;
            sliceableAsync.SliceColor = _currentColor;
            Plane plane = new Plane(normal, position);


            // && binds before ||, so this waits two frames unless a preview slideshow is running.
            if (AbstractControler.IsPreviewMode && !ModelPreview.Instance.IsSlideshowing() || !AbstractControler.IsPreviewMode)
            {

                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }

            sliceableAsync.Slice(plane, x => {
                
                // The previous slice result is destroyed only once the new one arrives.
                DestroySlicedGameObject();
                Destroy(sliceableAsync);
                _slicedGameObject = x.outObjectSliced;
                
                AbstractView.AbstractInstance.HideLightLoadingScreen();
                CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
            });
        }
    }

    public void DestroySlicedGameObject()
    {
        if (_slicedGameObject != null)
        {
            Destroy(_slicedGameObject);
            _slicedGameObject = null;
        }
    }
    
    /// <summary>
    /// Composant qui hérite du slicer abstrait pour le forcer à fonctionner à l'initialisation
    /// </summary>
    private class ObjectSlicerInitializerObj : BzSliceableBase
    {
        /// <summary>
        /// Left empty because results are handled in the Slice callback.
        /// </summary>
        protected override void OnSliceFinished(BzSliceTryResult result)
        { 
        }
    }
}
