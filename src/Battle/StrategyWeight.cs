/*
 * Pairs a boss strategy with a curve over health; the default curve is flat at 1 between 0 and 1.
 */
using System;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    [Serializable]
    public class StrategyWeight
    {
        [field: SerializeField] public BossStrategy Strategy { get; private set; }
        [field: SerializeField] public AnimationCurve HealthProbability { get; private set; } = AnimationCurve.Constant(0f, 1f, 1f);
    }
}
