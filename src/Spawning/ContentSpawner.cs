/*
 * Places one bar of pattern content on a tube segment and takes it back later. For each side,
 * SpawnContentForSegment resolves the cell's legend entry and shifts the side by the bar's lane
 * offset. It then takes an instance from a per-id PooledFactory, poses it on the tube face,
 * initialises its components and records it in the segment. Wall entries are also stretched across
 * the lane, and that change is stored per object so ReturnContentToPool can undo it before the
 * object goes back to its pool.
 */
using System.Collections.Generic;
using _Project.Code.Core.Events;
using _Project.Code.Core.Factory;
using _Project.Code.Core.ObjectPool;
using _Project.Code.Core.Services;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Interactables;
using _Project.Code.Gameplay.Tube;
using UnityEngine;

namespace _Project.Code.Gameplay.Spawning
{
    /// <summary>
    /// Creates and manages pooled PoolableMonoBehaviour instances.
    /// Uses the shared factory/pool infrastructure for standardized lifecycle.
    /// </summary>
    public class ContentSpawner
    {
        /// <summary>
        /// Starting size and cap given to every per-id factory.
        /// </summary>
        private const int InitialPoolSize = 10;
        private const int MaxPoolSize = 50;

        private readonly TubeConfig _tubeConfig;
        /// <summary>
        /// Keyed by legend id. A factory is built from the prefab passed the first time an id is
        /// seen and is reused for that id, whatever prefab later calls pass.
        /// </summary>
        private readonly Dictionary<string, PooledFactory<PoolableMonoBehaviour>> _factories = new();

        public ContentSpawner(TubeConfig tubeConfig)
        {
            _tubeConfig = tubeConfig;
        }

        /// <summary>
        /// Returns the objects spawned for this bar. The list is empty when the pattern or its
        /// legend is missing, and empty cells or entries without a prefab are skipped.
        /// </summary>
        public List<GameObject> SpawnContentForSegment(PatternBarInfo barInfo, TubeSegment segment)
        {
            var spawned = new List<GameObject>();
            var config = barInfo.Pattern;

            if (config == null || config.Legend == null)
            {
                return spawned;
            }

            var segmentZ = segment.StartZ;
            var sides = config.Sides;

            for (var side = 0; side < sides; side++)
            {
                var legendId = config.GetCell(side, barInfo.Bar);

                if (string.IsNullOrEmpty(legendId))
                {
                    continue;
                }

                var entry = config.Legend.GetEntry(legendId);
                if (entry?.Prefab == null)
                {
                    continue;
                }

                // Rotates the pattern around the tube. With 8 sides, side 6 and lane offset 3 land
                // on visual lane (6 + 3) % 8 = 1.
                var visualSide = (side + barInfo.LaneOffset) % sides;
                var position = CalculateLanePosition(visualSide, sides, segmentZ);
                var rotation = CalculateLaneRotation(visualSide, sides);

                GameObject spawnedObj = null;

                if (entry.Fill == FillMode.Wall)
                {
                    var laneWidth = CalculateLaneWidth(sides);
                    var wallInstance = GetFromPool(legendId, entry.Prefab, position, rotation, segment.transform);

                    spawned.Add(wallInstance.gameObject);
                    InitializeContent(wallInstance, segment, visualSide);
                    FillWallToWidth(wallInstance.gameObject, laneWidth);
                    spawnedObj = wallInstance.gameObject;
                }
                else
                {
                    var instance = GetFromPool(legendId, entry.Prefab, position, rotation, segment.transform);

                    spawned.Add(instance.gameObject);
                    InitializeContent(instance, segment, visualSide);
                    spawnedObj = instance.gameObject;
                }

                if (spawnedObj != null)
                {
                    // The object is recorded under the visual lane, not the pattern side, in row 0
                    // of the segment.
                    segment.SetContentAtCell(visualSide, 0, spawnedObj);
                    PublishContentEvent(new ContentSpawnedEvent { Position = spawnedObj.transform.position });
                }
            }

            return spawned;
        }

