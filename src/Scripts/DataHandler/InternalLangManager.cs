using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Singleton that loads the language list and the texts for one language from CSV resources and
/// notifies subscribers once the texts are ready.
/// </summary>
public class InternalLangManager : MonoBehaviour
{
    // Languages
    static private InternalLangManager m_instance;
    private int m_nCurrentLanguage = -1;
    private bool m_bIsInitialized = false;
    private List<string> m_langs;
    private List<string> m_langsName;
    private List<Dictionary<string, string>> m_texts;

    /// <summary>
    /// Add/Remove delegate for Language change 
    /// Recalc all the texts needed on each language change
    /// </summary>
    private Callback m_languageAddDelegate;
    private Callback m_languageChangeDelegate;
    private int m_textOrder = -1;
    private int nColumn;

    /// <summary>
    /// Instance access for singleton
    /// </summary>
    /// <value> Instance </value>
    static public InternalLangManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = (InternalLangManager)FindObjectOfType(typeof(InternalLangManager));
            }

            // Creates a host object when none is in the scene. DontDestroyOnLoad keeps it across
            // scene loads.
            if (m_instance == null)
            {
                GameObject tGameObject = new GameObject("InternalLangManager");
                m_instance = tGameObject.AddComponent<InternalLangManager>();
                DontDestroyOnLoad(m_instance);
            }

            return m_instance;
        }
    }

    public void Init()
    {
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        InitInternLangPlayerPrefs();
        InitLangDictionaries();
    }

    /// <summary>
    /// Inits the language player preferences.
    /// </summary>
    private void InitInternLangPlayerPrefs()
    {
        if (PlayerPrefs.HasKey("InternLang") == false)
        {
            if (Application.systemLanguage == SystemLanguage.French)
            {
                // The index refers to a row order in the langs CSV: 0 when the system language is
                // French, otherwise 1.
                m_nCurrentLanguage = 0;
            }
            else
            {
                m_nCurrentLanguage = 1;
            }
            // Marks the remap as done on a first run, so fresh installs never go through
            // UpdateLangueStore's index mapping.
            PlayerPrefs.SetInt("UpdateLangStoreDone", 1);
        }
        else
        {
            // The stored index must be remapped before it is read, so this call has to stay ahead
            // of the parse.
            UpdateLangueStore();
            m_nCurrentLanguage = int.Parse(PlayerPrefs.GetString("InternLang"));

            LangManager.Instance.ChangeCurrentLanguage(m_nCurrentLanguage);
        }
    }

    /// <summary>
    /// Inits the language dictionaries.
    /// </summary>
    private void InitLangDictionaries()
    {
        if (!m_bIsInitialized)
        {
            m_langs = new List<string>();
            m_langsName = new List<string>();
            m_texts = new List<Dictionary<string, string>>();

            // Column 1 is passed, but the language branch of ParseCSV always reads columns 0 and
            // 1.
            LoadCSV("XMLs", "EditorProject_langs", 1, -1);
        }
    }

    /// <summary>
    /// Inits the dictionaries.
    /// </summary>
    private void InitDictionaries()
    {
        // Load only the current selected language from player prefs
        LoadCSV("XMLs", "EditorProject_texts", m_nCurrentLanguage, m_nCurrentLanguage);

    }

    /// <summary>
    /// Loads the CSV.
    /// </summary>
    /// <param name="sPath">Path.</param>
    /// <param name="sName">Name.</param>
    /// <param name="txtOrder">For texts.csv only</param>
    private void LoadCSV(string sPath, string sName, int nColmn, int txtOrder)
    {
        nColumn = nColmn;
        m_textOrder = txtOrder;
        // ParseCSV reads nColumn and m_textOrder from fields rather than parameters, so they must
        // still hold this call's values when the callback runs.
        ResourcesManager.Instance.LoadText(ResourcesManager.locationType.resource, sPath, sName, ParseCSV, false);
    }

    /// <summary>
    /// Parses the CS.
    /// </summary>
    /// <param name="sResources">S resources.</param>
    private void ParseCSV(string sResources)
    {
        // Pads m_texts with empty dictionaries so index m_textOrder exists. For example, with
        // order 2 and an empty list, three dictionaries are added and only the last is filled.
        if ((m_textOrder != -1) && (m_texts.Count < (m_textOrder + 1)))
        {
            for (int i = m_texts.Count; i <= m_textOrder; i++)
            {
                m_texts.Add(new Dictionary<string, string>());
            }
        }

        if (sResources != null && sResources != string.Empty)
        {
            // Divide the text in lines
            if (sResources[0].GetHashCode() == 65279)
            {
                sResources = sResources.Substring(1);
            }

            string[] tLines = sResources.Split('\n');
            // Starts at 1 to skip the header row. Rows with fewer than two fields, such as a
            // trailing blank line, are ignored.
            for (int i = 1; i < tLines.Length; i++)
            {
                string[] s = tLines[i].Replace("\\n", "\n").Split(';');

                if (s.Length > 1)
                {
                    if (m_textOrder == -1)
                    {
                        m_langs.Add(s[0]);
                        m_langsName.Add(s[1]);
                    }
                    else
                    {
                        // Column 0 is the key, so language n reads column n + 1; language 1 reads
                        // column 2. A duplicate key makes Dictionary.Add throw.
                        m_texts[m_textOrder].Add(s[0], s[nColumn + 1]);
                    }
                }
            }
        }

        // The language list loads first and then chains into loading the texts. Initialization and
        // the callbacks fire only after the texts have parsed.
        if (m_textOrder == -1)
        {
            InitDictionaries();
        }
        else
        {
            m_bIsInitialized = true;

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
            // An index beyond the loaded dictionaries yields an empty string without a warning.
            if (m_nCurrentLanguage >= m_texts.Count)
            {
                sText = "";
            }
            else
            {
                m_texts[m_nCurrentLanguage].TryGetValue(sId, out sText);
            }
        }

        // TryGetValue leaves sText null for a missing key, which logs a warning and returns empty.
        if (sText == null)
        {
            Debug.LogWarning("Key not found in Internal lang csv " + sId);
            return string.Empty;
        }
        else
        {
            return sText;
        }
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
        // Returns the internal list itself, so any changes a caller makes affect the manager.
        return m_langs;
    }

    /// <summary>
    /// Gets the lang name by index.
    /// </summary>
    /// <returns>The lang name by index.</returns>
    public string GetLangNameByIndex(int index)
    {
        if (m_langs == null || index < 0 || index >= m_langs.Count)
        {
            return string.Empty;
        }
        else
        {
            return m_langs[index];
        }
    }

    /// <summary>
    /// Gets the current language name.
    /// </summary>
    /// <returns>The current language name.</returns>
    public string GetCurrentLanguageName()
    {
        if (m_langs == null)
        {
            // Clearing the flag forces InitLangDictionaries to rebuild the lists.
            m_bIsInitialized = false;
            InitLangDictionaries();
        }

        if (m_langs == null || m_nCurrentLanguage < 0 || m_nCurrentLanguage >= m_langs.Count)
        {
            return string.Empty;
        }
        else
        {
            return m_langs[m_nCurrentLanguage];
        }
    }

    public int GetCurrentLanguageIndex()
    {
        return m_nCurrentLanguage;
    }

    /// <summary>
    /// Gets the language index from string.
    /// </summary>
    /// <returns>The language index from string.</returns>
    public int GetLanguageIndexFromString(string lang)
    {
        if (m_langs != null)
        {
            return m_langs.FindIndex(l => l == lang);
        }
        return -1;
    }

    /// <summary>
    /// Gets the current language complete names.
    /// </summary>
    /// <returns>The current language complete names.</returns>
    public List<string> GetCurrentLanguageCompleteNames()
    {
        if (m_langsName == null)
        {
            m_bIsInitialized = false;
            InitLangDictionaries();
        }

        if (m_langsName == null || m_nCurrentLanguage < 0 || m_nCurrentLanguage >= m_langsName.Count)
        {
            return null;
        }
        else
        {
            // Returns the whole list of complete names, or null when the current index is out of
            // range.
            return m_langsName;
        }

    }

    /// <summary>
    /// Gets the current langage dictionary.
    /// </summary>
    /// <returns>The current dictionary.</returns>
    public Dictionary<string, string> GetCurrentDictionary()
    {
        if (m_texts == null)
        {
            m_bIsInitialized = false;
            InitLangDictionaries();
        }

        if (m_texts == null)
        {
            return null;
        }
        else
        {
            return m_texts[m_nCurrentLanguage];
        }
    }

    /// <summary>
    /// Changes the current language.
    /// </summary>
    /// <param name="bForward">If set to <c>true</c> b forward.</param>
    public void ChangeCurrentLanguage(bool bForward)
    {
        // Wraps around at both ends: forward from the last language goes to 0, and backward from 0
        // goes to the last.
        if (bForward)
        {
            if ((m_nCurrentLanguage + 1) < m_langs.Count)
            {
                m_nCurrentLanguage += 1;
            }
            else
            {
                m_nCurrentLanguage = 0;
            }
        }
        else
        {
            if (m_nCurrentLanguage > 0)
            {
                m_nCurrentLanguage -= 1;
            }
            else
            {
                m_nCurrentLanguage = (m_langs.Count - 1);
            }
        }

        // Clearing the flag makes InitLangDictionaries rebuild every list and reload the texts for
        // the new index.
        m_bIsInitialized = false;
        InitLangDictionaries();


        PlayerPrefs.SetString("InternLang", m_nCurrentLanguage.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Changes the current language.
    /// </summary>
    /// <param name="nId">N identifier.</param>
    public void ChangeCurrentLanguage(int nId)
    {
        // Selecting the already active index does nothing: no reload, no callback, no save.
        if (m_nCurrentLanguage == nId)
        {
            return;
        }

        m_nCurrentLanguage = nId;
        m_bIsInitialized = false;

        InitLangDictionaries();

        if (m_languageChangeDelegate != null)
        {
            m_languageChangeDelegate();
        }

        PlayerPrefs.SetString("InternLang", m_nCurrentLanguage.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Removes the language change delegate.
    /// </summary>
    /// <param name="del">Del.</param>
    public void RemoveLanguageChangeDelegate(Callback del)
    {
        m_languageChangeDelegate -= del;
    }

    /// <summary>
    /// Adds the language change delegate.
    /// </summary>
    /// <param name="add">Add.</param>
    public void AddLanguageChangeDelegate(Callback add)
    {
        m_languageChangeDelegate += add;
    }

    /// <summary>
    /// Removes the language add delegate.
    /// </summary>
    /// <param name="del">Del.</param>
    public void RemoveLanguageAddDelegate(Callback del)
    {
        m_languageAddDelegate -= del;
    }

    /// <summary>
    /// Adds the language add delegate.
    /// </summary>
    /// <param name="add">Add.</param>
    public void AddLanguageAddDelegate(Callback add)
    {
        m_languageAddDelegate += add;
    }

    public bool IsInitialized()
    {
        return m_bIsInitialized;
    }

    /// <summary>
    /// One-time remap of a previously stored language index, for example 2 becomes 4 and 0 becomes
    /// 1. Indices outside 0 to 4 are kept as they are.
    /// </summary>
    private void UpdateLangueStore() 
    {
        if(!PlayerPrefs.HasKey("UpdateLangStoreDone")) 
        {
            // InternLang is stored as a string, so it is read with GetString and parsed.
            int lang = int.Parse(PlayerPrefs.GetString("InternLang"));
            if( lang == 0) lang = 1;
            else if(lang == 1)  lang = 0;
            else if(lang == 2)  lang = 4;
            else if(lang == 3)  lang = 2;
            else if(lang == 4)  lang = 3;

            PlayerPrefs.SetInt("UpdateLangStoreDone", 1);
            PlayerPrefs.SetString("InternLang", lang.ToString());
            PlayerPrefs.Save();
        }
    }
  
}
