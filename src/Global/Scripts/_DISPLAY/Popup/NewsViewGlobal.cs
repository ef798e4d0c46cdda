/*
 * Shows one news item, either as a full popup with description and a "do not show again" checkbox,
 * or as a compact entry without them. The title always follows the current language. Only the
 * compact form registers for language changes, and OnDestroy unregisters under the same null test,
 * so each registration is removed exactly once.
 */
using UnityEngine;
using TMPro;

public class NewsViewGlobal : MonoBehaviour
{
	[SerializeField]
	TextMeshProUGUI _title;
	[SerializeField]
	TextMeshProUGUI _description;
	[SerializeField]
	GameObject _checkBox;
	News _news;

	private void OnDestroy()
	{
		if(_description == null && _checkBox == null)
		{
			InternalLangManager.Instance.RemoveLanguageChangeDelegate(SetNewsWithCurrentLanguage);
		}
	}

	/// <summary>
	/// Title and description are arrays indexed by the current language index.
	/// </summary>
	public void SetNews(News news, bool forceDisplay = false, bool forceRectransformForGenerate = false)
	{
		_news = news;
		
		SetNewsWithCurrentLanguage();

		if(forceRectransformForGenerate)
		{
			ForceRectransformGenerate();
		}

		if(_description != null && _checkBox != null)
		{
			// Links found in the text are turned into clickable ones before display.
			_description.SetText(Utils.ConverFindAndConvertStringToUrlInString(news.description[InternalLangManager.Instance.GetCurrentLanguageIndex()]));
			
			_checkBox.SetActive(forceDisplay);
		}
		else
		{
			InternalLangManager.Instance.AddLanguageChangeDelegate(SetNewsWithCurrentLanguage);
		}
	}

	void SetNewsWithCurrentLanguage()
	{
		int index = InternalLangManager.Instance.GetCurrentLanguageIndex();
		_title.SetText(_news.title[index]);
	}

	void ForceRectransformGenerate()
	{
		if (AbstractControler.Mode == UserMode.Generate3D || AbstractControler.Mode == UserMode.GenerateVR)
		{
			//forced title rect because the size is bug in edtior (Game object rendered before the panel )
			_title.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(-10, _title.rectTransform.sizeDelta.y);
			_title.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-5, 0);
		}
	}

	public void OnClickOnNews()
	{
		ControlerGlobal.Instance.OpenNewsPopup(_news);
	}

	/// <summary>
	/// The toggle value is ignored; every change is reported the same way.
	/// </summary>
	public void OnClickOnDoNotShowAgain(bool value)
	{
		//Toggle Value changed
		ControlerGlobal.Instance.OnDoNotShowAgainNewsPopup();
	}

	public void OnCloseNews()
	{
		Destroy(gameObject);
	}
}
