/*
 * Runs a cutscene section. Entry blocks gameplay input, takes the run's current section as a
 * CutsceneSection, shows the cutscene screen, and gives it the section's fade and display timings
 * and its images. The screen's completion event makes the run service advance to the next section.
 * Exit turns input back on, detaches the handler, then clears and hides the screen.
 */
using UnityEngine;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.UI;
using _Project.Code.Gameplay.UI.Screens;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for playing cutscenes during a run.
    /// Handles cutscene presentation and transitions.
    /// </summary>
    public class CutsceneState : GameState
    {
        /// <summary>
        /// Held between Enter and Exit so that Exit can detach the handler from, and clear, the
        /// same screen instance; it stays null when Enter returns before getting the screen.
        /// </summary>
        private CutsceneScreen _cutsceneScreen;

        public override GameStateType StateType => GameStateType.Cutscene;

        public override void Enter()
        {
            Debug.Log("[CutsceneState] Enter");

            // Disable gameplay input (no action/confirm during cutscenes)
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Get current section
            if (!ServiceLocator.TryGet<IRunService>(out var runService))
            {
                Debug.LogError("[CutsceneState] RunService not available");
                return;
            }

            // Any other section type logs an error and stops here. As with every early return in
            // Enter, input stays off until Exit and no completion handler is attached, so the run
            // does not advance from this state.
            if (runService.CurrentSection is not CutsceneSection cutsceneSection)
            {
                Debug.LogError("[CutsceneState] Current section is not a CutsceneSection");
                return;
            }

            // Show cutscene screen via UIService
            if (!ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                Debug.LogError("[CutsceneState] UIService not available");
                return;
            }

            uiService.ShowScreen(GameStateType.Cutscene);
            _cutsceneScreen = uiService.GetScreen<CutsceneScreen>(GameStateType.Cutscene);

            if (_cutsceneScreen == null)
            {
                Debug.LogError("[CutsceneState] CutsceneScreen not found");
                return;
            }

            // Subscribe to screen events
            _cutsceneScreen.OnCutsceneComplete += OnCutsceneComplete;

            // Configure and start cutscene presentation
            _cutsceneScreen.Configure(
                cutsceneSection.FadeInDuration,
                cutsceneSection.FadeOutDuration,
                cutsceneSection.DisplayDuration
            );
            // The handler is attached and the timings configured before the images are handed
            // over, so both are in place when presentation begins.
            _cutsceneScreen.SetImages(cutsceneSection.Images);
        }

        public override void Exit()
        {
            Debug.Log("[CutsceneState] Exit");

            // Re-enable gameplay input for gameplay states
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Cleanup
            if (_cutsceneScreen != null)
            {
                // Detaching before Clear means nothing the screen raises while it is cleared
                // reaches this state; resetting the field to null makes a repeated Exit skip this
                // block.
                _cutsceneScreen.OnCutsceneComplete -= OnCutsceneComplete;
                _cutsceneScreen.Clear();
                _cutsceneScreen = null;
            }

            // Hide cutscene screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.Cutscene);
            }
        }

        private void OnCutsceneComplete()
        {
            Debug.Log("[CutsceneState] Cutscene complete, advancing section");

            // Advance to next section in the run
            if (ServiceLocator.TryGet<IRunService>(out var runService))
            {
                // Without a run service the completion is dropped and the cutscene state stays
                // active.
                runService.AdvanceSection();
            }
        }
    }
}
