namespace _Project.Code.Gameplay.Interactables
{
    /// <summary>
    /// Marks lane content that heals the player.
    /// </summary>
    public interface IHealing
    {
    }
}
