/*
 * Shows one of three content groups (security, mail or integration) inside a single popup object,
 * then flips the popup's own visibility. ShowHideMyContent picks the group from a
 * PublicationPageViewGlobal.PopUpType value. The player flag changes the security title and
 * decides whether the upper integration panel appears. Each show ends in ShowHidePopUp, so asking
 * for a group while the popup is already open closes it; HideAllPopUp turns every group and the
 * popup off.
 */
using UnityEngine;

public class PublicationPopupViewGlobal : MonoBehaviour
{
	[SerializeField] private LanguageText _title;
	
	[SerializeField]
	[Header("Security Panel")]
	private GameObject _mainSecurityPanel;
	[SerializeField] private GameObject _footerSecurityPanel;
	
	[Header("Mail Panel")]
	[SerializeField] private GameObject _mainMailPanel;
	[SerializeField] private GameObject _footerMailPanel;
	
	[Header("Integration Panel")]
	[SerializeField] private GameObject _mainUpperIntegrationPanel;
	[SerializeField] private GameObject _mainMiddleIntegrationPanel;


	/// <summary>
	/// ENUMS
	/// </summary>
	/// <param name="myType"></param>
	public void ShowHideMyContent(PublicationPageViewGlobal.PopUpType myType, bool valuePlayer)
	{
		// None and Share change nothing, so they neither open nor close the popup.
		switch (myType)
		{

			case PublicationPageViewGlobal.PopUpType.Security:
				ShowSecurityPopup(valuePlayer);
				break;
			
			case PublicationPageViewGlobal.PopUpType.Email:
				ShowMailPopup();
				break;

			case PublicationPageViewGlobal.PopUpType.Integration:
				ShowIntegrationPopup(valuePlayer);
				break;
					
			case PublicationPageViewGlobal.PopUpType.None:
				break;
				
			case PublicationPageViewGlobal.PopUpType.Share:
				break;
		}
	}
	
	void ShowSecurityPopup(bool valuePlayer)
	{
		// Player and manual projects get different security titles; the panels shown are the same.
		if (valuePlayer)
		{
			_title.ChangeLanguageText("INTERNALM3PSYSAZA_PlayerSecurisation");

		}
		else
		{
			_title.ChangeLanguageText("INTERNALM3PSYSAZA_SecurisationManual");
		}
		_mainSecurityPanel.SetActive(true);
		_footerSecurityPanel.SetActive(true);
		_mainMailPanel.SetActive(false);
		_footerMailPanel.SetActive(false);
		_mainUpperIntegrationPanel.SetActive(false);
		_mainMiddleIntegrationPanel.SetActive(false);
		ShowHidePopUp();
	}

	void ShowIntegrationPopup(bool valuePlayer)
	{
		_title.ChangeLanguageText("INTERNALM3PSYSAZA_PublicationWebTitle");
		_mainSecurityPanel.SetActive(false);
		_footerSecurityPanel.SetActive(false);
		_mainMailPanel.SetActive(false);
		_footerMailPanel.SetActive(false);
		// The upper integration panel is shown only for player projects, while the middle one
		// always is.
		if(valuePlayer)
		{
			_mainUpperIntegrationPanel.SetActive(true);

		}
		else
		{
			_mainUpperIntegrationPanel.SetActive(false);
		}
		_mainMiddleIntegrationPanel.SetActive(true);
		ShowHidePopUp();
	}
	
	void ShowMailPopup()
	{
		_title.ChangeLanguageText("INTERNALM3PSYSAZA_PublicationMailShare");
		_mainSecurityPanel.SetActive(false);
		_footerSecurityPanel.SetActive(false);
		_mainMailPanel.SetActive(true);
		_footerMailPanel.SetActive(true);
		_mainUpperIntegrationPanel.SetActive(false);
		_mainMiddleIntegrationPanel.SetActive(false);
		ShowHidePopUp();
	}

	/// <summary>
	/// SHOW/HIDE
	/// </summary>
	
	public void ShowHidePopUp()
	{
		// Toggles rather than shows, so a second request closes an open popup.
		gameObject.SetActive(!gameObject.activeSelf);
	}

	/// <summary>
	/// Leaves the popup closed whatever its state, so the next show request opens it.
	/// </summary>
	public void HideAllPopUp()
	{
		_mainSecurityPanel.SetActive(false);
		_footerSecurityPanel.SetActive(false);
		_mainMailPanel.SetActive(false);
		_footerMailPanel.SetActive(false);
		_mainUpperIntegrationPanel.SetActive(false);
		_mainMiddleIntegrationPanel.SetActive(false);
		gameObject.SetActive(false);
	}
}
