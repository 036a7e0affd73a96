using _Project.Code.Core.Events;
using UnityEngine;

namespace _Project.Code.Core.Services
{
    /// <summary>
    /// First object of the scene: registers the event bus and marks the locator ready, so it must
    /// wake before any service or configurator.
    /// </summary>
    public class GameBootstrap : MonoBehaviour
    {
        private void Awake()
        {
            ServiceLocator.Register<IEventBus>(new EventBus());
            ServiceLocator.IsInitialized = true;
        }
    }
}
