/*
 * Names the colour roles, from the two state colours to the enemy colours.
 */
namespace _Project.Code.Gameplay.Colors
{
    public enum ColorRole
    {
        Zero,
        One,
        Danger,
        Safe,
        Neutral,
        Background,
        Accent,
        EnemyOne,
        EnemyTwo
    }
}
