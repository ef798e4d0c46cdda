// The VR panel on the secondary hand that shows the page and the camera of a model opened as pages ("Page 2 - Camera 1").
using TMPro;
using UnityEngine;

public class CurrentPageAndCameraVR : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;

    // Placement on the secondary hand
    [SerializeField] private Vector3 _localPosition = new Vector3(0f, 0.05f, 0.1f);
    [SerializeField] private Vector3 _localEulerAngles = new Vector3(45f, 0f, 0f);
    [SerializeField] private float _localScale = 0.0005f;

    public void Init()
    {
        transform.SetParent(VRManager.Instance.VrController.GetSecondaryHand().transform, false);
        transform.localPosition = _localPosition;
        transform.localEulerAngles = _localEulerAngles;
        transform.localScale = Vector3.one * _localScale;
    }

    public void SetCurrentPageAndCamera(string text)
    {
        _text.text = text;
    }
}
