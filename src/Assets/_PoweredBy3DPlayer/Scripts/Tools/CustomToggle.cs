/*
 * Mirrors the Toggle on this GameObject: each value change shows or hides every listed GameObject
 * to match. Optionally, while the toggle is on, it is made non-interactable and the CursorChanger
 * on the same object is disabled. Awake caches both components and Start wires the listener.
 * ForceChangeToggle applies the same effects without raising onValueChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomToggle : MonoBehaviour
{
    [SerializeField] private List<GameObject> _gameObjectToShowHideList;
    [SerializeField] private bool _notInteractableOnActive;
    public Image image;

    private Toggle _toggle;
    private CursorChanger _cursorChanger;

    public bool ToggleState => _toggle != null && _toggle.isOn;
    public List<GameObject> GameObjectToShowHideList => _gameObjectToShowHideList;

    void Awake()
    {
        _toggle = gameObject.GetComponent<Toggle>();
        _cursorChanger = gameObject.GetComponent<CursorChanger>();
    }


    private void Start()
    {
        if (_toggle)
        {
            // The lambda ignores its argument and reads isOn, which holds the same new value.
            _toggle.onValueChanged.AddListener((bool a) => OnClickToggle(_toggle.isOn));
        }
        else
        {
            Debug.LogWarning("Toggle element is missing on GameObject : " + this.gameObject.name, this.gameObject);
        }
    }

    void OnClickToggle(bool active)
    {
        if (_toggle == null)
        {
            return;
        }

        for (int i = 0; i < _gameObjectToShowHideList.Count; i++)
        {
            _gameObjectToShowHideList[i].SetActive(active);
        }

        // With _notInteractableOnActive set, a toggle turned on can no longer be clicked off. Only
        // ForceChangeToggle or ToggleInteractable can release it.
        DisableToggle(_notInteractableOnActive && _toggle.isOn);
    }

    /// <summary>
    /// Use to activate or not toggle skipping onValueChanged event.
    /// </summary>
    public void ForceChangeToggle(bool active)
    {
        if (_toggle == null)
        {
            // This lookup lets the method work when called before Awake has run, for example on an
            // object that has not yet been activated.
            _toggle = gameObject.GetComponent<Toggle>();
        }

        _toggle.Set(active, false);

        for (int i = 0; i < _gameObjectToShowHideList.Count; i++)
        {
            _gameObjectToShowHideList[i].SetActive(active);
        }

        DisableToggle(_notInteractableOnActive && _toggle.isOn);
    }


    private void DisableToggle(bool active)
    {
        _toggle.interactable = !active;
        if (_cursorChanger)
        {
            // Disabling the CursorChanger runs its OnDisable, which resets the cursor if that
            // component had changed it.
            _cursorChanger.enabled = !active;

        }
    }

    /// <summary>
    /// Changes only the Toggle's interactable flag, leaves the CursorChanger as it is, and relies
    /// on _toggle already being cached.
    /// </summary>
    public void ToggleInteractable(bool isInteractable)
    {
        _toggle.interactable = isInteractable;
    }
}
