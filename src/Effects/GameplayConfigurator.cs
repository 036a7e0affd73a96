/*
 * Routes gameplay, input and conductor events from the EventBus to visual effects. An inspector
 * list pairs event types with effect configs, and OnEnable folds that list into a dictionary
 * before waiting for the effects service. The handlers installed by SubscribeToEvents each pass a
 * fixed event type to TriggerEffect, which looks up the dictionary and hands the matching config
 * to the service. UnsubscribeFromEvents removes the same set of handlers, keyed on this instance.
 * An event whose type has no mapping does nothing.
 */
using System;
using System.Collections.Generic;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Services.Input;
using UnityEngine;

namespace _Project.Code.Gameplay.Effects
{
    /// <summary>
    /// Configuration for a single event-response mapping.
    /// </summary>
    [Serializable]
    public class GameplayEventResponse
    {
        /// <summary>
        /// BuildEffectMap skips entries left at None, so those entries never reach the map.
        /// </summary>
        [field: SerializeField] public GameplayEventType EventType { get; private set; }
        /// <summary>
        /// BuildEffectMap also skips an entry with no effect assigned, which leaves that event type
        /// unmapped.
        /// </summary>
        [field: SerializeField] public GameplayEffectConfig Effect { get; private set; }
    }

    /// <summary>
    /// Listens to gameplay events and applies visual effects.
    /// </summary>
    public class GameplayConfigurator : EventConfigurator
    {
        /// <summary>
        /// Authored in the inspector and read only by BuildEffectMap, so changes made while the
        /// component is enabled take effect at the next OnEnable, when the map is rebuilt.
        /// </summary>
        [SerializeField] private List<GameplayEventResponse> _responses = new List<GameplayEventResponse>();

        /// <summary>
        /// Null until ServiceLocator.WaitFor completes, and TriggerEffect checks it before every
        /// use.
        /// </summary>
        private IEffectsService _effectsService;
        private Dictionary<GameplayEventType, GameplayEffectConfig> _effectMap;

        /// <summary>
        /// async void so Unity can call it; the map is built before the await so TriggerEffect
        /// never sees a null map, and base.OnEnable (which subscribes) runs only after the effects
        /// service resolves, if the component is still enabled then.
        /// </summary>
        protected override async void OnEnable()
        {
            BuildEffectMap();
            _effectsService = await ServiceLocator.WaitFor<IEffectsService>();
            // Disabled or destroyed during the wait: OnDisable has already run, so nothing is
            // subscribed that it would have to remove.
            if (this == null || !isActiveAndEnabled) return;
            base.OnEnable();
        }

        /// <summary>
        /// Replaces the map with a fresh dictionary on every call, so entries removed from
        /// _responses since the last enable do not linger.
        /// </summary>
        private void BuildEffectMap()
        {
            _effectMap = new Dictionary<GameplayEventType, GameplayEffectConfig>();
            foreach (var response in _responses)
            {
                if (response.EventType != GameplayEventType.None && response.Effect != null)
                {
                    // Uses indexer assignment rather than Add, so duplicate event types do not
                    // throw and the later list entry wins. For example, entries [CoinCollected→A,
                    // CoinCollected→B] leave CoinCollected mapped to B only.
                    _effectMap[response.EventType] = response.Effect;
                }
            }
        }

