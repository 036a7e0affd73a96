/*
 * Holds the payloads for the boss fight events. Damage reports the ring, the lane and the segments
 * still left. A block reports the enemy state that came in and the state that was needed. Ring
 * loss reports how many rings remain, and defeat reports only a position.
 */
using _Project.Code.Gameplay;
using UnityEngine;

namespace _Project.Code.Core.Events
{
    public struct BossDamagedEvent
    {
        public Vector3 Position;
        public int RingIndex;
        public int LaneIndex;
        /// <summary>
        /// This is the count left after the hit, not the number of segments the hit removed.
        /// </summary>
        public int RemainingSegments;
    }

    public struct BossBlockedEvent
    {
        public Vector3 Position;
        public EnemyState IncomingType;
        public EnemyState RequiredType;
    }

    public struct BossRingDestroyedEvent
    {
        public Vector3 Position;
        public int RingIndex;
        public int RemainingRings;
    }

    public struct BossDefeatedEvent
    {
        public Vector3 Position;
    }
}
