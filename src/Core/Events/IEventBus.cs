using System;

namespace _Project.Code.Core.Events
{
    /// <summary>
    /// Typed publish/subscribe; handlers are grouped by owner so an owner can drop all of its
    /// handlers for an event type at once.
    /// </summary>
    public interface IEventBus
    {
        void Subscribe<T>(object owner, Action<T> handler);

        /// <summary>
        /// Removes every handler the owner subscribed for T.
        /// </summary>
        void Unsubscribe<T>(object owner);

        void Publish<T>(T evt);
    }
}
