/*
 * Collects the output folder, resolution and frame rate for recording a sequence. When they pass
 * validation, it opens the preview scene for that sequence and hands the settings to
 * My3DplayerManager. Init must run first; it stores the sequence and fills defaults of 1920 by
 * 1080 at 60 fps in the Documents folder. Closing the window destroys it.
 */
using System;
using System.Linq;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class RecorderSettingsPopupViewGlobal : AbstractWindowView
{
	[SerializeField] private TMP_InputField pathText;
	[SerializeField] private TMP_InputField resolutionWidthText;
	[SerializeField] private TMP_InputField resolutionHeightText;
	[SerializeField] private TMP_InputField inputFieldPathText;

	private int _resolutionWidth = 1920;
	private int _resolutionHeight = 1080;
	private int _resolutionFPS = 60;
	private string _sequenceToLaunch;
	private string _path;
	
	public void Init(string sequenceToLaunch)
	{
		_sequenceToLaunch = sequenceToLaunch;
		SetDefaultInputField();
	}

	public void SelectFPS(int i)
	{
		// Index 0 selects 60 fps and 1 selects 30; any other index keeps the current rate.
		switch (i)
		{
			case 0:
				_resolutionFPS = 60;
				break;
			
			case 1:
				_resolutionFPS = 30;
				break;
		}
	}

	public void SelectPath()
	{
		FileBrowser.OpenFoldersAsync(paths => callbackWritePaths(paths), true);
	}

	public void LauchRecord()
	{
		// CheckInputField runs before the range tests and overwrites the width and height with the
		// parsed text, so the tests see the typed values. Each side must be even and between 100
		// and 9999, so 1921 or 50 is refused.
		if (_path != null && CheckInputField() && _resolutionWidth > 99 && _resolutionHeight > 99 && _resolutionFPS > 0 && _resolutionWidth < 10000 && _resolutionHeight < 10000)
		{
			My3DplayerManager.Instance.RecordCurrentSequence = true;
			ControlerGlobal.Instance.OpenPreviewSceneForCurrentPlayerAndSequence(_sequenceToLaunch);
			My3DplayerManager.Instance.PathChoose = _path;
			My3DplayerManager.Instance.ResolutionChooseWidth = _resolutionWidth;
			My3DplayerManager.Instance.ResolutionChooseHeight = _resolutionHeight;
			My3DplayerManager.Instance.ResolutionChooseFPS = _resolutionFPS;
		}
		else
		{
			ViewGlobal.Instance.ShowErrorMessage("INTERNALM3PSYSAZA_OperationFailRecord");

		}
	}

	void callbackWritePaths(params string[] paths)
	{
		// All returned paths are joined without a separator; in the stored copy each "/" becomes
		// two backslashes.
		string result = "";
		foreach(string path in paths)
		{
			result += path;
		}
		pathText.text = result;
		Debug.Log(result);
		_path = result.Replace("/", "\\\\");
	}

	public override void OnClickCloseWindow()
	{
		base.OnClickCloseWindow();
		gameObject.SetActive(false);
		// The window is destroyed rather than hidden, so each recording needs a new popup.
		Destroy(gameObject);
	}

	void SetDefaultInputField()
	{
		string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		pathText.text = path;
		_path = path.Replace("/", "\\\\");

		resolutionWidthText.text = _resolutionWidth.ToString();
		resolutionHeightText.text = _resolutionHeight.ToString();
	}

	bool CheckInputField()
	{
		// Both resolution fields must be non-empty and digits only, and the path field non-empty,
		// before parsing.
		if (!string.IsNullOrEmpty(resolutionHeightText.text) && !string.IsNullOrEmpty(resolutionWidthText.text) && resolutionHeightText.text.All(char.IsDigit) && resolutionWidthText.text.All(char.IsDigit) && !string.IsNullOrEmpty(inputFieldPathText.text))
		{
			_resolutionWidth = Int32.Parse(resolutionWidthText.text);
			_resolutionHeight = Int32.Parse(resolutionHeightText.text);
			if(_resolutionHeight % 2 == 0 && _resolutionWidth % 2 == 0)
			{
				return true;
			}
		}

		return false;
	}
}
