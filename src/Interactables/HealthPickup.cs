/*
 * A pickup that heals the player on contact. It detaches from its parent and turns its collider
 * off, then plays a dissolve or alpha fade before deactivating itself. The heal, the pickup event
 * and an optional screen effect all happen at once, without waiting for the animation. Awake
 * caches a per-object material and records which of the two shader properties it supports.
 * OnSpawnFromPool uses that record to stop any running tween and restore the material's look, so
 * the pooled object can be reused.
 */
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Health;
using UnityEngine;
using DG.Tweening;
using _Project.Code.Core.Events;

namespace _Project.Code.Gameplay.Interactables
{
    public class HealthPickup : InteractableBase, IHealing
    {
        [field: SerializeField] public int HealAmount { get; private set; } = 25;
        [field: SerializeField] public float DissolveTime { get; private set; } = 0.2f;
        [field: SerializeField] public GameplayEffectConfig VisualEffect { get; private set; }

        private static readonly int DissolveAmountID = Shader.PropertyToID("_DissolveAmount");
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        private Material _material;
        private Color _originalColor;
        private Collider _collider;

        private bool _useDissolve;
        private bool _hasColorProperty;

        private void Awake()
        {
            var renderer = GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                // Unity's renderer.material returns this object's own material instance, so
                // tweening it leaves other pickups unchanged.
                _material = renderer.material;
                // When a material has both properties, dissolve wins over fade, both here and in
                // OnSpawnFromPool.
                _useDissolve = _material.HasProperty(DissolveAmountID);
                _hasColorProperty = _material.HasProperty(ColorID);
                if (_hasColorProperty)
                {
                    _originalColor = _material.GetColor(ColorID);
                }
            }
            _collider = GetComponentInChildren<Collider>();
        }

        protected override void HandleInteraction(PlayerHealth playerHealth)
        {
            // Detach so transform.position remains constant, then dissolve + heal simultaneously
            transform.SetParent(null);

            // Unlike the base DisableCollider, which only checks the root object, this disables
            // the collider found in the children.
            if (_collider != null) _collider.enabled = false;

            if (_material != null)
            {
                if (_useDissolve)
                {
                    // Deactivation waits for the tween's completion callback, so the dissolve
                    // stays visible for DissolveTime.
                    _material.DOFloat(1f, DissolveAmountID, DissolveTime).OnComplete(() => gameObject.SetActive(false));
                }
                else if (_hasColorProperty)
                {
                    // DOTween's material fade animates the alpha of the _Color property down to
                    // zero.
                    _material.DOFade(0f, DissolveTime).OnComplete(() => gameObject.SetActive(false));
                }
                else
                {
                    // A material with neither property cannot be animated, so the pickup
                    // disappears at once.
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            // Heal adds one point, whatever HealAmount is. It does nothing when the player is dead
            // or already at full health.
            playerHealth.Heal(HealAmount);
            EventBus?.Publish(new HealthPickedUpEvent
            {
                Position = transform.position,
                Lane = LaneIndex,
                AmountHealed = HealAmount,
                CurrentHealth = playerHealth.CurrentHealth
            });

            // The effect plays even when Heal changed nothing.
            if (VisualEffect != null && ServiceLocator.TryGet<IEffectsService>(out var effectsService))
            {
                effectsService.ApplyEffect(VisualEffect);
            }
        }

        public override void OnSpawnFromPool()
        {
            base.OnSpawnFromPool();

            if (_material != null)
            {
                // Stops an unfinished tween, so that its completion callback cannot deactivate the
                // object after it has been respawned.
                _material.DOKill();
                if (_useDissolve)
                {
                    _material.SetFloat(DissolveAmountID, 0f);
                }
                else if (_hasColorProperty)
                {
                    // Restoring the full original colour brings back the alpha that the fade
                    // removed.
                    _material.SetColor(ColorID, _originalColor);
                }
            }
            if (_collider != null) _collider.enabled = true;
            gameObject.SetActive(true);
        }
    }
}
