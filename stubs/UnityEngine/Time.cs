// Stand-in for UnityEngine's Time, Debug and Application: the frame clock, console logging and quitting.
using System;

namespace UnityEngine
{
    /// <summary>Advanced by EngineLoop.Step; scaled values follow timeScale.</summary>
    public static class Time
    {
        private static double _time, _unscaledTime;

        public static float deltaTime { get; private set; }
        public static float time => (float)_time;
        public static float unscaledTime => (float)_unscaledTime;
        public static float timeScale { get; set; } = 1f;

        /// <summary>Whether the clock has reached a moment, allowing for float rounding of the steps (1e-4 s).</summary>
        internal static bool Reached(float at, bool realtime = false) => (realtime ? _unscaledTime : _time) + 1e-4 >= at;

        internal static void Advance(float unscaled)
        {
            deltaTime = unscaled * timeScale;
            _unscaledTime += unscaled;
            _time += deltaTime;
        }

        internal static void Reset()
        {
            _time = _unscaledTime = 0d;
            deltaTime = 0f;
            timeScale = 1f;
        }
    }

    /// <summary>Logs to the console: messages and warnings to stdout, errors to stderr.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>Raised by Quit; the host decides whether to end the program.</summary>
        public static event Action quitting;

        /// <summary>Does not exit the process: logs and raises quitting.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting?.Invoke();
        }
    }
}
