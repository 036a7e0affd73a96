using _Project.Code.Core.Services;
using UnityEngine;

namespace _Project.Code.Core.Events
{
    /// <summary>
    /// Base for components that map bus events to reactions: subscribes while enabled.
    /// </summary>
    public abstract class EventConfigurator : MonoBehaviour
    {
        /// <summary>
        /// Null until the first enable, so unsubscribe overrides check it.
        /// </summary>
        protected IEventBus EventBus { get; private set; }

        /// <summary>
        /// Overrides set up what their handlers read before calling this, since handlers can run
        /// as soon as they are subscribed.
        /// </summary>
        protected virtual void OnEnable()
        {
            EventBus = ServiceLocator.Get<IEventBus>();
            SubscribeToEvents();
        }

        protected virtual void OnDisable()
        {
            UnsubscribeFromEvents();
        }

        protected abstract void SubscribeToEvents();

        protected abstract void UnsubscribeFromEvents();
    }
}
