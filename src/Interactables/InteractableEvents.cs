/*
 * Holds the payloads for coin pickups, heals, enemy defeats and reflections, each carrying a world
 * position and a lane. The coin event carries the amount picked up and the new total. The heal
 * event carries the amount healed and the current health.
 */
using _Project.Code.Gameplay;
using _Project.Code.Gameplay.Interactables;
using UnityEngine;

namespace _Project.Code.Core.Events
{
    public struct CoinCollectedEvent
    {
        public Vector3 Position;
        public int Lane;
        public int Amount;
        public int TotalCoins;
    }

    public struct HealthPickedUpEvent
    {
        public Vector3 Position;
        public int Lane;
        public int AmountHealed;
        public int CurrentHealth;
    }

    public struct EnemyDefeatedEvent
    {
        public Vector3 Position;
        public int Lane;
        public ContentType EnemyType;
    }

    public struct EnemyReflectedEvent
    {
        public Vector3 Position;
        public int Lane;
        public EnemyState EnemyState;
    }
}
