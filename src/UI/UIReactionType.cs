/*
 * Kinds of UI reaction: flash, shake, pulse or a text update.
 */
namespace _Project.Code.Gameplay.UI
{
    public enum UIReactionType
    {
        Flash,
        Shake,
        Pulse,
        UpdateText
    }
}
