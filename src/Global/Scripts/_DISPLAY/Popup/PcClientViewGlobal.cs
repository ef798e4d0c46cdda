/*
 * Sets up the desktop editor download popup. Init turns both download buttons on or off together
 * and picks the premium or free description, and in the free one the link is shown in blue. The
 * portable flag from each button chooses which editor version is opened.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PcClientViewGlobal : MonoBehaviour
{
	[SerializeField]
	private Button _pcInstallButton;
	[SerializeField]
	private Button _pcPortableButton;
	[SerializeField]
	private TextMeshProUGUI _descriptionText;

	public void Init(bool canUseEditorFatClient)
	{
		_pcInstallButton.interactable = canUseEditorFatClient;
		_pcPortableButton.interactable = canUseEditorFatClient;

		if (canUseEditorFatClient)
		{
			_descriptionText.SetText(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EditorClientPremiumDescription"));
		}
		else
		{
			string textLink = Utils.ReplaceLinkWithUrl(InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_EditorClientFreeDescription"), InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_LimitPlayersReachedLink"), "", "#0645AD");
			_descriptionText.SetText(textLink);
		}
	}

	public void OnClickOnPcEditor(bool portable)
	{
		ControlerGlobal.Instance.OpenDownloadLinkForVersion((portable ? ControlerGlobal.DownloadVersion.EditorPremiumPortable : ControlerGlobal.DownloadVersion.EditorPremium));
	}

	public void OnClickOnClose()
	{
		Destroy(gameObject);
	}
}
