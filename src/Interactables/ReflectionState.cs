/*
 * Gives the two states a piece of content can be in, Normal or Reflected.
 */
namespace _Project.Code.Gameplay.Interactables
{
    public enum ReflectionState
    {
        Normal,
        Reflected
    }
}
