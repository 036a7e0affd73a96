/*
 * Fires named Animator triggers for the player's model. Each public method sets one trigger, using
 * a parameter hash computed once, on the Animator found at Awake.
 */
using UnityEngine;

namespace _Project.Code.Gameplay.Player
{
    /// <summary>
    /// Handles player animations. Attach to player model/visual.
    /// </summary>
    public class PlayerAnimator : MonoBehaviour
    {
        // Animation parameter hashes
        private static readonly int AnimTriggerAnd = Animator.StringToHash("And");
        private static readonly int AnimTriggerOr = Animator.StringToHash("Or");
        private static readonly int AnimTriggerXor = Animator.StringToHash("Xor");
        private static readonly int AnimTriggerNegate = Animator.StringToHash("Negate");
        private static readonly int AnimTriggerHurt = Animator.StringToHash("Hurt");
        private static readonly int AnimTriggerDeath = Animator.StringToHash("Death");

        /// <summary>
        /// Taken from this object or its children in Awake. It stays null if none exists, which
        /// turns every trigger call into a no-op.
        /// </summary>
        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
        }

        public void TriggerAnd()
        {
            // Each call only sets a trigger parameter. The Animator controller needs a trigger
            // with the matching name, or nothing plays.
            _animator?.SetTrigger(AnimTriggerAnd);
        }

        public void TriggerOr()
        {
            _animator?.SetTrigger(AnimTriggerOr);
        }

        public void TriggerXor()
        {
            _animator?.SetTrigger(AnimTriggerXor);
        }

        public void TriggerNegate()
        {
            _animator?.SetTrigger(AnimTriggerNegate);
        }

        public void TriggerHurt()
        {
            _animator?.SetTrigger(AnimTriggerHurt);
        }

        public void TriggerDeath()
        {
            _animator?.SetTrigger(AnimTriggerDeath);
        }
    }
}
