/*
 * Steps a run through its ordered sections using StartRun, AdvanceSection and EndRun.
 * InitializeAsync must finish first, because every advance and end calls the game state service it
 * waits for. StartRun resets the index to -1 and advances once, so the first section shown is
 * index 0. Each advance swaps in the section's effect, applies its audio, raises OnSectionChanged
 * and then requests the section's state type. Advancing past the last section calls EndRun, which
 * removes the active effect, clears the run, raises OnRunEnded and transitions to EndGameState.
 */
using System;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.State;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _Project.Code.Gameplay.Sections
{
    /// <summary>
    /// Implementation of run service.
    /// Manages run progression through sections.
    /// </summary>
    public class RunService : MonoBehaviourService<IRunService>, IRunService
    {
        public bool IsInitialized { get; private set; }

        private RunConfig _currentRun;
        /// <summary>
        /// The value -1 means no section is active yet. AdvanceSection increments it before each
        /// use.
        /// </summary>
        private int _sectionIndex = -1;

        private IGameStateService _gameStateService;
        private IEffectsService _effectsService;

        /// <summary>
        /// ID of the currently active section effect (if any).
        /// </summary>
        private string _activeSectionEffectId;

        #region IRunService Properties

        public RunConfig CurrentRun => _currentRun;
        public int CurrentSectionIndex => _sectionIndex;
        /// <summary>
        /// This is null when there is no run or the index is out of range, for example right after
        /// StartRun resets the index to -1.
        /// </summary>
        public GameSection CurrentSection => IsValidIndex ? _currentRun.GetSection(_sectionIndex) : null;
        public bool IsRunning => _currentRun != null && _sectionIndex >= 0;

        /// <summary>
        /// When _currentRun is null, the comparison against a null int? evaluates false, so the
        /// index counts as invalid.
        /// </summary>
        private bool IsValidIndex => _sectionIndex >= 0 && _sectionIndex < _currentRun?.SectionCount;

        #endregion

        #region IRunService Events

        public event Action<GameSection> OnSectionChanged;
        public event Action OnRunEnded;

        #endregion

        #region Service Lifecycle

        /// <summary>
        /// The effects service is taken with TryGet, not WaitFor. If it is registered after this
        /// point it is never picked up, and section effects are skipped.
        /// </summary>
        public override async UniTask InitializeAsync()
        {
            // Wait for dependencies
            _gameStateService = await ServiceLocator.WaitFor<IGameStateService>();

            // Effects service is optional
            ServiceLocator.TryGet(out _effectsService);

            IsInitialized = true;
        }

        #endregion

        #region IRunService Methods

    
        /// <summary>
        /// Begins a run
        /// </summary>
        public void StartRun(RunConfig run)
        {
            if (run == null)
            {
                Debug.LogError("[RunService] Cannot start null run");
                return;
            }

            _currentRun = run;
            // Resetting to -1 makes the next AdvanceSection land on section 0, even if another run
            // was in progress. That run's effect is removed by ApplySectionEffect.
            _sectionIndex = -1;

            Debug.Log($"[RunService] Starting run: {run.name}");

            AdvanceSection();
        }

        /// <summary>
        /// Advances to the next section. Handles state transition, effects, and audio.
        /// </summary>
        public void AdvanceSection()
        {
            if (_currentRun == null)
            {
                Debug.LogWarning("[RunService] No active run to advance");
                return;
            }

            _sectionIndex++;

            // A run with zero sections ends immediately, because index 0 is not below a count of
            // 0.
            if (_sectionIndex >= _currentRun.SectionCount)
            {
                EndRun();
                return;
            }

            var section = CurrentSection;
            Debug.Log($"[RunService] Section {_sectionIndex}: {section.name} ({section.StateType})");

            // Apply section effect
            ApplySectionEffect(section);

            // Apply section audio
            ApplySectionAudio(section);

            // Notify listeners
            OnSectionChanged?.Invoke(section);

            // Trigger state transition
            _gameStateService.TransitionTo(section.StateType);
        }

        /// <summary>
        /// Ends the current run.
        /// </summary>
        public void EndRun()
        {
            Debug.Log("[RunService] Run ended");

            // The effect is removed while the run data still exists, then the fields are cleared.
            // Listeners to OnRunEnded therefore already see IsRunning as false.
            RemoveActiveSectionEffect();

            _currentRun = null;
            _sectionIndex = -1;

            OnRunEnded?.Invoke();
            _gameStateService.TransitionTo<EndGameState>();
        }

        #endregion

        #region Section Configuration

        private void ApplySectionEffect(GameSection section)
        {
            // The previous section's effect is removed even when the new section has none, so
            // effects never carry across sections.
            RemoveActiveSectionEffect();

            if (section.SectionEffect != null && _effectsService != null)
            {
                _activeSectionEffectId = _effectsService.ApplyEffect(section.SectionEffect);
            }
        }

        private void ApplySectionAudio(GameSection section)
        {
            // The audio service is looked up on every call, so a service registered later is still
            // used. When it is absent, the section's audio config is simply not applied.
            if (section.Audio != null && ServiceLocator.TryGet<IAudioService>(out var audioService))
            {
                audioService.ApplyConfig(section.Audio);
            }
        }

        private void RemoveActiveSectionEffect()
        {
            // The stored id is cleared only when a removal actually happens.
            if (!string.IsNullOrEmpty(_activeSectionEffectId) && _effectsService != null)
            {
                _effectsService.RemoveEffect(_activeSectionEffectId);
                _activeSectionEffectId = null;
            }
        }

        #endregion
    }
}
