/*
 * Plays the collection sequence for a pickup that a player touches. The pickup detaches from its
 * parent and turns off its collider. It then hides itself by one of three paths: a dissolve tween,
 * a colour fade, or at once. It publishes a CoinCollectedEvent and can also trigger a gameplay
 * effect. Awake caches the material state once. OnSpawnFromPool uses that cached state to undo the
 * collection when the pool reuses the object.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Health;
using DG.Tweening;
using UnityEngine;

namespace _Project.Code.Gameplay.Interactables
{
    public class Coin : InteractableBase, ICoin
    {
        [field: SerializeField] public int ScoreValue { get; private set; } = 10;
        [field: SerializeField] public float DissolveTime { get; private set; } = 0.2f;
        [field:SerializeField] public GameplayEffectConfig VisualEffect { get; private set; }
        
        /// <summary>
        /// Shader property IDs are computed once for the type, so the HasProperty, Get and Set
        /// calls don't hash the names on every use.
        /// </summary>
        private static readonly int DissolveAmountID = Shader.PropertyToID("_DissolveAmount");
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        
        private Material _material;
        private Color _originalColor;
        private Collider _collider;
        private bool _useDissolve;
        private bool _hasColorProperty;

        private void Awake()
        {
            // Renderer.material returns an instance of the material for this renderer, so tweening
            // it does not change other coins that share the asset.
            var renderer = GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                _material = renderer.material;
                // The dissolve check comes first and wins. A material with both properties
                // dissolves and is never faded.
                _useDissolve = _material.HasProperty(DissolveAmountID);
                _hasColorProperty = _material.HasProperty(ColorID);
                if (_hasColorProperty)
                {
                    // The colour is captured before any fade runs, so OnSpawnFromPool can restore
                    // full alpha after a DOFade has taken it to 0.
                    _originalColor = _material.GetColor(ColorID);
                }
            }
            _collider = GetComponentInChildren<Collider>();
        }

        protected override void HandleInteraction(PlayerHealth playerHealth)
        {
            // After detaching, the world position stays where the coin was picked up, and movement
            // of the former parent no longer moves it during the fade.
            transform.SetParent(null);
            
            if (_collider != null)
            {
                // Turning off the collider during the fade stops a second touch from collecting
                // the same coin again.
                _collider.enabled = false;
            }

            if (_material != null)
            {
                if (_useDissolve)
                {
                    _material.DOFloat(1f, DissolveAmountID, DissolveTime)
                        .OnComplete(() => gameObject.SetActive(false));
                }
                else if (_hasColorProperty)
                {
                    _material.DOFade(0f, DissolveTime)
                        .OnComplete(() => gameObject.SetActive(false));
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            // Botar o evento
            EventBus?.Publish(new CoinCollectedEvent
            {
                Position = transform.position,
                Lane = LaneIndex,
                Amount = ScoreValue,
                TotalCoins = 0
            });

            if (VisualEffect != null && ServiceLocator.TryGet(out IEffectsService effectsService))
            {
                effectsService.ApplyEffect(VisualEffect);
            }
        }

        public override void OnSpawnFromPool()
        {
            base.OnSpawnFromPool();
            
            if (_material != null)
            {
                // Killing a fade that is still running stops its OnComplete from deactivating the
                // coin after it has been respawned.
                _material.DOKill();
                
                if (_useDissolve)
                {
                    _material.SetFloat(DissolveAmountID, 0f);
                }
                else if (_hasColorProperty)
                {
                    _material.SetColor(ColorID, _originalColor);
                }
            }
            
            if (_collider != null)
            {
                _collider.enabled = true;
            }
            
            gameObject.SetActive(true);
        }
    }
}
