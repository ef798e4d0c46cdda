using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Only clicks raycast onto this object's own graphic arrive here, so the "outside" area is
/// whatever surface carries this component.
/// </summary>
public class ActionOnClickOutsideUI : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private UnityEvent _actionOnClickOutside; //l'action sur l'évenement du clic
    /// <summary>
    /// Fonction qui attend que l'utilisateur clique sur l'endroit avec le raycast. Si c'est le cas,
    /// l'action _actionOnClickOutside est invoquée
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (_actionOnClickOutside != null)
        {
            _actionOnClickOutside.Invoke();
        }
    }
}
