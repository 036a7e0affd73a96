using System.Collections.Generic;
using System.Linq;
using _Project.Code.Core.Services;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Colors;
using DG.Tweening;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// Визуализация здоровья босса как отдельных колец внутри босс-трубы.
    /// 
    /// Каждое кольцо — это ожерелье из 8 сегментов вокруг трубы
    /// (те же 8 позиций, что и полосы трубы).
    /// 
    /// Визуальные состояния сегментов:
    /// - Текущее кольцо, уязвимая полоса: ярче (x1.2)
    /// - Текущее кольцо, остальные полосы: приглушены (x0.5)
    /// - Внутренние кольца: приглушены (x0.4)
    /// - Destroyed: нейтральный цвет с прозрачностью из конфига
    /// 
    /// Анимации:
    /// - Разрушение кольца: FadeOut + ScaleDown + другие кольца сдвигаются
    /// - Подсветка: уязвимая полоска ярче, остальные приглушены
    /// 
    /// Hold to Sync: визуальные состояния отражают состояние босса:
    /// - Текущее состояние (Neutral/Zero/One) — общая подсветка
    /// - Во время перехода цвет смешивается с нейтральным = сигнал для игрока
    /// - Уязвимая полоска — ярче остальных
    /// </summary>
    public class BossHealthDisplay : MonoBehaviour
    {
        // Brightness, layout and animation constants
        private const int SegmentCount = 8;
        /// <summary>
        /// Multiplying a Color scales alpha as well, so dimmed segments also become more
        /// transparent. At 0.5, an alpha of 1 drops to 0.5.
        /// </summary>
        private const float VulnerableBrightness = 1.2f;
        private const float DimmedBrightness = 0.5f;
        /// <summary>
        /// Each ring sits this far further along the local Z axis than the one before; ring 3 sits
        /// at 0.3.
        /// </summary>
        private const float RingSpacing = 0.1f; // Along tube axis (Z in local space)
        /// <summary>
        /// Each outer ring's radius grows by this amount; the shift animation uses the same value
        /// in its scale ratio.
        /// </summary>
        private const float RingRadiusStep = 0.15f; // Radius offset per ring
        private const float RingDestroyDuration = 0.4f;
        private const float RingShiftDuration = 0.3f;

        private BossConfig _config;
        private float _tubeRadius;
        private List<RingVisual> _ringVisuals;
        private BossController _bossController;
        private BossStateController _stateController;
        private IColorService _colorService;
        private bool _isInitialized;

        /// <summary>
        /// Визуальное представление одного кольца.
        /// </summary>
        private class RingVisual
        {
            public GameObject Container; // Parent for all 8 segments of this ring
            public SpriteRenderer[] Segments; // 8 segments in a ring
            public int RingIndex;
            public bool IsDestroyed;
        }

        /// <summary>
        /// BossController may sit on this object or a parent; without either, segment and ring
        /// events never reach the display.
        /// </summary>
        private void Awake()
        {
            _bossController = GetComponent<BossController>();
            if (_bossController == null)
                _bossController = GetComponentInParent<BossController>();
        }

        /// <summary>
        /// Initialize health display with ring-based visuals.
        /// </summary>
        public void Initialize(BossConfig config, float tubeRadius, BossStateController stateController)
        {
            _config = config;
            _tubeRadius = tubeRadius;
            _stateController = stateController;

            // Cache services
            ServiceLocator.TryGet(out _colorService);

            GenerateAllRings();
            _isInitialized = true;

            // Subscribe to state events for visual updates
            if (_stateController != null)
            {
                _stateController.OnHoldStarted += HandleHoldStarted;
                _stateController.OnTransitionStarted += HandleTransitionStarted;
                _stateController.OnLaneChanged += HandleLaneChanged;
                
                // Initialize current vulnerable lane from state controller
                _currentVulnerableLane = _stateController.VulnerableLane;
            }

            // OnEnable ran before this, so its refresh found nothing to colour.
            UpdateAllRingColors();
        }

        /// <summary>
        /// Re-subscribes to boss events each time the object is enabled, matching the unsubscribe
        /// in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            // Subscribe to ring events for updates
            if (_bossController != null)
            {
                _bossController.OnSegmentDestroyed += HandleSegmentDestroyed;
                _bossController.OnRingDestroyed += HandleRingDestroyed;
            }

            // State events are added here again after a disable; before Initialize there is no
            // state controller yet.
            if (_stateController != null)
            {
                _stateController.OnHoldStarted += HandleHoldStarted;
                _stateController.OnTransitionStarted += HandleTransitionStarted;
                _stateController.OnLaneChanged += HandleLaneChanged;
            }

            // Refresh all rings
            if (_isInitialized)
                UpdateAllRingColors();
        }

        /// <summary>
        /// Unsubscribes state events that were added in Initialize or OnEnable.
        /// </summary>
        private void OnDisable()
        {
            if (_bossController != null)
            {
                _bossController.OnSegmentDestroyed -= HandleSegmentDestroyed;
                _bossController.OnRingDestroyed -= HandleRingDestroyed;
            }

            // Unsubscribe from state events
            if (_stateController != null)
            {
                _stateController.OnHoldStarted -= HandleHoldStarted;
                _stateController.OnTransitionStarted -= HandleTransitionStarted;
                _stateController.OnLaneChanged -= HandleLaneChanged;
            }

            // Kill all tweens when disabled
            KillAllTweens();
        }

        /// <summary>
        /// Stops running destroy and shift tweens, so they cannot keep changing objects while this
        /// display is disabled.
        /// </summary>
        private void KillAllTweens()
        {
            if (_ringVisuals == null) return;
            
            foreach (var ring in _ringVisuals)
            {
                // Kill all tweens on container
                if (ring.Container != null)
                {
                    ring.Container.transform.DOKill();
                }
                
                // Kill tweens on all segments
                if (ring.Segments != null)
                {
                    foreach (var segment in ring.Segments)
                    {
                        if (segment != null)
                            segment.DOKill();
                    }
                }
            }
        }

        /// <summary>
        /// Generate all health rings from config.
        /// Each ring is a necklace of 8 segments; outer rings have a larger radius.
        /// </summary>
        private void GenerateAllRings()
        {
            // Without the sprite no rings are built, and every handler returns early because
            // _ringVisuals stays null.
            if (_config.SegmentIndicatorSprite == null)
            {
                Debug.LogWarning("BossHealthDisplay: No segment indicator sprite in config");
                return;
            }

            int ringCount = _config.HealthRings;
            _ringVisuals = new List<RingVisual>(ringCount);

            // Boss tube radius = tubeRadius * cos(22.5°) * HealthDisplayRatio
            float bossTubeRadius = _tubeRadius * Mathf.Cos(Mathf.PI / SegmentCount) * _config.HealthDisplayRatio;

            // Each ring is a tube-like necklace with radius stepping by 0.15
            for (int i = 0; i < ringCount; i++)
            {
                // Ring radius: base + ringIndex * radiusStep
                float ringRadius = bossTubeRadius + i * RingRadiusStep;

                // Segment size = chord between neighbouring segments
                // Apply 0.8 multiplier to give segments breathing room
                float segmentSize = 2f * ringRadius * Mathf.Sin(Mathf.PI / SegmentCount) * 0.8f;

                var ringVisual = CreateRingVisual(i, ringRadius, segmentSize);
                _ringVisuals.Add(ringVisual);
            }
        }

        /// <summary>
        /// Create a single ring visual using TubeMath for 8 segments in a circle.
        /// </summary>
        private RingVisual CreateRingVisual(int ringIndex, float displayRadius, float segmentSize)
        {
            // Create container for all 8 segments of this ring
            var ringContainer = new GameObject($"Ring_{ringIndex}");
            ringContainer.transform.SetParent(transform);
            
            // Position ring along tube axis (Z in local space)
            ringContainer.transform.localPosition = new Vector3(0, 0, ringIndex * RingSpacing);
            ringContainer.transform.localRotation = Quaternion.identity;
            ringContainer.transform.localScale = Vector3.one;

            var segments = new SpriteRenderer[SegmentCount];

            // Create 8 segments evenly spaced in a circle using TubeMath
            for (int i = 0; i < SegmentCount; i++)
            {
                // Get angle for this lane position (same 8 positions as spawn tube)
                float angle = TubeMath.LaneToAngle(i, SegmentCount);
                // The zero third argument places the segment in the ring's own plane; the ring is
                // offset along Z by its container.
                Vector3 localPos = TubeMath.GetPositionOnTube(angle, displayRadius, 0f);
                Quaternion localRot = TubeMath.GetRotationOnTube(angle);

                // Create segment as child of ring container
                var segmentObj = new GameObject($"Segment_{i}");
                segmentObj.transform.SetParent(ringContainer.transform);
                segmentObj.transform.localPosition = localPos;
                segmentObj.transform.localRotation = localRot;
                segmentObj.transform.localScale = Vector3.one * segmentSize;

                var sr = segmentObj.AddComponent<SpriteRenderer>();
                sr.sprite = _config.SegmentIndicatorSprite;
                // Colours are taken from the boss state at the moment the rings are built.
                sr.color = GetAliveColor(); // Default to alive color
                segments[i] = sr;
            }

            return new RingVisual
            {
                Container = ringContainer,
                Segments = segments,
                RingIndex = ringIndex,
                IsDestroyed = false
            };
        }

        /// <summary>
        /// Handle segment destruction event from BossController.
        /// </summary>
        private void HandleSegmentDestroyed(int ringIndex, int laneIndex)
        {
            // Ignores indices that have no visual, for example when the ring count in the config
            // differs from what was built.
            if (_ringVisuals == null || ringIndex < 0 || ringIndex >= _ringVisuals.Count) return;

            var ringVisual = _ringVisuals[ringIndex];
            if (ringVisual.Segments == null || laneIndex < 0 || laneIndex >= ringVisual.Segments.Length)
                return;

            var segment = ringVisual.Segments[laneIndex];
            if (segment != null)
            {
                // Set to destroyed color (dimmed)
                segment.color = GetDestroyedColor();
            }
        }

        /// <summary>
        /// Handle ring destruction with animation.
        /// - FadeOut + ScaleDown of destroyed ring
        /// - Other rings slide inward to fill position
        /// </summary>
        private void HandleRingDestroyed(int ringIndex)
        {
            if (_ringVisuals == null || ringIndex < 0 || ringIndex >= _ringVisuals.Count) return;

            var destroyedRing = _ringVisuals[ringIndex];
            // Marked destroyed before counting below, so this ring counts as one of the destroyed
            // rings.
            destroyedRing.IsDestroyed = true;

            // Animate destruction: FadeOut + ScaleDown on all segments
            var seq = DOTween.Sequence();

            // Fade out all segments in the ring
            foreach (var segment in destroyedRing.Segments)
            {
                if (segment != null)
                {
                    // Join runs every fade in parallel with the container scale.
                    seq.Join(segment.DOFade(0f, RingDestroyDuration));
                }
            }

            // Scale down the ring container
            seq.Join(destroyedRing.Container.transform
                .DOScale(0.5f, RingDestroyDuration)
                .SetEase(Ease.InBack));

            // After destruction animation, disable the container
            seq.OnComplete(() =>
            {
                if (destroyedRing.Container != null)
                    destroyedRing.Container.SetActive(false);
            });

            // Count destroyed rings up to and including this one
            int destroyedBefore = 0;
            for (int i = 0; i <= ringIndex; i++)
            {
                if (_ringVisuals[i].IsDestroyed)
                    destroyedBefore++;
            }

            // Other rings slide inward to fill the empty position
            for (int i = ringIndex + 1; i < _ringVisuals.Count; i++)
            {
                var otherRing = _ringVisuals[i];
                if (otherRing.IsDestroyed || otherRing.Container == null) continue;

                // How many alive rings are between this one and center
                int aliveInner = i - destroyedBefore;
                float targetZ = aliveInner * RingSpacing;
                // Scale ratio between the target slot's radius and the ring's own radius, both
                // measured from the boss tube radius that GenerateAllRings uses.
                float bossTubeRadius = _tubeRadius * Mathf.Cos(Mathf.PI / SegmentCount) * _config.HealthDisplayRatio;
                float targetScale = (bossTubeRadius + aliveInner * RingRadiusStep) / (bossTubeRadius + otherRing.RingIndex * RingRadiusStep);

                otherRing.Container.transform
                    .DOLocalMoveZ(targetZ, RingShiftDuration)
                    .SetDelay(0.2f) // Small delay after destruction animation
                    .SetEase(Ease.OutQuad);

                otherRing.Container.transform
                    .DOScale(targetScale, RingShiftDuration)
                    .SetDelay(0.2f)
                    .SetEase(Ease.OutQuad);
            }
        }

        /// <summary>
        /// Handle hold start event - update segment colors based on boss state.
        /// </summary>
        private void HandleHoldStarted(BossState newState)
        {
            UpdateAllRingColors();
        }

        /// <summary>
        /// Handle transition start — show transition visual.
        /// </summary>
        private void HandleTransitionStarted()
        {
            UpdateAllRingColors();
        }

        /// <summary>
        /// Handle lane change event — update vulnerable lane color.
        /// </summary>
        private void HandleLaneChanged(int newLane)
        {
            _currentVulnerableLane = newLane;
            UpdateAllRingColors();
        }

        /// <summary>
        /// Update colors for all rings based on current state.
        /// </summary>
        private void UpdateAllRingColors()
        {
            // Needs the boss for per-segment alive state and the current ring index; without it,
            // nothing is recoloured.
            if (_ringVisuals == null || _bossController == null) return;

            for (int i = 0; i < _ringVisuals.Count; i++)
            {
                var ringVisual = _ringVisuals[i];
                // Destroyed rings are skipped so a recolour does not undo their fade-out.
                if (ringVisual.IsDestroyed) continue;

                var ring = _bossController.GetRing(i);
                bool isCurrentRing = (i == _bossController.CurrentRingIndex);

                for (int j = 0; j < ringVisual.Segments.Length; j++)
                {
                    var segment = ringVisual.Segments[j];
                    if (segment == null) continue;

                    // If the logical ring is missing, the segment is drawn as alive.
                    bool isAlive = ring?.IsSegmentAlive(j) ?? true;

                    if (!isAlive)
                    {
                        segment.color = GetDestroyedColor();
                    }
                    else if (isCurrentRing)
                    {
                        // Current ring: vulnerable lane gets extra brightness
                        Color baseColor = GetAliveColor();
                        
                        // A negative lane means no single lane is vulnerable, so the whole current
                        // ring uses the base colour.
                        if (_currentVulnerableLane >= 0)
                        {
                            bool isVulnerable = (j == _currentVulnerableLane);
                            float brightness = isVulnerable ? VulnerableBrightness : DimmedBrightness;
                            segment.color = baseColor * brightness;
                        }
                        else
                        {
                            // No vulnerable lane
                            segment.color = baseColor;
                        }
                    }
                    else
                    {
                        // Inner rings: dimmed (can't be damaged yet)
                        segment.color = GetAliveColor() * 0.4f;
                    }
                }
            }
        }

        /// <summary>
        /// Get color for alive segments based on current boss state.
        /// Uses ColorService with boss state colors.
        /// </summary>
        private Color GetAliveColor()
        {
            if (_colorService == null)
                return Color.cyan;

            // Boss state determines color
            if (_stateController != null)
            {
                var state = _stateController.CurrentState;
                ColorRole role = state switch
                {
                    BossState.Zero => ColorRole.Zero,
                    BossState.One => ColorRole.One,
                    BossState.Neutral => ColorRole.Danger,
                    _ => ColorRole.One
                };

                // During transition, blend colors
                if (_stateController.IsTransitioning)
                {
                    var fromColor = _colorService.GetColor(role);
                    var toColor = _colorService.GetColor(ColorRole.Neutral);
                    return Color.Lerp(fromColor, toColor, 0.5f);
                }

                return _colorService.GetColor(role);
            }

            // Fallback to legacy enemy type
            if (_bossController != null)
            {
                ColorRole role = _bossController.BossType == EnemyState.Zero 
                    ? ColorRole.Zero 
                    : ColorRole.One;
                return _colorService.GetColor(role);
            }

            return Color.cyan;
        }

        /// <summary>
        /// Uses a fixed dark grey at 30% alpha when there is no colour service; otherwise neutral
        /// with the configured alpha.
        /// </summary>
        private Color GetDestroyedColor()
        {
            if (_colorService == null)
                return new Color(0.2f, 0.2f, 0.2f, 0.3f);
            
            // Destroyed = Neutral color with reduced alpha
            var neutralColor = _colorService.GetColor(ColorRole.Neutral);
            return neutralColor.WithAlpha(_config.DestroyedAlpha);
        }

        // Track current vulnerable lane
        private int _currentVulnerableLane = -1;
    }
}
