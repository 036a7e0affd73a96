using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _Project.Code.Core.Services
{
    /// <summary>
    /// A scene component that registers itself as TInterface when it wakes, then initializes.
    /// Initialization is not awaited, so other services can be registered before it finishes.
    /// </summary>
    public abstract class MonoBehaviourService<TInterface> : MonoBehaviour where TInterface : class
    {
        protected virtual void Awake()
        {
            ServiceLocator.Register((TInterface)(object)this);
            InitializeAsync().Forget();
        }

        public virtual UniTask InitializeAsync()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Overrides release their own resources and then call base.Dispose to unregister.
        /// </summary>
        public virtual void Dispose()
        {
            ServiceLocator.Unregister<TInterface>();
        }

        protected virtual void OnDestroy()
        {
            Dispose();
        }
    }
}
