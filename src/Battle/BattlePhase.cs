/*
 * A ScriptableObject battle step that holds a weighted pool of segments, an end condition and an
 * optional boss config, and always reports itself as a phase rather than an intermission.
 * GetSegment returns null instead of throwing when the list is missing or the index is out of
 * range, and SegmentCount treats a null list as empty.
 */
using System.Collections.Generic;
using _Project.Code.Gameplay.Battle.Conditions;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// A phase in the battle - contains spawning logic and optional boss.
    /// </summary>
    [CreateAssetMenu(fileName = "BattlePhase", menuName = "Config/Battle/BattlePhase")]
    public class BattlePhase : BattleStep
    {
        [field: SerializeField] public List<BattleSegment> Segments { get; private set; } = new();
        /// <summary>
        /// SerializeReference lets Unity store whichever concrete condition type is assigned; there
        /// is no default, so this can be null.
        /// </summary>
        [field: SerializeReference] public ISpawnCondition EndCondition { get; private set; }
        [field: SerializeField] public BossConfig Boss { get; private set; }

        public override bool IsIntermission => false;

        public int SegmentCount => Segments?.Count ?? 0;

        public BattleSegment GetSegment(int index)
        {
            if (Segments == null || index < 0 || index >= Segments.Count)
                return null;

            return Segments[index];
        }
    }
}
