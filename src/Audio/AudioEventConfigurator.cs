/*
 * Turns gameplay events from the event bus into sound effects. When the component is enabled, two
 * inspector lists are indexed by GameplayEventType: one of direct clip responses and one of
 * SFX-bank responses. Each subscribed event then funnels into TriggerAudio with its event type and
 * a position. The audio service comes from the ServiceLocator and is looked up again lazily while
 * it is missing. The subscribe and unsubscribe lists must name the same event types.
 */
using System.Collections.Generic;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Services.Input;
using DG.Tweening;
using UnityEngine;

namespace _Project.Code.Gameplay.Audio
{
  public class AudioEventConfigurator : EventConfigurator
  {
    [Header("Direct SFX")]
    [SerializeField] private List<AudioEventResponse> _responses = new();
    
    [Header("SFX Bank Triggers")]
    [SerializeField] private List<SfxBankResponse> _bankResponses = new();
    
    /// <summary>
    /// Null until the first OnEnable, which is why TriggerAudio checks it before use; rebuilt on
    /// every enable, so inspector edits to _responses take effect after a disable and enable.
    /// </summary>
    private Dictionary<GameplayEventType, AudioEventResponse> _responseMap;
    private Dictionary<GameplayEventType, SfxBankResponse> _bankMap;
    /// <summary>
    /// May stay null if no audio service is registered yet; TriggerAudio retries the lookup on each
    /// call while it is null.
    /// </summary>
    private IAudioService _audioService;
    
    /// <summary>
    /// The maps and the service are prepared before base.OnEnable, so they are already in place
    /// when control passes to the base class.
    /// </summary>
    protected override void OnEnable()
    {
      BuildResponseMap();
      BuildBankMap();
      TryGetAudioService();
      
      base.OnEnable();
    }

    private void BuildResponseMap()
    {
      _responseMap = new Dictionary<GameplayEventType, AudioEventResponse>();
      
      foreach (var response in _responses)
      {
        // Entries with event type None or without a clip are dropped; for duplicate event types
        // the last entry in the list wins, because the indexer overwrites earlier ones.
        if (response.EventType != GameplayEventType.None && response.Clip != null)
        {
          _responseMap[response.EventType] = response;
        }
      }
    }
    
    private void BuildBankMap()
    {
      _bankMap = new Dictionary<GameplayEventType, SfxBankResponse>();
      
      foreach (var response in _bankResponses)
      {
        // Only None is filtered here, since bank entries pick a SfxType instead of holding a clip;
        // duplicates also resolve to the last entry.
        if (response.EventType != GameplayEventType.None)
        {
          _bankMap[response.EventType] = response;
        }
      }
    }

    private void TryGetAudioService()
    {
      // A failed lookup just leaves _audioService null without raising an error.
      ServiceLocator.TryGet(out _audioService);
    }

