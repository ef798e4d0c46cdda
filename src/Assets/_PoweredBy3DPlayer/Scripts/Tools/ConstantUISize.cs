/*
 * Records the screen resolution each frame and logs it when it changes.
 * ResizeElementAndItsChildren scales this RectTransform's sizeDelta by the ratio of the canvas
 * parent's current x scale to the scale used on the previous resize.
 */
using UnityEngine;

public class ConstantUISize : MonoBehaviour
{
    Vector2 _screenResolution;
    float _previousScale = 1;

    [SerializeField] Transform _canvasScalerParentTransform;

    private void Start()
    {
        _screenResolution = new Vector2(Screen.width, Screen.height);
    }

    private void Update()
    {
        if(_screenResolution.x != Screen.width  || _screenResolution.y != Screen.height)
        {
            _screenResolution = new Vector2(Screen.width, Screen.height);
            Debug.Log(_screenResolution);
        }
    }

    void ResizeElementAndItsChildren()
    {
        var scale = _canvasScalerParentTransform.localScale.x;

        // Example: with _previousScale 1 and scale 2, a 100×50 size becomes 200×100. A second call
        // at scale 2 then divides by 2 and leaves the size unchanged.
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(gameObject.GetComponent<RectTransform>().sizeDelta.x * scale / _previousScale, gameObject.GetComponent<RectTransform>().sizeDelta.y * scale / _previousScale);

        _previousScale = scale;

    }
}
