using System.Collections.Generic;
using _Project.Code.Core.ObjectPool;
using UnityEngine;

namespace _Project.Code.Core.Factory
{
    /// <summary>
    /// Creates instances of one prefab and keeps returned ones inactive for reuse. The pool starts
    /// with initialSize inactive instances and keeps at most maxSize.
    /// </summary>
    public class PooledFactory<T> where T : PoolableMonoBehaviour
    {
        /// <summary>
        /// Which factory made each live instance, so TryReturn can find it from the instance alone.
        /// </summary>
        private static readonly Dictionary<PoolableMonoBehaviour, PooledFactory<T>> Owners = new();

        private readonly T _prefab;
        private readonly int _maxSize;
        private readonly Stack<T> _pool = new();

        static PooledFactory()
        {
            EngineLoop.ResetWork += Owners.Clear;
        }

        public PooledFactory(T prefab, int initialSize, int maxSize)
        {
            _prefab = prefab;
            _maxSize = maxSize;

            for (int i = 0; i < initialSize; i++)
            {
                var instance = Instantiate();
                instance.gameObject.SetActive(false);
                _pool.Push(instance);
            }
        }

        /// <summary>
        /// Gives a placed, active instance, after its OnSpawnFromPool has run.
        /// </summary>
        public T Create(Vector3 position, Quaternion rotation)
        {
            T instance = null;
            // Kept instances destroyed along with a former parent are skipped.
            while (instance == null && _pool.Count > 0)
            {
                instance = _pool.Pop();
            }

            if (instance == null)
            {
                instance = Instantiate();
            }

            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.gameObject.SetActive(true);
            instance.OnSpawnFromPool();
            return instance;
        }

        /// <summary>
        /// Runs OnReturnToPool and deactivates the instance; it is kept unless the pool is full, in
        /// which case it is destroyed.
        /// </summary>
        public void Return(T instance)
        {
            instance.OnReturnToPool();
            instance.gameObject.SetActive(false);

            if (_pool.Count < _maxSize)
            {
                _pool.Push(instance);
            }
            else
            {
                Owners.Remove(instance);
                Object.Destroy(instance.gameObject);
            }
        }

        /// <summary>
        /// Destroys the kept instances; instances still in use stay owned by this factory.
        /// </summary>
        public void Clear()
        {
            foreach (var instance in _pool)
            {
                Owners.Remove(instance);
                if (instance != null)
                {
                    Object.Destroy(instance.gameObject);
                }
            }

            _pool.Clear();
        }

        /// <summary>
        /// Returns the instance to the factory that made it; false when no factory of this type did.
        /// </summary>
        public static bool TryReturn(PoolableMonoBehaviour instance)
        {
            if (instance == null || !Owners.TryGetValue(instance, out var factory))
            {
                return false;
            }

            factory.Return((T)instance);
            return true;
        }

        private T Instantiate()
        {
            var instance = Object.Instantiate(_prefab);
            Owners[instance] = this;
            return instance;
        }
    }
}
