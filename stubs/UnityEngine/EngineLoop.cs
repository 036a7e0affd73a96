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

        /// <summary>One frame of deltaTime unscaled seconds (Time.deltaTime is it times Time.timeScale).</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Scene.Frame++;
            Scene.RunStarts();
            Scene.Broadcast("FixedUpdate");
            Scene.RunTriggers();
            Scene.Broadcast("Update");
            Scene.RunCoroutines();
            Scene.RunInvokes();
            FrameWork?.Invoke();
            Scene.RunDestroys();
        }

        /// <summary>
        /// Destroys the scene at once (OnDisable, OnDestroy run), drops pending destroys, coroutines,
        /// invokes and trigger contacts, resets Time (0, timeScale 1), then raises ResetWork.
        /// Prefabs made with GameObject.CreatePrefab stay usable.
        /// </summary>
        public static void Reset()
        {
            Scene.Clear();
            Time.Reset();
            ResetWork?.Invoke();
        }
    }
}
