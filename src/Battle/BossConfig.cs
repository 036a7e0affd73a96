/*
 * Holds a boss's tuning as an asset: its starting state and weighted strategies, a fallback enemy
 * type, health as rings of fixed segments, how the health ring is drawn relative to the tube, and
 * the prefab and sprites. BattleService instantiates BossPrefab when a phase names this config and
 * passes the config with the tube radius to the boss controller.
 */
using System.Collections.Generic;
using _Project.Code.Gameplay.Interactables;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    [CreateAssetMenu(fileName = "BossConfig", menuName = "Config/Battle/BossConfig")]
    public class BossConfig : ScriptableObject
    {
        [Header("State System")]
        [field: SerializeField] public BossState InitialState { get; private set; }

        [field: SerializeField] public List<StrategyWeight> Strategies { get; private set; } = new List<StrategyWeight>();

        [Header("Gameplay (Legacy)")]
        [field: SerializeField, Tooltip("Fallback type if no strategies defined")] public EnemyState BossType { get; private set; } = EnemyState.One;
        [field: SerializeField, Range(1, 3)] public int HealthRings { get; private set; } = 1;

        /// <summary>
        /// Two rings give 2 × 8 = 16 health segments; the inspector range of 1 to 3 rings allows 8
        /// to 24.
        /// </summary>
        public int TotalHealth => HealthRings * SegmentsPerRing;
        public int SegmentsPerRing => 8;

        [Header("Health Display")]
        [field: SerializeField, Range(0.1f, 0.9f), Tooltip("Health ring radius as ratio of tube radius (0.35 = closer to center)")]
        public float HealthDisplayRatio { get; private set; } = 0.35f;

        [field: SerializeField, Range(0f, 1f), Tooltip("Alpha for destroyed segments")]
        public float DestroyedAlpha { get; private set; } = 0.3f;

        [Header("Prefab")]
        [field: SerializeField, Tooltip("Boss prefab (BossController + BossHealthDisplay + Collider)")]
        public GameObject BossPrefab { get; private set; }

        [Header("Visuals")]
        [field: SerializeField, Tooltip("Sprite for the boss")]
        public Sprite BossSprite { get; private set; }

        [field: SerializeField, Tooltip("Sprite for health segment indicators")]
        public Sprite SegmentIndicatorSprite { get; private set; }
    }
}
