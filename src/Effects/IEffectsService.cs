namespace _Project.Code.Gameplay.Effects
{
    /// <summary>
    /// Applies and removes gameplay effects by id.
    /// </summary>
    public interface IEffectsService
    {
        string ApplyEffect(GameplayEffectConfig config, float? durationOverride = null);
        void RemoveEffect(string effectId);
    }
}
