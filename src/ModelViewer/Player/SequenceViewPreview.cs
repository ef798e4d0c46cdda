/*
 * Fills one sequence entry from a scene point of interest. It sets the localized title and
 * description, and asks the preview view to load an image by sprite name. It also builds a path
 * string that a click later broadcasts together with the entry's position in the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceViewPreview : MonoBehaviour
{
    [SerializeField] private Image _imageSequence;
    [SerializeField] private LanguageText _title;
    [SerializeField] private LanguageText _description;
    private string _param;
    private int _index = -1;

    public void SetSequence(ModelScenePOI poi, int index)
    {
        // Kept so a click can report which entry was chosen; -1 remains until SetSequence runs.
        _index = index;
        _title.ChangeLanguageText(poi.m_sceneMarkerModel.CheckSequenceTitle(), null);
        _description.ChangeLanguageText(poi.m_sceneMarkerModel.CheckSequenceDescription(), null);
        ModelSceneMarkerTexture attachment = poi.m_sceneMarkerModel.CheckSequenceImage();
        string filename;
        if (attachment != null)
        {
            filename = attachment.m_spriteName;
            // The image is requested only when the URL is set and ends neither in a slash nor in
            // the text "null"; otherwise the Image keeps whatever sprite it already has.
            if (attachment.m_url != null && !attachment.m_url.EndsWith("/") && !attachment.m_url.EndsWith("null"))
            {
                ViewPreview.Instance.LoadSpriteWithName(filename, SetImageWithTexture);

            }
        }
        if (poi.m_id.Contains("|"))
        {
            // An id such as "A | B" becomes "A/B": every bar turns into a slash and every space is
            // removed.
            _param = poi.m_id.Replace("|", "/").Replace(" ", "");
        }
        else
        {
            //we get the both names to corresponding to the unit and its associated project in the poi  
            string playerProjectName = poi.m_sceneMarkerModel.CheckPlayerProjectName();
            // An empty player project name yields only the sequence project name, with no leading
            // slash.
            _param = playerProjectName != string.Empty ? playerProjectName + "/" : "";
            _param += poi.m_sceneMarkerModel.CheckSequenceProjectName();
        }

    }

    private void SetImageWithTexture(Texture2D texture)
    {
        Utils.CreateAndSetSpriteFromTexture2DToImage(texture, _imageSequence);
    }

    public void OnClickOnSequence()
    {
        Messenger.Broadcast<string, int>("_ON_CLICK_SCENEMENU_BUTTON_", _param, _index);
    }
}
