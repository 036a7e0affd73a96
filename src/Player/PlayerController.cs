/*
 * Moves the player around the circumference of the active tube and resolves its attacks, paced by
 * conductor beats. Start waits for the services, then listens for tube activation. Activation
 * subscribes the input handlers and resets the player to lane 0. Deactivation unsubscribes them
 * and clears the tube, which stops Update. Each frame, Update checks whether the number of sides
 * has changed, then advances the angle, then writes the transform from the tube geometry. While a
 * negate flip is running, its tweens own the transform and the per-frame movement is skipped.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Tube;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace _Project.Code.Gameplay.Player
{
    /// <summary>
    /// PlayerHealth is fetched without being required, so it may be absent. Every use of it is
    /// null-conditional.
    /// </summary>
    [RequireComponent(typeof(PlayerAnimator))]
    public class PlayerController : MonoBehaviour
    {
        [SerializeField] private PlayerConfig _config;

        [Header("Attack VFX")]
        [SerializeField] private GameObject _andSlashVFXPrefab;
        [SerializeField] private GameObject _xorSlashVFXPrefab;
        [SerializeField] private float _slashVFXDuration = 0.5f;
        [SerializeField] private float _slashVFXForwardOffset = 1f;
        [SerializeField] private float _slashVFXHeightOffset = 0.5f;
        [SerializeField] private float _slashVFXTravelDistance = 5f;

        [Header("Debug")]
        [SerializeField] private bool _showAttackDebug = true;
        [SerializeField] private Color _andAttackColor = new Color(0f, 1f, 0f, 0.8f);
        [SerializeField] private Color _xorAttackColor = new Color(1f, 0f, 1f, 0.8f);
        [SerializeField] private Color _orAttackColor = new Color(1f, 0.5f, 0f, 0.8f);
        [SerializeField] private Color _hitWindowColor = new Color(1f, 1f, 0f, 0.3f);

        private IConductor _conductor;
        private IEventBus _eventBus;
        private ITubeService _tubeService;
        private IColorService _colorService;
        private TubeRunner _activeTube;
        private Camera _mainCamera;

        private PlayerAnimator _playerAnimator;
        private PlayerHealth _playerHealth;

        /// <summary>
        /// _currentAngle and _targetAngle are in radians. _heldDirection is null while no move
        /// input is held. _isSnapping means an eased move toward _targetAngle is in progress.
        /// </summary>
        private int _currentLaneIndex;
        private float _currentAngle;
        private float _targetAngle;
        private bool _isSnapping;
        private MovementDirection? _heldDirection;
        private int _cachedSegmentSides;

        /// <summary>
        /// This holds the local y of the collider's lowest point. It is passed to the tube so the
        /// body sits on the surface rather than its pivot.
        /// </summary>
        private float _colliderRadiusOffset;
        /// <summary>
        /// Both cooldowns are stored as absolute values of conductor TotalBeats. They expire as the
        /// beat count passes them, so they follow tempo changes.
        /// </summary>
        private float _negateCooldownEndBeat;
        private float _attackCooldownEndBeat;
        private int _comboCount;
        /// <summary>
        /// Charge ranges from 0 to 1. It is clamped in OnCorrectHit and emptied by the bomb.
        /// </summary>
        private float _orCharge;
        private bool _isNegating;
        private Tween _negateTween;

        private float _debugAttackEndTime;
        private Color _debugAttackColor;
        private Vector3 _debugAttackTarget;

        public int CurrentLaneIndex => _currentLaneIndex;
        /// <summary>
        /// Computed on every access, so it follows the camera as it moves.
        /// </summary>
        public float PlayerZ => CalculatePlayerZ();
        public int ComboCount => _comboCount;
        public float OrCharge => _orCharge;
        public bool CanUseBomb => _orCharge >= 1f;

        private void Awake()
        {
            _playerAnimator = GetComponent<PlayerAnimator>();
            _playerHealth = GetComponent<PlayerHealth>();
        }

        private void Start()
        {
            InitializeAsync().Forget();
        }

        private async UniTaskVoid InitializeAsync()
        {
            await UniTask.WaitUntil(() => ServiceLocator.IsInitialized);
            // Waiting for the tube service specifically matters, because the code below uses Get
            // on it, not TryGet.
            await UniTask.WaitUntil(() => ServiceLocator.TryGet<ITubeService>(out _));
            // Destroyed during the wait: OnDestroy has already run and would not undo what
            // follows.
            if (this == null) return;

            _conductor = ServiceLocator.Get<IConductor>();
            _eventBus = ServiceLocator.Get<IEventBus>();
            _tubeService = ServiceLocator.Get<ITubeService>();
            // The colour service is optional. Without it, the slashes fall back to magenta and
            // cyan.
            ServiceLocator.TryGet(out _colorService);
            _mainCamera = Camera.main;

            _tubeService.OnTubeActivated += OnTubeActivated;
            _tubeService.OnTubeDeactivated += OnTubeDeactivated;

            // A tube that was activated before this subscription will not raise the event again,
            // so it is picked up directly.
            if (_tubeService.ActiveTube != null)
            {
                InitializeWithTube(_tubeService.ActiveTube);
            }
        }

        private void OnDestroy()
        {
            // Killing the flip tween stops OnNegateComplete from running on a destroyed object.
            _negateTween?.Kill();

            _eventBus?.Unsubscribe<MoveHeldEvent>(this);
            _eventBus?.Unsubscribe<AttackAndEvent>(this);
            _eventBus?.Unsubscribe<AttackOrEvent>(this);
            _eventBus?.Unsubscribe<AttackXOREvent>(this);
            _eventBus?.Unsubscribe<AttackNegateEvent>(this);
            _eventBus?.Unsubscribe<PlayerDamagedEvent>(this);

            if (_tubeService != null)
            {
                _tubeService.OnTubeActivated -= OnTubeActivated;
                _tubeService.OnTubeDeactivated -= OnTubeDeactivated;
            }
        }

        private void OnTubeActivated(TubeRunner tube)
        {
            InitializeWithTube(tube);
        }

        private void OnTubeDeactivated()
        {
            // A null tube makes Update and the move and negate handlers return early until the
            // next activation.
            _activeTube = null;
            _eventBus?.Unsubscribe<MoveHeldEvent>(this);
            _eventBus?.Unsubscribe<AttackAndEvent>(this);
            _eventBus?.Unsubscribe<AttackOrEvent>(this);
            _eventBus?.Unsubscribe<AttackXOREvent>(this);
            _eventBus?.Unsubscribe<AttackNegateEvent>(this);
            _eventBus?.Unsubscribe<PlayerDamagedEvent>(this);
        }

        private void OnPlayerDamaged(PlayerDamagedEvent evt)
        {
            _playerAnimator?.TriggerHurt();
        }

        private void InitializeWithTube(TubeRunner tube)
        {
            _activeTube = tube;

            _eventBus.Subscribe<MoveHeldEvent>(this, OnMoveHeld);
            _eventBus.Subscribe<AttackAndEvent>(this, OnAttackAnd);
            _eventBus.Subscribe<AttackOrEvent>(this, OnAttackOr);
            _eventBus.Subscribe<AttackXOREvent>(this, OnAttackXor);
            _eventBus.Subscribe<AttackNegateEvent>(this, OnAttackNegate);
            _eventBus.Subscribe<PlayerDamagedEvent>(this, OnPlayerDamaged);

            // Caching the side count here stops CheckSegmentGeometryChange from reacting on the
            // first frame.
            _cachedSegmentSides = tube.GetSidesAtZ(PlayerZ);
            _currentLaneIndex = 0;
            _currentAngle = tube.GetLaneAngle(0, PlayerZ);
            _targetAngle = _currentAngle;

            CalculateColliderOffset();
        }

        /// <summary>
        /// For a capsule with height 2 and center.y 0.2, the offset is -(1 - 0.2) = -0.8, the local
        /// y of its bottom. A sphere uses center.y minus radius. Any other collider uses the
        /// negated world-space half height.
        /// </summary>
        private void CalculateColliderOffset()
        {
            if (TryGetComponent<CapsuleCollider>(out var capsule))
            {
                float halfHeight = capsule.height / 2f;
                _colliderRadiusOffset = -(halfHeight - capsule.center.y);
            }
            else if (TryGetComponent<SphereCollider>(out var sphere))
            {
                _colliderRadiusOffset = -(sphere.radius - sphere.center.y);
            }
            else if (TryGetComponent<Collider>(out var collider))
            {
                _colliderRadiusOffset = -collider.bounds.extents.y;
            }
            else
            {
                _colliderRadiusOffset = 0f;
            }
        }

        /// <summary>
        /// For example, a camera at z -10, VisibleDepth 50 and DepthPercentage 0.2 give z = 0. With
        /// no camera or no tube, the result is 0.
        /// </summary>
        private float CalculatePlayerZ()
        {
            if (_mainCamera == null || _activeTube == null) return 0f;

            float visibleDepth = _activeTube.Config.VisibleDepth;
            return _mainCamera.transform.position.z + visibleDepth * _config.DepthPercentage;
        }

        private void Update()
        {
            if (_activeTube == null) return;

            // Order matters here. Side changes are handled before rotation uses the new count, and
            // the transform is written last from the final angle.
            CheckSegmentGeometryChange();
            UpdateRotation();
            UpdateTransform();
        }

        /// <summary>
        /// When a segment with a different side count passes under the player, the lane is
        /// recomputed from the angle. A snap starts only when idle, because held input keeps
        /// rotating and a snap already running keeps its target.
        /// </summary>
        private void CheckSegmentGeometryChange()
        {
            int currentSides = _activeTube.GetSidesAtZ(PlayerZ);

            if (currentSides == _cachedSegmentSides) return;

            _currentLaneIndex = TubeMath.AngleToLane(_currentAngle, currentSides);

            bool isInputIdle = !_heldDirection.HasValue && !_isSnapping;
            if (isInputIdle)
            {
                StartSnapToLane(_currentLaneIndex);
            }

            _cachedSegmentSides = currentSides;
        }

        /// <summary>
        /// A null direction in the event means release. Only the change from held to released
        /// starts a snap to the nearest lane. Any held direction cancels a running snap.
        /// </summary>
        private void OnMoveHeld(MoveHeldEvent evt)
        {
            if (_activeTube == null) return;

            var previousDirection = _heldDirection;
            _heldDirection = evt.Direction;

            bool inputReleased = previousDirection.HasValue && !_heldDirection.HasValue;
            if (inputReleased)
            {
                int currentSides = _activeTube.GetSidesAtZ(PlayerZ);
                int nearestLane = TubeMath.AngleToLane(_currentAngle, currentSides);
                StartSnapToLane(nearestLane);
            }

            if (_heldDirection.HasValue)
            {
                _isSnapping = false;
            }
        }

        private bool CanAttack()
        {
            // Attacks are also blocked while a negate flip is running.
            return _conductor.TotalBeats >= _attackCooldownEndBeat && !_isNegating;
        }

        private void StartAttackCooldown()
        {
            _attackCooldownEndBeat = _conductor.TotalBeats + _conductor.ToBeats(_config.AttackCooldown);
        }

        private void OnAttackAnd(AttackAndEvent evt)
        {
            if (!CanAttack()) return;

            _playerAnimator?.TriggerAnd();
            // AND attacks expect enemies in state One, and XOR attacks expect state Zero. The
            // cooldown starts even if no enemy was in range.
            TryHitEnemy(EnemyState.One, true);
            StartAttackCooldown();

            Color slashColor = _colorService?.GetColor(ColorRole.One) ?? Color.magenta;
            SetDebugAttack(_andAttackColor);
            SpawnSlashVFX(_andSlashVFXPrefab, slashColor);
        }

        private void OnAttackXor(AttackXOREvent evt)
        {
            if (!CanAttack()) return;

            _playerAnimator?.TriggerXor();
            TryHitEnemy(EnemyState.Zero, false);
            StartAttackCooldown();

            Color slashColor = _colorService?.GetColor(ColorRole.Zero) ?? Color.cyan;
            SetDebugAttack(_xorAttackColor);
            SpawnSlashVFX(_xorSlashVFXPrefab, slashColor);
        }

        /// <summary>
        /// The slash spawns ahead of the player along world +Z and is raised along the player's up
        /// axis, which follows its angle on the tube. With the defaults, it travels from z+1 to z+6
        /// in 0.5 s, and it is destroyed when its move ends. Every child particle system gets the
        /// role colour as its start colour.
        /// </summary>
        private void SpawnSlashVFX(GameObject prefab, Color color)
        {
            if (prefab == null) return;

            Vector3 spawnPosition = transform.position
                + Vector3.forward * _slashVFXForwardOffset
                + transform.up * _slashVFXHeightOffset;

            Vector3 endPosition = spawnPosition + Vector3.forward * _slashVFXTravelDistance;

            Quaternion rotation = Quaternion.LookRotation(Vector3.forward, transform.up);

            GameObject vfx = Instantiate(prefab, spawnPosition, rotation);

            var particles = vfx.GetComponentsInChildren<ParticleSystem>();
            foreach (var ps in particles)
            {
                var main = ps.main;
                main.startColor = color;
            }

            vfx.transform.DOMove(endPosition, _slashVFXDuration).SetEase(Ease.Linear);

            Destroy(vfx, _slashVFXDuration);
        }

        private void OnAttackOr(AttackOrEvent evt)
        {
            // The bomb needs both full charge and a ready attack. Charge is reset before the
            // clear, and the cooldown is shared with AND and XOR.
            if (!CanUseBomb || !CanAttack()) return;

            _orCharge = 0f;
            _eventBus?.Publish(new OrChargeChangedEvent());
            _playerAnimator?.TriggerOr();
            ClearEnemiesInRange();
            _eventBus?.Publish(new OrBombActivatedEvent { Position = transform.position });
            StartAttackCooldown();
            SetDebugAttack(_orAttackColor);
        }

        private void SetDebugAttack(Color color)
        {
            if (!_showAttackDebug) return;

            _debugAttackColor = color;
            // The debug marker stays for 0.15 s and points HitWindowZ ahead along the player's
            // forward axis.
            _debugAttackEndTime = Time.time + 0.15f;
            _debugAttackTarget = transform.position + transform.forward * _config.HitWindowZ;
        }

        private void TryHitEnemy(EnemyState targetState, bool isAndAttack)
        {
            var enemy = FindNearestEnemyInLane();
            if (enemy == null) return;

            float reflectedSpeed = CalculateReflectedSpeed();

            // Whether the hit is correct is decided by the enemy's TryReflect for the expected
            // state. A wrong state costs health.
            if (enemy.TryReflect(targetState, reflectedSpeed))
            {
                OnCorrectHit(enemy, isAndAttack);
            }
            else
            {
                OnWrongHit(enemy, isAndAttack);
            }
        }

        /// <summary>
        /// The speed is chosen so that a reflected enemy covers the distance back to the spawn
        /// depth in ReflectTravelTime. For example, SpawnDistance 60, PlayerZ 10 and 2 s give 25
        /// units/s. With no tube, the result falls back to 20.
        /// </summary>
        private float CalculateReflectedSpeed()
        {
            if (_activeTube == null) return 20f;

            float distanceToSpawn = _activeTube.Config.SpawnDistance - PlayerZ;
            float travelTimeSeconds = _conductor.ToSeconds(_config.ReflectTravelTime);

            return distanceToSpawn / travelTimeSeconds;
        }

        /// <summary>
        /// Only row 0 of the current lane in each active segment is checked. Content must lie from
        /// 0 to HitWindowZ ahead of the player, and enemies that are inactive or already reflected
        /// are skipped. The smallest distance wins.
        /// </summary>
        private EnemyContent FindNearestEnemyInLane()
        {
            var segments = _activeTube.GetActiveSegments();
            EnemyContent nearestEnemy = null;
            float nearestDistance = float.MaxValue;

            foreach (var segment in segments)
            {
                var content = segment.GetContentAt(_currentLaneIndex, 0);
                if (content == null || !content.activeInHierarchy) continue;

                float distanceFromPlayer = content.transform.position.z - PlayerZ;

                if (distanceFromPlayer < 0 || distanceFromPlayer > _config.HitWindowZ) continue;

                var enemy = content.GetComponent<EnemyContent>();
                if (enemy == null || enemy.IsReflected) continue;

                if (distanceFromPlayer < nearestDistance)
                {
                    nearestDistance = distanceFromPlayer;
                    nearestEnemy = enemy;
                }
            }

            return nearestEnemy;
        }

        private void OnCorrectHit(EnemyContent enemy, bool isAndAttack)
        {
            _comboCount++;
            // With a ChargePerHit of 0.25, four correct hits fill the bomb.
            _orCharge = Mathf.Min(1f, _orCharge + _config.ChargePerHit);
            _eventBus?.Publish(new ComboChangedEvent());
            _eventBus?.Publish(new OrChargeChangedEvent());

            if (isAndAttack)
            {
                _eventBus?.Publish(new HitAndRightEvent
                {
                    Position = enemy.transform.position,
                    Lane = _currentLaneIndex
                });
            }
            else
            {
                _eventBus?.Publish(new HitXorRightEvent
                {
                    Position = enemy.transform.position,
                    Lane = _currentLaneIndex
                });
            }
        }

        private void OnWrongHit(EnemyContent enemy, bool isAndAttack)
        {
            // A wrong hit resets the combo and costs 1 health, but it leaves the bomb charge
            // untouched.
            _comboCount = 0;
            _eventBus?.Publish(new ComboChangedEvent());
            _playerHealth?.TakeDamage(1, DamageSource.WrongHit);

            if (isAndAttack)
            {
                _eventBus?.Publish(new HitAndWrongEvent
                {
                    Position = enemy.transform.position,
                    Lane = _currentLaneIndex
                });
            }
            else
            {
                _eventBus?.Publish(new HitXorWrongEvent
                {
                    Position = enemy.transform.position,
                    Lane = _currentLaneIndex
                });
            }
        }

        private void ClearEnemiesInRange()
        {
            var segments = _activeTube.GetActiveSegments();

            foreach (var segment in segments)
            {
                // The loop uses each segment's own Sides, because side counts can differ between
                // segments. Every lane of row 0 is cleared, with no hit-window check.
                for (int lane = 0; lane < segment.Sides; lane++)
                {
                    var content = segment.GetContentAt(lane, 0);
                    if (content != null && content.TryGetComponent<EnemyContent>(out var enemy))
                    {
                        enemy.ForceKill();
                    }
                }
            }
        }

        private void OnAttackNegate(AttackNegateEvent evt)
        {
            if (_activeTube == null || _isNegating) return;
            // Negate has its own beat cooldown, separate from the attack cooldown, and a flip
            // cannot restart while one is running.
            if (_conductor.TotalBeats < _negateCooldownEndBeat) return;

            StartNegateFlip();
            _negateCooldownEndBeat = _conductor.TotalBeats + _conductor.ToBeats(_config.NegateCooldown);
            _playerAnimator?.TriggerNegate();
        }

        /// <summary>
        /// The player is moved through the tube's centre at PlayerZ to the opposite side, at angle
        /// + π, using a linear path eased with InQuad. A rotation tween of the same length runs
        /// alongside it. Held input and snapping are cleared, so the player lands idle.
        /// </summary>
        private void StartNegateFlip()
        {
            _isNegating = true;
            _eventBus?.Publish(new NegateActivatedEvent());
            _heldDirection = null;
            _isSnapping = false;

            float targetAngle = _currentAngle + Mathf.PI;
            var startPos = transform.position;
            var endPos = _activeTube.GetPositionAtAngleUsingSegmentGeometry(targetAngle, PlayerZ, _colliderRadiusOffset);
            var tubeOrigin = _activeTube.transform.position + new Vector3(0f, 0f, PlayerZ);

            float durationSeconds = _conductor.ToSeconds(_config.NegateDuration);

            Vector3[] path = { startPos, tubeOrigin, endPos };
            _negateTween = transform.DOPath(path, durationSeconds, PathType.Linear, PathMode.Ignore)
                .SetEase(Ease.InQuad)
                .OnComplete(OnNegateComplete);

            Quaternion targetRot = _activeTube.GetRotationAtAngle(targetAngle);
            transform.DORotateQuaternion(targetRot, durationSeconds).SetEase(Ease.InQuad);
        }

        private void OnNegateComplete()
        {
            // The angle is committed here. For example, 0.5 rad becomes 0.5 + π ≈ 3.64. The lane
            // uses the cached side count, and _targetAngle is set equal so that no snap follows.
            _currentAngle = TubeMath.NormalizeAngle(_currentAngle + Mathf.PI);
            _currentLaneIndex = TubeMath.AngleToLane(_currentAngle, _cachedSegmentSides);
            _targetAngle = _currentAngle;
            _isNegating = false;
            _negateTween = null;
            _eventBus?.Publish(new NegateEndedEvent());
        }

        /// <summary>
        /// The lane index is set at once, while the angle eases toward it. The target is shifted by
        /// 2π to take the short way around. For example, from 6.1 to 0.2 the difference is -5.9, so
        /// the target becomes 6.48 and the move is 0.38 forward. A gap under 0.001 rad starts no
        /// snap.
        /// </summary>
        private void StartSnapToLane(int laneIndex)
        {
            _currentLaneIndex = laneIndex;
            _targetAngle = _activeTube.GetLaneAngle(laneIndex, PlayerZ);

            float angleDifference = _targetAngle - _currentAngle;
            if (angleDifference > Mathf.PI)
                _targetAngle -= 2f * Mathf.PI;
            if (angleDifference < -Mathf.PI)
                _targetAngle += 2f * Mathf.PI;

            if (Mathf.Abs(_targetAngle - _currentAngle) > 0.001f)
            {
                _isSnapping = true;
            }
        }

        /// <summary>
        /// The rotation speed moves one lane width per LaneMoveTime on the Player tempo channel.
        /// For example, 8 sides give 45° per lane. With 0.5 beats per transition and 0.05 delta
        /// beats, that is 4.5°, about 0.0785 rad, this frame. Clockwise input adds to the angle.
        /// </summary>
        private void UpdateRotation()
        {
            if (_isNegating) return;

            float deltaBeats = _conductor.GetDeltaBeats(TempoChannel.Player);
            int sides = _activeTube.GetSidesAtZ(PlayerZ);
            float degreesPerLane = 360f / sides;

            float beatsPerTransition = _conductor.ToBeats(_config.LaneMoveTime);
            float rotationSpeed = (degreesPerLane / beatsPerTransition) * deltaBeats * Mathf.Deg2Rad;

            if (_heldDirection.HasValue)
            {
                float direction = _heldDirection == MovementDirection.Clockwise ? 1f : -1f;
                _currentAngle += direction * rotationSpeed;
                _currentAngle = TubeMath.NormalizeAngle(_currentAngle);
            }
            else if (_isSnapping)
            {
                float remainingAngle = Mathf.Abs(_targetAngle - _currentAngle);

                // The landing is exact rather than overshooting. Normalizing here undoes any 2π
                // shift made in StartSnapToLane.
                if (remainingAngle <= rotationSpeed)
                {
                    _currentAngle = _targetAngle;
                    _currentAngle = TubeMath.NormalizeAngle(_currentAngle);
                    _isSnapping = false;
                }
                else
                {
                    float direction = Mathf.Sign(_targetAngle - _currentAngle);
                    _currentAngle += direction * rotationSpeed;
                }
            }

            // The lane is recomputed every frame, so it follows the angle while input is held or a
            // snap is running.
            _currentLaneIndex = TubeMath.AngleToLane(_currentAngle, sides);
        }

        private void UpdateTransform()
        {
            if (_isNegating) return;

            transform.position = _activeTube.GetPositionAtAngleUsingSegmentGeometry(_currentAngle, PlayerZ, _colliderRadiusOffset);
            transform.rotation = _activeTube.GetRotationAtAngle(_currentAngle);
        }
    }
}
