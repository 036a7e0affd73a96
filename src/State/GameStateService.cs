/*
 * Owns the game's finite state machine. Once the event bus is available, it builds one instance of
 * each state, initialises each with this service, and registers them with idle as the starting
 * state. Transitions requested by class or by GameStateType go through the machine, and each
 * change of state type is published as a GameStateChangedEvent. A stack of state types lets a
 * state be pushed over the current one and popped back later. Unity's Update and FixedUpdate calls
 * are forwarded to the machine.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Core.StateMachine;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// Central state coordinator for the game.
    /// Manages state transitions and provides access to current state.
    ///
    /// Architecture:
    /// - FSM for state transitions
    /// - Run section system drives progression
    /// </summary>
    public class GameStateService : MonoBehaviourService<IGameStateService>, IGameStateService
    {
        [Header("Debug")]
        [SerializeField] private bool _enableDebugKeys = true;

        /// <summary>
        /// Null until InitializeAsync finishes; Update, FixedUpdate, both TransitionTo overloads
        /// and GetState check for that and do nothing or return null.
        /// </summary>
        private FiniteStateMachine<GameState> _fsm;
        private Dictionary<GameStateType, Type> _stateTypeMap = new();
        /// <summary>
        /// Return points for PopState, most recent on top; entries are state types rather than
        /// instances, so popping transitions by type.
        /// </summary>
        private Stack<GameStateType> _stateStack = new();
        private IEventBus _eventBus;

        // ========================================
        // IGameStateService Properties
        // ========================================

        public GameStateType CurrentStateType => _fsm?.CurrentState?.StateType ?? GameStateType.None;

        // ========================================
        // Service Lifecycle
        // ========================================

        public override async UniTask InitializeAsync()
        {
            // The machine is built only after the event bus resolves, so state changes requested
            // before then are ignored and none is published.
            _eventBus = await ServiceLocator.WaitFor<IEventBus>();
            InitializeStateMachine();
        }

        private void InitializeStateMachine()
        {
            // Create states
            var idleState = new IdleState();
            var mainMenuState = new MainMenuState();
            var battleState = new BattleState();
            var intermissionState = new IntermissionState();
            var dialogueState = new DialogueState();
            var cutsceneState = new CutsceneState();
            var pauseState = new PauseState();
            var deathState = new DeathState();
            var resultsState = new ResultsState();
            var endGameState = new EndGameState();

            // Initialize states with self
            idleState.Initialize(this);
            mainMenuState.Initialize(this);
            battleState.Initialize(this);
            intermissionState.Initialize(this);
            dialogueState.Initialize(this);
            cutsceneState.Initialize(this);
            pauseState.Initialize(this);
            deathState.Initialize(this);
            resultsState.Initialize(this);
            endGameState.Initialize(this);

            // Create FSM with initial state
            _fsm = new FiniteStateMachine<GameState>(idleState);

            // Register state transitions
            _fsm.AddState(mainMenuState);
            _fsm.AddState(battleState);
            _fsm.AddState(intermissionState);
            _fsm.AddState(dialogueState);
            _fsm.AddState(cutsceneState);
            _fsm.AddState(pauseState);
            _fsm.AddState(deathState);
            _fsm.AddState(resultsState);
            _fsm.AddState(endGameState);

            // Register type mappings
            _stateTypeMap[GameStateType.None] = typeof(IdleState);
            _stateTypeMap[GameStateType.MainMenu] = typeof(MainMenuState);
            _stateTypeMap[GameStateType.Battle] = typeof(BattleState);
            _stateTypeMap[GameStateType.Intermission] = typeof(IntermissionState);
            _stateTypeMap[GameStateType.Dialogue] = typeof(DialogueState);
            _stateTypeMap[GameStateType.Cutscene] = typeof(CutsceneState);
            _stateTypeMap[GameStateType.Pause] = typeof(PauseState);
            _stateTypeMap[GameStateType.Death] = typeof(DeathState);
            _stateTypeMap[GameStateType.Results] = typeof(ResultsState);
            _stateTypeMap[GameStateType.EndGame] = typeof(EndGameState);
        }

        // ========================================
        // Update Cycle
        // ========================================

        private void Update()
        {
            // Called every frame by Unity; the null check covers frames before the asynchronous
            // initialisation has built the machine.
            _fsm?.Update();
        }

        private void FixedUpdate()
        {
            _fsm?.FixedUpdate();
        }

        // ========================================
        // State Transitions
        // ========================================

        public void TransitionTo<T>() where T : GameState
        {
            if (_fsm == null) return;

            // The type is read before and after the transition so the change can be reported. For
            // example, Battle to Pause publishes PreviousState Battle and NewState Pause, while a
            // transition to the current type publishes nothing.
            var previousType = CurrentStateType;
            _fsm.TransitionTo<T>();

            PublishStateChange(previousType, CurrentStateType);
        }

        public void TransitionTo(GameStateType stateType)
        {
            if (_fsm == null) return;

            // Maps each enum value to its state class and reuses the generic overload; a value
            // without a case falls through and nothing happens.
            switch (stateType)
            {
                case GameStateType.None:
                    TransitionTo<IdleState>();
                    break;
                case GameStateType.MainMenu:
                    TransitionTo<MainMenuState>();
                    break;
                case GameStateType.Battle:
                    TransitionTo<BattleState>();
                    break;
                case GameStateType.Intermission:
                    TransitionTo<IntermissionState>();
                    break;
                case GameStateType.Dialogue:
                    TransitionTo<DialogueState>();
                    break;
                case GameStateType.Cutscene:
                    TransitionTo<CutsceneState>();
                    break;
                case GameStateType.Pause:
                    TransitionTo<PauseState>();
                    break;
                case GameStateType.Death:
                    TransitionTo<DeathState>();
                    break;
                case GameStateType.Results:
                    TransitionTo<ResultsState>();
                    break;
                case GameStateType.EndGame:
                    TransitionTo<EndGameState>();
                    break;
            }
        }

        public void PushState<T>() where T : GameState
        {
            // The current type is recorded before leaving it. For example, pushing
            // IntermissionState from Battle stores Battle, so PopState later returns there. From
            // the idle state the recorded value is None, which PopState maps back to IdleState.
            _stateStack.Push(CurrentStateType);
            TransitionTo<T>();
        }

        public void PopState()
        {
            if (_stateStack.Count == 0)
            {
                // An empty stack only logs a warning and leaves the current state unchanged.
                Debug.LogWarning("[GameStateService] PopState called with empty stack");
                return;
            }

            var previousType = _stateStack.Pop();
            // Going through the enum overload makes the return an ordinary transition, which
            // publishes a state change event like any other.
            TransitionTo(previousType);
        }

        public void ClearStateStack()
        {
            // Dropping the return points means a later PopState only warns until something is
            // pushed again.
            _stateStack.Clear();
        }

        // ========================================
        // State Access
        // ========================================

        public T GetState<T>() where T : GameState
        {
            return _fsm?.GetState<T>();
        }

        private void PublishStateChange(GameStateType previous, GameStateType current)
        {
            // Comparison is by state type, so a transition that lands on the same type reports
            // nothing; a missing event bus skips publishing without any message.
            if (previous == current) return;

            Debug.Log($"[GameState] {previous} -> {current}");
            _eventBus?.Publish(new GameStateChangedEvent
            {
                PreviousState = previous,
                NewState = current
            });
        }
    }
}
