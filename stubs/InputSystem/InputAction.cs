// Stand-in for the Input System's InputAction: keyboard bindings, performed/canceled callbacks, Enable/Disable.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// An action bound to keyboard controls ("&lt;Keyboard&gt;/a"). A plain binding makes it a button
    /// (value 1 while pressed); a composite's Left/Right parts give it a Vector2 along x.
    /// InputSystem.PressKey/ReleaseKey drive it while it is enabled.
    /// </summary>
    public class InputAction
    {
        private readonly List<(string Key, float Direction)> _bindings = new List<(string, float)>();
        private bool _isComposite;
        private bool _inProgress;

        internal InputAction(string binding)
        {
            if (binding != null) AddBinding(binding);
        }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction AddBinding(string path)
        {
            _bindings.Add((InputSystem.ControlName(path), 0f));
            return this;
        }

        /// <summary>Starts a composite binding; only the Left and Right parts of a 2DVector are stood in.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            _isComposite = true;
            return new CompositeSyntax(this);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.EnabledActions.Add(this);
        }

        /// <summary>Disables the action; one in progress (pressed, not yet released) is canceled first.</summary>
        public void Disable()
        {
            if (!enabled) return;
            if (_inProgress) Cancel();
            enabled = false;
            InputSystem.EnabledActions.Remove(this);
        }

        internal bool IsBoundTo(string key) => _bindings.Exists(b => b.Key == key);

        /// <summary>A key bound to this action went down or up; the held keys are already updated.</summary>
        internal void OnKey(bool pressed, ICollection<string> heldKeys)
        {
            if (!_isComposite)
            {
                if (pressed) Perform(1f);
                else if (_inProgress) Cancel();
                return;
            }

            float left = 0f, right = 0f;
            foreach (var (key, direction) in _bindings)
            {
                if (!heldKeys.Contains(key)) continue;
                if (direction < 0f) left = 1f;
                else right = 1f;
            }

            float x = right - left;
            if (x != 0f) Perform(new Vector2(x, 0f));
            else if (_inProgress) Cancel();
        }

        private void Perform(object value)
        {
            _inProgress = true;
            performed?.Invoke(new CallbackContext(value));
        }

        private void Cancel()
        {
            _inProgress = false;
            canceled?.Invoke(new CallbackContext(null));
        }

        /// <summary>What a callback receives: the action's value (zero when canceled).</summary>
        public readonly struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value)
            {
                _value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue value ? value : default;
        }

        /// <summary>Adds the parts of a composite binding.</summary>
        public readonly struct CompositeSyntax
        {
            private readonly InputAction _action;

            internal CompositeSyntax(InputAction action)
            {
                _action = action;
            }

            /// <summary>Binds a part: "Left" gives x = -1, "Right" x = +1.</summary>
            public CompositeSyntax With(string part, string path)
            {
                _action._bindings.Add((InputSystem.ControlName(path), part == "Left" ? -1f : 1f));
                return this;
            }
        }
    }
}
