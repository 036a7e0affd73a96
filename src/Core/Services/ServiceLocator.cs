using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _Project.Code.Core.Services
{
    /// <summary>
    /// Global registry of services keyed by interface type. Registration order is not guaranteed,
    /// so callers either wait for a service or look it up when they need it.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> Services = new();
        private static readonly Dictionary<Type, List<Action<object>>> PendingWaits = new();

        /// <summary>
        /// True once the bootstrap has registered the event bus; other services may still be
        /// registering after this.
        /// </summary>
        public static bool IsInitialized { get; internal set; }

        static ServiceLocator()
        {
            // A fresh scene starts with no services, no pending waits and no bootstrap.
            EngineLoop.ResetWork += Clear;
        }

        /// <summary>
        /// Registers the service as T, replacing any earlier one, and completes every WaitFor on T.
        /// </summary>
        public static void Register<T>(T service) where T : class
        {
            Services[typeof(T)] = service;

            // Removed before completing, since a continuation may register or wait in turn.
            if (PendingWaits.Remove(typeof(T), out var waits))
            {
                foreach (var complete in waits)
                {
                    complete(service);
                }
            }
        }

        public static void Unregister<T>() where T : class
        {
            Services.Remove(typeof(T));
        }

        /// <summary>
        /// Throws when T is not registered; use TryGet for optional services.
        /// </summary>
        public static T Get<T>() where T : class
        {
            if (!TryGet(out T service))
            {
                throw new InvalidOperationException($"[ServiceLocator] Service not registered: {typeof(T).Name}");
            }

            return service;
        }

        public static bool TryGet<T>(out T service) where T : class
        {
            if (Services.TryGetValue(typeof(T), out var registered))
            {
                service = (T)registered;
                return true;
            }

            service = null;
            return false;
        }

        /// <summary>
        /// Completes with the service once T is registered, at once if it already is.
        /// </summary>
        public static UniTask<T> WaitFor<T>() where T : class
        {
            var source = new UniTaskCompletionSource<T>();

            if (TryGet(out T service))
            {
                source.TrySetResult(service);
                return source.Task;
            }

            if (!PendingWaits.TryGetValue(typeof(T), out var waits))
            {
                waits = new List<Action<object>>();
                PendingWaits[typeof(T)] = waits;
            }

            waits.Add(registered => source.TrySetResult((T)registered));
            return source.Task;
        }

        private static void Clear()
        {
            Services.Clear();
            PendingWaits.Clear();
            IsInitialized = false;
        }
    }
}
