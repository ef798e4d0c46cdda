/*
 * Spreads several game objects apart, each along its own local axis by its own distance, as an
 * animation whose delay and duration are handed to the base class.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ExplodedViewAnimation : CustomAbstractAnimation
{
    /// <summary>
    /// Indexed together with _gameObjects, so this list and _values each need at least as many
    /// entries as _gameObjects.
    /// </summary>
    private List<Vector3> _axisLocal;
    private List<float>   _values;
    private List<GameObject> _gameObjects;

    public void Init(float delay , float duration , List<Vector3> axisLocal , List<float> values , List<GameObject> gameObjects)
    {
        _delay = delay;
        _duration = duration;
        _values = values;
        _axisLocal = axisLocal;
        _gameObjects = gameObjects;
        _value = 1;
    }

    protected override void AnimateObject(float value, bool stop = false)
    {
        if (!float.IsNaN(value))
        {
            for (int n = 0; n < _gameObjects.Count; n++)
            {
                // Null entries are skipped. Each call adds axis × value × distance, so value 0.5
                // with distance 2 moves an object 1 unit along its world-space axis.
                if(_gameObjects[n] != null)
                _gameObjects[n].transform.Translate(_gameObjects[n].transform.TransformDirection( _axisLocal[n]) * value *_values[n],
                        Space.World);
            }
        }
    }

    protected override void MoveToEnd()
    {
        base.MoveToEnd();
        // Object positions have moved, so the model limits are recomputed after the base end step.
        ModelLimits.RecalculateLimits();
    }
}
