/*
 * Fills a GenericListView with one localized button per language and broadcasts the chosen
 * language's index through Messenger. Start builds the list automatically from InternalLangManager
 * when _autoInit is set, and those buttons broadcast both the internal and the project change
 * messages. InitProjectLanguageChangerView rebuilds the list from LangManager, shows only the
 * flagged languages, and its buttons broadcast only the project message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LanguesChangerView : MonoBehaviour
{

	[SerializeField]
	private bool _autoInit = true;

    [SerializeField]
    private GenericListView _list;

    void Start()
    {
        if(_autoInit)
        {
            if(_list != null)
            {
                List<string> langues = InternalLangManager.Instance.GetLangNames();
                int indexLang = 0;
                foreach(string langue in langues)
                {
                    // Copied on each iteration so each delegate keeps its own index instead of
                    // sharing the counter, which ends at the list's length.
                    int index = indexLang;
                    _list.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_Language" + langue, delegate
                    {
						OnClickOnLanguage(index);
					});
                    indexLang++;
                }

                // The title names the language that is currently active.
                _list.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + InternalLangManager.Instance.GetCurrentLanguageName());
            }
        }
    }

    private void OnClickOnLanguage(int indexLang)
	{
		Messenger.Broadcast<string>("_ON_CLICK_CHANGE_INTERN_LANG_", indexLang.ToString());
		Messenger.Broadcast<string>("_ON_CLICK_CHANGE_LANG_", indexLang.ToString());
	}

    public void InitProjectLanguageChangerView(List<bool> langueToDisplay, int currentLanguageIndex)
    {
        if(_list != null)
        {
            _list.EmptyList();
            List<string> langues = LangManager.Instance.GetLangNames();
            int indexLang = 0;
            for (int i = 0; i < langueToDisplay.Count; i ++)
            {
                if(langueToDisplay[i])
                {
                    int index = indexLang;
                    _list.AddButtonWithLocalizationIdToList("INTERNALM3PSYSAZA_Language" + langues[i], delegate
                    {
                        OnClickOnLanguageProject(index);
                    });
                }
                // Incremented for hidden entries too, so the index stays the position in
                // LangManager's full list; flags [true,false,true] give buttons with indices 0 and
                // 2.
                indexLang++;
            }

            _list.SetTitleWithLocalizationId("INTERNALM3PSYSAZA_Language" + LangManager.Instance.GetCurrentLanguageName());
        }
    }

    private void OnClickOnLanguageProject(int indexLang)
    {
        Messenger.Broadcast<string>("_ON_CLICK_CHANGE_LANG_", indexLang.ToString());
    }
}
