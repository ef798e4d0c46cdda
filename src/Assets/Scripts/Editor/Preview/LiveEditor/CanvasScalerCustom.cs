// A canvas scaler that scales the canvas with the screen size against its reference resolution (blending width and height); disabled, the canvas keeps a constant pixel size.
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerCustom : CanvasScaler
{
    [SerializeField]
    private float _matchWidthOrHeight = 0.5f;

    private void OnEnable()
    {
        ApplyScale();
        base.OnEnable();
    }

    private void Update()
    {
        ApplyScale();
        Handle();
    }

    private void OnDisable()
    {
        scaleFactor = 1f;
        base.OnDisable();
    }

    private void ApplyScale()
    {
        // Zero or negative sizes would give an infinite or undefined ratio, so the scale is left
        // as it is.
        if (referenceResolution.x <= 0f || referenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0)
        {
            return;
        }
        // Scale with the screen size: the width and height ratios blended in log space.
        float match = Mathf.Clamp01(_matchWidthOrHeight);
        // E.g. a 1920x1080 reference, a 3840x1080 screen and match 0.5 give sqrt(2*1)≈1.414. Match
        // 0 follows only the width, 1 only the height.
        float scale = Mathf.Pow(Screen.width / referenceResolution.x, 1f - match) * Mathf.Pow(Screen.height / referenceResolution.y, match);
        if (scaleFactor != scale)
        {
            scaleFactor = scale;
        }
    }
}
