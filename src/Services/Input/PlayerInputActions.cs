// Stand-in for the class Unity generates from the input-actions asset: the Player and UI maps with their keyboard bindings.
using System;
using UnityEngine.InputSystem;

namespace _Project.Code.Gameplay.Services.Input
{
    /// <summary>
    /// The game's input actions, as Unity would generate them from the input-actions asset:
    /// a Player map for gameplay and a UI map for menus, with keyboard bindings.
    /// </summary>
    public class PlayerInputActions : IDisposable
    {
        public PlayerInputActions()
        {
            Player = new PlayerActions();
            UI = new UIActions();
        }

        public PlayerActions Player { get; }
        public UIActions UI { get; }

        public void Disable()
        {
            Player.Disable();
            UI.Disable();
        }

        public void Dispose()
        {
            Disable();
        }

        public class PlayerActions
        {
            private readonly InputActionMap _map = new InputActionMap("Player");

            public PlayerActions()
            {
                Move = _map.AddAction("Move");
                Move.AddCompositeBinding("2DVector").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
                Move.AddCompositeBinding("2DVector").With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
                AttackAnd = _map.AddAction("AttackAnd", "<Keyboard>/j");
                AttackXOR = _map.AddAction("AttackXOR", "<Keyboard>/k");
                AttackOr = _map.AddAction("AttackOr", "<Keyboard>/l");
                AttackNegate = _map.AddAction("AttackNegate", "<Keyboard>/space");
                Pause = _map.AddAction("Pause", "<Keyboard>/escape");
            }

            public InputAction Move { get; }
            public InputAction AttackAnd { get; }
            public InputAction AttackXOR { get; }
            public InputAction AttackOr { get; }
            public InputAction AttackNegate { get; }
            public InputAction Pause { get; }

            public void Enable() => _map.Enable();
            public void Disable() => _map.Disable();
        }

        public class UIActions
        {
            private readonly InputActionMap _map = new InputActionMap("UI");

            public UIActions()
            {
                Pause = _map.AddAction("Pause", "<Keyboard>/escape");
            }

            public InputAction Pause { get; }

            public void Enable() => _map.Enable();
            public void Disable() => _map.Disable();
        }
    }
}
