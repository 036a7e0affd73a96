using UnityEngine;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Tube;
using _Project.Code.Gameplay.UI;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for when the player dies.
    /// Shows death animation, then displays death screen with retry options.
    /// </summary>
    public class DeathState : GameState
    {
        /// <summary>
        /// In seconds; converted to 1500 milliseconds for UniTask.Delay.
        /// </summary>
        private const float DeathAnimationDelay = 1.5f;

        public override GameStateType StateType => GameStateType.Death;

        /// <summary>
        /// The death screen appears only after the delay, so input is disabled and the tube paused
        /// immediately while the animation plays.
        /// </summary>
        public override void Enter()
        {
            Debug.Log("[DeathState] Enter");

            // Disable gameplay input
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Pause tube spawner
            if (ServiceLocator.TryGet<ITubeService>(out var tubeService))
            {
                tubeService.PauseTube();
            }

            // Show death screen after animation delay
            ShowDeathScreenAfterDelay().Forget();
        }

        /// <summary>
        /// The delay is not cancelled on Exit, so if the state is left within 1.5 seconds the death
        /// screen is still shown afterwards.
        /// </summary>
        private async Cysharp.Threading.Tasks.UniTaskVoid ShowDeathScreenAfterDelay()
        {
            // Wait for death animation to play
            await Cysharp.Threading.Tasks.UniTask.Delay((int)(DeathAnimationDelay * 1000));

            // Show death screen via UIService
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.ShowScreen(GameStateType.Death);
            }
        }

        /// <summary>
        /// The tube paused in Enter is not resumed here; the next state decides whether it runs
        /// again.
        /// </summary>
        public override void Exit()
        {
            Debug.Log("[DeathState] Exit");

            // Re-enable gameplay input for gameplay states
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Hide death screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.Death);
            }
        }
    }
}
