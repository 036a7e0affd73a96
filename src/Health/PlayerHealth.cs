/*
 * Tracks the player's health in whole points and grants a damage-immune window measured in
 * conductor beats, so the window follows the music's tempo. Awake loads starting health from the
 * config. Start then resolves the conductor, the optional event bus and the animator. TakeDamage,
 * Heal and ResetHealth each change the count by their own rule and publish a health-changed event,
 * which other systems can react to. A hit that brings health to zero also triggers the death
 * animation and a defeat event. After that, IsDead blocks further damage and healing until
 * ResetHealth runs.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Player;
using UnityEngine;
using DG.Tweening;

namespace _Project.Code.Gameplay.Health
{
    public class PlayerHealth : MonoBehaviour
    {
        [SerializeField] private PlayerConfig _config;

        private IConductor _conductor;
        private IEventBus _eventBus;
        private PlayerAnimator _playerAnimator;

        private int _currentHealth;
        private float _invincibilityEndBeat;

        public int CurrentHealth => _currentHealth;
        public int MaxHealth => _config.MaxHealth;
        /// <summary>
        /// The result stays false until Start has fetched the conductor. For example, a hit at
        /// TotalBeats 10 with InvincibilityBeats 2 keeps the player invulnerable until beat 12.
        /// </summary>
        public bool IsInvulnerable => _conductor != null && _conductor.TotalBeats < _invincibilityEndBeat;
        public bool IsDead => _currentHealth <= 0;

        private void Awake()
        {
            // Runs in Awake so health is set before any Start, including other components' Start.
            // The starting value comes from its own config field and may differ from MaxHealth.
            _currentHealth = _config.StartingHealth;
        }

        private void Start()
        {
            // TakeDamage reads TotalBeats from this conductor. The event bus, in contrast, may be
            // absent, because every publish goes through ?.
            _conductor = ServiceLocator.Get<IConductor>();
            ServiceLocator.TryGet(out _eventBus);
            _playerAnimator = GetComponent<PlayerAnimator>();
        }

        /// <summary>
        /// Deals damage to the player if not invulnerable.
        /// </summary>
        public void TakeDamage(int amount, DamageSource source = DamageSource.Enemy)
        {
            // The amount is only checked for being positive. Its size plays no further part.
            if (IsDead || IsInvulnerable || amount <= 0) return;

            int previousHealth = _currentHealth;
            // Because of this, an enemy dealing 30 and an obstacle dealing 8 each cost one point.
            int actualDamage = 1; // Every hit costs exactly one point of health
            _currentHealth -= actualDamage;
            // The window restarts from the current beat on every accepted hit. Hits that arrive
            // before it ends are rejected by the IsInvulnerable check above.
            _invincibilityEndBeat = _conductor.TotalBeats + _config.InvincibilityBeats;

            // Events go out in a fixed order: damaged, then health-changed, then defeated if
            // health has reached zero.
            _eventBus?.Publish(new PlayerDamagedEvent
            {
                Position = transform.position,
                Damage = actualDamage,
                CurrentHealth = _currentHealth,
                MaxHealth = MaxHealth,
                Source = source
            });

            _eventBus?.Publish(new PlayerHealthChangedEvent
            {
                PreviousHealth = previousHealth,
                CurrentHealth = _currentHealth,
                MaxHealth = MaxHealth
            });

            if (_currentHealth <= 0)
            {
                _playerAnimator?.TriggerDeath();
                _eventBus?.Publish(new PlayerDefeatedEvent { Position = transform.position });
            }
        }

        /// <summary>
        /// Restores health, up to the maximum capacity.
        /// </summary>
        public void Heal(int amount)
        {
            if (IsDead || amount <= 0) return;
            // Healing at full health returns without publishing, so listeners see no
            // health-changed event.
            if (_currentHealth >= MaxHealth)
            {
                return;
            }

            int previousHealth = _currentHealth;
            // Each accepted heal restores exactly one point, whatever the amount. The check above
            // keeps health from passing MaxHealth.
            _currentHealth++;

            _eventBus?.Publish(new PlayerHealthChangedEvent
            {
                PreviousHealth = previousHealth,
                CurrentHealth = _currentHealth,
                MaxHealth = MaxHealth
            });
        }

        /// <summary>
        /// Sets health to starting level (useful for restarting runs).
        /// </summary>
        public void ResetHealth()
        {
            // Unlike Heal, this skips the IsDead check, so it also brings a defeated player back
            // to starting health.
            int previousHealth = _currentHealth;
            _currentHealth = _config.StartingHealth;
            // Zero means any positive TotalBeats is past the window, which clears leftover
            // invincibility from the previous run.
            _invincibilityEndBeat = 0f;

            // Published even when health was already at the starting value.
            _eventBus?.Publish(new PlayerHealthChangedEvent
            {
                PreviousHealth = previousHealth,
                CurrentHealth = _currentHealth,
                MaxHealth = MaxHealth
            });
        }
    }
}
