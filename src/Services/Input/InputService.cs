/*
 * Turns Input System actions into event-bus messages and game-state changes. InitializeAsync
 * creates the action set, subscribes every handler and enables only the Player map, and Dispose
 * removes the same subscriptions. Horizontal movement becomes a MoveHeldEvent only when the held
 * direction changes, and each attack action publishes its own event. Pause toggles between Battle
 * and Pause through IGameStateService. SetGameplayInputEnabled switches between the Player and UI
 * maps.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.State;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;

namespace _Project.Code.Gameplay.Services.Input
{
    public class InputService : MonoBehaviourService<IInputService>, IInputService
    {
        /// <summary>
        /// The x component must go beyond plus or minus this value before a direction counts as
        /// held.
        /// </summary>
        private const float DeadZone = 0.2f;

        private PlayerInputActions _inputActions;
        /// <summary>
        /// Holds the last direction published, where null means nothing is held, so that repeats
        /// can be dropped.
        /// </summary>
        private MovementDirection? _lastDirection;

        public override UniTask InitializeAsync()
        {
            _inputActions = new PlayerInputActions();

            _inputActions.Player.Move.performed += OnMovePerformed;
            _inputActions.Player.Move.canceled += OnMoveCanceled;

            _inputActions.Player.AttackAnd.performed += OnAttackAnd;
            _inputActions.Player.AttackOr.performed += OnAttackOr;
            _inputActions.Player.AttackXOR.performed += OnAttackXOR;
            _inputActions.Player.AttackNegate.performed += OnAttackNegate;

            _inputActions.Player.Pause.performed += OnPausePerformed;
            // Pause is bound on both maps with the same handler, so it still fires after
            // SetGameplayInputEnabled(false) has switched to the UI map.
            _inputActions.UI.Pause.performed += OnPausePerformed;

            _inputActions.Player.Enable();

            return UniTask.CompletedTask;
        }

        private void OnMovePerformed(InputAction.CallbackContext ctx) => PublishDirection(ctx.ReadValue<UnityEngine.Vector2>().x);
        /// <summary>
        /// A cancel reports 0, which maps to no direction and publishes null once if a direction
        /// was held.
        /// </summary>
        private void OnMoveCanceled(InputAction.CallbackContext ctx) => PublishDirection(0f);

        /// <summary>
        /// For example, x = 0.5 gives Clockwise and x = -0.15 gives null. A second 0.5 in a row
        /// publishes nothing, because the direction has not changed.
        /// </summary>
        private void PublishDirection(float xValue)
        {
            MovementDirection? newDir = null;
            if (xValue > DeadZone) newDir = MovementDirection.Clockwise;
            else if (xValue < -DeadZone) newDir = MovementDirection.CounterClockwise;

            if (newDir == _lastDirection) return;

            _lastDirection = newDir;
            ServiceLocator.Get<IEventBus>().Publish(new MoveHeldEvent { Direction = newDir });
        }

        private void OnAttackAnd(InputAction.CallbackContext ctx) => ServiceLocator.Get<IEventBus>().Publish(new AttackAndEvent());
        private void OnAttackOr(InputAction.CallbackContext ctx) => ServiceLocator.Get<IEventBus>().Publish(new AttackOrEvent());
        private void OnAttackXOR(InputAction.CallbackContext ctx) => ServiceLocator.Get<IEventBus>().Publish(new AttackXOREvent());
        private void OnAttackNegate(InputAction.CallbackContext ctx) => ServiceLocator.Get<IEventBus>().Publish(new AttackNegateEvent());

        private void OnPausePerformed(InputAction.CallbackContext ctx)
        {
            if (!ServiceLocator.TryGet<IGameStateService>(out var stateService))
            {
                return;
            }

            // Inside Pause, a press pops back to the state beneath. From Battle it pushes
            // PauseState, and in any other state the press is ignored.
            if (stateService.CurrentStateType == GameStateType.Pause)
            {
                stateService.PopState();
                return;
            }

            if (stateService.CurrentStateType == GameStateType.Battle)
            {
                stateService.PushState<PauseState>();
            }
        }

        /// <summary>
        /// Leaves exactly one of the Player and UI maps enabled. It uses the action set made in
        /// InitializeAsync, so it must be called after that.
        /// </summary>
        public void SetGameplayInputEnabled(bool enabled)
        {
            if (enabled)
            {
                _inputActions.Player.Enable();
                _inputActions.UI.Disable();
            }
            else
            {
                _inputActions.Player.Disable();
                _inputActions.UI.Enable();
            }
        }

        public override void Dispose()
        {
            _inputActions.Player.Move.performed -= OnMovePerformed;
            _inputActions.Player.Move.canceled -= OnMoveCanceled;

            _inputActions.Player.AttackAnd.performed -= OnAttackAnd;
            _inputActions.Player.AttackOr.performed -= OnAttackOr;
            _inputActions.Player.AttackXOR.performed -= OnAttackXOR;
            _inputActions.Player.AttackNegate.performed -= OnAttackNegate;

            _inputActions.Player.Pause.performed -= OnPausePerformed;
            _inputActions.UI.Pause.performed -= OnPausePerformed;

            _inputActions?.Disable();
            _inputActions?.Dispose();
            base.Dispose();
        }
    }
}
