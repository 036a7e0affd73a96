using System.Linq;
using _Project.Code.Gameplay.Interactables;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// Кольцо здоровья босса (логика).
    /// Кольцо уничтожается когда каждая полоса получила попадание.
    /// 
    /// Визуальное представление находится в BossHealthDisplay.cs.
    /// </summary>
    public class BossHealthRing
    {
        private readonly bool[] _segments;

        public int RingIndex { get; }
        public int SegmentCount => _segments.Length;
        /// <summary>
        /// A ring built with zero segments counts as destroyed from the start.
        /// </summary>
        public bool IsDestroyed => _segments.All(s => !s);

        public BossHealthRing(int ringIndex, int segmentCount = 8)
        {
            RingIndex = ringIndex;
            _segments = new bool[segmentCount];
            for (int i = 0; i < segmentCount; i++)
                _segments[i] = true; // alive
        }

        /// <summary>
        /// Проверить, жив ли сегмент.
        /// </summary>
        public bool IsSegmentAlive(int laneIndex)
        {
            // Indices outside the ring count as dead rather than throwing.
            if (laneIndex < 0 || laneIndex >= _segments.Length) return false;
            return _segments[laneIndex];
        }

        /// <summary>
        /// Уничтожить сегмент. Возвращает true если сегмент был жив и уничтожен.
        /// </summary>
        public bool TryDestroySegment(int laneIndex)
        {
            if (laneIndex < 0 || laneIndex >= _segments.Length) return false;
            if (!_segments[laneIndex]) return false;

            _segments[laneIndex] = false;
            return true;
        }

        /// <summary>
        /// Количество живых сегментов.
        /// </summary>
        public int GetAliveCount()
        {
            int count = 0;
            foreach (var alive in _segments)
                if (alive) count++;
            return count;
        }
    }
}
