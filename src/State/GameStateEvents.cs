/*
 * Event payload that pairs the state being left with the state entered.
 */
namespace _Project.Code.Gameplay.State
{
    public struct GameStateChangedEvent
    {
        public GameStateType PreviousState;
        public GameStateType NewState;
    }
}
