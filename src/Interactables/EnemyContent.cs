/*
 * Enemy lane content with three possible fates. An attack can destroy it, it can damage the player
 * on contact, or a matching attack can reflect it so it flies forward and strikes a boss. TryHit
 * and HitWithState destroy the enemy and publish a defeat event. TryReflect instead detaches it
 * from its tube segment, adds a glitch material and lets Update move it each frame. While
 * reflected, trigger contacts are diverted from the player to a boss. OnSpawnFromPool undoes the
 * reflection, restores the saved material array and reapplies the state's colours, so a pooled
 * instance starts clean.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Tube;
using System;
using UnityEngine;

namespace _Project.Code.Gameplay.Interactables
{
    public class EnemyContent : InteractableBase, IHazard, IInteractable
    {
        [field: SerializeField] public EnemyState State { get; private set; } = EnemyState.One;
        /// <summary>
        /// Passed to PlayerHealth.TakeDamage, which only checks that the value is positive and
        /// always removes one point.
        /// </summary>
        [field: SerializeField] public int DamageAmount { get; private set; } = 30;
        [field: SerializeField] public bool IsHittable { get; private set; } = true;
        [field: SerializeField] public int PointValue { get; private set; } = 100;
        /// <summary>
        /// Returned by GetScoreForHit for a wrong-state hit, so the default lowers the score by 50.
        /// </summary>
        [field: SerializeField] public int PenaltyValue { get; private set; } = -50;

        [Header("Visuals")]
        [SerializeField] private Renderer _renderer;
        [SerializeField] private Material _reflectedGlitchMaterial;

        private TubeSegment _segment;
        private MaterialPropertyBlock _propertyBlock;
        /// <summary>
        /// Holds the renderer's material array from before the glitch pass, so pooling can restore
        /// it. It stays null when no glitch was applied.
        /// </summary>
        private Material[] _materialsBeforeGlitch;

        private ReflectionState _reflectionState = ReflectionState.Normal;
        /// <summary>
        /// The lane captured at the moment of reflection, which is later reported to the boss.
        /// </summary>
        private int _frozenLaneIndex;
        private float _reflectedSpeed;

        private static readonly int TintColorID = Shader.PropertyToID("_TintColor");
        private static readonly int GlowColorID = Shader.PropertyToID("_GlowColor");

        public ReflectionState CurrentReflectionState => _reflectionState;
        public bool IsReflected => _reflectionState == ReflectionState.Reflected;

        /// <summary>
        /// Succeeds only for a matching state on an untriggered, hittable enemy. A mismatch leaves
        /// the enemy active.
        /// </summary>
        public bool TryHit(EnemyState attackState)
        {
            if (!IsHittable || HasBeenTriggered) return false;
            if (attackState != State) return false;

            OnHit();
            return true;
        }

        /// <summary>
        /// Destroys the enemy whatever state the attack has. It returns false only when the enemy
        /// cannot be hit, and wasCorrect tells the caller which score to apply through
        /// GetScoreForHit.
        /// </summary>
        public bool HitWithState(EnemyState attackState, out bool wasCorrect)
        {
            wasCorrect = false;
            if (!IsHittable || HasBeenTriggered) return false;

            wasCorrect = attackState == State;
            OnHit();
            return true;
        }

        public bool TryReflect(EnemyState attackState, float reflectedSpeed)
        {
            if (!IsHittable || HasBeenTriggered) return false;

            // A wrong-state reflect marks the enemy triggered and turns off its collider, but
            // leaves it active. The triggered flag then makes both the base trigger handler and
            // OnPlayerContact ignore it.
            if (attackState != State)
            {
                SetTriggered();
                DisableCollider();
                return false;
            }

            _reflectionState = ReflectionState.Reflected;
            _frozenLaneIndex = LaneIndex;
            _reflectedSpeed = reflectedSpeed;

            SetTriggered();
            ApplyGlitchMaterial();

            // Leaving the segment and dropping the parent make the enemy move in world space, on
            // its own rather than with the tube.
            _segment?.RemoveSpawnedContent(gameObject);
            transform.SetParent(null);

            EventBus?.Publish(new EnemyReflectedEvent
            {
                Position = transform.position,
                Lane = _frozenLaneIndex,
                EnemyState = State
            });

            return true;
        }

        private void Update()
        {
            if (_reflectionState != ReflectionState.Reflected) return;

            // The speed is in units per second. For example, a speed of 20 at a deltaTime of 0.016
            // moves the enemy 0.32 units along +z.
            transform.position += Vector3.forward * _reflectedSpeed * Time.deltaTime;
        }

        protected override void OnTriggerEnter(Collider other)
        {
            // A reflected enemy never reaches the base handler, so it cannot hurt the player.
            // Contacts with anything other than a boss are ignored.
            if (_reflectionState == ReflectionState.Reflected)
            {
                if (other.TryGetComponent(out BossController boss))
                {
                    // The boss gets the enemy's state and the lane frozen at reflection, not the
                    // current LaneIndex.
                    boss.TryDamage(State, _frozenLaneIndex);
                    gameObject.SetActive(false);
                }
                return;
            }

            base.OnTriggerEnter(other);
        }

        public int GetScoreForHit(bool wasCorrect)
        {
            return wasCorrect ? PointValue : PenaltyValue;
        }

        public void ForceKill()
        {
            OnHit();
        }

        /// <summary>
        /// Shared by both hit paths and ForceKill. The defeat event is published before
        /// deactivation, while the position is still valid.
        /// </summary>
        private void OnHit()
        {
            EventBus?.Publish(new EnemyDefeatedEvent
            {
                Position = transform.position,
                Lane = LaneIndex,
                EnemyType = ContentType.Enemy
            });

            gameObject.SetActive(false);
        }

        protected override void HandleInteraction(PlayerHealth playerHealth)
        {
            playerHealth.TakeDamage(DamageAmount, DamageSource.Enemy);
        }

        public void SetSegment(TubeSegment segment)
        {
            _segment = segment;
        }

        private void ApplyGlitchMaterial()
        {
            if (_renderer == null || _reflectedGlitchMaterial == null) return;
            // The glitch material is added as an extra slot. For example, two materials become
            // three, with the glitch material last, and the pre-glitch array is kept for
            // OnSpawnFromPool.
            var existing = _renderer.materials;
            _materialsBeforeGlitch = existing;
            var combined = new Material[existing.Length + 1];
            existing.CopyTo(combined, 0);
            combined[existing.Length] = _reflectedGlitchMaterial;
            _renderer.materials = combined;
        }

        private void UpdateVisuals()
        {
            if (_renderer == null) return;
            // Without a colour service, the enemy keeps whatever tint its material already has.
            if (!ServiceLocator.TryGet<IColorService>(out var colorService)) return;

            _propertyBlock ??= new MaterialPropertyBlock();
            // State One uses the EnemyOne colours, and every other state uses EnemyTwo.
            ColorRole role = State == EnemyState.One ? ColorRole.EnemyOne : ColorRole.EnemyTwo;
            Color tint = colorService.GetColor(role);
            Color glow = colorService.GetHDRColor(role);
            // The existing block is read first so that other per-renderer overrides survive. Only
            // the tint and glow colours are replaced.
            _renderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor(TintColorID, tint);
            _propertyBlock.SetColor(GlowColorID, glow);
            _renderer.SetPropertyBlock(_propertyBlock);
        }

        public override void OnSpawnFromPool()
        {
            base.OnSpawnFromPool();
            // Pooled enemies must come back unreflected, or Update would keep moving them and
            // triggers would bypass the player; the glitch pass goes with the reflection.
            _reflectionState = ReflectionState.Normal;
            _frozenLaneIndex = 0;
            // The material array is restored only when a glitch pass was recorded, and the record
            // is then cleared so it is used once.
            if (_materialsBeforeGlitch != null)
            {
                _renderer.materials = _materialsBeforeGlitch;
                _materialsBeforeGlitch = null;
            }
            // Colours are fetched again on every spawn, so they follow whatever the colour service
            // currently returns.
            UpdateVisuals();
        }
    }
}
