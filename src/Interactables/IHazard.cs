namespace _Project.Code.Gameplay.Interactables
{
    /// <summary>
    /// Marks lane content that harms the player.
    /// </summary>
    public interface IHazard
    {
    }
}
