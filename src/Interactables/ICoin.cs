namespace _Project.Code.Gameplay.Interactables
{
    /// <summary>
    /// Marks lane content that is collected as a coin.
    /// </summary>
    public interface ICoin
    {
    }
}
