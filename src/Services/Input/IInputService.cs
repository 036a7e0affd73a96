namespace _Project.Code.Gameplay.Services.Input
{
    /// <summary>
    /// Switches between the gameplay and UI input maps.
    /// </summary>
    public interface IInputService
    {
        void SetGameplayInputEnabled(bool enabled);
    }
}
