using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// classe d'aide pour les textes avec langue
/// </summary>
public class LanguageText : MonoBehaviour
{
    public string LanguageID = string.Empty;
    private string LinkID;

    public bool _convertUrl;
    public bool _FirstCharToUpper;
    private Text textRef;
    private TextMeshProUGUI textMeshRef;

    private Callback _onTextUpdatedCallback;

    /// <summary>
    /// The components are found lazily, so this works before Awake. TextMeshProUGUI is used when
    /// both components are present.
    /// </summary>
    private string Text
    {
        get
        {
            if(textRef == null && textMeshRef == null)
            {
                GetRefs();
            }

            if (textMeshRef != null)
            {
                return textMeshRef.text;
            }
            return textRef.text;
        }
        set
        {
            if (textRef == null && textMeshRef == null)
            {
                GetRefs();
            }

            if (textMeshRef != null)
            {
                textMeshRef.text = value;
                return;
            }
            textRef.text = value;
        }
    }

    private void GetRefs()
    {
        if (gameObject != null)
        {
            textRef = gameObject.GetComponent<Text>();
            textMeshRef = gameObject.GetComponent<TextMeshProUGUI>();
        }
    }

    /// <summary>
    /// Force Initialization of the text.
    /// </summary>
    public void Init()
    {

        // An empty ID skips the lookup. A null ID, set by ForceTextChange, passes this test, but
        // UpdateLanguageText then ignores it.
        if (LanguageID != string.Empty)
        {
            UpdateLanguageText();
        }
    }

    /// <summary>
    /// Abonnement à la fourniture du text adéquat.
    /// </summary>
    public void Awake()
    {
        // Force l'initialisation au cas ou Awake est lancé après l'init du language manager.
        if (Text == string.Empty && LanguageID != string.Empty)
        {
            UpdateLanguageText();
        }
        // This subscribes to both managers. OnDestroy must remove the same two delegates.
        InternalLangManager.Instance.AddLanguageChangeDelegate(UpdateLanguageText);
        LangManager.Instance.AddLanguageChangedDelegate(UpdateLanguageText);
    }

    private void OnDestroy()
    {
        InternalLangManager.Instance.RemoveLanguageChangeDelegate(UpdateLanguageText);
        LangManager.Instance.RemoveLanguageChangedDelegate(UpdateLanguageText);
    }

    public void ChangeLanguageText(string s, string m_link = null)
    { 
        LanguageID = s;
        // Calling without a link clears any earlier LinkID.
        LinkID = m_link;
        UpdateLanguageText();
    }

    /// <summary>
    /// Callback quand la langue est changée, fourni le bon text selon la langue de l'application.
    /// </summary>
    public void UpdateLanguageText()
    {
        if (LanguageID != null)
        {
            string result = string.Empty;
            // IDs containing this marker are resolved by InternalLangManager. Only those texts get
            // first-letter capitalisation.
            if (LanguageID.Contains("INTERNALM3PSYSAZA"))
            {
                result = InternalLangManager.Instance.GetString(LanguageID);
                if (this._FirstCharToUpper)
                {
                    result = ComposeFirstCharToUpper(result);
                }
            }
            else
            {
                result = LangManager.Instance.GetString(LanguageID);
            }
            // LinkID is always resolved through InternalLangManager, whichever manager gave the
            // main text.
            if (LinkID != null)
            {
                result = Utils.ReplaceLinkWithUrl(result, InternalLangManager.Instance.GetString(LinkID), "" ,"#0645AD");
            }

            // URL conversion runs last, after the link has been replaced.
            Text = _convertUrl ? Utils.ConverFindAndConvertStringToUrlInString(result) : result;

            if (_onTextUpdatedCallback != null)
            {
                _onTextUpdatedCallback();
            }
        }
    }

    /// <summary>
    /// An empty string takes the else branch and stays empty. Casing follows the current culture.
    /// </summary>
    private string ComposeFirstCharToUpper(string st)
    {
        // Si plus d'un caractere il faut séparer en premier lettre et reste.
        if (st.Length > 1)
        {
            return st[0].ToString().ToUpper() + st.Substring(1, st.Length - 1);
        }
        else
        {
            // sinon tout mettre en maj (réalité 1 caractere(sinon pb))
            return st.ToUpper();
        }
    }
    /// <summary>
    /// Permet de s'abonner à la mise a jour du texte (peut servir de callback quand texte fourni est mis à jour)
    /// </summary>
    /// <param name="_callback"></param>
    public void OnTextUpdatedCallback(Callback _callback)
    {
        // Delegates combine, so subscribing the same callback twice fires it twice. Each remove
        // undoes one subscription.
        _onTextUpdatedCallback += _callback;
    }

    /// <summary>
    /// se désabonner à l'event OnTextUpdatedCallback
    /// </summary>
    /// <param name="_cbf"></param>
    public void remove(Callback _cbf)
    {
        _onTextUpdatedCallback -= _cbf;
    }
    public void ChangeTextTooltipsWithName(string name)
    {
        Text = name;
    }

    /// <summary>
    /// Force un texte, en désabonnant le texfield de la lang manager. Cas utile pour le langage dynamique.
    /// </summary>
    /// <param name="textWanted"></param>
    public void ForceTextChange(string textWanted)
    {
        // With a null ID, later language changes skip this text, so the forced value stays even
        // though the delegates are still registered.
        LanguageID = null;
        Text = textWanted;
    }
}
