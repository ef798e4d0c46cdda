// The VR panel on the secondary hand that shows the current step: its title, its number out of the sequence's steps, and its progress bar.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrentPOIVR : MonoBehaviour
{
    [SerializeField] private LanguageText _title;
    [SerializeField] private TextMeshProUGUI _stepText;
    [SerializeField] private Image _progressBar;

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

    public void SetCurrentPOI(ModelScenePOI poi, int indexPoi)
    {
        _title.ChangeLanguageText(poi.m_sceneMarkerModel != null ? poi.m_sceneMarkerModel.CheckPOITitle() : "", null);
        _stepText.text = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Step") + " " + (indexPoi + 1) + "/" + ModelPreview.Instance.GetPOICount();
        SetProgressBarValue(0f);
    }

    public void SetProgressBarValue(float value)
    {
        _progressBar.fillAmount = Mathf.Clamp01(value);
    }
}