    /// <summary>
    /// Events that carry a Position pass it on. Health, combo, charge, negate, attack and beat
    /// events pass Vector3.zero instead, which TriggerAudio reads as having no position.
    /// </summary>
    protected override void SubscribeToEvents()
    {
      EventBus.Subscribe<CoinCollectedEvent>(this, e => TriggerAudio(GameplayEventType.CoinCollected, e.Position));
      EventBus.Subscribe<HealthPickedUpEvent>(this, e => TriggerAudio(GameplayEventType.HealthPickedUp, e.Position));
      
      EventBus.Subscribe<HitAndRightEvent>( this, e => TriggerAudio(GameplayEventType.HitAndRight, e.Position));
      EventBus.Subscribe<HitAndWrongEvent>( this, e => TriggerAudio(GameplayEventType.HitAndWrong, e.Position));
      EventBus.Subscribe<HitXorRightEvent>( this, e => TriggerAudio(GameplayEventType.HitXorRight, e.Position));
      EventBus.Subscribe<HitXorWrongEvent>( this, e => TriggerAudio(GameplayEventType.HitXorWrong, e.Position));	
      EventBus.Subscribe<EnemyDefeatedEvent>(this, e => TriggerAudio(GameplayEventType.EnemyDefeated, e.Position));
      
      EventBus.Subscribe<PlayerDamagedEvent>(this, e => TriggerAudio(GameplayEventType.PlayerDamaged, e.Position));
      EventBus.Subscribe<PlayerHealthChangedEvent>(this, e => TriggerAudio(GameplayEventType.PlayerHealthChanged, Vector3.zero));
      EventBus.Subscribe<PlayerDefeatedEvent>(this, e => TriggerAudio(GameplayEventType.PlayerDefeated, e.Position));
      
      EventBus.Subscribe<ComboChangedEvent>(this, e => TriggerAudio(GameplayEventType.ComboChanged, Vector3.zero));
      
      EventBus.Subscribe<OrChargeChangedEvent>(this, e => TriggerAudio(GameplayEventType.OrChargeChanged, Vector3.zero));
      
      EventBus.Subscribe<ContentSpawnedEvent>(this, e => TriggerAudio(GameplayEventType.ContentSpawned, e.Position));
      EventBus.Subscribe<ContentDestroyedEvent>(this, e => TriggerAudio(GameplayEventType.ContentDestroyed, e.Position));
      
      EventBus.Subscribe<NegateActivatedEvent>(this, e => TriggerAudio(GameplayEventType.NegateActivated, Vector3.zero));
      EventBus.Subscribe<NegateEndedEvent>(this, e => TriggerAudio(GameplayEventType.NegateEnded, Vector3.zero));
      EventBus.Subscribe<OrBombActivatedEvent>(this, e => TriggerAudio(GameplayEventType.OrBombActivated, e.Position));
      
      EventBus.Subscribe<BossDamagedEvent>(this, e => TriggerAudio(GameplayEventType.BossDamaged, e.Position));
      EventBus.Subscribe<BossBlockedEvent>(this, e => TriggerAudio(GameplayEventType.BossBlocked, e.Position));
      EventBus.Subscribe<BossRingDestroyedEvent>(this, e => TriggerAudio(GameplayEventType.BossRingDestroyed, e.Position));
      EventBus.Subscribe<BossDefeatedEvent>(this, e => TriggerAudio(GameplayEventType.BossDefeated, e.Position));
      
      EventBus.Subscribe<AttackAndEvent>(this, e => TriggerAudio(GameplayEventType.AttackAnd, Vector3.zero));
      EventBus.Subscribe<AttackOrEvent>(this, e => TriggerAudio(GameplayEventType.AttackOr, Vector3.zero));
      EventBus.Subscribe<AttackXOREvent>(this, e => TriggerAudio(GameplayEventType.AttackXor, Vector3.zero));
      EventBus.Subscribe<AttackNegateEvent>(this, e => TriggerAudio(GameplayEventType.AttackNegate, Vector3.zero));
      
      EventBus.Subscribe<BeatEvent>(this, e => TriggerAudio(GameplayEventType.Beat, Vector3.zero));
      EventBus.Subscribe<DownbeatEvent>(this, e => TriggerAudio(GameplayEventType.Downbeat, Vector3.zero));
    }

    /// <summary>
    /// Must mirror SubscribeToEvents type for type, since any event type left out here is never
    /// unsubscribed for this component. The null check returns early if the bus is already gone.
    /// </summary>
    protected override void UnsubscribeFromEvents()
    {
      if (EventBus == null)
        return;
        
      EventBus.Unsubscribe<CoinCollectedEvent>(this);
      EventBus.Unsubscribe<HealthPickedUpEvent>(this);
      
      EventBus.Unsubscribe<HitAndRightEvent>(this);
      EventBus.Unsubscribe<HitAndWrongEvent>(this);
      EventBus.Unsubscribe<HitXorRightEvent>( this);
      EventBus.Unsubscribe<HitXorWrongEvent>( this);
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

    private void TriggerAudio(GameplayEventType eventType, Vector3 position)
    {
      // Retrying here covers the case where the service registers after this component was
      // enabled, so sounds start working once it appears.
      if (_audioService == null)
      {
        ServiceLocator.TryGet(out _audioService);
      }
      
      if (_audioService == null)
        return;
        
      // Try direct response first
      if (_responseMap != null && _responseMap.TryGetValue(eventType, out var response))
      {
        if (response.Clip != null)
        {
          // Vector3.zero doubles as no position. For example, a UsePosition entry for
          // ComboChanged, or a hit that really happens at the world origin, falls back to the
          // non-positional PlaySfx.
          if (response.UsePosition && position != Vector3.zero)
          {
            _audioService.PlaySfxAtPosition(response.Clip, position);
          }
          else
          {
            _audioService.PlaySfx(response.Clip);
          }
        }
      }
      
      // Also check bank responses
      if (_bankMap != null && _bankMap.TryGetValue(eventType, out var bankResponse))
      {
        // Every SfxType other than Positive plays the negative bank sound. This block runs
        // independently of the direct-clip block above, so an event type listed in both
        // collections plays two sounds.
        if (bankResponse.SfxType == SfxType.Positive)
        {
          _audioService.PlayPositiveSfx();
        }
        else
        {
          _audioService.PlayNegativeSfx();
        }
      }
    }
  }
}
