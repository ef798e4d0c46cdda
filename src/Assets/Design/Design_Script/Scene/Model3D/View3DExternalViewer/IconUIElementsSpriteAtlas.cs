// An icon of the interface: puts its sprite, chosen in the prefab, on the Image of its object.
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class IconUIElementsSpriteAtlas : MonoBehaviour
{
    [SerializeField]
    private Sprite _icon;

    private void Awake()
    {
        if (_icon != null)
        {
            GetComponent<Image>().sprite = _icon;
        }
    }
}
