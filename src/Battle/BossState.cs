/*
 * Lists the states a boss can be in; GameScene's boss starts in Neutral.
 */
namespace _Project.Code.Gameplay.Battle
{
    public enum BossState
    {
        Neutral,
        Zero,
        One
    }
}
