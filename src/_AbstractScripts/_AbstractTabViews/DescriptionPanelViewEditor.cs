/*
 * Shows and edits the current point of interest's title and description: UpdateTitleAndDescription
 * fills the two input fields, and each field's change callback marks the panel modified and writes
 * the text into the current POI of the edited scene.
 */
using TMPro;
using UnityEngine;


public class DescriptionPanelViewEditor : AbstractPanelViewEditor
{
    [SerializeField]
    private TMP_InputField                           TitleStepInputField;
    [SerializeField]
    private TMP_InputField                           DescriptionStepInputField;



    public void UpdateTitleAndDescription(string title, string description)
    {
        TitleStepInputField.text = title;
        DescriptionStepInputField.text = description;
    }
    public void OnValueChangeTitle(string title)
    {
        ModifyPanel();
        ModelEditor.Instance.Scene.CurrentPOI._name = title;
    }
    public void OnValueChangeDescription(string description)
    {
        ModifyPanel();
        ModelEditor.Instance.Scene.CurrentPOI._complementaryInformation = description;

    }
}
