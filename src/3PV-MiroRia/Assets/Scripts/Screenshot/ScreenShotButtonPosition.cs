/*
 * Places a button beside this object's TextMeshPro text, at start and on each OnChangeText call,
 * by forcing a mesh rebuild and reading the first character's top-right x coordinate.
 */
using TMPro;
using UnityEngine;

public class ScreenShotButtonPosition : MonoBehaviour
{
    [SerializeField] private RectTransform _rectTransformButton;

    private void Start()
    {
        SetButtonPosition();
    }

    public void OnChangeText()
    {
        SetButtonPosition();
    }

    private void SetButtonPosition()
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        text.ForceMeshUpdate();
        float rightValue = text.textInfo.characterInfo[0].topRight.x;
        _rectTransformButton.localPosition = new Vector3(-rightValue + 30, 0);

    }
}
