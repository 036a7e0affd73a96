using System;
using System.Collections.Generic;

namespace _Project.Code.Core.Events
{
    /// <summary>
    /// Handlers run in subscription order. Publish works on a snapshot, so a handler may subscribe
    /// or unsubscribe (itself included) while an event is being published; such changes apply
    /// from the next publish.
    /// </summary>
    public class EventBus : IEventBus
    {
        private readonly Dictionary<Type, List<(object Owner, Delegate Handler)>> _handlers = new();

        public void Subscribe<T>(object owner, Action<T> handler)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
            {
                list = new List<(object, Delegate)>();
                _handlers[typeof(T)] = list;
            }

            list.Add((owner, handler));
        }

        public void Unsubscribe<T>(object owner)
        {
            if (_handlers.TryGetValue(typeof(T), out var list))
            {
                list.RemoveAll(entry => entry.Owner == owner);
            }
        }

        public void Publish<T>(T evt)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list) || list.Count == 0) return;

            foreach (var entry in list.ToArray())
            {
                ((Action<T>)entry.Handler)(evt);
            }
        }
    }
}
