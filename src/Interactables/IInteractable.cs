using _Project.Code.Gameplay.Health;

namespace _Project.Code.Gameplay.Interactables
{
    /// <summary>
    /// Lane content that reacts when the player reaches it.
    /// </summary>
    public interface IInteractable
    {
        void OnPlayerContact(PlayerHealth playerHealth);
    }
}
