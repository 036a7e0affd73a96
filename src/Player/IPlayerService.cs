namespace _Project.Code.Gameplay.Player
{
    /// <summary>
    /// Holds the player spawned on the active tube.
    /// </summary>
    public interface IPlayerService
    {
        PlayerController Player { get; }
        bool HasPlayer { get; }
    }
}
