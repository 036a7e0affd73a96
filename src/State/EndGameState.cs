using UnityEngine;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.UI;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for the game over screen.
    /// Shows as a final summary screen with no next section.
    /// </summary>
    public class EndGameState : GameState
    {
        /// <summary>
        /// Final summary state; nothing here advances the run, so leaving it depends on an outside
        /// transition.
        /// </summary>
        public override GameStateType StateType => GameStateType.EndGame;

        /// <summary>
        /// Input stays disabled for as long as this summary is shown.
        /// </summary>
        public override void Enter()
        {
            Debug.Log("[EndGameState] Enter");

            // Disable gameplay input
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Show game over screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.ShowScreen(GameStateType.EndGame);
            }
        }

        /// <summary>
        /// Re-enables input unconditionally, so the next state must disable it again if it needs
        /// to.
        /// </summary>
        public override void Exit()
        {
            Debug.Log("[EndGameState] Exit");

            // Re-enable gameplay input for gameplay states
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Hide game over screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.EndGame);
            }
        }
    }
}
