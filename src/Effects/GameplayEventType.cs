/*
 * Lists the event kinds that the audio, VFX and gameplay configurators key their responses on.
 * None is the first member, so it is the zero value a response field holds until it is set. The
 * payload structs elsewhere carry the matching names, such as PlayerDamagedEvent for
 * PlayerDamaged.
 */
namespace _Project.Code.Core.Events
{
    /// <summary>
    /// The gameplay events the event configurators map to responses; None is unset.
    /// </summary>
    public enum GameplayEventType
    {
        None,
        CoinCollected,
        HealthPickedUp,
        HitAndRight,
        HitAndWrong,
        HitXorRight,
        HitXorWrong,
        EnemyDefeated,
        PlayerDamaged,
        PlayerHealthChanged,
        PlayerDefeated,
        ComboChanged,
        OrChargeChanged,
        ContentSpawned,
        ContentDestroyed,
        NegateActivated,
        NegateEnded,
        OrBombActivated,
        BossDamaged,
        BossBlocked,
        BossRingDestroyed,
        BossDefeated,
        AttackAnd,
        AttackOr,
        AttackXor,
        AttackNegate,
        /// <summary>
        /// Beat and Downbeat are listed here as well, so conductor ticks can be mapped to responses
        /// like any gameplay event.
        /// </summary>
        Beat,
        Downbeat
    }
}
