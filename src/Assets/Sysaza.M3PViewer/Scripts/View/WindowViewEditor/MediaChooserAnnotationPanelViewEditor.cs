/*
 * Panel that lists a POI's media as selectable annotation entries and reports which ones the user
 * picked. Entries whose id is in LinkedMedia start selected, and a null LinkedMedia leaves all of
 * them unselected.
 */
using System.Collections.Generic;
using UnityEngine;

public class MediaChooserAnnotationPanelViewEditor : MonoBehaviour
{
    [SerializeField]
    private GameObject MediaContainer;
    [SerializeField]
    private GameObject MediaPrefab;
   
    private List<MediaElementAnnotation> _mediaElements;

    public void SetMediaList(List<ModelScenePOIMedia> medias, List<string> LinkedMedia)
    {
        CleanMediasList();

        if (medias != null)
        {
            foreach (ModelScenePOIMedia media in medias)
            {
                MediaElementAnnotation mediaElement = Instantiate(MediaPrefab, MediaContainer.transform).GetComponent<MediaElementAnnotation>();
                mediaElement.InitMedia(-1, media._id, media._name, media._contentType, null, LinkedMedia != null? LinkedMedia.Contains(media._id) : false, true);
                _mediaElements.Add(mediaElement);
            }
        }
    }

    public void CleanMediasList()
    {
        if (_mediaElements != null)
        {
            foreach (MediaElementAnnotation mediaElement in _mediaElements)
            {
                Destroy(mediaElement.gameObject);
            }
            _mediaElements.Clear();
        }

        // Creating the list here also covers the first call, when none exists yet.
        _mediaElements = new List<MediaElementAnnotation>();
    }

    public List<string> GetMediaSelected()
    {
        List<string> mediaSelected = new List<string>();
        if (_mediaElements != null && _mediaElements.Count > 0)
        {
            foreach (var mediaElement in _mediaElements)
            {
                if (mediaElement.IsSelected)
                {
                    mediaSelected.Add(mediaElement.Id);
                }
            }
        }

        // Reading the selection also destroys the entries, so a second call without SetMediaList
        // returns an empty list.
        CleanMediasList();

        return mediaSelected;
    }
}
