using _Project.Code.Gameplay.Spawning;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// One bar of a pattern to spawn, turned LaneOffset lanes around the tube.
    /// </summary>
    public struct PatternBarInfo
    {
        public SegmentConfig Pattern;
        public int Bar;
        public int LaneOffset;

        public PatternBarInfo(SegmentConfig pattern, int bar, int laneOffset)
        {
            Pattern = pattern;
            Bar = bar;
            LaneOffset = laneOffset;
        }
    }
}
