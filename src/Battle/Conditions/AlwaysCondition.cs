/*
 * Implements a spawn condition that returns true for any context.
 */
using System;

namespace _Project.Code.Gameplay.Battle.Conditions
{
    [Serializable]
    public class AlwaysCondition : ISpawnCondition
    {
        public bool Evaluate(BattleContext context) => true;
    }
}
