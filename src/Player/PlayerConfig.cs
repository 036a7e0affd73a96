/*
 * Holds designer-editable player tuning as a ScriptableObject asset created from the Config/Player
 * menu. Each setting is an auto-property whose backing field Unity serializes, with a private
 * setter so other code only reads it. Timings are given as NoteValue or BarCount instead of
 * seconds, which ties them to the music. Position, health, hit distance and charge are plain
 * numbers.
 */
using _Project.Code.Gameplay.Conductor;
using UnityEngine;

namespace _Project.Code.Gameplay.Player
{
    /// <summary>
    /// Configuration for the player.
    /// Defines movement timing, position, input, combat, and health settings.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerConfig", menuName = "Config/Player/PlayerConfig")]
    public class PlayerConfig : ScriptableObject
    {
        #region Movement

        [Header("Movement (Rhythmic)")]
        [field: SerializeField]
        [field: Tooltip("Duration to move one lane")]
        public NoteValue LaneMoveTime { get; private set; } = NoteValue.Quarter;

        #endregion

        #region Position

        /// <summary>
        /// The inspector limits this to 0..1. The default 0.2 puts the player a fifth of the way
        /// from the camera toward the visible depth.
        /// </summary>
        [Header("Position")]
        [field: SerializeField, Range(0f, 1f)]
        [field: Tooltip("Where in visible tube range player sits (0 = at camera, 1 = at visible depth)")]
        public float DepthPercentage { get; private set; } = 0.2f;

        #endregion

        #region Input

        [Header("Input (Rhythmic)")]
        [field: SerializeField]
        [field: Tooltip("Input buffer window")]
        public NoteValue InputBuffer { get; private set; } = NoteValue.Eighth;

        #endregion

        #region Health

        [Header("Health")]
        [field: SerializeField] public int StartingHealth { get; private set; } = 4;
        [field: SerializeField] public int MaxHealth { get; private set; } = 8;
        /// <summary>
        /// This is counted in beats, not seconds, and the inspector limits it to 0.5..10.
        /// </summary>
        [field: SerializeField, Range(0.5f, 10f)] public float InvincibilityBeats { get; private set; } = 3f;

        #endregion

        #region Combat

        [Header("Combat")]
        [field: SerializeField] 
        [field: Tooltip("Cooldown before Negate can be used again")]
        public NoteValue NegateCooldown { get; private set; } = NoteValue.Half;
        
        /// <summary>
        /// This is separate from NegateCooldown, so the flip length and the wait before the next
        /// Negate are tuned independently.
        /// </summary>
        [field: SerializeField] 
        [field: Tooltip("Duration of Negate flip animation")]
        public NoteValue NegateDuration { get; private set; } = NoteValue.Quarter;
        
        [field: SerializeField] 
        [field: Tooltip("Cooldown between AND/XOR/OR attacks")]
        public NoteValue AttackCooldown { get; private set; } = NoteValue.Eighth;
        
        /// <summary>
        /// This is a distance in world Z units, not a musical duration like the other combat
        /// timings.
        /// </summary>
        [field: SerializeField] 
        [field: Tooltip("Z distance within which enemies can be hit")]
        public float HitWindowZ { get; private set; } = 2f;
        
        /// <summary>
        /// With the default 0.25, four correct hits bring the OR charge from 0 to the full 1.0.
        /// </summary>
        [field: SerializeField] 
        [field: Tooltip("OR charge gained per correct hit (1.0 = full charge)")]
        public float ChargePerHit { get; private set; } = 0.25f;
        
        /// <summary>
        /// Unlike the note-based timings above, this one is measured in whole bars.
        /// </summary>
        [field: SerializeField] 
        [field: Tooltip("Time for reflected enemy to reach boss (in bars)")]
        public BarCount ReflectTravelTime { get; private set; } = BarCount.Two;

        #endregion
    }
}
