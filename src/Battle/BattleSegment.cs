/*
 * One serializable pool entry that pairs a pattern with its spawn condition, selection weight,
 * play limit and cooldown in bars. The condition defaults to AlwaysCondition, the inspector limits
 * the weight to 0.1–10, and an entry counts as valid only when a pattern is assigned.
 */
using System;
using _Project.Code.Gameplay.Battle.Conditions;
using _Project.Code.Gameplay.Spawning;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// A pool entry - a segment with conditions, weight, and constraints.
    /// </summary>
    [Serializable]
    public class BattleSegment
    {
        [field: SerializeField] public SegmentConfig Pattern { get; private set; }
        [field: SerializeReference] public ISpawnCondition Condition { get; private set; } = new AlwaysCondition();
        [field: SerializeField, Range(0.1f, 10f)] public float Weight { get; private set; } = 1f;
        [field: SerializeField] public int MaxPlays { get; private set; } = -1;
        [field: SerializeField, Range(0, 32)] public int CooldownBars { get; private set; } = 0;

        public bool IsValid => Pattern != null;
    }
}
