// Stand-in for TextMeshPro's TMP_InputField: text with its events, focus through the EventSystem, caret; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {
    public partial class TMP_InputField : Selectable, IUpdateSelectedHandler, ISelectHandler, IDeselectHandler {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class SelectionEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private int m_CharacterLimit;
        private int m_CaretPosition;
        private bool m_Focused;
        private bool m_ShouldActivateNextUpdate;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();

        public ContentType contentType { get; set; }
        public int lineLimit { get; set; }

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }

        public string text {
            get { return m_Text; }
            set { SetText(value, true); }
        }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        private void SetText(string value, bool sendCallback) {
            value = (value ?? "").Replace("\0", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
            if (sendCallback) onValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        public bool isFocused { get { return m_Focused; } }

        public int caretPosition {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }
        /// <summary>
        /// The shift argument is ignored because this stub keeps no selection; TextMeshPro extends
        /// the selection to the end when shift is true.
        /// </summary>
        public void MoveTextEnd(bool shift) { m_CaretPosition = m_Text.Length; }

        // The label shows the text (masked for passwords); the placeholder shows while the text is empty.
        public void ForceLabelUpdate() { UpdateLabel(); }
        private void UpdateLabel() {
            if (m_TextComponent != null) {
                m_TextComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin
                    ? new string('*', m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        // Focus comes on the next frame, as in Unity; the object becomes the EventSystem's selection.
        public void ActivateInputField() {
            if (!IsActive() || !IsInteractable()) return;
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
            m_ShouldActivateNextUpdate = true;
        }

        // Leaving the field ends the edit (onEndEdit).
        public void DeactivateInputField() {
            m_ShouldActivateNextUpdate = false;
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        private void LateUpdate() {
            if (!m_ShouldActivateNextUpdate) return;
            m_ShouldActivateNextUpdate = false;
            if (IsActive() && IsInteractable()) {
                m_Focused = true;
                // The caret goes to the end with nothing selected; TextMeshPro by default selects
                // all the text when focus arrives.
                m_CaretPosition = m_Text.Length;
            }
        }

        protected override void OnDisable() {
            DeactivateInputField();
            base.OnDisable();
        }

        public virtual void OnSelect(BaseEventData eventData) {
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData) {
            DeactivateInputField();
        }

        // While focused, Return submits (onSubmit, then onEndEdit as the field is left). Typed characters come through text.
        public virtual void OnUpdateSelected(BaseEventData eventData) {
            if (!m_Focused) return;
            // There is no line type here, so Return always submits; a TextMeshPro field set to
            // multi-line newline inserts a line break instead.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                onSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
        }
    }
}
