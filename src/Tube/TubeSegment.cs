using System.Collections.Generic;
using UnityEngine;
using _Project.Code.Core.ObjectPool;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Battle.Strategies;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Spawning;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// A single poolable section of the tube containing a ring mesh.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class TubeSegment : PoolableMonoBehaviour
    {
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        private Mesh _mesh;
        private IConductor _conductor;
        private IColorService _colorService;
        private bool _strategiesInitialized;
        private int _sides;
        private float _radius;
        private float _segmentLength;
        private int _ringsPerSegment;
        private TubeVisualConfig _visualConfig;

        private static readonly int FillTintID = Shader.PropertyToID("_FillTint");
        private static readonly int WireTintID = Shader.PropertyToID("_WireTint");
        private static readonly int EmissionTintID = Shader.PropertyToID("_EmissionTint");

        /// <summary>
        /// Gets the Z position where this segment ends.
        /// </summary>
        public float EndZ => transform.position.z + _segmentLength;

        /// <summary>
        /// Gets the Z position where this segment starts.
        /// </summary>
        public float StartZ => transform.position.z;
        public float SegmentLength => _segmentLength;
        public int Sides => _sides;
        public float Radius => _radius;


        /// <summary>
        /// Gets the current segment configuration.
        /// </summary>
        public SegmentConfig SegmentConfig { get; private set; }

        // Track content objects spawned within this segment for collision/cleanup
        private List<GameObject> _spawnedContent = new List<GameObject>();

        // Grid-based content tracking for O(1) cell lookup during collision checks
        private Dictionary<(int side, int section), GameObject> _spawnedContentByCell
            = new Dictionary<(int, int), GameObject>();

        // Track which wire sections have already been collision-checked
        private HashSet<int> _checkedSections = new HashSet<int>();

        // Cached active strategies — populated once per config assignment, avoids per-frame LINQ
        private List<SegmentStrategy> _activeStrategies = new List<SegmentStrategy>();

        private void Awake()
        {
            _meshFilter = GetComponent<MeshFilter>();
            _meshRenderer = GetComponent<MeshRenderer>();
        }

        // Initialize segment geometry once; skip mesh regeneration on pool reuse unless params changed
        public void Initialize(int sides, float radius, float length, int ringsPerSegment, Material material, TubeVisualConfig visualConfig = null)
        {
            // Only regenerate mesh when geometry params actually changed
            bool geometryChanged = _sides != sides
                || _radius != radius
                || _segmentLength != length
                || _ringsPerSegment != ringsPerSegment
                || _mesh == null;

            if (geometryChanged)
            {
                _sides = sides;
                _radius = radius;
                _segmentLength = length;
                _ringsPerSegment = ringsPerSegment;

                if (_mesh != null)
                {
                    // The old generated mesh is destroyed explicitly because Unity does not
                    // release runtime meshes on its own.
                    Destroy(_mesh);
                }

                _mesh = TubeGenerator.GenerateTube(sides, radius, length, ringsPerSegment);
                _meshFilter.sharedMesh = _mesh;
            }

            _visualConfig = visualConfig;

            // One material slot per side, matching the generator's one submesh per side, so each
            // slot gets its own property block.
            var materials = new Material[sides];
            for (int i = 0; i < sides; i++)
            {
                materials[i] = material;
            }
            _meshRenderer.materials = materials;

            // Resolve colour service and apply via per-instance property block to avoid shared-material mutation
            ServiceLocator.TryGet<IColorService>(out _colorService);
            ApplyColors();
        }

        // Apply role-based colours to all material slots via per-instance property block
        private void ApplyColors()
        {
            // Without a visual config or a colour service, the previous tint stays on the
            // renderer.
            if (_visualConfig == null || _colorService == null)
            {
                return;
            }

            _propertyBlock ??= new MaterialPropertyBlock();

            var fillColor = _colorService.GetColor(_visualConfig.FillRole);
            var wireColor = _colorService.GetColor(_visualConfig.WireRole);
            var emissionColor = _colorService.GetHDRColor(_visualConfig.EmissionRole);

            _propertyBlock.SetColor(FillTintID, fillColor);
            _propertyBlock.SetColor(WireTintID, wireColor);
            _propertyBlock.SetColor(EmissionTintID, emissionColor);

            for (int i = 0; i < _sides; i++)
            {
                _meshRenderer.SetPropertyBlock(_propertyBlock, i);
            }
        }

        public void SetSegmentConfig(SegmentConfig config)
        {
            SegmentConfig = config;

            // Reset initialization flag when config changes so strategies get properly initialized
            _strategiesInitialized = false;

            // Rebuild cached strategy list on config change only — not per-frame
            _activeStrategies.Clear();
            if (config?.Strategies is { } strategies)
            {
                foreach (var s in strategies)
                {
                    if (s != null) _activeStrategies.Add(s);
                }
            }
        }

        private void Update()
        {
            if (_activeStrategies.Count == 0)
            {
                return;
            }

            // Lazy resolve conductor (may not be ready at Awake)
            if (_conductor == null && !ServiceLocator.TryGet<IConductor>(out _conductor))
            {
                return;
            }

            // Initialize strategies on first Update (after SetSegmentConfig is called)
            if (!_strategiesInitialized)
            {
                foreach (var strategy in _activeStrategies)
                {
                    strategy.Initialize(this);
                }
                _strategiesInitialized = true;
            }

            float deltaTime = Time.deltaTime;
            foreach (var strategy in _activeStrategies)
            {
                strategy.Execute(this, deltaTime, _conductor);
            }
        }

        /// <summary>
        /// Sets the list of content objects spawned within this segment.
        /// </summary>
        public void SetSpawnedContent(List<GameObject> content)
        {
            // Null is replaced by an empty list so clearing and returning to the pool never see
            // null.
            _spawnedContent = content ?? new List<GameObject>();
        }

        /// <summary>
        /// Gets the content objects spawned within this segment.
        /// </summary>
        public List<GameObject> GetSpawnedContent()
        {
            return _spawnedContent;
        }

        /// <summary>
        /// Removes a specific content object from this segment's tracking.
        /// </summary>
        public void RemoveSpawnedContent(GameObject obj)
        {
            _spawnedContent.Remove(obj);
        }

        /// <summary>
        /// Sets content at a specific grid cell (for collision detection).
        /// </summary>
        public void SetContentAtCell(int side, int section, GameObject content)
        {
            _spawnedContentByCell[(side, section)] = content;
        }

        /// <summary>
        /// Gets content at a specific grid cell (O(1) lookup).
        /// </summary>
        public GameObject GetContentAt(int side, int section)
        {
            return _spawnedContentByCell.TryGetValue((side, section), out var content) ? content : null;
        }

        /// <summary>
        /// Checks if the player has passed this wire section (marks as already checked).
        /// </summary>
        public bool HasSectionBeenChecked(int section)
        {
            return _checkedSections.Contains(section);
        }

        /// <summary>
        /// Marks a wire section as checked for collisions.
        /// </summary>
        public void MarkSectionChecked(int section)
        {
            _checkedSections.Add(section);
        }

        /// <summary>
        /// Called when this segment is spawned from the pool.
        /// </summary>
        public override void OnSpawnFromPool()
        {
            base.OnSpawnFromPool();
            // Re-resolve color service — ServiceLocator is unordered so it may not have been ready at first Initialize
            ServiceLocator.TryGet<IColorService>(out _colorService);
        }

        // Recycle segment by cleaning up strategies and clearing tracked data
        public override void OnReturnToPool()
        {
            // Strategies are cleaned up before the list is cleared, and the grid and checked
            // sections are reset, so a reused segment carries no content, collision marks or
            // leftover behaviour from its last use.
            base.OnReturnToPool();
            foreach (var strategy in _activeStrategies)
            {
                strategy.Cleanup(this);
            }

            _activeStrategies.Clear();
            _strategiesInitialized = false;

            _spawnedContent.Clear();
            _spawnedContentByCell.Clear();
            _checkedSections.Clear();

            SegmentConfig = null;
        }

        // Material property block reuse for performance and clean color application
        private MaterialPropertyBlock _propertyBlock;
    }
}
