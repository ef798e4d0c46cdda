/*
 * Shows a read-only summary of the validated form. Each time the panel is enabled, it copies the
 * assembly name, recipients, title, message and sender from ControllerGenerate's current
 * GenerateInformation into five text fields. Values refresh only on enable, so later edits appear
 * after the panel is re-enabled.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using Button = UnityEngine.UI.Button;

public class FormValidatedViewGenerate :  MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI _modelAssemblyName;

    [SerializeField]
    private TextMeshProUGUI _recipientsTMP;

    [SerializeField]
    private TextMeshProUGUI _senderTMP;

    [SerializeField]
    private TextMeshProUGUI _titleTMP;

    [SerializeField]
    private TextMeshProUGUI _messageTMP;

    private void OnEnable() {
        SetFormValidated();
    }

    private void SetFormValidated() {
        ModelGenerate.GenerateInformation generateInformation = ControllerGenerate.Instance.GetGenerateInformation();

        _modelAssemblyName.text = generateInformation.AssemblyName;
        _recipientsTMP.text = generateInformation.Recipients;
        _titleTMP.text = generateInformation.Title;
        _messageTMP.text = generateInformation.Message;
        _senderTMP.text = generateInformation.Sender;
    }
}
