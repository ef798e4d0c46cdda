/*
 * Moves the mesh renderers under a target away from the target's position to build an exploded
 * view, and moves them back. ExplodeWithParameters first undoes any earlier explosion. It then
 * collects renderers with a depth-limited, tag-filtered walk and stores a SubMeshes record for
 * each, holding its current and its exploded position. Explode applies these records. The shared
 * _childMeshRenderers list links the three steps: ResetExplode writes the original positions back
 * and empties the list, so a new explosion always starts from the restored layout.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SubMeshes
{
    public MeshRenderer meshRenderer;
    /// <summary>
    /// World position of the renderer's transform before exploding; ResetExplode writes it back.
    /// </summary>
    public Vector3      originalPosition;
    /// <summary>
    /// originalPosition plus the rounded extra offset worked out in ExplodeWithParameters.
    /// </summary>
    public Vector3      explodedPosition;
}

public class ExplodedViewModule : MonoBehaviour
{
    // --- Members

    protected Transform    _target;
    protected Vector3      _axis;
    protected bool         _isModuleActive;
    protected bool         _isExplodedViewEnable;
    /// <summary>
    /// Stays -1 until ExplodeWithParameters stores a factor; a factor of 1 or below never explodes
    /// anything.
    /// </summary>
    protected float        _distanceFactor = -1.0f;
    /// <summary>
    /// -1 means no depth limit in GetChildrenMeshRendererForMaxLevel.
    /// </summary>
    protected int          _level          = -1;

    private List<SubMeshes> _childMeshRenderers = new List<SubMeshes>();

    // --- Getter / Setter

    public bool IsModuleActive
    {
        get { return _isModuleActive; }
    }

    public bool IsExplodedViewEnable
    {
        get { return _isExplodedViewEnable; }
    }

    // --- Public Functions

    public virtual void SetActive(bool active)
    {
        _isModuleActive = active;
    }

    /// <summary>
    /// level -1 walks the whole hierarchy. Only axis components exactly equal to 1 are spread, so a
    /// component such as 0.5 counts as not selected.
    /// </summary>
    public void ExplodeWithParameters(GameObject target, Vector3 axis, float factor, int level = -1)
    {
        _distanceFactor = factor;
        _target         = target.transform;
        _axis           = axis;
        _level          = level;

        if (_target != null)
        {
            // Restores pieces from a previous call before their positions are captured again, so
            // offsets do not pile up.
            ResetExplode();

            // With factor 1 or lower the model is only reset, and _isExplodedViewEnable stays
            // false from ResetExplode.
            if (factor > 1.0f)
            {
                _childMeshRenderers = new List<SubMeshes>();

                Vector3 targetCenter = _target.position;

                List<MeshRenderer> listMeshRend = new List<MeshRenderer>();
                GetChildrenMeshRendererForMaxLevel(ref listMeshRend, _target, _level);

                foreach (MeshRenderer meshRend in listMeshRend)
                {
                    SubMeshes subMeshes = new SubMeshes();

                    subMeshes.meshRenderer     = meshRend;
                    subMeshes.originalPosition = meshRend.transform.position;

                    Vector3 distance        = meshRend.bounds.center - targetCenter;
                    // Example: bounds centre (2,1,0), target (0,0,0), factor 3, axis (1,0,0) gives
                    // (6,1,0); subtracting distance leaves (4,0,0). The offset is therefore
                    // distance*(factor-1) on selected axes and zero on the others.
                    Vector3 newExplodedView = new Vector3(
                        axis.x == 1 ? (meshRend.bounds.center.x - targetCenter.x) * factor : distance.x,
                        axis.y == 1 ? (meshRend.bounds.center.y - targetCenter.y) * factor : distance.y,
                        axis.z == 1 ? (meshRend.bounds.center.z - targetCenter.z) * factor : distance.z);

                    newExplodedView = Utils.RoundVector3(newExplodedView - distance, 0.00001f);
                    subMeshes.explodedPosition = subMeshes.originalPosition + newExplodedView;
                    _childMeshRenderers.Add(subMeshes);
                }

                Explode();
                // Runs after the pieces are moved, so it sees their exploded positions.
                ModelLimits.RecalculateLimits();
                _isExplodedViewEnable = true;
            }
        }
    }

    /// <summary>
    /// Moves each recorded renderer to its stored exploded position. Does nothing without a target
    /// or with an empty list.
    /// </summary>
    protected void Explode()
    {
        if (_target != null && _childMeshRenderers.Count > 0)
        {
            foreach (SubMeshes subMeshes in _childMeshRenderers)
            {
                subMeshes.meshRenderer.transform.position = subMeshes.explodedPosition;
            }
        }
    }


    /// <summary>
    /// Skips entries whose renderer is gone. Always empties the list and clears the flag, even when
    /// nothing was moved.
    /// </summary>
    public void ResetExplode()
    {
        if (_target != null && _childMeshRenderers.Count > 0)
        {
            foreach (SubMeshes subMeshes in _childMeshRenderers)
            {
                if (subMeshes != null && subMeshes.meshRenderer != null)
                {
                    subMeshes.meshRenderer.transform.position = subMeshes.originalPosition;
                }
            }
        }

        _childMeshRenderers.Clear();
        _isExplodedViewEnable = false;
    }

    /// <summary>
    /// Clears only the flag. The list is kept, so a later ResetExplode still restores positions.
    /// </summary>
    public void ForceAsDisableExplodedView()
    {
        _isExplodedViewEnable = false;
    }

    /// <summary>
    /// Adds this node's renderer unless the node is tagged Edge or AnimationObject. It then
    /// recurses into untagged children, so a tagged child's whole subtree is skipped. levelMax 0
    /// stops at this node, 1 also takes direct children, and -1 is passed down unchanged.
    /// </summary>
    public void GetChildrenMeshRendererForMaxLevel(ref List<MeshRenderer> results, Transform gameObject, int levelMax)
    {
        if (gameObject.GetComponent<MeshRenderer>() != null && !gameObject.CompareTag("Edge")
                                                            && !gameObject.CompareTag("AnimationObject"))
        {
            results.Add(gameObject.GetComponent<MeshRenderer>());
        }

        if (levelMax > 0 || levelMax == -1)
        {
            int childCount = gameObject.transform.childCount;

            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    if (!gameObject.transform.GetChild(i).gameObject.CompareTag("Edge")
                        && !gameObject.transform.GetChild(i).gameObject.CompareTag("AnimationObject"))
                    {
                        GetChildrenMeshRendererForMaxLevel(ref results, gameObject.transform.GetChild(i),
                            levelMax != -1 ? levelMax - 1 : levelMax);
                    }
                }
            }
        }
    }
}
