using UnityEngine;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.UI;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for the main menu. Shows menu options for starting game, settings, etc.
    /// </summary>
    public class MainMenuState : GameState
    {
        public override GameStateType StateType => GameStateType.MainMenu;

        /// <summary>
        /// Menu navigation is not gameplay input, so gameplay input is off for the whole stay.
        /// </summary>
        public override void Enter()
        {
            Debug.Log("[MainMenuState] Enter");

            // Disable gameplay input in menu
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Show main menu screen via UIService
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.ShowScreen(GameStateType.MainMenu);
            }
        }

        /// <summary>
        /// Input is re-enabled when leaving the menu, on the assumption that a gameplay state
        /// follows.
        /// </summary>
        public override void Exit()
        {
            Debug.Log("[MainMenuState] Exit");

            // Re-enable gameplay input for gameplay states
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Hide main menu screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.MainMenu);
            }
        }
    }
}
