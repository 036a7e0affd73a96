/*
 * Holds the payloads for player damage, health changes, defeat, right and wrong And and Xor hits,
 * and the combo, charge, negate and bomb signals. Damage and health events carry the current and
 * maximum health so listeners need no extra lookup.
 */
using _Project.Code.Gameplay.Health;
using UnityEngine;

namespace _Project.Code.Core.Events
{
    public struct PlayerDamagedEvent
    {
        public Vector3 Position;
        public int Damage;
        public int CurrentHealth;
        public int MaxHealth;
        public DamageSource Source;
    }

    public struct PlayerHealthChangedEvent
    {
        /// <summary>
        /// The previous value is kept alongside the current one so a listener can tell gain from
        /// loss.
        /// </summary>
        public int PreviousHealth;
        public int CurrentHealth;
        public int MaxHealth;
    }

    public struct PlayerDefeatedEvent
    {
        public Vector3 Position;
    }

    public struct HitAndRightEvent
    {
        public Vector3 Position;
        public int Lane;
    }

    public struct HitAndWrongEvent
    {
        public Vector3 Position;
        public int Lane;
    }

    public struct HitXorRightEvent
    {
        public Vector3 Position;
        public int Lane;
    }

    public struct HitXorWrongEvent
    {
        public Vector3 Position;
        public int Lane;
    }

    /// <summary>
    /// These four structs carry no data. UI mappings find them by type name only, for example
    /// "ComboChangedEvent" in GameScene's HUD reactions.
    /// </summary>
    public struct ComboChangedEvent { }

    public struct OrChargeChangedEvent { }

    public struct NegateActivatedEvent { }

    public struct NegateEndedEvent { }

    public struct OrBombActivatedEvent
    {
        public Vector3 Position;
    }
}
