using UnityEngine;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// Initial state when no game is active.
    /// Typically shows a blank screen or minimal UI.
    /// </summary>
    public class IdleState : GameState
    {
        /// <summary>
        /// Maps to GameStateType.None, so CurrentStateType reads None both here and before the FSM
        /// exists.
        /// </summary>
        public override GameStateType StateType => GameStateType.None;

        public override void Enter()
        {
        }

        public override void Exit()
        {
        }
    }
}
