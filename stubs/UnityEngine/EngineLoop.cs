// Stand-in for Unity's player loop: the one frame step that the host (example/, tests) calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Runs one frame: advances Time, then in Unity's order Start, FixedUpdate, triggers, Update,
    /// coroutines, invokes, the frame-driven work of the other stand-ins (FrameWork) and the
    /// deferred destroys. Reset clears the scene and every stand-in's state for a fresh one.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Frame-driven work of the other stand-ins (UniTask waits, tweens, UI schedule); Time is already advanced.</summary>
        public static event Action FrameWork;

        /// <summary>Called by Reset so the other stand-ins drop their state.</summary>
        public static event Action ResetWork;

        public static void Step(float deltaTime)
        {
            // TODO(engine stand-in): advance Time and run the frame.
            FrameWork?.Invoke();
        }

        public static void Reset()
        {
            // TODO(engine stand-in): clear the scene and Time.
            ResetWork?.Invoke();
        }
    }
}
