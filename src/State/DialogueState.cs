/*
 * Presents a visual novel section. Entry blocks gameplay input, takes the run's current section as
 * a VisualNovelSection, shows the dialogue screen, and passes it the typing speed, animation
 * duration, background and lines. When the screen reports completion, the run service advances to
 * the next section. Exit restores input and detaches, clears and hides the screen.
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
    /// State for visual novel dialogue sections.
    /// Handles dialogue presentation and transitions.
    /// </summary>
    public class DialogueState : GameState
    {
        /// <summary>
        /// Set only once Enter obtains the screen; Exit uses it to detach the handler and clear the
        /// screen, then resets it to null.
        /// </summary>
        private DialogueScreen _dialogueScreen;

        public override GameStateType StateType => GameStateType.Dialogue;

        public override void Enter()
        {
            Debug.Log("[DialogueState] Enter");

            // Disable gameplay input (no tap/action during dialogue)
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Get current section
            if (!ServiceLocator.TryGet<IRunService>(out var runService))
            {
                Debug.LogError("[DialogueState] RunService not available");
                return;
            }

            // Any other section type ends Enter with an error. Input remains off until Exit and no
            // handler is attached, so completion never advances the run from here.
            if (runService.CurrentSection is not VisualNovelSection vnSection)
            {
                Debug.LogError("[DialogueState] Current section is not a VisualNovelSection");
                return;
            }

            // Show dialogue screen via UIService
            if (!ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                Debug.LogError("[DialogueState] UIService not available");
                return;
            }

            uiService.ShowScreen(GameStateType.Dialogue);
            _dialogueScreen = uiService.GetScreen<DialogueScreen>(GameStateType.Dialogue);

            if (_dialogueScreen == null)
            {
                Debug.LogError("[DialogueState] DialogueScreen not found");
                return;
            }

            // Subscribe to screen events
            _dialogueScreen.OnDialogueComplete += OnDialogueComplete;

            // Configure and start dialogue presentation
            _dialogueScreen.Configure(vnSection.CharactersPerSecond, vnSection.AnimationDuration);
            _dialogueScreen.SetBackground(vnSection.Background);
            // Configuration and background are set before the lines, and the handler is attached
            // before all three, so a completion raised once the lines are set still reaches
            // OnDialogueComplete.
            _dialogueScreen.SetDialogue(vnSection.Lines);
        }

        public override void Exit()
        {
            Debug.Log("[DialogueState] Exit");

            // Re-enable gameplay input for gameplay states
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Cleanup
            if (_dialogueScreen != null)
            {
                // Unsubscribing first keeps the screen's Clear from calling back into this state;
                // the null reset makes a repeated Exit skip this block.
                _dialogueScreen.OnDialogueComplete -= OnDialogueComplete;
                _dialogueScreen.Clear();
                _dialogueScreen = null;
            }

            // Hide dialogue screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.Dialogue);
            }
        }

        private void OnDialogueComplete()
        {
            Debug.Log("[DialogueState] Dialogue complete, advancing section");

            // Advance to next section in the run
            if (ServiceLocator.TryGet<IRunService>(out var runService))
            {
                // Without a run service the completion is ignored, leaving the dialogue state
                // active.
                runService.AdvanceSection();
            }
        }
    }
}
