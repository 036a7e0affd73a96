/*
 * Runs the battle game state: Enter shows the battle screen and hooks battle-service and
 * player-defeated events. On first entry it spawns the battle's tube prefab, activates it through
 * the tube service, and starts the battle. Re-entry while the battle service is still active, such
 * as a return from intermission, only re-subscribes. Exit always unsubscribes, but destroys the
 * tube only once the battle is no longer active. A battle end destroys the tube and advances the
 * run's section, while an intermission or a defeat pushes another state on top.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.Tube;
using _Project.Code.Gameplay.UI;
using UnityEngine;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for active battle gameplay.
    /// Only instantiates the TubeRunner on first entry; re-entry from intermission leaves it alone.
    /// </summary>
    public class BattleState : GameState
    {
        public override GameStateType StateType => GameStateType.Battle;

        /// <summary>
        /// Created from the battle's prefab on first entry only, kept through intermissions, and
        /// released either when the battle ends or on an Exit after the battle has stopped.
        /// </summary>
        private TubeRunner _spawnedTube;
        private IBattleService _battleService;
        private IEventBus _eventBus;
        private bool _battleStartedByUs; // Track if we initiated this battle

        public override void Enter()
        {
            Debug.Log("[BattleState] Enter");

            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.ShowScreen(GameStateType.Battle);
            }

            // Returning here leaves _battleService null, so a later Exit skips the event removal
            // and tube teardown.
            if (!ServiceLocator.TryGet<IRunService>(out var runService)
                || !ServiceLocator.TryGet<IBattleService>(out var battleService)
                || !ServiceLocator.TryGet<ITubeService>(out var tubeService))
            {
                Debug.LogError("[BattleState] Missing required services");
                return;
            }

            _battleService = battleService;
            // These subscriptions are added on every Enter and removed on every Exit, so each
            // handler stays attached once per entry.
            _battleService.OnIntermissionStarted += OnIntermissionStarted;
            _battleService.OnBattleEnded += OnBattleEnded;

            ServiceLocator.TryGet<IEventBus>(out _eventBus);
            _eventBus?.Subscribe<PlayerDefeatedEvent>(this, OnPlayerDefeated);

            // The battle service stays active while an intermission state is pushed, so this skips
            // spawning a second tube and restarting the battle.
            if (_battleService.IsActive)
            {
                Debug.Log("[BattleState] Re-entering from intermission");
                return;
            }

            var section = runService.CurrentSection;

            if (section is not Battle.Battle battle)
            {
                Debug.LogWarning($"[BattleState] CurrentSection is not a Battle: {section?.GetType().Name ?? "null"}");
                return;
            }

            Debug.Log($"[BattleState] Starting battle: {battle.name}");

            // Spawn and activate TubeRunner only on the first entry into this battle
            if (battle.TubePrefab != null)
            {
                _spawnedTube = Object.Instantiate(battle.TubePrefab);
                // Activation goes through the service so it tracks this runner as the single
                // active tube and deactivates any earlier one.
                tubeService.ActivateTube(_spawnedTube);
            }

            _battleStartedByUs = true;
            battleService.StartBattle(battle);
        }

        public override void Exit()
        {
            Debug.Log("[BattleState] Exit");

            if (ServiceLocator.TryGet<IUIService>(out var uiService))
            {
                uiService.HideScreen(GameStateType.Battle);
            }

            // If battle is still active, we're intermissioning — don't clean up
            bool intermissioning = _battleService?.IsActive ?? false;

            _eventBus?.Unsubscribe<PlayerDefeatedEvent>(this);

            if (_battleService != null)
            {
                _battleService.OnIntermissionStarted -= OnIntermissionStarted;
                _battleService.OnBattleEnded -= OnBattleEnded;
                _battleService = null;
            }

            // After OnBattleEnded the tube is already destroyed and _spawnedTube is null, so this
            // block only runs when leaving a stopped battle that still owns a tube.
            if (_spawnedTube != null && !intermissioning)
            {
                if (ServiceLocator.TryGet<ITubeService>(out var tubeService))
                {
                    tubeService.DeactivateTube();
                }
                Object.Destroy(_spawnedTube.gameObject);
                _spawnedTube = null;
            }
        }

        private void OnIntermissionStarted(Intermission intermission)
        {
            Debug.Log("[BattleState] Intermission started, pushing IntermissionState");
            GameStateService.PushState<IntermissionState>();
        }

        private void OnBattleEnded()
        {
            Debug.Log("[BattleState] Battle ended, advancing section");

            // Deactivate tube on actual battle end
            if (ServiceLocator.TryGet<ITubeService>(out var tubeService))
            {
                tubeService.DeactivateTube();
            }

            if (_spawnedTube != null)
            {
                Object.Destroy(_spawnedTube.gameObject);
                _spawnedTube = null;
            }

            if (ServiceLocator.TryGet<IRunService>(out var runService))
            {
                runService.AdvanceSection();
            }
        }

        private void OnPlayerDefeated(PlayerDefeatedEvent e)
        {
            Debug.Log("[BattleState] Player defeated, pushing DeathState");
            GameStateService.PushState<DeathState>();
        }
    }
}
