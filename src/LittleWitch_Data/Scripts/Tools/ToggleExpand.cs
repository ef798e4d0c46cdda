/*
 * Shows one of two objects and hides the other, based on the expand flag.
 */
using UnityEngine;

public class ToggleExpand : MonoBehaviour
{
    [SerializeField] private GameObject _expandLessGO;
    [SerializeField] private GameObject _expandMoreGO;

    public void OnClickExpandToggle(bool expand)
    {
        // Only the click path logs the value; otherwise it matches ForceChangeExpandToggle.
        Debug.Log(expand);
        _expandLessGO.SetActive(expand);
        _expandMoreGO.SetActive(!expand);
    }

    public void ForceChangeExpandToggle(bool expand)
    {
        _expandLessGO.SetActive(expand);
        _expandMoreGO.SetActive(!expand);
    }
}
