/*
 * Lists the game's states, from None and MainMenu through Battle to EndGame.
 */
namespace _Project.Code.Gameplay.State
{
    public enum GameStateType
    {
        None,
        MainMenu,
        Battle,
        Intermission,
        Dialogue,
        Cutscene,
        Pause,
        Death,
        Results,
        EndGame
    }
}
