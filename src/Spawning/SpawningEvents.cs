/*
 * Event payloads that carry the world position where content spawned or was destroyed.
 */
using UnityEngine;

namespace _Project.Code.Core.Events
{
    public struct ContentSpawnedEvent
    {
        public Vector3 Position;
    }

    public struct ContentDestroyedEvent
    {
        public Vector3 Position;
    }
}