        /// <summary>
        /// Every handler ignores its payload and forwards only a fixed GameplayEventType. Each
        /// handler is registered with this instance as owner, so the matching
        /// Unsubscribe&lt;T&gt;(this) calls can remove it. Adding an event takes edits kept in
        /// step: a GameplayEventType member, a Subscribe line here, an Unsubscribe line in
        /// UnsubscribeFromEvents, and a list entry to map it.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            // Core / Gameplay events
            EventBus.Subscribe<CoinCollectedEvent>(this, _ => TriggerEffect(GameplayEventType.CoinCollected));
            EventBus.Subscribe<HealthPickedUpEvent>(this, _ => TriggerEffect(GameplayEventType.HealthPickedUp));
            EventBus.Subscribe<HitAndRightEvent>(this, _ => TriggerEffect(GameplayEventType.HitAndRight));
            EventBus.Subscribe<HitAndWrongEvent>(this, _ => TriggerEffect(GameplayEventType.HitAndWrong));
            EventBus.Subscribe<HitXorRightEvent>(this, _ => TriggerEffect(GameplayEventType.HitXorRight));
            EventBus.Subscribe<HitXorWrongEvent>(this, _ => TriggerEffect(GameplayEventType.HitXorWrong));
            EventBus.Subscribe<EnemyDefeatedEvent>(this, _ => TriggerEffect(GameplayEventType.EnemyDefeated));
            EventBus.Subscribe<PlayerDamagedEvent>(this, _ => TriggerEffect(GameplayEventType.PlayerDamaged));
            EventBus.Subscribe<PlayerHealthChangedEvent>(this, _ => TriggerEffect(GameplayEventType.PlayerHealthChanged));
            EventBus.Subscribe<PlayerDefeatedEvent>(this, _ => TriggerEffect(GameplayEventType.PlayerDefeated));
            EventBus.Subscribe<ComboChangedEvent>(this, _ => TriggerEffect(GameplayEventType.ComboChanged));
            EventBus.Subscribe<OrChargeChangedEvent>(this, _ => TriggerEffect(GameplayEventType.OrChargeChanged));
            EventBus.Subscribe<ContentSpawnedEvent>(this, _ => TriggerEffect(GameplayEventType.ContentSpawned));
            EventBus.Subscribe<ContentDestroyedEvent>(this, _ => TriggerEffect(GameplayEventType.ContentDestroyed));
            EventBus.Subscribe<NegateActivatedEvent>(this, _ => TriggerEffect(GameplayEventType.NegateActivated));
            EventBus.Subscribe<NegateEndedEvent>(this, _ => TriggerEffect(GameplayEventType.NegateEnded));
            EventBus.Subscribe<OrBombActivatedEvent>(this, _ => TriggerEffect(GameplayEventType.OrBombActivated));
            EventBus.Subscribe<BossDamagedEvent>(this, _ => TriggerEffect(GameplayEventType.BossDamaged));
            EventBus.Subscribe<BossBlockedEvent>(this, _ => TriggerEffect(GameplayEventType.BossBlocked));
            EventBus.Subscribe<BossRingDestroyedEvent>(this, _ => TriggerEffect(GameplayEventType.BossRingDestroyed));
            EventBus.Subscribe<BossDefeatedEvent>(this, _ => TriggerEffect(GameplayEventType.BossDefeated));

            // Input events
            EventBus.Subscribe<AttackAndEvent>(this, _ => TriggerEffect(GameplayEventType.AttackAnd));
            EventBus.Subscribe<AttackOrEvent>(this, _ => TriggerEffect(GameplayEventType.AttackOr));
            EventBus.Subscribe<AttackXOREvent>(this, _ => TriggerEffect(GameplayEventType.AttackXor));
            EventBus.Subscribe<AttackNegateEvent>(this, _ => TriggerEffect(GameplayEventType.AttackNegate));

            // Gameplay conductor events
            EventBus.Subscribe<BeatEvent>(this, _ => TriggerEffect(GameplayEventType.Beat));
            EventBus.Subscribe<DownbeatEvent>(this, _ => TriggerEffect(GameplayEventType.Downbeat));
        }

        protected override void UnsubscribeFromEvents()
        {
            // Returns quietly when there is no bus, so this method does not throw when no bus was
            // set.
            if (EventBus == null)
                return;

            // This list must mirror SubscribeToEvents type for type. A type subscribed there but
            // missing here keeps its handler registered after this method runs.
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

        private void TriggerEffect(GameplayEventType eventType)
        {
            // Unmapped event types, such as Beat when no entry names it, fall out at TryGetValue.
            // The map itself is non-null here because OnEnable builds it before anything
            // subscribes.
            if (_effectsService == null || !_effectMap.TryGetValue(eventType, out var effect))
                return;

            // The same config asset is passed on every firing, so each repeat of an event, such as
            // every Beat, makes another ApplyEffect call.
            _effectsService.ApplyEffect(effect, null);
        }
    }
}
