/*
 * Moves this object along one local axis as an animation, or places it directly at a world
 * position.
 */
using UnityEngine;

public class LocalTranslateAnimation : CustomAbstractAnimation
{
    private Vector3 _axisLocal;

    public void Init(float delay, float duration, Vector3 axisLocal , float value)
    {
        _delay    = delay;
        _duration = duration;
        _axisLocal = axisLocal;
        _value = value;
    }
        
    protected override void AnimateObject(float value, bool stop = false)
    {
        if (!float.IsNaN(value))
        {
            // Adds the local axis, turned into world space and scaled by value; axis (0,1,0) with
            // value 2 moves the object 2 units along its up direction.
            gameObject.transform.Translate(transform.TransformDirection(_axisLocal) * value, Space.World );
        }
    }

    public void AnimateDiretObject(Vector3 pos , bool stop = false)
    {
        gameObject.transform.position = pos;
    }
}
