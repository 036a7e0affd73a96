/*
 * Gives where a dialogue speaker stands; each DialogueLine picks one.
 */
namespace _Project.Code.Gameplay.Sections
{
    public enum SpeakerPosition
    {
        Left,
        Center,
        Right
    }
}
