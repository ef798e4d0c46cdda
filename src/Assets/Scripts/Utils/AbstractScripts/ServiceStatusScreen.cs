// The screen shown over the interface when the service status says the servers are down: a title and a description.
using TMPro;
using UnityEngine;

public class ServiceStatusScreen : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _titleText;
    [SerializeField]
    private TextMeshProUGUI _descriptionText;

    public void SetServiceStatusScreen(string title, string description)
    {
        _titleText.text = title;
        _descriptionText.text = description;
        gameObject.SetActive(true);
    }
}