        /// <summary>
        /// Null entries are skipped, and the caller's list is emptied at the end.
        /// </summary>
        public void ReturnContentToPool(List<GameObject> spawnedObjects)
        {
            if (spawnedObjects == null)
            {
                return;
            }

            foreach (var obj in spawnedObjects)
            {
                if (obj == null) continue;

                // Runs before pooling, so a reused instance starts with its original collider
                // width and without extra tile copies.
                CleanupWallFill(obj);
                PublishContentEvent(new ContentDestroyedEvent { Position = obj.transform.position });

                // Try to return to factory pool
                if (obj.TryGetComponent<PoolableMonoBehaviour>(out var poolable))
                {
                    // The object is detached first so it no longer moves with, or is destroyed
                    // along with, the segment's transform.
                    poolable.transform.SetParent(null);
                    PooledFactory<PoolableMonoBehaviour>.TryReturn(poolable);
                }
            }

            spawnedObjects.Clear();
        }

        /// <summary>
        /// Clears every factory and drops them, so the next spawn of any id builds a new factory.
        /// Wall-fill records are left as they are.
        /// </summary>
        public void Clear()
        {
            foreach (var factory in _factories.Values)
            {
                factory.Clear();
            }

            _factories.Clear();
        }

        private static void PublishContentEvent<T>(T evt)
        {
            if (ServiceLocator.TryGet<IEventBus>(out var eventBus))
            {
                eventBus.Publish(evt);
            }
        }

        private void InitializeContent(PoolableMonoBehaviour spawned, TubeSegment segment, int laneIndex)
        {
            if (spawned.TryGetComponent<InteractableBase>(out var interactable))
            {
                interactable.Initialize(laneIndex);
            }

            if (spawned.TryGetComponent<EnemyContent>(out var enemy))
            {
                enemy.SetSegment(segment);
            }
        }

        /// <summary>
        /// For example, radius 5 and 8 sides give a lane width of 2·5·sin(π/8) ≈ 3.83. That makes
        /// floor(3.83) = 3 tiles, the existing visual child plus two copies, centred near -1.28, 0
        /// and 1.28. The collider's x size becomes the lane width, and its old value is kept for
        /// restoring.
        /// </summary>
        private void FillWallToWidth(GameObject obj, float laneWidth)
        {
            var visualChild = FindVisualChild(obj.transform);
            if (visualChild == null)
            {
                Debug.LogWarning($"[ContentSpawner] No visual child found for wall fill on {obj.name}");
                return;
            }

            var data = new WallFillData
            {
                TiledChildren = new List<Transform>(),
                OriginalChild = visualChild
            };

            if (obj.TryGetComponent<BoxCollider>(out var collider))
            {
                data.Collider = collider;
                data.OriginalSizeX = collider.size.x;
                var size = collider.size;
                size.x = laneWidth;
                collider.size = size;
            }

            var prefabWidth = GetPrefabWidth();
            // At least one tile is placed, even when the lane is narrower than one prefab width.
            var count = Mathf.Max(1, Mathf.FloorToInt(laneWidth / prefabWidth));

            for (var i = 0; i < count; i++)
            {
                Transform fillChild;
                if (i == 0)
                {
                    fillChild = visualChild;
                }
                else
                {
                    fillChild = Object.Instantiate(visualChild, obj.transform);
                }

                var offset = CalculateFillOffset(i, count, laneWidth);
                fillChild.localPosition = new Vector3(offset, visualChild.localPosition.y, visualChild.localPosition.z);
                fillChild.gameObject.SetActive(true);

                data.TiledChildren.Add(fillChild);
            }

            _wallFillData[obj] = data;
        }

        /// <summary>
        /// Prefers the first active child and falls back to the first child if none is active.
        /// </summary>
        private Transform FindVisualChild(Transform parent)
        {
            if (parent.childCount == 0)
            {
                return null;
            }

            for (var i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    return child;
                }
            }

