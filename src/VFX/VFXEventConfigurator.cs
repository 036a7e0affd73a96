/*
 * Spawns pooled visual-effect prefabs in response to gameplay, input and conductor events from the
 * event bus. On enable, the designer list of responses becomes a lookup by event type plus one
 * pool per type. Every handler calls SpawnVFX with its type and either the event's position or
 * Vector3.zero. SpawnVFX takes an instance from that type's pool, records it in _spawned, and
 * starts a coroutine that releases it after the response's Duration. On disable, the pools are
 * cleared and any instance still in _spawned is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using _Project.Code.Core.Events;
using _Project.Code.Core.ObjectPool;
using _Project.Code.Gameplay.Services.Input;
using _Project.Code.Gameplay.Conductor;

namespace _Project.Code.Gameplay.VFX
{
    /// <summary>
    /// One designer-edited row. Rows whose EventType is None or whose prefab is unset are skipped
    /// when the map and pools are built.
    /// </summary>
    [Serializable]
    public class VFXEventResponse
    {
        [field: SerializeField] public GameplayEventType EventType { get; private set; }
        [field: SerializeField] public GameObject VFXPrefab { get; private set; }
        /// <summary>
        /// When false, effects spawn at this configurator's transform instead of at the event's
        /// position.
        /// </summary>
        [field: SerializeField] public bool UseEventPosition { get; private set; } = true;
        /// <summary>
        /// Seconds an instance stays out before it is released back to its pool.
        /// </summary>
        [field: SerializeField] public float Duration { get; private set; } = 2f;
        /// <summary>
        /// Passed to the pool constructor along with the create, release and destroy callbacks.
        /// </summary>
        [field: SerializeField] public int PoolSize { get; private set; } = 5;
    }

    public class VFXEventConfigurator : EventConfigurator
    {
        [SerializeField] private List<VFXEventResponse> _responses = new List<VFXEventResponse>();
        
        /// <summary>
        /// Filled from _responses in BuildResponseMap; SpawnVFX reads it without a null check.
        /// </summary>
        private Dictionary<GameplayEventType, VFXEventResponse> _responseMap;
        /// <summary>
        /// One pool per event type, created in InitializePools and emptied in ClearPools.
        /// </summary>
        private Dictionary<GameplayEventType, ObjectPool<Transform>> _pools;
        /// <summary>
        /// Instances handed out by SpawnVFX whose delayed release has not run yet.
        /// </summary>
        private readonly List<Transform> _spawned = new List<Transform>();

        protected override void OnEnable()
        {
            // Both dictionaries are rebuilt from _responses on every enable, before the base call,
            // so edits to the list take effect on the next enable.
            BuildResponseMap();
            InitializePools();
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Runs after the base call; a later enable builds fresh pools.
            ClearPools();
        }

        private void BuildResponseMap()
        {
            _responseMap = new Dictionary<GameplayEventType, VFXEventResponse>();
            foreach (VFXEventResponse response in _responses)
            {
                if (response.EventType != GameplayEventType.None && response.VFXPrefab != null)
                {
                    // Because this uses indexer assignment, a later row with the same EventType
                    // replaces an earlier one.
                    _responseMap[response.EventType] = response;
                }
            }
        }

        private void InitializePools()
        {
            _pools = new Dictionary<GameplayEventType, ObjectPool<Transform>>();
            foreach (VFXEventResponse response in _responses)
            {
                if (response.EventType != GameplayEventType.None && response.VFXPrefab != null)
                {
                    // Only the first valid row for a type creates a pool. That row's prefab and
                    // PoolSize are used even when BuildResponseMap kept a later row's Duration and
                    // UseEventPosition.
                    if (!_pools.ContainsKey(response.EventType))
                    {
                        // The create callback instantiates this row's prefab. The release callback
                        // deactivates the instance, and the destroy callback destroys its
                        // GameObject.
                        var prefab = response.VFXPrefab;
                        var pool = new ObjectPool<Transform>(
                            () => Instantiate(prefab).transform,
                            null,
                            (t) => t.gameObject.SetActive(false),
                            (t) => Destroy(t.gameObject),
                            true,
                            response.PoolSize,
                            10000
                        );
                        _pools[response.EventType] = pool;
                    }
                }
            }
        }
        
        private void ClearPools()
        {
            // Returns early when no pools have been built yet.
            if (_pools == null) return;
            
            foreach (var pool in _pools.Values)
            {
                pool.Clear();
            }
            _pools.Clear();

            // Instances still out have lost their return coroutine, so they go with the pools.
            foreach (var vfx in _spawned)
            {
                if (vfx != null) Destroy(vfx.gameObject);
            }
            _spawned.Clear();
        }

        /// <summary>
        /// Every subscription here needs a matching Unsubscribe in UnsubscribeFromEvents. Handlers
        /// that pass Vector3.zero spawn at the world origin when their row keeps UseEventPosition
        /// true, and at this transform otherwise.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            EventBus.Subscribe<CoinCollectedEvent>(this, e => SpawnVFX(GameplayEventType.CoinCollected, e.Position));
            EventBus.Subscribe<HealthPickedUpEvent>(this, e => SpawnVFX(GameplayEventType.HealthPickedUp, e.Position));
            EventBus.Subscribe<HitAndRightEvent>(this, e => SpawnVFX(GameplayEventType.HitAndRight, e.Position));
            EventBus.Subscribe<HitAndWrongEvent>(this, e => SpawnVFX(GameplayEventType.HitAndWrong, e.Position));
            EventBus.Subscribe<HitXorRightEvent>(this, e => SpawnVFX(GameplayEventType.HitXorRight, e.Position));
            EventBus.Subscribe<HitXorWrongEvent>(this, e => SpawnVFX(GameplayEventType.HitXorWrong, e.Position));
            EventBus.Subscribe<EnemyDefeatedEvent>(this, e => SpawnVFX(GameplayEventType.EnemyDefeated, e.Position));
            EventBus.Subscribe<PlayerDamagedEvent>(this, e => SpawnVFX(GameplayEventType.PlayerDamaged, e.Position));
            EventBus.Subscribe<PlayerHealthChangedEvent>(this, e => SpawnVFX(GameplayEventType.PlayerHealthChanged, Vector3.zero));
            EventBus.Subscribe<PlayerDefeatedEvent>(this, e => SpawnVFX(GameplayEventType.PlayerDefeated, e.Position));
            EventBus.Subscribe<ComboChangedEvent>(this, e => SpawnVFX(GameplayEventType.ComboChanged, Vector3.zero));
            EventBus.Subscribe<OrChargeChangedEvent>(this, e => SpawnVFX(GameplayEventType.OrChargeChanged, Vector3.zero));
            EventBus.Subscribe<ContentSpawnedEvent>(this, e => SpawnVFX(GameplayEventType.ContentSpawned, e.Position));
            EventBus.Subscribe<ContentDestroyedEvent>(this, e => SpawnVFX(GameplayEventType.ContentDestroyed, e.Position));
            EventBus.Subscribe<NegateActivatedEvent>(this, e => SpawnVFX(GameplayEventType.NegateActivated, Vector3.zero));
            EventBus.Subscribe<NegateEndedEvent>(this, e => SpawnVFX(GameplayEventType.NegateEnded, Vector3.zero));
            EventBus.Subscribe<OrBombActivatedEvent>(this, e => SpawnVFX(GameplayEventType.OrBombActivated, e.Position));
            EventBus.Subscribe<BossDamagedEvent>(this, e => SpawnVFX(GameplayEventType.BossDamaged, e.Position));
            EventBus.Subscribe<BossBlockedEvent>(this, e => SpawnVFX(GameplayEventType.BossBlocked, e.Position));
            EventBus.Subscribe<BossRingDestroyedEvent>(this, e => SpawnVFX(GameplayEventType.BossRingDestroyed, e.Position));
            EventBus.Subscribe<BossDefeatedEvent>(this, e => SpawnVFX(GameplayEventType.BossDefeated, e.Position));
            
            // Input Events
            EventBus.Subscribe<AttackAndEvent>(this, e => SpawnVFX(GameplayEventType.AttackAnd, Vector3.zero));
            EventBus.Subscribe<AttackOrEvent>(this, e => SpawnVFX(GameplayEventType.AttackOr, Vector3.zero));
            EventBus.Subscribe<AttackXOREvent>(this, e => SpawnVFX(GameplayEventType.AttackXor, Vector3.zero));
            EventBus.Subscribe<AttackNegateEvent>(this, e => SpawnVFX(GameplayEventType.AttackNegate, Vector3.zero));

            // Conductor Events
            EventBus.Subscribe<BeatEvent>(this, e => SpawnVFX(GameplayEventType.Beat, Vector3.zero));
            EventBus.Subscribe<DownbeatEvent>(this, e => SpawnVFX(GameplayEventType.Downbeat, Vector3.zero));
        }

        protected override void UnsubscribeFromEvents()
        {
            // Returns early when EventBus is null. Unsubscribe takes only the event type and this,
            // so the lambdas given to Subscribe never have to be stored.
            if (EventBus == null) return;
            
            EventBus.Unsubscribe<CoinCollectedEvent>(this);
            EventBus.Unsubscribe<HealthPickedUpEvent>(this);
            EventBus.Unsubscribe<HitAndRightEvent>(this);
            EventBus.Unsubscribe<HitAndWrongEvent>(this);
            EventBus.Unsubscribe<HitXorRightEvent>(this);
            EventBus.Unsubscribe<HitXorWrongEvent>(this);
            EventBus.Unsubscribe<EnemyDefeatedEvent>(this);
            EventBus.Unsubscribe<PlayerDamagedEvent>(this);
            EventBus.Unsubscribe<PlayerHealthChangedEvent>(this);
            EventBus.Unsubscribe<PlayerDefeatedEvent>(this);
            EventBus.Unsubscribe<ComboChangedEvent>(this);
            EventBus.Unsubscribe<OrChargeChangedEvent>(this);
            EventBus.Unsubscribe<ContentSpawnedEvent>(this);
            EventBus.Unsubscribe<ContentDestroyedEvent>(this);
            EventBus.Unsubscribe<NegateActivatedEvent>(this);
            EventBus.Unsubscribe<NegateEndedEvent>(this);
            EventBus.Unsubscribe<OrBombActivatedEvent>(this);
            EventBus.Unsubscribe<BossDamagedEvent>(this);
            EventBus.Unsubscribe<BossBlockedEvent>(this);
            EventBus.Unsubscribe<BossRingDestroyedEvent>(this);
            EventBus.Unsubscribe<BossDefeatedEvent>(this);
            
            EventBus.Unsubscribe<AttackAndEvent>(this);
            EventBus.Unsubscribe<AttackOrEvent>(this);
            EventBus.Unsubscribe<AttackXOREvent>(this);
            EventBus.Unsubscribe<AttackNegateEvent>(this);

            EventBus.Unsubscribe<BeatEvent>(this);
            EventBus.Unsubscribe<DownbeatEvent>(this);
        }

        /// <summary>
        /// Returns without spawning when the type has no row in the map or no pool. For example,
        /// with UseEventPosition false and the configurator at (0, 2, 0), a coin effect appears at
        /// (0, 2, 0) wherever the coin was.
        /// </summary>
        private void SpawnVFX(GameplayEventType eventType, Vector3 position)
        {
            if (!_responseMap.TryGetValue(eventType, out VFXEventResponse response))
                return;

            if (!_pools.TryGetValue(eventType, out var pool))
                return;

            Vector3 spawnPosition = response.UseEventPosition ? position : transform.position;
            // Instances are requested with identity rotation.
            Transform vfx = pool.Get(spawnPosition, Quaternion.identity);
            _spawned.Add(vfx);
            // The return coroutine runs on this component, so disabling it stops pending returns;
            // ClearPools destroys those instances instead.
            StartCoroutine(ReturnToPoolAfterDelay(pool, vfx, response.Duration));
        }
        
        /// <summary>
        /// Waits in scaled time, then removes the instance from _spawned before releasing it. The
        /// null check skips the release for an instance that was already destroyed, while the
        /// removal still runs.
        /// </summary>
        private System.Collections.IEnumerator ReturnToPoolAfterDelay(ObjectPool<Transform> pool, Transform vfx, float delay)
        {
            yield return new WaitForSeconds(delay);
            _spawned.Remove(vfx);
            if (vfx != null)
            {
                pool.Release(vfx);
            }
        }
    }
}
