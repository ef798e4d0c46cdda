// Swaps an icon between its light and dark version (for a light or dark toolbar background).
using UnityEngine;

public class SwapGameObject : MonoBehaviour
{
    [SerializeField]
    private GameObject _lightGameObject;
    [SerializeField]
    private GameObject _darkGameObject;

    public void SwapGameObjects(bool isDark)
    {
        if (_darkGameObject != null)
        {
            _darkGameObject.SetActive(isDark);
        }
        if (_lightGameObject != null)
        {
            _lightGameObject.SetActive(!isDark);
        }
    }
}
