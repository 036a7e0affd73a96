using UnityEngine;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.UI;
using _Project.Code.Gameplay.UI.Screens;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for intermission dialogue between waves.
    /// Handles intermission presentation and transitions.
    /// </summary>
    public class IntermissionState : GameState
    {
        /// <summary>
        /// All three fields are reset per visit: _completed in Enter, the references in Exit.
        /// </summary>
        private IntermissionScreen _intermissionScreen;
        private IBattleService _battleService;
        private bool _completed;

        public override GameStateType StateType => GameStateType.Intermission;

        public override void Enter()
        {
            Debug.Log("[IntermissionState] Enter");
            // Reset on each Enter so a later intermission can complete again.
            _completed = false;

            // Disable gameplay input (no tap/action during intermission)
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(false);
            }

            // Get battle service for intermission data
            ServiceLocator.TryGet<IBattleService>(out _battleService);

            // Show intermission screen via UIService
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.ShowScreen(GameStateType.Intermission);
                _intermissionScreen = uiService.GetScreen<IntermissionScreen>(GameStateType.Intermission);

                if (_intermissionScreen != null)
                {
                    // Subscribe to screen events
                    _intermissionScreen.OnDialogueComplete += OnDialogueComplete;

                    // Set dialogue lines from battle service's current intermission step
                    var intermission = _battleService?.CurrentStep as Intermission;
                    // With no lines, SetDialogue is skipped and completion depends on the screen
                    // raising the event without them.
                    if (intermission != null && intermission.Lines.Count > 0)
                    {
                        _intermissionScreen.SetDialogue(intermission.Lines);
                    }
                }
            }
        }

        public override void Exit()
        {
            Debug.Log("[IntermissionState] Exit");

            // Re-enable gameplay input for gameplay states
            if (ServiceLocator.TryGet<IInputService>(out var inputService))
            {
                inputService.SetGameplayInputEnabled(true);
            }

            // Cleanup
            if (_intermissionScreen != null)
            {
                _intermissionScreen.OnDialogueComplete -= OnDialogueComplete;
                _intermissionScreen.Clear();
                _intermissionScreen = null;
            }

            // Hide intermission screen
            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.Intermission);
            }

            // Clear battle service reference
            _battleService = null;
        }

        /// <summary>
        /// Guarded because AdvanceStep and PopState must run once per intermission; a second call
        /// would skip a battle step.
        /// </summary>
        private void OnDialogueComplete()
        {
            if (_completed)
            {
                Debug.LogWarning("[IntermissionState] OnDialogueComplete called multiple times, ignoring");
                return;
            }
            _completed = true;

            Debug.Log("[IntermissionState] Dialogue complete, advancing to next step");

            // Advance battle to next step (transitions back to BattleState or ends battle)
            if (_battleService == null)
            {
                Debug.LogError("[IntermissionState] _battleService is null!");
                return;
            }

            // Must run before IsActive is read, since advancing the last step is what ends the
            // battle.
            _battleService.AdvanceStep();

            Debug.Log($"[IntermissionState] After AdvanceStep, IsActive={_battleService.IsActive}");

            // If battle is still active, pop back to BattleState
            // The StateStack stores the parent state (BattleState) when we pushed to IntermissionState
            if (_battleService.IsActive)
            {
                Debug.Log("[IntermissionState] Battle still active, popping back to BattleState");
                // Returns to the state saved when the intermission was pushed; an empty stack only
                // logs a warning.
                GameStateService.PopState();
            }
            else
            {
                // Battle ended, advance to next section
                Debug.Log("[IntermissionState] Battle ended, advancing run section");
                if (ServiceLocator.TryGet<IRunService>(out var runService))
                {
                    // Only on this path does the run move on; otherwise the battle resumes.
                    runService.AdvanceSection();
                }
                else
                {
                    Debug.LogError("[IntermissionState] Could not get IRunService!");
                }
            }
        }
    }
}
