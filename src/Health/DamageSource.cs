/*
 * Tells what hurt the player; it is carried in PlayerDamagedEvent.Source.
 */
namespace _Project.Code.Gameplay.Health
{
    public enum DamageSource
    {
        Enemy,
        Obstacle,
        WrongHit
    }
}
