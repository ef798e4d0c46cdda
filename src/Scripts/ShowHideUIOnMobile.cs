using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// permet de montrer ou cacher des éléments de l'interface si la plateforme est un Android ou un iPhone/iPad
/// </summary>
public class ShowHideUIOnMobile : MonoBehaviour
{
    /// <summary>
    /// montrer sur mobile
    /// </summary>
    public bool showOnMobile = false;
    

    /// <summary>
    /// méthode appelé lors de l'activation du composant
    /// </summary>
    public void OnEnable()
    {
        bool isMobile = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        // The object is deactivated when the flag does not match the platform, and it is never
        // reactivated here. Only Android and iPhone count as mobile.
        if (showOnMobile != isMobile)
        {
            gameObject.SetActive(false);
        }
    }
}
