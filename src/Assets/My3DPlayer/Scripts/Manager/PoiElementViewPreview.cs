/*
 * One row of a POI list. InitPoi stores the POI id and sets the localized title, SelectUnSelectPoi
 * swaps the title font and the highlight objects, and a click broadcasts the id and closes all
 * menus.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PoiElementViewPreview : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI     _number;
    [SerializeField]
    private TextMeshProUGUI     _title;
    [SerializeField]
    private List<GameObject>    _selectedGameObjects;

    private string              _id;
    private bool                _isSelected;

    public bool                 IsSelected => _isSelected;

    public void     InitPoi(ModelScenePOI poi, bool isSelected = false, int number = 0)
    {
        _id = poi.m_id;
        _title.GetComponent<LanguageText>().ChangeLanguageText(poi.m_sceneMarkerModel.CheckPOITitle(), null);
        // Only selection is applied here; a new row starts unselected because _isSelected defaults
        // to false.
        if (isSelected)
        {
            SelectUnSelectPoi(true);
        }
    }

    public void     SelectUnSelectPoi(bool select = true)
    {
        // The font load and highlight toggle run only when the state really changes, so repeating
        // a call with the same value does no Resources.Load.
        if (_isSelected != select)
        {
            _title.font = Resources.Load<TMP_FontAsset>(select ? "Interface/Fonts/SourceSansPro-Bold SDF" : "Interface/Fonts/SourceSansPro-Regular SDF");
            foreach (GameObject go in _selectedGameObjects)
            {
                go.SetActive(select);
            }
        }
        _isSelected = select;
    }

    public void     OnClickPoi()
    {
        Messenger.Broadcast<string>("_ON_CLICK_POI_BUTTON_", _id);
        // The id is broadcast before the menus are closed.
        ViewPreview.Instance.CloseAllMenu();
    }
}
