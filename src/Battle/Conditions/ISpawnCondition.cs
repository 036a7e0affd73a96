/*
 * Defines a yes-or-no test that is evaluated against a BattleContext.
 */
namespace _Project.Code.Gameplay.Battle.Conditions
{
    public interface ISpawnCondition
    {
        bool Evaluate(BattleContext context);
    }
}
