/*
 * Reports a UI element's screen position and canvas-scaled size as JSON to a registered callback.
 * It sends once when SetUpdate is called, then again on any frame where the rounded values change.
 * Awake picks the canvas whose scale turns rect size into pixels. SetUpdate must run before Update
 * does anything, because it stores the callback and RectTransform before raising the flag.
 */
using System;
using UnityEngine;

public class UpdateMediaPositionAndSize : MonoBehaviour
{
    #region Variables
    private Callback<string> _callback;
    private int _currentPositionX;
    private int _currentPositionY;
    private int _currentWidth;
    private int _currentHeight;
    private RectTransform _rectTransform;
    private RectTransform _canvasRectTransform;
    private bool _isSetted;
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        GetCanvasForRightScene();
    }

    private void Update()
    {
        if (!_isSetted)
        {
            return;
        }
        // Compares with the values last sent, so sub-pixel movement that rounds to the same
        // numbers sends nothing.
        if (_currentPositionX != Math.Round(_rectTransform.position.x) || _currentPositionY != Math.Round(Screen.height - _rectTransform.position.y) || (_currentWidth != Math.Round(_rectTransform.rect.width * _canvasRectTransform.localScale.x) || (_currentHeight != Math.Round(_rectTransform.rect.height * _canvasRectTransform.localScale.y))))
        {
            CreateJsonAndCallback();
        }
    }
    #endregion

    #region Public methods
    public void SetUpdate(Callback<string> callback)
    {
        _callback = callback;

        _rectTransform = gameObject.GetComponent<RectTransform>();
        // Sends the starting state before enabling Update, so the receiver gets one message even
        // if nothing moves.
        CreateJsonAndCallback();

        _isSetted = true;
    }
    #endregion

    #region Non Public methods
    private void CreateJsonAndCallback()
    {
        _currentPositionX = (int)Math.Round(_rectTransform.position.x);
        // Y is flipped to count from the top: Screen.height 1080 and position.y 1000 give 80.
        _currentPositionY = (int)Math.Round(Screen.height - _rectTransform.position.y);
        // Rect size is in canvas units, so it is multiplied by canvas scale: width 200 at scale
        // 1.5 gives 300.
        _currentWidth = (int)Math.Round(_rectTransform.rect.width * _canvasRectTransform.localScale.x);
        _currentHeight = (int)Math.Round(_rectTransform.rect.height * _canvasRectTransform.localScale.y);

        var jsonToSend = new JsonToSend(_currentPositionX, _currentPositionY, _currentWidth, _currentHeight);

        var json = JsonUtility.ToJson(jsonToSend);

        _callback.Invoke(json);
    }

    private void GetCanvasForRightScene()
    {
        // Premium users use the global canvas; others use the generated view's canvas when
        // present, else the global one.
        if (GlobalModelManager.Instance.IsPremiumUser)
        {
            _canvasRectTransform = ViewGlobal.Instance.GetCanvasTransform().gameObject.GetComponent<RectTransform>();
            return;
        }
        var viewGenerate = ViewGenerate.Instance;
        if (viewGenerate != null && viewGenerate.CanvasTransform != null)
        {
            _canvasRectTransform = viewGenerate.CanvasTransform.GetComponent<RectTransform>();
            return;
        }
        _canvasRectTransform = ViewGlobal.Instance.GetCanvasTransform().gameObject.GetComponent<RectTransform>();
    }
    #endregion

    public class JsonToSend {
        public float PosX;
        public float PosY;
        public float Width;
        public float Height;

        public JsonToSend(float posX, float posY, float width, float height)
        {
            PosX = posX;
            PosY = posY;
            Width = width;
            Height = height;
        }
    }
}
