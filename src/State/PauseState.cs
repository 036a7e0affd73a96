using UnityEngine;
using DG.Tweening;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Tube;
using _Project.Code.Gameplay.UI;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for pausing during battle/gameplay.
    /// Displays pause menu overlay while keeping battle in memory.
    /// </summary>
    public class PauseState : GameState
    {
        public override GameStateType StateType => GameStateType.Pause;

        /// <summary>
        /// timeScale 0 stops scaled time, and PauseAll covers tweens that run regardless of it; the
        /// tube and music need their own explicit pause.
        /// </summary>
        public override void Enter()
        {
            Debug.Log("[PauseState] Enter");

            // Freeze time and tweens
            Time.timeScale = 0f;
            DOTween.PauseAll();

            // Pause components that need explicit control
            if (ServiceLocator.TryGet<ITubeService>(out var tubeService))
            {
                tubeService.PauseTube();
            }

            // Pause audio playback
            if (ServiceLocator.TryGet<IAudioService>(out var audioService))
            {
                audioService.PauseMusic();
            }

            // Disable gameplay input
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Show pause screen via UIService
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.ShowScreen(GameStateType.Pause);
            }
        }

        /// <summary>
        /// Resume restores timeScale to exactly 1, not to any value that was set before pausing.
        /// </summary>
        public override void Exit()
        {
            Debug.Log("[PauseState] Exit");

            // Resume time
            Time.timeScale = 1f;
            // PlayAll resumes every tween, including ones that were already paused before entering
            // this state.
            DOTween.PlayAll();

            // Resume components
            if (ServiceLocator.TryGet<ITubeService>(out var tubeService))
            {
                tubeService.ResumeTube();
            }

            if (ServiceLocator.TryGet<IAudioService>(out var audioService))
            {
                audioService.ResumeMusic();
            }

            // Re-enable gameplay input
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Hide pause screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.Pause);
            }
        }
    }
}
