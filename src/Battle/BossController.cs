/*
 * Runs one boss fight: Initialize builds a list of health rings (HealthRings rings of
 * SegmentsPerRing live segments), sets up the state controller, the sprite visual and the health
 * display, and makes the body a kinematic trigger. Initialize must run before TryDamage, which
 * reads the config. TryDamage either gates a hit on the state controller's damage flag, vulnerable
 * lane and current state, or, without an active strategy, on the config's BossType. A passing hit
 * removes one segment of the current ring, and each step is raised both as a C# event and on the
 * event bus. When a ring empties the index moves to the next ring, and after the last ring the
 * boss is defeated. The sprite colour follows the state controller's OnHoldStarted.
 */
using System;
using System.Collections.Generic;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Interactables;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// Главный контроллер босса.
    /// Управляет health rings, состояниями, атаками и взаимодействием с игроком.
    /// 
    /// Механика Hold to Sync:
    /// - Зажатие → переход в выбранное состояние
    /// - Удержание → уязвимая полоска + атаки
    /// - Смена подсветки = беззвучный сигнал
    /// </summary>
    [RequireComponent(typeof(BossHealthDisplay))]
    [RequireComponent(typeof(Rigidbody), typeof(SphereCollider))]
    [RequireComponent(typeof(BossStateController))]
    public class BossController : MonoBehaviour
    {
        /// <summary>
        /// Null until Initialize runs; BossType then falls back to EnemyState.One.
        /// </summary>
        private BossConfig _config;
        private List<BossHealthRing> _rings;
        /// <summary>
        /// Index of the ring that takes hits; it only grows and equals the ring count once the boss
        /// is defeated.
        /// </summary>
        private int _currentRingIndex;
        private bool _isDefeated;
        private float _tubeRadius;

        // Cached services
        private IEventBus _eventBus;

        // State machine
        private BossStateController _stateController;
        /// <summary>
        /// Stays null when the config has no sprite, so state changes then recolour nothing.
        /// </summary>
        private SpriteRenderer _visualRenderer;

        // Events for visual display
        public event Action<int, int> OnSegmentDestroyed; // ringIndex, laneIndex
        /// <summary>
        /// Carries the index of the ring that just emptied, raised before the index moves on.
        /// </summary>
        public event Action<int> OnRingDestroyed; // ringIndex
        /// <summary>
        /// Raised once, when the last ring empties; later TryDamage calls return false straight
        /// away.
        /// </summary>
        public event Action OnDefeated;

        public BossConfig Config => _config;
        public BossStateController StateController => _stateController;

        /// <summary>Internal boss type (two sides)</summary>
        public EnemyState BossType => _config != null ? _config.BossType : EnemyState.One;
        public bool IsDefeated => _isDefeated;
        public int CurrentRingIndex => _currentRingIndex;
        /// <summary>
        /// Reads 0 before Initialize builds the list.
        /// </summary>
        public int TotalRings => _rings?.Count ?? 0;

        /// <summary>
        /// Инициализация босса из конфига.
        /// </summary>
        public void Initialize(BossConfig config, float tubeRadius)
        {
            _config = config;
            _tubeRadius = tubeRadius;
            // Resetting these lets a repeat call start a fresh fight on a newly built ring list.
            _isDefeated = false;
            _currentRingIndex = 0;

            // Cache services
            ServiceLocator.TryGet(out _eventBus);

            // Создаём кольца здоровья
            _rings = new List<BossHealthRing>();
            // With zero rings the list stays empty, GetCurrentRing returns null, and every hit
            // that passes the gates returns false, so the boss is never defeated.
            for (int i = 0; i < config.HealthRings; i++)
            {
                // Every segment starts alive; lane indexes given to TryDamage must lie in
                // 0..SegmentsPerRing-1.
                _rings.Add(new BossHealthRing(i, config.SegmentsPerRing));
            }

            // State machine
            _stateController = GetComponent<BossStateController>();
            if (_stateController != null)
            {
                // Set up before CreateVisual so that UpdateVisualColor can already read the
                // controller's CurrentState.
                _stateController.Initialize(config, this);
                // Only hold starts recolour the sprite; OnDestroy removes this handler.
                _stateController.OnHoldStarted += HandleStateChanged;
            }

            // Create visual at boss position (scaled)
            CreateVisual();

            // Настроить визуализацию здоровья
            var healthDisplay = GetComponent<BossHealthDisplay>();
            if (healthDisplay != null)
            {
                // The display gets the same state controller and subscribes to its events itself.
                healthDisplay.Initialize(config, tubeRadius, _stateController);
            }
            
            // Настроить физику
            GetComponent<Rigidbody>().isKinematic = true;
            
            // Настроить коллайдер (триггер)
            var collider = GetComponent<SphereCollider>();
            collider.isTrigger = true;
            // Trigger radius is 10% wider than the tube, e.g. tubeRadius 2 gives 2.2 in local
            // units.
            collider.radius = tubeRadius * 1.1f;
        }

        private void CreateVisual()
        {
            // With no sprite no child object is made.
            if (_config.BossSprite == null) return;

            // Scale = tubeRadius * cos(22.5°) * HealthDisplayRatio * 1.5
            // Boss must be larger than rings, but proportional to tube
            float scale = _tubeRadius * Mathf.Cos(Mathf.PI / _config.SegmentsPerRing) * _config.HealthDisplayRatio * 1.5f;

            // With tubeRadius 2, 8 segments and HealthDisplayRatio 0.5, scale ≈ 2 × 0.924 × 0.5 ×
            // 1.5 ≈ 1.39; the cosine uses SegmentsPerRing, so the 22.5° above holds when it is 8.
            var visualObj = new GameObject("Visual");
            visualObj.transform.SetParent(transform);
            // Parented at the boss centre so the sprite moves with the boss.
            visualObj.transform.localPosition = Vector3.zero;
            visualObj.transform.localScale = Vector3.one * scale;

            var sr = visualObj.AddComponent<SpriteRenderer>();
            sr.sprite = _config.BossSprite;
            
            // Kept so that HandleStateChanged can recolour this renderer later.
            _visualRenderer = sr;
            UpdateVisualColor(sr);
        }

        /// <summary>
        /// Обновляет цвет визуала в зависимости от состояния босса.
        /// </summary>
        private void UpdateVisualColor(SpriteRenderer sr)
        {
            // Without a colour service the renderer keeps its current colour.
            if (!ServiceLocator.TryGet<IColorService>(out var colorService)) return;

            // Use state controller's visual state color if available
            if (_stateController != null)
            {
                // Neutral is shown with the Danger colour; any other state falls back to One.
                ColorRole role = _stateController.CurrentState switch
                {
                    BossState.Zero => ColorRole.Zero,
                    BossState.One => ColorRole.One,
                    BossState.Neutral => ColorRole.Danger, // Red for neutral
                    _ => ColorRole.One
                };
                sr.color = colorService.GetColor(role);
            }
            else
            {
                // Fallback to boss type
                ColorRole role = _config.BossType == EnemyState.Zero 
                    ? ColorRole.Zero 
                    : ColorRole.One;
                sr.color = colorService.GetColor(role);
            }
        }

        /// <summary>
        /// Пытается нанести урон боссу.
        /// Hold to Sync: урон проходит только если босс может получать урон, полоса уязвима И игрок в правильном состоянии.
        /// </summary>
        public bool TryDamage(EnemyState incomingType, int laneIndex)
        {
            Debug.Log($"[Boss] TryDamage called: type={incomingType}, lane={laneIndex}");

            // Checked first, so hits after defeat publish no blocked event.
            if (_isDefeated)
            {
                Debug.Log("[Boss] Already defeated, ignoring");
                return false;
            }

            // State-based damage check
            if (_stateController != null && _stateController.HasActiveStrategy)
            {
                // Check if boss can take damage
                if (!_stateController.CanTakeDamage)
                {
                    // Every gate rejection publishes a blocked event; ring and segment failures
                    // below do not.
                    PublishBlockedEvent(incomingType);
                    return false;
                }

                // Check if lane is vulnerable
                int vulnerableLane = _stateController.VulnerableLane;
                // A vulnerable lane of -1 accepts any lane; with lane 3 vulnerable, a hit on lane
                // 5 is blocked.
                if (vulnerableLane != -1 && laneIndex != vulnerableLane)
                {
                    PublishBlockedEvent(incomingType);
                    return false;
                }

                // Check if player state matches required state
                // Boss Zero → player must be in Zero state, otherwise One
                EnemyState requiredPlayerState = _stateController.CurrentState == BossState.Zero
                    ? EnemyState.Zero
                    : EnemyState.One;

                // Only BossState.Zero asks for Zero, so in Neutral or One the player must come in
                // as One.
                if (incomingType != requiredPlayerState)
                {
                    PublishBlockedEvent(incomingType);
                    return false;
                }
            }
            else
            {
                // Fallback: legacy type check
                if (incomingType != _config.BossType)
                {
                    // Without an active strategy the incoming type must equal the config's fixed
                    // BossType.
                    Debug.Log($"[Boss] Type mismatch (legacy): incoming={incomingType}, required={_config.BossType}");
                    PublishBlockedEvent(incomingType);
                    return false;
                }
            }

            var currentRing = GetCurrentRing();
            // Null when no rings were built or the index has passed the last ring.
            if (currentRing == null)
            {
                Debug.Log($"[Boss] No current ring! Index={_currentRingIndex}, Total={_rings?.Count ?? 0}");
                return false;
            }

            // Пытаемся уничтожить сегмент
            if (!currentRing.TryDestroySegment(laneIndex))
            {
                // A second hit on an emptied lane, or a lane out of range, fails without a blocked
                // event.
                Debug.Log($"[Boss] Segment already destroyed or invalid lane: {laneIndex}");
                return false;
            }

            // Raised before the bus event; the health display greys this segment in response.
            OnSegmentDestroyed?.Invoke(_currentRingIndex, laneIndex);

            // BossDamagedEvent
            _eventBus?.Publish(new BossDamagedEvent
            {
                Position = transform.position,
                RingIndex = _currentRingIndex,
                LaneIndex = laneIndex,
                RemainingSegments = currentRing.GetAliveCount()
            });

            Debug.Log($"[Boss] Segment destroyed: Ring {_currentRingIndex}, Lane {laneIndex}. Remaining in ring: {currentRing.GetAliveCount()}/{currentRing.SegmentCount}");

            // Если кольцо полностью уничтожено
            if (currentRing.IsDestroyed)
            {
                Debug.Log($"[Boss] Ring {_currentRingIndex} fully destroyed!");
                // The index is still the emptied ring here, so listeners can animate that ring.
                OnRingDestroyed?.Invoke(_currentRingIndex);

                // BossRingDestroyedEvent
                int destroyedRingIndex = _currentRingIndex;
                _currentRingIndex++;
                // With 3 rings, emptying ring 0 moves the index to 1 and leaves 2 remaining.
                int remainingRings = _rings.Count - _currentRingIndex;

                _eventBus?.Publish(new BossRingDestroyedEvent
                {
                    Position = transform.position,
                    RingIndex = destroyedRingIndex,
                    RemainingRings = remainingRings
                });

                Debug.Log($"[Boss] Rings remaining: {remainingRings}. CurrentIndex: {_currentRingIndex}, Total: {_rings.Count}");

                // Reaching the ring count means no ring is left to hit.
                if (_currentRingIndex >= _rings.Count)
                {
                    Debug.Log("[Boss] ALL RINGS DESTROYED - BOSS DEFEATED!");
                    // Set before OnDefeated so handlers already see IsDefeated as true.
                    _isDefeated = true;
                    OnDefeated?.Invoke();

                    // BossDefeatedEvent
                    _eventBus?.Publish(new BossDefeatedEvent
                    {
                        Position = transform.position
                    });
                }
            }

            // Also true for the hit that defeats the boss.
            return true;
        }

        /// <summary>
        /// Получить текущее активное кольцо.
        /// </summary>
        public BossHealthRing GetCurrentRing()
        {
            // The index equals the count after defeat, so this returns null rather than throwing.
            if (_rings == null || _currentRingIndex >= _rings.Count)
                return null;
            return _rings[_currentRingIndex];
        }

        /// <summary>
        /// Получить кольцо по индексу.
        /// </summary>
        public BossHealthRing GetRing(int ringIndex)
        {
            // Any index outside the list, negative included, gives null.
            if (_rings == null || ringIndex < 0 || ringIndex >= _rings.Count)
                return null;
            return _rings[ringIndex];
        }

        /// <summary>
        /// Проверить, жив ли сегмент.
        /// </summary>
        public bool IsSegmentAlive(int ringIndex, int laneIndex)
        {
            var ring = GetRing(ringIndex);
            // An unknown ring or a lane out of range counts as not alive.
            return ring != null && ring.IsSegmentAlive(laneIndex);
        }

        // --- Private Methods ---

        private void PublishBlockedEvent(EnemyState incomingType)
        {
            // Rebuilds the same required type that TryDamage checked, so the event reports what
            // the hit lacked.
            var requiredType = _stateController != null && _stateController.HasActiveStrategy
                ? (_stateController.CurrentState == BossState.Zero ? EnemyState.Zero : EnemyState.One)
                : _config.BossType;

            _eventBus?.Publish(new BossBlockedEvent
            {
                Position = transform.position,
                IncomingType = incomingType,
                RequiredType = requiredType
            });
        }

        /// <summary>
        /// The new state is not used; UpdateVisualColor reads CurrentState from the controller
        /// itself.
        /// </summary>
        private void HandleStateChanged(BossState newState)
        {
            // Обновляем визуал босса при смене состояния
            if (_visualRenderer != null)
                UpdateVisualColor(_visualRenderer);
        }

        private void OnDestroy()
        {
            // Null when Initialize never ran or the component was missing, so nothing is removed
            // then.
            if (_stateController != null)
                _stateController.OnHoldStarted -= HandleStateChanged;
        }
    }
}
