/*
 * Selects the positive or negative sound an SfxBankResponse plays.
 */
namespace _Project.Code.Gameplay.Audio
{
    public enum SfxType
    {
        Positive,
        Negative
    }
}
