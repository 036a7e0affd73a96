// Stand-in for UI Toolkit's events: the click, navigation-submit and geometry-changed events that the screens register for.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    /// <summary>An event sent with VisualElement.SendEvent; it bubbles from the target to its parents.</summary>
    public abstract class EventBase
    {
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public class ClickEvent : EventBase<ClickEvent>
    {
    }

    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent>
    {
    }

    /// <summary>Sent by the panel to a document's root in the first frame step after the document is enabled.</summary>
    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
    }
}
