// Stand-in for UI Toolkit's VisualElement, Label and Button: named elements in a tree with inline style, bubbling callbacks, focus and a schedule.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<(Type type, Delegate key, Action<EventBase> call)> _callbacks = new List<(Type, Delegate, Action<EventBase>)>();

        /// <summary>Set on a document's root while the document is enabled (attached to the panel).</summary>
        internal bool isPanelRoot;

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public bool focusable { get; set; }
        public InlineStyle style { get; } = new InlineStyle();
        public ResolvedStyle resolvedStyle => new ResolvedStyle(style);
        public VisualElementScheduler schedule => new VisualElementScheduler(this);
        public FocusController focusController => FocusController.Shared;

        /// <summary>True while the topmost ancestor is the root of an enabled document.</summary>
        internal bool IsAttached
        {
            get
            {
                var top = this;
                while (top.parent != null) top = top.parent;
                return top.isPanelRoot;
            }
        }

        public void Add(VisualElement child)
        {
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Add(child);
        }

        public IEnumerable<VisualElement> Children() => _children;

        public VisualElement Q(string name = null) => Q<VisualElement>(name);

        /// <summary>First descendant (depth first, in document order) of type T with this name; any name when null.</summary>
        public T Q<T>(string name = null) where T : VisualElement
        {
            foreach (var child in _children)
            {
                if (child is T match && (name == null || child.name == name)) return match;
                var found = child.Q<T>(name);
                if (found != null) return found;
            }
            return null;
        }

        // No stylesheets here, so a class changes nothing.
        public void AddToClassList(string className) { }
        public void RemoveFromClassList(string className) { }

        /// <summary>Registering the same callback twice keeps one registration.</summary>
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            if (_callbacks.Exists(c => c.key.Equals(callback))) return;
            _callbacks.Add((typeof(TEventType), callback, e => callback((TEventType)e)));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            _callbacks.RemoveAll(c => c.key.Equals(callback));
        }

        /// <summary>Runs this element's callbacks for the event's type, then each parent's, up to the root.</summary>
        public void SendEvent(EventBase evt)
        {
            for (var e = this; e != null; e = e.parent)
            {
                foreach (var c in e._callbacks.ToArray())
                {
                    if (c.type == evt.GetType()) c.call(evt);
                }
            }
        }

        /// <summary>Takes the focus if focusable and in an enabled document.</summary>
        public void Focus()
        {
            if (focusable && IsAttached) FocusController.Shared.focusedElement = this;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
        /// <summary>Focusable; clickEvent runs when a ClickEvent is sent to the button.</summary>
        public Button(Action clickEvent = null)
        {
            focusable = true;
            if (clickEvent != null) RegisterCallback<ClickEvent>(e => clickEvent());
        }
    }

    /// <summary>One focus for all documents; lost when the focused element's document is disabled.</summary>
    public sealed class FocusController
    {
        internal static readonly FocusController Shared = new FocusController();

        public VisualElement focusedElement { get; internal set; }
    }

    public sealed class VisualElementScheduler
    {
        private readonly VisualElement _element;

        internal VisualElementScheduler(VisualElement element)
        {
            _element = element;
        }

        /// <summary>Runs the action once, in the first frame step at least the start delay later (unscaled time).</summary>
        public ScheduledItem Execute(Action timerUpdateEvent)
        {
            var item = new ScheduledItem(_element, timerUpdateEvent);
            Panel.Schedule(item);
            return item;
        }
    }

    public sealed class ScheduledItem
    {
        internal readonly VisualElement element;
        internal readonly Action action;
        private readonly float _created;
        private long _delayMs;

        internal ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            this.action = action;
            _created = Time.unscaledTime;
        }

        internal bool IsDue => Time.unscaledTime >= _created + _delayMs / 1000f;

        public ScheduledItem StartingIn(long delayMs)
        {
            _delayMs = delayMs;
            return this;
        }
    }
}
