using _Project.Code.Gameplay.Conductor;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// One Hold to Sync cycle. The boss turns to TargetState over TransitionDuration (the
    /// silent colour signal), then holds it for HoldDuration with VulnerableLane open to damage.
    /// </summary>
    [CreateAssetMenu(fileName = "BossStrategy", menuName = "Config/Battle/BossStrategy")]
    public class BossStrategy : ScriptableObject
    {
        [field: SerializeField, Tooltip("State the boss turns to and holds")]
        public BossState TargetState { get; private set; } = BossState.Zero;

        [field: SerializeField, Tooltip("Length of the turn, during which the boss takes no damage")]
        public NoteValue TransitionDuration { get; private set; } = NoteValue.Whole;

        [field: SerializeField, Tooltip("Length of the hold, during which the boss can be damaged")]
        public BarCount HoldDuration { get; private set; } = BarCount.Two;

        [field: SerializeField, Range(-1, 7), Tooltip("Lane open to damage during the hold (-1 = any lane)")]
        public int VulnerableLane { get; private set; } = -1;
    }
}
