using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// permet de montrer ou cacher des éléments de l'interface pour la plateforme desktop
/// </summary>
public class ShowHideUIOnStandalone : MonoBehaviour
{
    /// <summary>
    /// méthode appelé lors de l'activation du composant
    /// </summary>
    public void OnEnable()
    {
        // OnEnable only runs on an object that is already active, so this never hides anything.
        gameObject.SetActive(true);
    }
}
