// Stand-in for Unity's UI (UnityEngine.UI, EventSystems, Events) and the Input System's
// PlayerInput: components that keep their values, and an event system that sends selection and
// pointer events to the handlers on an object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<Action> listeners = new();
        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : Behaviour, IMoveHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; }
        public Image image => GetComponent<Image>();

        public void OnMove(AxisEventData eventData)
        {
            // The mode is not read, and MoveDirection.None picks selectOnRight; Unity finds
            // neighbours by position in the non-explicit modes and moves nowhere on None.
            var n = navigation;
            var next = eventData.moveDir switch
            {
                MoveDirection.Up => n.selectOnUp, MoveDirection.Down => n.selectOnDown,
                MoveDirection.Left => n.selectOnLeft, _ => n.selectOnRight
            };
            if (next != null && next.isActiveAndEnabled) EventSystem.current.SetSelectedGameObject(next.gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Enclosing CanvasGroups are not checked, unlike Unity, where a group with
            // interactable off stops the click.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData { public PointerEventData(EventSystem eventSystem) : base(eventSystem) { } }
    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir;
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    /// <summary>
    /// Selection, and the input module's part: the pointer over an object (which reaches it only
    /// where every CanvasGroup above it blocks raycasts), a click, and keyboard or gamepad moves.
    /// </summary>
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        GameObject hovered;

        void OnEnable() => current = this;

        static void Execute<T>(GameObject target, Action<T> call)
        {
            if (target == null) return;
            // Handlers on disabled behaviours are called too, unlike Unity's ExecuteEvents, which
            // skips any handler that isn't active and enabled.
            foreach (var h in target.components.OfType<T>().ToList()) call(h);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            Execute<IDeselectHandler>(old, h => h.OnDeselect(new BaseEventData(this)));
            Execute<ISelectHandler>(selected, h => h.OnSelect(new BaseEventData(this)));
        }

        static bool Reaches(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is { } g && !g.blocksRaycasts) return false;
            return target.activeInHierarchy;
        }

        public bool PointerEnter(GameObject target)
        {
            if (!Reaches(target)) return false;
            if (hovered != target) Execute<IPointerExitHandler>(hovered, h => h.OnPointerExit(new PointerEventData(this)));
            hovered = target;
            // Enter is sent again when the target is already hovered, while Unity sends it only
            // when the hovered object changes.
            Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(new PointerEventData(this)));
            return true;
        }

        public bool PointerClick(GameObject target)
        {
            if (!PointerEnter(target)) return false;
            Execute<IPointerClickHandler>(target, h => h.OnPointerClick(new PointerEventData(this)));
            return true;
        }

        public void Move(MoveDirection direction) =>
            Execute<IMoveHandler>(currentSelectedGameObject, h => h.OnMove(new AxisEventData(this) { moveDir = direction }));
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        public InputValue(object value) { this.value = value; }
        public T Get<T>() => value is T t ? t : default;
        /// <summary>
        /// Only a boxed true counts, unlike Unity, which compares a float value with the press
        /// point, so 1f is pressed there.
        /// </summary>
        public bool isPressed => value is true;
    }

    /// <summary>Sends each action to its object as the message "On" + action, as the SendMessages behaviour does.</summary>
    public class PlayerInput : Behaviour
    {
        public string currentControlScheme { get; set; } = "KeyboardMouse";
        public void Send(string action, object value) => gameObject.SendMessage("On" + action, new InputValue(value));
    }
}
