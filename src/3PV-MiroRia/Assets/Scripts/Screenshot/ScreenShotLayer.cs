/*
 * Fits a screenshot overlay canvas to the main camera just beyond its near clip plane, then sizes
 * four border panels: left and right get widths, bottom and top heights, from Init's arguments.
 */
using UnityEngine;

public class ScreenShotLayer : MonoBehaviour
{
    [SerializeField] private Canvas _canvas;
    [SerializeField] private RectTransform _left, _right, _top, _bottom;


    public void Init(float left, float right, float bottom, float top)
    {
        _canvas.worldCamera = Camera.main;
        _canvas.planeDistance = Camera.main.nearClipPlane + 0.1f;

        _left.sizeDelta = new Vector2(left, _left.sizeDelta.y);
        _right.sizeDelta = new Vector2(right, _right.sizeDelta.y);
        _bottom.sizeDelta = new Vector2(_bottom.sizeDelta.x, bottom);
        _top.sizeDelta = new Vector2(_top.sizeDelta.x, top);
    }

    public void DestroyScreenShotLayer()
    {
        Destroy(gameObject);
    }
}
