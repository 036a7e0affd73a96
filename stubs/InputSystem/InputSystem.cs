// Stand-in for the Input System's keyboard: the host presses and releases keys, which drive the enabled actions.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The host's keyboard. A key is its control name in a binding path ("a" for "&lt;Keyboard&gt;/a",
    /// also "leftArrow", "space", "escape", "j"); the whole path is accepted too.
    /// </summary>
    public static class InputSystem
    {
        internal static readonly List<InputAction> EnabledActions = new List<InputAction>();
        private static readonly HashSet<string> HeldKeys = new HashSet<string>();

        static InputSystem()
        {
            // Dropped without callbacks: the actions belong to the scene being cleared.
            EngineLoop.ResetWork += () =>
            {
                HeldKeys.Clear();
                EnabledActions.Clear();
            };
        }

        /// <summary>Presses a key: every enabled action bound to it is performed (a button with 1, Move with its composite value).</summary>
        public static void PressKey(string key)
        {
            key = ControlName(key);
            if (HeldKeys.Add(key)) Notify(key, true);
        }

        /// <summary>Releases a key: buttons bound to it are canceled; Move is performed with the keys still held, or canceled.</summary>
        public static void ReleaseKey(string key)
        {
            key = ControlName(key);
            if (HeldKeys.Remove(key)) Notify(key, false);
        }

        internal static string ControlName(string path) => path.Substring(path.LastIndexOf('/') + 1);

        private static void Notify(string key, bool pressed)
        {
            // A callback may switch maps (pausing does), so only actions enabled at the press and still enabled react.
            foreach (var action in EnabledActions.ToArray())
            {
                if (action.enabled && action.IsBoundTo(key)) action.OnKey(pressed, HeldKeys);
            }
        }
    }
}
