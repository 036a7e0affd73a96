namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// Snapshot of world-state the conductor reads to make spawn decisions.
    /// Updated by gameplay systems, consumed by conditions.
    /// </summary>
    public class BattleContext
    {
        public int CurrentBar { get; set; }
        public int CurrentBeat { get; set; }
        /// <summary>
        /// A fraction from 0 to 1, starting at full health.
        /// </summary>
        public float PlayerHealthPercent { get; set; } = 1f;
        public int Combo { get; set; }
        /// <summary>
        /// The pattern spawned most recently, kept so conditions can compare against it.
        /// </summary>
        public Spawning.SegmentConfig LastPattern { get; set; }
        public int PatternsSpawnedInPhase { get; set; }
        public bool BossDefeated { get; set; }
    }
}
