/*
 * Base for pooled lane content that reacts once to contact with the player. Initialize stores the
 * lane and resolves the event bus. The first trigger contact with a PlayerHealth sets the
 * triggered flag, turns off the root collider and hands off to the subclass's HandleInteraction.
 * The pool hooks clear the flag, and spawning also turns the collider back on.
 */
using _Project.Code.Core.Events;
using _Project.Code.Core.ObjectPool;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Health;
using UnityEngine;

namespace _Project.Code.Gameplay.Interactables
{
    public abstract class InteractableBase : PoolableMonoBehaviour, IInteractable
    {
        private bool _hasBeenTriggered;
        private int _laneIndex;

        protected IEventBus EventBus { get; private set; }
        protected int LaneIndex => _laneIndex;

        public bool HasBeenTriggered => _hasBeenTriggered;

        protected void SetTriggered()
        {
            _hasBeenTriggered = true;
        }

        /// <summary>
        /// Subclasses publish through EventBus with ?., so it stays null and publishing is skipped
        /// when no bus is registered.
        /// </summary>
        public void Initialize(int laneIndex)
        {
            _laneIndex = laneIndex;
            ServiceLocator.TryGet(out IEventBus eventBus);
            EventBus = eventBus;
        }

        public void OnPlayerContact(PlayerHealth playerHealth)
        {
            if (_hasBeenTriggered) return;

            // The flag and the collider are set before HandleInteraction runs, so a second contact
            // during the interaction is ignored.
            _hasBeenTriggered = true;
            DisableCollider();
            HandleInteraction(playerHealth);
        }

        /// <summary>
        /// Only a collider on this object itself is affected. Child colliders are left alone.
        /// </summary>
        protected void DisableCollider()
        {
            if (TryGetComponent(out Collider col))
                col.enabled = false;
        }

        protected void EnableCollider()
        {
            if (TryGetComponent(out Collider col))
                col.enabled = true;
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (_hasBeenTriggered) return;

            // Only colliders whose object carries a PlayerHealth start an interaction.
            if (other.TryGetComponent(out PlayerHealth playerHealth))
                OnPlayerContact(playerHealth);
        }

        protected abstract void HandleInteraction(PlayerHealth playerHealth);

        public override void OnSpawnFromPool()
        {
            base.OnSpawnFromPool();
            _hasBeenTriggered = false;
            // Re-arms the root collider, which a previous contact or a wrong-state reflect may
            // have disabled.
            EnableCollider();
        }

        public override void OnReturnToPool()
        {
            base.OnReturnToPool();
            _hasBeenTriggered = false;
        }
    }
}
