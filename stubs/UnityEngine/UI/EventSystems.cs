// Stand-in for UnityEngine.EventSystems: EventSystem selection, event data, handler interfaces, EventTrigger, UIBehaviour.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract partial class UIBehaviour : MonoBehaviour {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public partial class BaseEventData {
        private readonly EventSystem _eventSystem;
        public BaseEventData(EventSystem eventSystem) { _eventSystem = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerDrag { get; set; }
        public Camera enterEventCamera { get; set; }
    }

    public partial class EventSystem : UIBehaviour {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _selected;
        private bool _selecting;

        // The first enabled EventSystem, as in Unity.
        public static EventSystem current {
            get { return _systems.Count > 0 ? _systems[0] : null; }
            set {
                if (value == null) return;
                _systems.Remove(value);
                _systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return _selected; } }
        public bool alreadySelecting { get { return _selecting; } }

        public void SetSelectedGameObject(GameObject selected) {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // Deselects the previous object (IDeselectHandler) and selects the new one (ISelectHandler).
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (_selecting) {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _selected) return;
            _selecting = true;
            GameObject previous = _selected;
            Execute<IDeselectHandler>(previous, h => h.OnDeselect(pointer));
            _selected = selected;
            Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            _selecting = false;
        }

        private void OnEnable() { if (!_systems.Contains(this)) _systems.Add(this); }
        private void OnDisable() { _systems.Remove(this); }

        private void Update() {
            if (current != this) return;
            if (_selected == null) { _selected = null; return; }
            // Unity's EventSystem also runs its input modules each frame, which raycast and send
            // pointer events. This one only sends IUpdateSelectedHandler to the selected object,
            // so pointer events come only from code that calls the handlers.
            Execute<IUpdateSelectedHandler>(_selected, h => h.OnUpdateSelected(new BaseEventData(this)));
        }

        // Sends an event to every enabled component of the object that handles it (as ExecuteEvents.Execute does).
        internal static bool Execute<T>(GameObject target, Action<T> send) where T : class {
            if (target == null) return false;
            bool any = false;
            foreach (Component c in target.GetComponents<Component>()) {
                T handler = c as T;
                if (handler == null) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                send(handler);
                any = true;
            }
            return any;
        }
    }

    /// <summary>
    /// Unity's enum also has Scroll (7), Move (11), InitializePotentialDrag (12), Submit (15) and
    /// Cancel (16). This stub leaves those out and has no handler interfaces for them, which is why
    /// its numbers skip.
    /// </summary>
    public enum EventTriggerType {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6,
        UpdateSelected = 8, Select = 9, Deselect = 10, BeginDrag = 13, EndDrag = 14
    }

    // Forwards each event it receives to the callbacks registered for that event type.
    public partial class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
            IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler,
            IUpdateSelectedHandler, ISelectHandler, IDeselectHandler {
        [Serializable]
        public partial class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public partial class Entry {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates;

        public List<Entry> triggers {
            get { if (m_Delegates == null) m_Delegates = new List<Entry>(); return m_Delegates; }
            set { m_Delegates = value; }
        }

        private void Execute(EventTriggerType id, BaseEventData eventData) {
            foreach (Entry e in triggers.ToArray()) {
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
        public virtual void OnDrop(PointerEventData eventData) { Execute(EventTriggerType.Drop, eventData); }
        public virtual void OnUpdateSelected(BaseEventData eventData) { Execute(EventTriggerType.UpdateSelected, eventData); }
        public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
    }
}
