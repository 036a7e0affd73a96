/*
 * Base asset for one battle step; BattleService reads its checkpoint flag, applies its effect
 * while running, and branches on IsIntermission.
 */
using _Project.Code.Gameplay.Effects;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    public abstract class BattleStep : ScriptableObject
    {
        [field: SerializeField] public bool IsCheckpoint { get; protected set; } = false;
        [field: SerializeField] public GameplayEffectConfig StepEffect { get; private set; }

        public abstract bool IsIntermission { get; }
    }
}
