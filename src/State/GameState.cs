using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Core.StateMachine;
using _Project.Code.Gameplay.Conductor;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// Base class for all game states.
    /// </summary>
    public abstract class GameState : BaseState
    {
        // ========================================
        // Properties
        // ========================================

        /// <summary>
        /// The game state type this state represents.
        /// </summary>
        public abstract GameStateType StateType { get; }

        /// <summary>
        /// Reference to the state owner for access to services.
        /// </summary>
        protected IGameStateService GameStateService { get; private set; }

        /// <summary>
        /// Reference to conductor for timing (cached for convenience).
        /// </summary>
        protected IConductor Conductor { get; private set; }

        /// <summary>
        /// Reference to event bus for publishing events.
        /// </summary>
        protected IEventBus EventBus { get; private set; }

        // ========================================
        // Initialization
        // ========================================

        /// <summary>
        /// Initialize the state with its owner.
        /// Called by GameStateService during setup.
        /// </summary>
        public void Initialize(IGameStateService gameStateService)
        {
            // Conductor and EventBus are looked up once, here; if either is not yet registered it
            // stays null for the life of the state.
            GameStateService = gameStateService;

            // Cache commonly used services
            if (ServiceLocator.TryGet<IConductor>(out var conductor))
                Conductor = conductor;
            if (ServiceLocator.TryGet<IEventBus>(out var eventBus))
                EventBus = eventBus;
        }
    }
}
