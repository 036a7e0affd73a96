// Stand-in for the Input System's InputActionMap: a set of actions enabled and disabled together.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        /// <summary>The name is not kept: nothing reads it.</summary>
        public InputActionMap(string name)
        {
        }

        /// <summary>The name is not kept: nothing reads it.</summary>
        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(binding);
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(a => a.Enable());

        public void Disable() => _actions.ForEach(a => a.Disable());
    }
}
