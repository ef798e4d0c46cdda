/*
 * Hides itself after validating the current step: it ends any property animation, backs up the
 * current POI and sends it to the model back end, then refreshes the footer and the property
 * panel. UpdatePosition moves it while keeping the size read in Awake.
 */
using UnityEngine;

public class ValidateButtonEditor : MonoBehaviour
{
    Vector2 _sizeButton;

    void Awake()
    {
        _sizeButton = GetComponent<RectTransform>().sizeDelta;
    }

    public void OnClickValidateStep()
    {
        //View update
        ViewEditor.Instance.PropertyManagerPlayEndAnimation();
        if (ViewEditor.Instance.IsAnimationPanelOpen())
        {
            ViewEditor.Instance.ForceEndAnimation();
        }

        //Controller Update
        ControlerEditor.Instance.UpdateBackUpCurrentPoi();
        ModelEditor.Instance.UpdateAndSendModelBackEndForCurrentPoi(null);

        //View update
        if (ViewEditor.Instance.HasDescriptionPanelBeenUpdated())
        {
            ViewEditor.Instance.InitStepFooter();
        }
        ViewEditor.Instance.ResetPropertyManagerPanel();
        HideValidateButton();
    }

    public void ShowValidateButton()
    {
        gameObject.SetActive(true);
    }

    public void HideValidateButton()
    {
        gameObject.SetActive(false);
    }

    public void UpdatePosition(Vector2 position)
    {
        // Equal offsets collapse the rect onto one point, and resetting sizeDelta restores the
        // size read in Awake around it.
        gameObject.GetComponent<RectTransform>().offsetMax = position;
        gameObject.GetComponent<RectTransform>().offsetMin = position;
        gameObject.GetComponent<RectTransform>().sizeDelta = _sizeButton;
    }

}
