/*
 * A hazard that damages the player on contact. It detaches from its parent and disables its
 * collider, then dissolves or fades before deactivating. The damage and an optional screen effect
 * are applied immediately, without waiting for the animation. Awake caches this object's own
 * material and records which shader property it can animate. OnSpawnFromPool stops any leftover
 * tween and restores the material's look for reuse from the pool.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Health;
using UnityEngine;
using DG.Tweening;

namespace _Project.Code.Gameplay.Interactables
{
    public class Obstacle : InteractableBase, IHazard
    {
        /// <summary>
        /// TakeDamage only checks that this is positive, so each hit still costs one health point.
        /// </summary>
        [field: SerializeField] public int DamageAmount { get; private set; } = 8;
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
                // Unity's renderer.material gives each obstacle its own instance, so one dissolve
                // leaves other obstacles unchanged.
                _material = renderer.material;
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
            // Detach so transform.position remains constant after this event
            transform.SetParent(null);

            // Disable collider to prevent repeated triggers
            if (_collider != null) _collider.enabled = false;

            // Play death animation then deactivate via callback (scales with DOTween.timeScale)
            if (_material != null)
            {
                // Dissolve wins over fade when a material supports both properties.
                if (_useDissolve)
                {
                    _material.DOFloat(1f, DissolveAmountID, DissolveTime).OnComplete(() => gameObject.SetActive(false));
                }
                else if (_hasColorProperty)
                {
                    // DOTween's material fade drives the alpha of _Color down to zero.
                    _material.DOFade(0f, DissolveTime).OnComplete(() => gameObject.SetActive(false));
                }
                else
                {
                    // With neither property available, the obstacle deactivates immediately.
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            // If the player is dead or invulnerable, TakeDamage ignores this hit. The obstacle is
            // used up either way.
            playerHealth.TakeDamage(DamageAmount, DamageSource.Obstacle);

            // The effect runs whether or not the damage landed.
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
                // Kills any unfinished tween so that its callback cannot hide the object after it
                // respawns.
                _material.DOKill();
                if (_useDissolve)
                {
                    _material.SetFloat(DissolveAmountID, 0f);
                }
                else if (_hasColorProperty)
                {
                    // Restores the full original colour, including the alpha that the fade set to
                    // zero.
                    _material.SetColor(ColorID, _originalColor);
                }
            }
            if (_collider != null) _collider.enabled = true;
            gameObject.SetActive(true);
        }
    }
}
