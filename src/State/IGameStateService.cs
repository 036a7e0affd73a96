namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// Switches, pushes and pops the game states.
    /// </summary>
    public interface IGameStateService
    {
        GameStateType CurrentStateType { get; }

        void TransitionTo<T>() where T : GameState;
        void TransitionTo(GameStateType stateType);
        void PushState<T>() where T : GameState;
        void PopState();
    }
}
