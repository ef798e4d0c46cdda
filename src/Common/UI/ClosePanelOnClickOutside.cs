using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Script qui permet de déclencher la fermeture d'un panel lorsque l'utilisateur clique en dehors de la zone actif du panel en question.
/// l'objet qui possède ce script doit avoir une image qui prend tout l'écran et qui est inscriptible aux touches.
/// </summary>
public class ClosePanelOnClickOutside : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private MethodToClosePanel _methodToClosePanel;
    enum MethodToClosePanel { DisableGameObject, CustomToggle }
    /// <summary>
    /// Set by enter and exit events on this object. A click while it is false counts as outside.
    /// </summary>
    private bool _isInside;

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isInside = false;
    }

    /// <summary>
    /// Fonction qui attend que l'utilisateur clique sur l'endroit avec le raycast. Si le clic est en dehors du panel,
    /// celui-ci est fermé selon la méthode choisie
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!_isInside)
        {
            switch (_methodToClosePanel)
            {
                // CustomToggle does nothing here, so closing is left to other listeners.
                case MethodToClosePanel.CustomToggle:
                    break;
                case MethodToClosePanel.DisableGameObject:
                    gameObject.SetActive(false);
                    break;
                // Reached only for a serialized value outside the two declared ones.
                default:
                    Debug.LogWarning("A closing method should be chosen", gameObject);
                    break;
            }
        }
    }
}
