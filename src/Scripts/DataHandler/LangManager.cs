using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using System.IO;

public class LangManager : MonoBehaviour {
    private List<bool> _m_langsAvailable = new List<bool>();

    // Languages
    static private LangManager m_instance;
    private int m_nCurrentLanguage;
    private bool m_bIsInitialized = false;
    private List<string> m_langs;
    private List<string> m_langsName;
    private List<Dictionary<string, string>> m_texts;

    private string m_sProjectName = string.Empty;
    private bool m_isLangFile = true;

    /// <summary>
    /// Add/Remove delegate for Language change
    /// Recalc all the texts needed on each language change
    /// </summary>
    private LanguageChangedDelegate m_languageAddDelegate;
    private LanguageChangedDelegate m_languageChangeDelegate;

    /// <summary>
    /// Instance access for singleton
    /// </summary>
    /// <value> Instance </value>
    static public LangManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                // An instance already in the scene is reused. Otherwise a new object is created
                // and kept across scene loads.
                m_instance = (LangManager)FindObjectOfType(typeof(LangManager));
            }

            if (m_instance == null)
            {
                GameObject tGameObject = new GameObject("LangManager");
                m_instance = tGameObject.AddComponent<LangManager>();
                DontDestroyOnLoad(m_instance);
            }

            return m_instance;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        // Loading starts as soon as the component exists, whether it was placed in the scene or
        // created by Instance.
        InitLangDictionaries();
    }

    public void Init()
    {
        _ = My3DplayerManager.Instance.IsGlobalVersion;
    }

    #region Dictionnary loading

    public bool IsInitialized()
    {
        return m_bIsInitialized;
    }

    /// <summary>
    /// Test current dictionnary state
    /// </summary>
    private bool CheckDictionnaryIsLoaded()
    {
        // if not initialized make initialization and return false to indicate the wait for dictionnary is not initiavzed yet
        if (!m_bIsInitialized)
        {
            InitLangDictionaries();
            return false;
        }

        // initialized and metadata are here meaning the dictionnary can be accessed safely
        return true;
    }

    /// <summary>
    /// Inits the language dictionaries.
    /// </summary>
    private void InitLangDictionaries()
    {
        string sPath = m_sProjectName;
        // The project name is resolved from the active mode only while it is empty. After that it
        // changes only through ChangeCurrentProject.
        if (m_sProjectName == string.Empty)
        {
            if (AbstractControler.IsEditorMode == true)
            {
                m_sProjectName = ModelEditor.Instance.ProjectName;
                sPath = m_sProjectName;
            }
            else if (AbstractControler.IsExternalViewerMode == true)
            {
                m_sProjectName = ModelExternalViewer.Instance.ProjectName;
                sPath = m_sProjectName;
            }
            else if (AbstractControler.IsPreviewMode == true)
            {
                m_sProjectName = ModelPreview.Instance.ProjectName;
                sPath = m_sProjectName;
            }
        }

        if (!m_bIsInitialized)
        {
            m_langs = new List<string>();
            m_langsName = new List<string>();
            m_texts = new List<Dictionary<string, string>>();

            // For Editor : data are in Application.datapath only
            if (AbstractControler.IsEditorMode)
            {
                // The Editor loads from resources by name without the ".csv" extension. The other
                // modes read from persistentDataPath with the extension.
                LoadCSV("XMLs", m_sProjectName + "_langs", true);
            }
            else if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
            {
                if (AbstractControler.IsPreviewMode)
                {
                    // A preview with an associated model reads its files from the AssociatedModels
                    // subfolder.
                    sPath = ModelPreview.Instance.HasAssociatedModel ? "AssociatedModels/" + m_sProjectName : m_sProjectName;
                }
                LoadCSV(sPath, m_sProjectName + "_langs.csv", true);
            }
        }
    }

    /// <summary>
    /// reset the version download from preview  
    /// need to remove default proje as the redownload is not triggered
    /// </summary>
    /// CleanAll
    public void CleanAll()
    {
        // This leaves the project name and the delegates in place, so the next access reloads the
        // same project and still notifies the old subscribers.
        m_bIsInitialized = false;
        m_langs = new List<string>();
        m_langsName = new List<string>();
        m_texts = new List<Dictionary<string, string>>();

    }

    public void ReloadDictionnary()
    {
        InitDictionaries();
    }

    /// <summary>
    /// Inits the dictionaries.
    /// </summary>
    private void InitDictionaries()
    {
        // This makes sure the file exists before loading. The parser skips the header line
        // "Test;Test;Test", which leaves key "Void" with empty strings.
        if (!File.Exists(Application.persistentDataPath + "/PROJECT_SELECTION/PROJECT_SELECTION_texts.csv"))
        {
            Utils.SaveIOFileText(Application.persistentDataPath + "/PROJECT_SELECTION/PROJECT_SELECTION_texts.csv", "Test;Test;Test\nVoid;;");
        }

        if (AbstractControler.IsEditorMode)
        {
            LoadCSV("XMLs", m_sProjectName + "_texts", false);
        }
        else
        {
            string sPath = m_sProjectName;
            if (AbstractControler.IsPreviewMode)
            {
                sPath = ModelPreview.Instance.HasAssociatedModel ? "AssociatedModels/" + m_sProjectName : m_sProjectName;
            }
            LoadCSV(sPath, m_sProjectName + "_texts.csv", false);
        }
    }

    /// <summary>
    /// Loads the CSV.
    /// </summary>
    /// <param name="sPath">Path.</param>
    /// <param name="sName">Name.</param>
    /// <param name="isLangFile">True for langs.csv, false for texts.csv</param>
    private void LoadCSV(string sPath, string sName, bool isLangFile = true)
    {
        // ParseCSV reads this flag only when the loader calls it back, so it must match the file
        // requested here. A second LoadCSV issued before that callback would send the first file
        // down the wrong branch.
        m_isLangFile = isLangFile;

        // it can be the Resources folder (templates) or telechargemed in app files (deta ion ou min or else)
        if (AbstractControler.IsEditorMode)
            ResourcesManager.Instance.LoadText(ResourcesManager.locationType.resource, sPath, sName, ParseCSV, false);
        else
            ResourcesManager.Instance.LoadText(ResourcesManager.locationType.persistentDataPath, sPath, sName, ParseCSV, false);
    }

    /// <summary>
    /// Parses the CS.
    /// </summary>
    /// <param name="sResources">S resources.</param>
    private void ParseCSV(string sResources)
    {
        if (m_isLangFile == true)
        {
            if (sResources != null && sResources != string.Empty)
            {
                // Divide the text in lines
                if (sResources[0].GetHashCode() == 65279)
                {
                    sResources = sResources.Substring(1);
                }
                string[] tLines = sResources.Split('\n');

                for (int i = 1; i < tLines.Length; i++)
                {
                    string[] s = tLines[i].Replace("\\n", "\n").Split(';');

                    if (s.Length > 1)
                    {
                        m_langs.Add(s[0]);
                        m_langsName.Add(s[1]);
                    }
                }
            }
            // Only the langs file chains to the texts file, so the language list is complete
            // before the texts file sizes its per-language dictionaries.
            InitDictionaries();
        }
        else
        {
            if (sResources != null && sResources != string.Empty)
            {
                m_texts = new List<Dictionary<string, string>>();

                // There is one dictionary per language, in the same order as m_langs. Column j+1
                // of a row goes to language j.
                for (int i = 0; i < m_langs.Count; i++)
                {
                    m_texts.Add(new Dictionary<string, string>());
                }
                // Divide the text in lines
                if (sResources[0].GetHashCode() == 65279)
                {
                    sResources = sResources.Substring(1);
                }

                string[] tLines = sResources.Split('\n');

                // Starting at 1 skips the header row. Each row reads key;lang0;lang1;... For
                // example, with two languages "BTN_OK;OK;Valider" gives m_texts[0]["BTN_OK"]="OK"
                // and m_texts[1]["BTN_OK"]="Valider".
                for (int i = 1; i < tLines.Length; i++)
                {
                    // Cells are split on ';' with no quoting, so a literal semicolon has to be
                    // written as {{Semicolon}}. The two characters \n become a real newline.
                    string[] s = tLines[i].Replace("\\n", "\n").Split(';');

                    if (s.Length > 1)
                    {
                        // test first is used for validate the csv format (delimiter could be parsed as error too) on index 0
                        //  force/repair to parse one for all : the first can be not valid, other hate be
                        if (!(m_texts[0].ContainsKey(s[0])))
                        {
                            for (int j = 0; j < m_texts.Count; j++)
                            {
                                // A row with fewer cells than languages leaves the missing
                                // languages without that key, and GetString then returns empty for
                                // them.
                                if ((j + 1) < s.Length)
                                {
                                    m_texts[j].Add(s[0], s[j + 1]);
                                }
                            }
                        }
                    }
                }

                // The manager becomes initialized only once a non-empty texts file is parsed. An
                // empty or missing texts file leaves it false, so the next
                // CheckDictionnaryIsLoaded call starts loading again.
                m_bIsInitialized = true;

                // The add delegate always fires before the change delegate, here and in
                // ChangeCurrentLanguage(int).
                if (m_languageAddDelegate != null)
                {
                    m_languageAddDelegate();
                }
                if (m_languageChangeDelegate != null)
                {
                    m_languageChangeDelegate();
                }
            }
        }
    }

    /// <summary>
    /// Gets the string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="sId">S identifier.</param>
    public string GetString(string sId)
    {
        if (m_texts == null)
        {
            InitLangDictionaries();
        }

        string sText = string.Empty;

        if (m_texts != null && sId != null)
        {
            // If the current index is past the loaded languages, the text falls back to language
            // 0. The message is logged only for a non-empty id.
            if (m_nCurrentLanguage >= m_texts.Count)
            {
                sText = "";
                if (sId != string.Empty)
                {
                    if (m_texts.Count > 0)
                    {
                        m_texts[0].TryGetValue(sId, out sText);
                    }
                    Debug.Log("Pb possible when get language text for id : " + sId);
                }
            }
            else
            {
                m_texts[m_nCurrentLanguage].TryGetValue(sId, out sText);
            }
        }

        // A missing key or a null id gives an empty string, never null. The placeholders are
        // restored only on returned text, because a raw semicolon or line break would break the
        // CSV row.
        if (sText == null)
            return string.Empty;
        else
        {
            sText = sText.Replace("{{CR+LF}}", "\r\n");
            sText = sText.Replace("{{Semicolon}}", ";");
        }
        return sText;
    }

    #endregion Dictionnary loading

    /// <summary>
    /// determine for this particular value toTest if defined in tecxts.cv from current project n each language
    /// </summary>
    public List<bool> GetCurrentDictionnarieLanguageAvailable(string valueToTest)
    {
        // A null or empty value returns the previous result unchanged. Otherwise the result holds
        // one entry per language, false where the key is missing or its text is empty.
        if (!string.IsNullOrEmpty(valueToTest))
        {
            _m_langsAvailable = new List<bool>();
            if (m_bIsInitialized)
            {
                if (m_texts != null)
                {
                    if (m_texts != null)
                    {
                        foreach (Dictionary<string, string> dico in m_texts)
                        {
                            string toTest = string.Empty;
                            if (dico.TryGetValue(valueToTest, out toTest))
                            {
                                _m_langsAvailable.Add(!string.IsNullOrEmpty(toTest));
                            }
                            else
                            {
                                _m_langsAvailable.Add(false);
                            }
                        }
                    }
                }
            }
        }

        // This returns the shared field itself, so the next call replaces what callers see through
        // a fresh reference.
        return _m_langsAvailable;
    }

    /// <summary>
    /// Gets the lang count.
    /// </summary>
    /// <returns>The lang count.</returns>
    public int GetLangCount()
    {
        return m_langs.Count;
    }

    /// <summary>
    /// Gets the lang names.
    /// </summary>
    /// <returns>The lang names.</returns>
    public List<string> GetLangNames()
    {
        // This returns the internal list, so changes made by callers also change the manager's
        // languages.
        return m_langs;
    }

    /// <summary>
    /// Gets the current language name.
    /// </summary>
    /// <returns>The current language name.</returns>
    public string GetCurrentLanguageName()
    {
        if (CheckDictionnaryIsLoaded())
        {
            if (m_langs == null || m_nCurrentLanguage < 0 || m_nCurrentLanguage >= m_langs.Count)
            {
                return string.Empty;
            }
            else
            {
                return m_langs[m_nCurrentLanguage];
            }
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the current language complete names.
    /// </summary>
    /// <returns>The current language complete names.</returns>
    public List<string> GetCurrentLanguageCompleteNames()
    {
        if (CheckDictionnaryIsLoaded())
        {
                // The range check uses the current index, but the method returns the whole list of
                // full names.
                if (m_langsName == null || m_nCurrentLanguage < 0 || m_nCurrentLanguage >= m_langsName.Count)
            {
                return null;
            }
            else
            {
                return m_langsName;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the current langage dictionary.
    /// </summary>
    /// <returns>The current dictionary.</returns>
    public Dictionary<string, string> GetCurrentDictionary()
    {
        if (CheckDictionnaryIsLoaded())
        {
            return m_texts[m_nCurrentLanguage];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Changes the current project.
    /// </summary>
    /// <param name="sProjectName">Project name.</param>
    public void ChangeCurrentProject(string sProjectName)
    {
        if (sProjectName != null)
        {
            m_sProjectName = sProjectName;
            // Initialization is cleared first so InitLangDictionaries rebuilds the lists for the
            // new project.
            m_bIsInitialized = false;
            InitLangDictionaries();
        }
    }

    /// <summary>
    /// Changes the current language.
    /// </summary>
    /// <param name="bForward">If set to <c>true</c> b forward.</param>
    public void ChangeCurrentLanguage(bool bForward)
    {
        if (bForward)
        {
            // Stepping past either end wraps around to the other end of the list.
            if ((m_nCurrentLanguage + 1) < m_langs.Count)
            {
                ChangeCurrentLanguage(m_nCurrentLanguage + 1);
            }
            else
            {
                ChangeCurrentLanguage(0);
            }
        }
        else
        {
            if (m_nCurrentLanguage > 0)
            {
                ChangeCurrentLanguage(m_nCurrentLanguage - 1);
            }
            else
            {
                ChangeCurrentLanguage(m_langs.Count - 1);
            }
        }
    }

    /// <summary>
    /// Changes the current language.
    /// </summary>
    /// <param name="nId">N identifier.</param>
    public void ChangeCurrentLanguage(int nId)
    {
        // Choosing the current index again does nothing and fires no delegates.
        if (m_nCurrentLanguage != nId)
        {
            m_nCurrentLanguage = nId;

            //  test initialized less need to load again just need to reset/remap callbacks (dictonnary does not need)
            if (m_bIsInitialized)
            {
                if (m_languageAddDelegate != null)
                {
                    m_languageAddDelegate();
                }

                if (m_languageChangeDelegate != null)
                {
                    m_languageChangeDelegate();
                }
            }
            else
            {
                // When the manager is not initialized, the subscribers are notified after the
                // texts file is parsed.
                InitLangDictionaries();
            }
        }
    }

    /// <summary>
    /// Changes the current language.
    /// </summary>
    /// <param name="lang">string</param>
    public void ChangeCurrentLanguage(string lang)
    {

        if (m_langs.Contains(lang))
        {
            int nId = m_langs.IndexOf(lang);

            ChangeCurrentLanguage(nId);
        }

    }

    /// <summary>
    /// Saves the current language.
    /// </summary>
    private void SaveCurrentLanguage()
    {
        PlayerPrefs.SetString("InternLang", m_nCurrentLanguage.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Removes the language changed delegate.
    /// </summary>
    /// <param name="del">Del.</param>
    public void RemoveLanguageChangedDelegate(LanguageChangedDelegate del)
    {
        m_languageChangeDelegate -= del;
    }

    /// <summary>
    /// Adds the language changed delegate.
    /// </summary>
    /// <param name="add">Add.</param>
    public void AddLanguageChangedDelegate(LanguageChangedDelegate add)
    {
        m_languageChangeDelegate += add;
    }

    /// <summary>
    /// Removes the language add delegate.
    /// </summary>
    /// <param name="del">Del.</param>
    public void RemoveLanguageAddDelegate(LanguageChangedDelegate del)
    {
        m_languageAddDelegate -= del;
    }

    /// <summary>
    /// Adds the language add delegate.
    /// </summary>
    /// <param name="add">Add.</param>
    public void AddLanguageAddDelegate(LanguageChangedDelegate add)
    {
        m_languageAddDelegate += add;
    }

    public void ResetDelegate()
    {
        // This drops every subscriber of both delegates at once.
        m_languageChangeDelegate = null;
        m_languageAddDelegate = null;
    }
}
