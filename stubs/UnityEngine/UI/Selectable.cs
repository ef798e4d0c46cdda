// Stand-in for UnityEngine.UI selectables: Selectable, ColorBlock, Button, Toggle, Slider, Scrollbar, ScrollRect, InputField (state and events, no drawing).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [Serializable]
    public partial struct ColorBlock {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;

        /// <summary>
        /// Unity's block also carries colorMultiplier (1 by default) and fadeDuration (0.1 by
        /// default); this one holds only the five colours.
        /// </summary>
        public static ColorBlock defaultColorBlock {
            get {
                ColorBlock c;
                c.normalColor = new Color32(255, 255, 255, 255);
                c.highlightedColor = new Color32(245, 245, 245, 255);
                c.pressedColor = new Color32(200, 200, 200, 255);
                c.selectedColor = new Color32(245, 245, 245, 255);
                c.disabledColor = new Color32(200, 200, 200, 128);
                return c;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Selectable : UIBehaviour {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;

        /// <summary>
        /// Setting false here leaves the EventSystem's selection alone, while Unity also clears it
        /// when this object is the one selected.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        // Unity's editor sets the target graphic to the object's own Graphic when the component is added.
        public Graphic targetGraphic {
            // An empty target is filled from GetComponent on first read here, while Unity's getter
            // just returns the stored field.
            get { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        // Interactable, and no enclosing CanvasGroup forbids interaction.
        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.AllowsInteraction(transform); }

        public virtual void Select() {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        protected virtual void OnEnable() { if (!s_Selectables.Contains(this)) s_Selectables.Add(this); }
        protected virtual void OnDisable() { s_Selectables.Remove(this); }

        // Automatic navigation: the nearest interactable Selectable in the given world direction.
        public Selectable FindSelectable(Vector3 dir) {
            dir = dir.normalized;
            // Distances run from this object's pivot to each candidate's pivot; Unity measures
            // from this rect's edge to each candidate rect's centre and skips candidates whose
            // navigation mode is None.
            Vector3 pos = transform.position;
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable sel in s_Selectables) {
                if (sel == this || sel == null || !sel.IsInteractable() || !sel.isActiveAndEnabled) continue;
                Vector3 d = sel.transform.position - pos;
                float dot = Vector3.Dot(dir, d);
                if (dot <= 0f) continue;
                float score = dot / d.sqrMagnitude;
                if (score > best) { best = score; bestPick = sel; }
            }
            return bestPick;
        }
        /// <summary>
        /// Both directions always search here, since there are no navigation settings; Unity
        /// returns the explicit neighbour, or null, when navigation is Explicit or does not allow
        /// vertical moves.
        /// </summary>
        public virtual Selectable FindSelectableOnUp() { return FindSelectable(transform.rotation * Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return FindSelectable(transform.rotation * Vector3.down); }
    }

    public partial class Button : Selectable, IPointerClickHandler {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        // A user's click: invokes onClick when the button is active and interactable (left button; null data counts as left).
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler {
        [Serializable]
        public partial class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return m_IsOn; } set { SetValue(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { SetValue(value, false); }

        private void SetValue(bool value, bool sendCallback) {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        // A user's click flips the toggle when it is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public partial class Slider : Selectable {
        [Serializable]
        public partial class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; SetValue(m_Value, true); } } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; SetValue(m_Value, true); } } }

        public virtual float value {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { SetValue(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input) { SetValue(input, false); }

        private float ClampValue(float input) {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        private void SetValue(float input, bool sendCallback) {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public partial class Scrollbar : Selectable {
        [Serializable]
        public partial class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value {
            get { return m_Value; }
            set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; onValueChanged.Invoke(v); }
        }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour {
        /// <summary>
        /// These are plain stored values; Unity computes them from the content and viewport bounds,
        /// and setting them moves the content.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public partial class InputField : Selectable {
        [SerializeField] private string m_Text = "";
        /// <summary>
        /// Only null is replaced here; Unity's setter also strips null characters, applies the
        /// character limit and raises onValueChanged.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}
