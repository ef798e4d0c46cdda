/*
 * Sets this object's TextMeshProUGUI to the localized string for _textId followed by the current
 * year. The text is set in Start if the language manager is ready, and again on each language
 * change through a delegate that is registered in Start and removed in OnDestroy.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CopyrightView : MonoBehaviour
{
    [SerializeField] string _textId;

    void Start()
    {
        if (InternalLangManager.Instance.IsInitialized())
        {
            SetCopyrightText();
        }
        InternalLangManager.Instance.AddLanguageChangeDelegate(SetCopyrightText);
    }

    private void OnDestroy()
    {
        InternalLangManager.Instance.RemoveLanguageChangeDelegate(SetCopyrightText);
    }

    void SetCopyrightText()
    {
        GetComponent<TextMeshProUGUI>().SetText(InternalLangManager.Instance.GetString(_textId) + DateTime.Now.Year.ToString());
    }
}
