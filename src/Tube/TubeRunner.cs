using System.Collections.Generic;
using UnityEngine;
using _Project.Code.Core.Factory;
using _Project.Code.Core.Services;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.Spawning;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// Main controller for the infinite tube runner gameplay.
    /// Manages tube spawning, rotation, and progression.
    /// </summary>
    public class TubeRunner : MonoBehaviour
    {
        [field: SerializeField]
        public TubeConfig Config { get; private set; }

        // Returns current sides based on battle state, falls back to config default
        public int Sides => _currentSides > 0 ? _currentSides : Config.Sides;

        // Lane count from the configured side count
        public int LaneCount => Config.Sides;

        // Returns segment-specific lane count, falls back to config if no segment
        public int GetLaneCountAtZ(float zPosition) => GetSidesAtZ(zPosition);

        // Tracks if tube is currently active for gameplay state management
        public bool IsActive { get; private set; }

        public float Radius => Config.Radius;

        public float SegmentLength => Config.SegmentLength;

        public BarCount TravelTime => Config.TravelTime;

        public BarCount RotationPeriod => Config.RotationPeriod;

        private PooledFactory<TubeSegment> _segmentFactory;
        private ContentSpawner _contentSpawner;

        private readonly List<TubeSegment> _activeSegments = new();

        private float _currentRotation;
        private bool _isInitialized;
        private int _segmentSequenceIndex;

        private IConductor _conductor;
        private IPlayerService _playerService;
        private PlayerHealth _playerHealth;
        private IBattleService _battleService;
        private int _currentSides;
        private bool _isPaused;

        /// <summary>
        /// Activates the tube runner, starting segment spawning and gameplay.
        /// </summary>
        public void Activate()
        {
            // Repeated activation is a no-op, so segments are never spawned twice on top of each
            // other.
            if (IsActive)
            {
                return;
            }

            if (!_isInitialized)
            {
                // Service lookups, event subscription and pool creation happen once per component
                // lifetime, on first activation.
                Initialize();
            }

            IsActive = true;
            gameObject.SetActive(true);
            // Activation does not clear the paused flag; a tube deactivated while paused stays
            // paused until Resume or Reset.
            SpawnInitialSegments();
        }

        /// <summary>
        /// Deactivates the tube, stopping spawning and cleaning up active segments.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            ReturnAllSegments();
            // Resetting the sequence index makes the next activation replay the configured segment
            // sequence from its first entry.
            _segmentSequenceIndex = 0;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the tube to initial state and spawns new segments.
        /// </summary>
        public void Reset()
        {
            // Segments and their content go back to their pools before new ones are spawned, so
            // the list holds only the fresh set.
            ReturnAllSegments();
            _segmentSequenceIndex = 0;
            _isPaused = false;
            SpawnInitialSegments();
        }

        /// <summary>
        /// Gets the angle in radians for a specific lane index.
        /// </summary>
        public float GetLaneAngle(int laneIndex) => TubeMath.LaneToAngle(laneIndex, Config.Sides);

        /// <summary>
        /// Gets the angle in radians for a specific lane index at the given Z position.
        /// </summary>
        public float GetLaneAngle(int laneIndex, float atZ) => TubeMath.LaneToAngle(laneIndex, GetSidesAtZ(atZ));

        /// <summary>
        /// Gets the angular width of each lane segment in radians.
        /// </summary>
        public float GetLaneAngularWidth() => TubeMath.GetLaneWidth(Config.Sides);

        /// <summary>
        /// Gets the angular width of lanes at the given Z position (for expanding tubes).
        /// </summary>
        public float GetLaneAngularWidth(float atZ) => TubeMath.GetLaneWidth(GetSidesAtZ(atZ));

        /// <summary>
        /// Calculates a world position on the tube surface.
        /// </summary>
        /// <param name="angleRadians">Angle around the tube in radians</param>
        /// <param name="zOffset">Position along the tube axis</param>
        /// <param name="radiusOffset">Additional radius offset from surface</param>
        public Vector3 GetPositionAtAngle(float angleRadians, float zOffset = 0f, float radiusOffset = 0f)
        {
            // The tube's accumulated rotation is added, so lane angles stay fixed relative to the
            // rotating geometry.
            var localPosition = TubeMath.GetPositionOnTube(angleRadians + _currentRotation, Config.Radius + radiusOffset, zOffset);
            return transform.position + localPosition;
        }

        /// <summary>
        /// Calculates rotation to face outward from tube center at given angle.
        /// </summary>
        public Quaternion GetRotationAtAngle(float angleRadians) =>
            TubeMath.GetRotationOnTube(angleRadians + _currentRotation);

        /// <summary>
        /// Gets the world position for a lane at the tube's surface.
        /// </summary>
        public Vector3 GetLanePosition(int laneIndex, float zOffset = 0f) =>
            GetPositionAtAngle(GetLaneAngle(laneIndex), zOffset, 0f);

        /// <summary>
        /// Gets the world rotation for an object in a specific lane.
        /// </summary>
        public Quaternion GetLaneRotation(int laneIndex) =>
            GetRotationAtAngle(GetLaneAngle(laneIndex));

        /// <summary>
        /// Gets the segment at the given Z position, or nearest segment if not found exactly.
        /// </summary>
        public TubeSegment GetSegmentAtZ(float zPosition)
        {
            // Returns null only when no segments are active; callers fall back to config values
            // then.
            TubeSegment nearestSegment = null;
            float nearestDist = float.MaxValue;

            foreach (TubeSegment segment in _activeSegments)
            {
                // Exact containment first
                if (zPosition >= segment.StartZ && zPosition < segment.EndZ)
                {
                    return segment;
                }

                // Track nearest segment as fallback (player may be between segments)
                float distToStart = Mathf.Abs(zPosition - segment.StartZ);
                float distToEnd = Mathf.Abs(zPosition - segment.EndZ);
                float segDist = Mathf.Min(distToStart, distToEnd);
                if (segDist < nearestDist)
                {
                    nearestDist = segDist;
                    nearestSegment = segment;
                }
            }

            return nearestSegment;
        }

        /// <summary>
        /// Gets a read-only view of all active segments in the tube.
        /// </summary>
        public IReadOnlyList<TubeSegment> GetActiveSegments() => _activeSegments;

        /// <summary>
        /// Gets the radius at the given Z position (falls back to global tube radius).
        /// </summary>
        public float GetRadiusAtZ(float zPosition)
        {
            var segment = GetSegmentAtZ(zPosition);
            return segment != null ? segment.Radius : Config.Radius;
        }

        /// <summary>
        /// Gets the number of sides at the given Z position (falls back to global tube sides).
        /// </summary>
        public int GetSidesAtZ(float zPosition)
        {
            var segment = GetSegmentAtZ(zPosition);
            return segment != null ? segment.Sides : Config.Sides;
        }

        /// <summary>
        /// Calculates screen position using segment-specific geometry at the given Z.
        /// </summary>
        public Vector3 GetPositionAtAngleUsingSegmentGeometry(float angleRadians, float zOffset, float radiusOffset = 0f)
        {
            // Unlike GetPositionAtAngle, this places points on the face centre (apothem) of the
            // local segment, so content sits flat on segments whose side count differs from the
            // config.
            var adjustedAngle = angleRadians + _currentRotation;
            var localRadius = GetRadiusAtZ(zOffset);
            var localSides = GetSidesAtZ(zOffset);
            var apothem = TubeMath.GetApothem(localRadius, localSides);
            var localPosition = TubeMath.GetPositionOnTube(adjustedAngle, apothem + radiusOffset, zOffset);
            return transform.position + localPosition;
        }

        private void Initialize()
        {
            _segmentSequenceIndex = 0;
            _conductor = ServiceLocator.Get<IConductor>();

            // Without a player service collisions are skipped; PlayerHealth is retried in
            // CheckCollisions if the player spawns later.
            if (ServiceLocator.TryGet<IPlayerService>(out var playerService))
            {
                _playerService = playerService;
                if (_playerService.HasPlayer)
                {
                    _playerHealth = _playerService.Player.GetComponent<PlayerHealth>();
                }
            }

            if (ServiceLocator.TryGet<IBattleService>(out _battleService))
            {
                // Unsubscribed in OnDestroy; if the battle service outlives the tube, leaving this
                // subscribed would keep calling a destroyed component.
                _battleService.OnTubeSidesChanged += HandleSidesChanged;
            }

            _currentSides = Config.Sides;

            _segmentFactory = new PooledFactory<TubeSegment>(
                Config.SegmentPrefab,
                Config.InitialPoolSize,
                Config.MaxPoolSize);

            _contentSpawner = new ContentSpawner(Config);

            _isInitialized = true;
        }

        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            _isPaused = false;
        }

        public void ClearContent()
        {
            ReturnAllSegments();
        }

        private void Update()
        {
            // While paused nothing moves, rotates, collides or recycles.
            if (!IsActive || _isPaused)
            {
                return;
            }

            // Order matters: move first, then check collisions at the new positions, then recycle,
            // then refill the gap ahead.
            MoveSegments();
            CheckCollisions();
            RecycleSegmentsBehindCamera();
            SpawnSegmentsAhead();
        }

        private void SpawnInitialSegments()
        {
            // Initial fill starts behind the camera at the despawn edge, so the tube is already
            // visible behind the player on the first frame.
            float currentZ = -Config.DespawnDistance;
            while (currentZ < Config.SpawnDistance)
            {
                // Each segment starts at the previous one's end, so the loop ends once coverage
                // passes SpawnDistance; a zero segment length would never advance.
                var segment = SpawnSegmentAt(currentZ);
                currentZ = segment.EndZ;
            }
        }

        private TubeSegment SpawnSegmentAt(float zPosition)
        {
            // New segments take on the current accumulated rotation so their faces line up with
            // segments already spinning.
            var rotation = Quaternion.Euler(0, 0, _currentRotation * Mathf.Rad2Deg);
            var segment = _segmentFactory.Create(new Vector3(0, 0, zPosition), rotation);
            segment.Initialize(Config.Sides, Config.Radius, Config.SegmentLength, Config.RingsPerSegment, Config.WireframeMaterial, Config.VisualConfig);

            // During a battle each new segment consumes the next bar and NotifyBarSpawned advances
            // it; outside a battle the config sequence is used instead.
            if (_battleService is { IsActive: true }
                && _battleService.GetNextBar() is { } nextBar)
            {
                if (nextBar.Pattern.Sides != segment.Sides)
                {
                    // Geometry is rebuilt only if the bar's pattern needs a different side count
                    // than the config default.
                    segment.Initialize(nextBar.Pattern.Sides, Config.Radius, Config.SegmentLength, Config.RingsPerSegment, Config.WireframeMaterial, Config.VisualConfig);
                }

                segment.SetSegmentConfig(nextBar.Pattern);

                var content = _contentSpawner.SpawnContentForSegment(nextBar, segment);
                segment.SetSpawnedContent(content);
                _battleService.NotifyBarSpawned();
            }
            else
            {
                var config = Config.GetSegmentAt(_segmentSequenceIndex);
                segment.SetSegmentConfig(config);
            }

            _segmentSequenceIndex++;
            _activeSegments.Add(segment);
            return segment;
        }

        private void MoveSegments()
        {
            // Motion is measured in beats on the spawning tempo channel, so speed follows tempo
            // changes rather than wall time.
            float beats = _conductor.GetDeltaBeats(TempoChannel.Spawning);
            float travelBeats = _conductor.ToBeats(Config.TravelTime);

            if (travelBeats <= 0f)
            {
                return;
            }

            // A segment travels from SpawnDistance to zero in TravelTime; for example, 100 units
            // over 8 beats moves 12.5 units per beat.
            float totalTravelDistance = Config.SpawnDistance;
            float baseSpeed = totalTravelDistance / travelBeats;
            float distanceCovered = baseSpeed * beats;

            Vector3 movement = new Vector3(0, 0, -distanceCovered);

            float rotationDelta = 0f;
            // A default (zero) rotation period turns rotation off and avoids dividing by zero.
            if (Config.RotationPeriod != default)
            {
                float rotationBeats = _conductor.ToBeats(Config.RotationPeriod);
                // A period of 16 beats gives 22.5 degrees per beat; the angle is kept in radians
                // and each segment transform is rotated in degrees.
                float degreesPerBeat = 360f / rotationBeats;
                rotationDelta = degreesPerBeat * beats;
                _currentRotation += rotationDelta * Mathf.Deg2Rad;
            }

            foreach (var segment in _activeSegments)
            {
                segment.transform.position += movement;
                if (rotationDelta != 0f)
                {
                    segment.transform.Rotate(0, 0, rotationDelta);
                }
            }
        }

        private void CheckCollisions()
        {
            if (_playerService == null || !_playerService.HasPlayer)
            {
                return;
            }

            if (_playerHealth == null)
            {
                _playerHealth = _playerService.Player.GetComponent<PlayerHealth>();
            }

            if (_playerHealth == null)
            {
                return;
            }

            foreach (var segment in _activeSegments)
            {
                CheckSegmentCollisions(segment);
            }
        }

        // Filter out segments behind player for early exit in collision detection
        // Mark wire section as checked to prevent duplicate collision triggers
        private void CheckSegmentCollisions(TubeSegment segment)
        {
            if (segment.SegmentConfig == null)
            {
                return;
            }

            // Section 0 stands for the whole segment, so each segment is checked at most once.
            if (segment.HasSectionBeenChecked(0))
            {
                return;
            }

            var player = _playerService.Player;
            float playerZ = player.PlayerZ;

            // Once the segment's midpoint has passed the player, check the player's lane once
            if (segment.StartZ + (segment.SegmentLength / 2f) < playerZ)
            {
                segment.MarkSectionChecked(0);

                int currentLane = player.CurrentLaneIndex;
                var content = segment.GetContentAt(currentLane, 0);
                if (content != null)
                {
                    HandleCollision(content);
                }
            }
        }

        private void HandleCollision(GameObject content)
        {
            if (content.TryGetComponent<IInteractable>(out var interactable))
            {
                interactable.OnPlayerContact(_playerHealth);
            }
        }

        private void RecycleSegmentsBehindCamera()
        {
            // Iterating backwards lets RemoveAt run without skipping elements.
            for (int i = _activeSegments.Count - 1; i >= 0; i--)
            {
                var segment = _activeSegments[i];
                // A segment is recycled only when it is entirely behind the despawn edge.
                if (segment.EndZ < -Config.DespawnDistance)
                {
                    // Content is pooled before the segment is returned, while the segment still
                    // holds its list.
                    _activeSegments.RemoveAt(i);
                    _contentSpawner.ReturnContentToPool(segment.GetSpawnedContent());
                    _segmentFactory.Return(segment);
                }
            }
        }

        private void SpawnSegmentsAhead()
        {
            float furthestZ = GetFurthestSegmentEndZ();
            while (furthestZ < Config.SpawnDistance)
            {
                var segment = SpawnSegmentAt(furthestZ);
                furthestZ = segment.EndZ;
            }
        }

        private float GetFurthestSegmentEndZ()
        {
            if (_activeSegments.Count == 0)
            {
                // With no segments, refilling starts at Z 0, not at the despawn edge used by the
                // initial fill.
                return 0f;
            }

            float furthest = float.MinValue;
            foreach (var segment in _activeSegments)
            {
                if (segment.EndZ > furthest)
                {
                    furthest = segment.EndZ;
                }
            }

            return furthest;
        }

        private void ReturnAllSegments()
        {
            foreach (var segment in _activeSegments)
            {
                _contentSpawner.ReturnContentToPool(segment.GetSpawnedContent());
                _segmentFactory.Return(segment);
            }

            _activeSegments.Clear();
        }

        // Update side count when battle state changes
        private void HandleSidesChanged(int newSides)
        {
            _currentSides = newSides;
        }

        private void OnDestroy()
        {
            if (_battleService != null)
            {
                _battleService.OnTubeSidesChanged -= HandleSidesChanged;
            }

            // Null-conditional, since the factory and spawner exist only if Activate ever ran.
            _contentSpawner?.Clear();
            _segmentFactory?.Clear();
            _activeSegments.Clear();
        }
    }
}
