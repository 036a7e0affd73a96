using UnityEngine;

namespace _Project.Code.Core.ObjectPool
{
    /// <summary>
    /// A component reused through a PooledFactory; overrides reset their state in the hooks and
    /// call the base.
    /// </summary>
    public abstract class PoolableMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Called after the instance is placed and activated.
        /// </summary>
        public virtual void OnSpawnFromPool()
        {
        }

        /// <summary>
        /// Called before the instance is deactivated and kept.
        /// </summary>
        public virtual void OnReturnToPool()
        {
        }
    }
}
