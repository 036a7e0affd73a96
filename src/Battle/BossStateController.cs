using System;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Conductor;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// Hold to Sync cycle. Each cycle picks a strategy by weight (its HealthProbability
    /// curve at the boss's remaining health fraction), turns towards its state (no damage, colours
    /// blend), then holds that state with one lane vulnerable until the hold ends. Stops once the
    /// boss is defeated.
    /// </summary>
    public class BossStateController : MonoBehaviour
    {
        private BossConfig _config;
        private BossController _boss;
        private IConductor _conductor;

        private BossStrategy _activeStrategy;
        private BossState _currentState;
        private bool _isTransitioning;
        private bool _isHolding;
        private int _vulnerableLane = -1;
        /// <summary>
        /// Seconds left in the current turn or hold; an overshoot carries into the next one so
        /// the cycle stays on the beat.
        /// </summary>
        private float _timeLeft;

        public event Action OnTransitionStarted;
        public event Action<BossState> OnHoldStarted;
        public event Action<int> OnLaneChanged;

        public BossState CurrentState => _currentState;
        public bool IsTransitioning => _isTransitioning;
        /// <summary>False when the config lists no usable strategy; BossController then falls back to BossType.</summary>
        public bool HasActiveStrategy => _activeStrategy != null;
        public bool CanTakeDamage => _isHolding;
        /// <summary>-1 means any lane.</summary>
        public int VulnerableLane => _vulnerableLane;

        public void Initialize(BossConfig config, BossController boss)
        {
            _config = config;
            _boss = boss;
            _conductor = ServiceLocator.Get<IConductor>();
            _currentState = config.InitialState;
            _vulnerableLane = -1;
            _isHolding = false;
            _timeLeft = 0f;

            BeginTransition();
        }

        private void Update()
        {
            if (_config == null || _boss == null) return;

            // A defeated boss ends the cycle: no more turns, holds or damage windows.
            if (_boss.IsDefeated)
            {
                _isTransitioning = false;
                _isHolding = false;
                return;
            }

            // Without a strategy (none weighted above zero) the choice is retried each frame.
            if (_activeStrategy == null)
            {
                BeginTransition();
                return;
            }

            _timeLeft -= Time.deltaTime;
            if (_timeLeft > 0f) return;

            if (_isTransitioning)
                BeginHold();
            else
                BeginTransition();
        }

        private void BeginTransition()
        {
            _isHolding = false;
            _activeStrategy = ChooseStrategy();
            _isTransitioning = _activeStrategy != null;
            if (_activeStrategy == null) return;

            _timeLeft += _conductor.ToSeconds(_activeStrategy.TransitionDuration);
            Debug.Log($"[BossState] Turning to {_activeStrategy.TargetState}");
            OnTransitionStarted?.Invoke();
        }

        private void BeginHold()
        {
            _isTransitioning = false;
            _isHolding = true;
            _currentState = _activeStrategy.TargetState;
            _timeLeft += _conductor.ToSeconds(_activeStrategy.HoldDuration);
            Debug.Log($"[BossState] Hold {_currentState}, lane {_activeStrategy.VulnerableLane}");
            OnHoldStarted?.Invoke(_currentState);

            _vulnerableLane = _activeStrategy.VulnerableLane;
            OnLaneChanged?.Invoke(_vulnerableLane);
        }

        /// <summary>
        /// Weighted random pick; returns null when no strategy has a weight above zero.
        /// </summary>
        private BossStrategy ChooseStrategy()
        {
            float health = GetHealthFraction();
            float totalWeight = 0f;
            foreach (var entry in _config.Strategies)
            {
                if (entry?.Strategy != null)
                    totalWeight += Mathf.Max(0f, entry.HealthProbability.Evaluate(health));
            }

            if (totalWeight <= 0f) return null;

            float roll = UnityEngine.Random.Range(0f, totalWeight);
            float accumulated = 0f;
            BossStrategy last = null;
            foreach (var entry in _config.Strategies)
            {
                if (entry?.Strategy == null) continue;
                float weight = Mathf.Max(0f, entry.HealthProbability.Evaluate(health));
                if (weight <= 0f) continue;

                last = entry.Strategy;
                accumulated += weight;
                if (roll <= accumulated) return last;
            }

            return last;
        }

        /// <summary>
        /// Alive segments over all rings divided by the config's total health: 1 when untouched.
        /// </summary>
        private float GetHealthFraction()
        {
            if (_config.TotalHealth <= 0) return 0f;

            int alive = 0;
            for (int i = 0; i < _boss.TotalRings; i++)
                alive += _boss.GetRing(i).GetAliveCount();

            return (float)alive / _config.TotalHealth;
        }
    }
}
