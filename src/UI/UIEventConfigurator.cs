/*
 * Turns gameplay events from the event bus into short UI Toolkit animations on named elements of
 * one UIDocument. Each handler ignores the event's data and passes a fixed type-name string to
 * TriggerReaction. TriggerReaction finds the first mapping with that name, queries the root for
 * the element the mapping names, and starts the coroutine for the mapping's reaction type. Flash,
 * Shake and Pulse update the element every frame for the mapping's Duration and then write a
 * resting value back. While no root has been captured, events are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using _Project.Code.Core.Events;

namespace _Project.Code.Gameplay.UI
{
    /// <summary>
    /// One designer-edited row that links an event type name to a reaction on a named element.
    /// EventTypeName must match the handler's string exactly, because FindMapping uses ordinary
    /// string equality.
    /// </summary>
    [Serializable]
    public class UIEventMapping
    {
        [field: SerializeField] public string EventTypeName { get; private set; }
        [field: SerializeField] public UIReactionType ReactionType { get; private set; }
        [field: SerializeField] public string UIElementName { get; private set; }
        /// <summary>
        /// Seconds the animation runs. Zero or less skips the animation loop, so only the resting
        /// value is written.
        /// </summary>
        [field: SerializeField] public float Duration { get; private set; } = 0.3f;
        /// <summary>
        /// Scales each effect: how far the flash colour moves toward white, 5 pixels of maximum
        /// shake per unit, and 0.2 of extra pulse scale per unit.
        /// </summary>
        [field: SerializeField] public float Intensity { get; private set; } = 1f;
    }

    public class UIEventConfigurator : EventConfigurator
    {
        [SerializeField] private UIDocument _uiDocument;
        /// <summary>
        /// Searched in order on every event. If an EventTypeName repeats, only the first row with
        /// it is used.
        /// </summary>
        [SerializeField] private List<UIEventMapping> _mappings = new List<UIEventMapping>();
        
        /// <summary>
        /// Root of the UIDocument's visual tree, set in OnEnable; every element lookup starts here.
        /// </summary>
        private VisualElement _root;

        protected override void OnEnable()
        {
            // With no UIDocument assigned, _root keeps its previous value. That value starts as
            // null, which makes TriggerReaction ignore every event.
            if (_uiDocument != null)
            {
                _root = _uiDocument.rootVisualElement;
            }
            
            base.OnEnable();
        }

        /// <summary>
        /// Each subscription here needs a matching Unsubscribe call in UnsubscribeFromEvents.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            // Subscribe to gameplay events and trigger UI reactions
            EventBus.Subscribe<CoinCollectedEvent>(this, OnCoinCollected);
            EventBus.Subscribe<HealthPickedUpEvent>(this, OnHealthPickedUp);
            EventBus.Subscribe<HitAndRightEvent>(this, OnHitAndRight);
            EventBus.Subscribe<HitAndWrongEvent>(this, OnHitAndWrong);
            EventBus.Subscribe<HitXorRightEvent>(this, OnHitXorRight);
            EventBus.Subscribe<HitXorWrongEvent>(this, OnHitXorWrong);
            EventBus.Subscribe<PlayerDamagedEvent>(this, OnPlayerDamaged);
            EventBus.Subscribe<PlayerHealthChangedEvent>(this, OnPlayerHealthChanged);
            EventBus.Subscribe<PlayerDefeatedEvent>(this, OnPlayerDefeated);
            EventBus.Subscribe<ComboChangedEvent>(this, OnComboChanged);
            EventBus.Subscribe<OrChargeChangedEvent>(this, OnOrChargeChanged);
            EventBus.Subscribe<NegateActivatedEvent>(this, OnNegateActivated);
            EventBus.Subscribe<NegateEndedEvent>(this, OnNegateEnded);
            EventBus.Subscribe<OrBombActivatedEvent>(this, OnOrBombActivated);
        }

        protected override void UnsubscribeFromEvents()
        {
            // Returns early when EventBus is null. Unsubscribe takes only the event type and this,
            // so no handler references have to be kept.
            if (EventBus == null) return;
            
            EventBus.Unsubscribe<CoinCollectedEvent>(this);
            EventBus.Unsubscribe<HealthPickedUpEvent>(this);
            EventBus.Unsubscribe<HitAndRightEvent>(this);
            EventBus.Unsubscribe<HitAndWrongEvent>(this);
            EventBus.Unsubscribe<HitXorRightEvent>(this);
            EventBus.Unsubscribe<HitXorWrongEvent>(this);
            EventBus.Unsubscribe<PlayerDamagedEvent>(this);
            EventBus.Unsubscribe<PlayerHealthChangedEvent>(this);
            EventBus.Unsubscribe<PlayerDefeatedEvent>(this);
            EventBus.Unsubscribe<ComboChangedEvent>(this);
            EventBus.Unsubscribe<OrChargeChangedEvent>(this);
            EventBus.Unsubscribe<NegateActivatedEvent>(this);
            EventBus.Unsubscribe<NegateEndedEvent>(this);
            EventBus.Unsubscribe<OrBombActivatedEvent>(this);
        }

        /// <summary>
        /// These handlers discard the event payload. Only the string reaches TriggerReaction, and
        /// it must equal the EventTypeName entered in a mapping.
        /// </summary>
        private void OnCoinCollected(CoinCollectedEvent e) => TriggerReaction("CoinCollectedEvent");
        private void OnHealthPickedUp(HealthPickedUpEvent e) => TriggerReaction("HealthPickedUpEvent");
        private void OnHitAndRight(HitAndRightEvent e) => TriggerReaction("HitAndRightEvent");
        private void OnHitAndWrong(HitAndWrongEvent e) => TriggerReaction("HitAndWrongEvent");
        private void OnHitXorRight(HitXorRightEvent e) => TriggerReaction("HitXorRightEvent");
        private void OnHitXorWrong(HitXorWrongEvent e) => TriggerReaction("HitXorWrongEvent");
        private void OnPlayerDamaged(PlayerDamagedEvent e) => TriggerReaction("PlayerDamagedEvent");
        private void OnPlayerHealthChanged(PlayerHealthChangedEvent e) => TriggerReaction("PlayerHealthChangedEvent");
        private void OnPlayerDefeated(PlayerDefeatedEvent e) => TriggerReaction("PlayerDefeatedEvent");
        private void OnComboChanged(ComboChangedEvent e) => TriggerReaction("ComboChangedEvent");
        private void OnOrChargeChanged(OrChargeChangedEvent e) => TriggerReaction("OrChargeChangedEvent");
        private void OnNegateActivated(NegateActivatedEvent e) => TriggerReaction("NegateActivatedEvent");
        private void OnNegateEnded(NegateEndedEvent e) => TriggerReaction("NegateEndedEvent");
        private void OnOrBombActivated(OrBombActivatedEvent e) => TriggerReaction("OrBombActivatedEvent");

        /// <summary>
        /// Drops the event silently at each missing link: no root, no mapping with this name, or no
        /// element in the tree with the mapping's UIElementName.
        /// </summary>
        private void TriggerReaction(string eventTypeName)
        {
            if (_root == null) return;
            
            UIEventMapping mapping = FindMapping(eventTypeName);
            if (mapping == null) return;
            
            VisualElement element = _root.Q(mapping.UIElementName);
            if (element == null) return;
            
            ApplyReaction(element, mapping);
        }

        /// <summary>
        /// Each call starts a new coroutine on this component, so a second event on the same
        /// element runs alongside the first instead of replacing it.
        /// </summary>
        private void ApplyReaction(VisualElement element, UIEventMapping mapping)
        {
            switch (mapping.ReactionType)
            {
                case UIReactionType.Flash:
                    StartCoroutine(FlashElement(element, mapping.Duration, mapping.Intensity));
                    break;
                case UIReactionType.Shake:
                    StartCoroutine(ShakeElement(element, mapping.Duration, mapping.Intensity));
                    break;
                case UIReactionType.Pulse:
                    StartCoroutine(PulseElement(element, mapping.Duration, mapping.Intensity));
                    break;
                case UIReactionType.UpdateText:
                    break;
            }
        }

        /// <summary>
        /// Jumps to a blend of the current resolved background and white, then fades back linearly.
        /// With intensity 0.5 on black, the element starts mid grey, is quarter grey halfway
        /// through, and ends with black written back. Color.Lerp clamps, so an intensity above 1
        /// acts like 1.
        /// </summary>
        private IEnumerator FlashElement(VisualElement element, float duration, float intensity)
        {
            var originalColor = element.resolvedStyle.backgroundColor;
            var flashColor = Color.Lerp(originalColor, Color.white, intensity);
            
            float elapsed = 0;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                element.style.backgroundColor = Color.Lerp(originalColor, flashColor, 1 - t);
                // Time.deltaTime is scaled time, so with Time.timeScale at zero, elapsed stops
                // growing and the animation holds its current frame.
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            element.style.backgroundColor = originalColor;
        }

        /// <summary>
        /// Jitters left and top by a random offset that shrinks linearly to zero, then writes back
        /// the values resolved when the shake began. With intensity 1, offsets reach up to 5 pixels
        /// at the start and up to 2.5 halfway through.
        /// </summary>
        private IEnumerator ShakeElement(VisualElement element, float duration, float intensity)
        {
            var originalLeft = element.resolvedStyle.left;
            var originalTop = element.resolvedStyle.top;
            float shakeAmount = 5f * intensity;
            
            float elapsed = 0;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                float shakeScale = shakeAmount * (1 - t);
                element.style.left = originalLeft + UnityEngine.Random.Range(-shakeScale, shakeScale);
                element.style.top = originalTop + UnityEngine.Random.Range(-shakeScale, shakeScale);
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            element.style.left = originalLeft;
            element.style.top = originalTop;
        }

        private IEnumerator PulseElement(VisualElement element, float duration, float intensity)
        {
            // The starting scale is taken as 1 rather than read from the element, and the end
            // writes scale 1 back.
            var originalScale = 1f;
            float pulseScale = 1f + (0.2f * intensity);
            
            float elapsed = 0;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                // Sin(t * PI) rises from 0 to 1 at the midpoint and falls back toward 0. With
                // intensity 1, the scale goes 1, then 1.2, then back to 1.
                float scale = Mathf.Lerp(originalScale, pulseScale, Mathf.Sin(t * Mathf.PI));
                element.style.scale = new Scale(new Vector3(scale, scale, 1));
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            element.style.scale = new Scale(Vector3.one);
        }

        /// <summary>
        /// Linear scan in list order that returns the first exact name match, or null when none
        /// exists.
        /// </summary>
        private UIEventMapping FindMapping(string eventTypeName)
        {
            foreach (var mapping in _mappings)
            {
                if (mapping.EventTypeName == eventTypeName)
                    return mapping;
            }
            return null;
        }
    }
}
