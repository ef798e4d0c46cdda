/*
 * Blends a camera's projection matrix toward a target over time, running the blend as a coroutine
 * hosted by ResourcesManager.Instance. Camera must be set before BlendToMatrix is called.
 */
using System.Collections;
using UnityEngine;

public class MatrixCamera
{
    Camera _camera;

    public Camera Camera
    {
        get { return _camera; }
        set { _camera = value; }
    }

    IEnumerator _lerpCoroutine;

    /// <summary>
    /// Interpolates each of the 16 elements on its own; for example, time 0.25 gives src + 0.25 ×
    /// (dest − src) for every element.
    /// </summary>
    private Matrix4x4 MatrixLerp(Matrix4x4 src, Matrix4x4 dest, float time)
    {
        Matrix4x4 ret = new Matrix4x4();
        for (int i = 0; i < 16; i++)
            ret[i] = Mathf.Lerp(src[i], dest[i], time);
        return ret;
    }

    private IEnumerator LerpFromTo(Matrix4x4 src, Matrix4x4 dest, float duration)
    {
        float startTime = Time.time;
        // With a duration of 0 or less the loop never runs and dest is set at once; each yield
        // waits one frame.
        while (Time.time - startTime < duration)
        {
            _camera.projectionMatrix = MatrixLerp(src, dest, (Time.time - startTime) / duration);
            yield return 1;
        }
        _camera.projectionMatrix = dest;
    }

    public Coroutine BlendToMatrix(Matrix4x4 targetMatrix, float duration)
    {
        // Stopping the running blend first means the new one starts from the current matrix, which
        // may be partway through a blend.
        if (_lerpCoroutine != null)
            ResourcesManager.Instance.StopCoroutine(_lerpCoroutine);
        _lerpCoroutine = LerpFromTo(_camera.projectionMatrix, targetMatrix, duration);
        return ResourcesManager.Instance.StartCoroutine(_lerpCoroutine);
    }
}
