/*
 * Holds the content kinds reported by EnemyDefeatedEvent; Enemy is the only one.
 */
namespace _Project.Code.Gameplay.Interactables
{
    public enum ContentType
    {
        Enemy
    }
}
