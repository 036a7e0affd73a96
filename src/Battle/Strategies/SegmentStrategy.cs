using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Tube;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle.Strategies
{
    /// <summary>
    /// Behaviour a segment runs after its content spawns: set up once, run each frame, cleaned
    /// up when the segment returns to its pool.
    /// </summary>
    public abstract class SegmentStrategy : ScriptableObject
    {
        public virtual void Initialize(TubeSegment segment)
        {
        }

        public abstract void Execute(TubeSegment segment, float deltaTime, IConductor conductor);

        public virtual void Cleanup(TubeSegment segment)
        {
        }
    }
}
