// Shared by the tests: each builds the example's scene afresh; the stand-ins and the service
// locator are static, so tests run one at a time.
using System;
using System.Collections.Generic;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace _Project.Code.Tests
{
    internal static class Scene
    {
        /// <summary>A fresh scene of the start, run until the main menu shows.</summary>
        public static void Start(int seed = 1)
        {
            GameScene.Build(seed);
            Program.Wait(0.5f);
        }

        /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
        public static bool Until(Func<bool> condition, float seconds = 30f)
        {
            for (var frames = (int)(seconds * 60); frames > 0 && !condition(); frames--)
            {
                EngineLoop.Step(Program.FrameTime);
            }

            return condition();
        }

        /// <summary>A key pressed for one frame.</summary>
        public static void Tap(string key)
        {
            InputSystem.PressKey(key);
            EngineLoop.Step(Program.FrameTime);
            InputSystem.ReleaseKey(key);
        }

        /// <summary>Collects every published T from now on.</summary>
        public static List<T> Record<T>()
        {
            var events = new List<T>();
            ServiceLocator.Get<IEventBus>().Subscribe<T>(events, events.Add);
            return events;
        }
    }
}