            return parent.GetChild(0);
        }

        private void CleanupWallFill(GameObject obj)
        {
            if (!_wallFillData.TryGetValue(obj, out var data))
            {
                return;
            }

            // Stops before index 0, the original child, and destroys only the copies.
            for (var i = data.TiledChildren.Count - 1; i > 0; i--)
            {
                if (data.TiledChildren[i] != null && data.TiledChildren[i] != data.OriginalChild)
                {
                    Object.Destroy(data.TiledChildren[i].gameObject);
                }
            }

            if (data.Collider != null)
            {
                var size = data.Collider.size;
                size.x = data.OriginalSizeX;
                data.Collider.size = size;
            }

            if (data.OriginalChild != null)
            {
                data.OriginalChild.gameObject.SetActive(true);
            }

            _wallFillData.Remove(obj);
        }

        /// <summary>
        /// Records what FillWallToWidth changed on one object, which is enough to restore the
        /// collider and remove the copies.
        /// </summary>
        private struct WallFillData
        {
            public BoxCollider Collider;
            public float OriginalSizeX;
            public List<Transform> TiledChildren;
            public Transform OriginalChild;
        }

        /// <summary>
        /// An entry exists only from the time an object is filled until CleanupWallFill runs for
        /// it.
        /// </summary>
        private readonly Dictionary<GameObject, WallFillData> _wallFillData = new();

        /// <summary>
        /// On first use of an id, builds its factory from the prefab's PoolableMonoBehaviour, then
        /// spawns at the given pose and parents the instance to the segment.
        /// </summary>
        private PoolableMonoBehaviour GetFromPool(string legendId, GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (!_factories.TryGetValue(legendId, out var factory))
            {
                factory = new PooledFactory<PoolableMonoBehaviour>(
                    prefab.GetComponent<PoolableMonoBehaviour>(),
                    InitialPoolSize,
                    MaxPoolSize);
                _factories[legendId] = factory;
            }

            var instance = factory.Create(position, rotation);
            instance.transform.SetParent(parent);
            return instance;
        }

        /// <summary>
        /// Places content at TubeMath's apothem for Radius and the side count, halfway along the
        /// segment at StartZ + SegmentLength / 2.
        /// </summary>
        private Vector3 CalculateLanePosition(int lane, int sides, float segmentStartZ)
        {
            var angleRad = TubeMath.LaneToAngle(lane, sides);
            var halfLength = _tubeConfig.SegmentLength / 2f;
            var apothem = TubeMath.GetApothem(_tubeConfig.Radius, sides);

            return TubeMath.GetPositionOnTube(angleRad, apothem, segmentStartZ + halfLength);
        }

        private Quaternion CalculateLaneRotation(int lane, int sides)
        {
            return TubeMath.GetRotationOnTube(TubeMath.LaneToAngle(lane, sides));
        }

        /// <summary>
        /// Side length of a regular n-gon whose circumradius is Radius, which is 2r·sin(π/n).
        /// </summary>
        private float CalculateLaneWidth(int sides)
        {
            return 2f * _tubeConfig.Radius * Mathf.Sin(Mathf.PI / sides);
        }

        /// <summary>
        /// Fixed at 1, so the tile count is the lane width rounded down.
        /// </summary>
        private float GetPrefabWidth()
        {
            return 1f;
        }

        /// <summary>
        /// Returns the centres of count equal slices across the lane, -w/2 + t/2 + i·t with t =
        /// w/count. A single tile sits at 0.
        /// </summary>
        private float CalculateFillOffset(int index, int count, float laneWidth)
        {
            if (count <= 1)
            {
                return 0f;
            }

            var tileWidth = laneWidth / count;
            return -laneWidth / 2f + tileWidth / 2f + (index * tileWidth);
        }
    }
}
