using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Code.Core.ObjectPool
{
    /// <summary>
    /// Pool of components built by a create function, with optional hooks for get, release and
    /// destroy. Released items are kept up to maxSize; past that they are destroyed.
    /// </summary>
    public class ObjectPool<T> where T : Component
    {
        private readonly Stack<T> _inactive;
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        /// <summary>
        /// defaultCapacity only sizes the storage; no items are created up front.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet, Action<T> actionOnRelease,
            Action<T> actionOnDestroy, bool collectionCheck, int defaultCapacity, int maxSize)
        {
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
            _inactive = new Stack<T>(Math.Max(defaultCapacity, 0));
        }

        /// <summary>
        /// Takes a kept item or creates one, places it, activates it, then runs the get hook.
        /// </summary>
        public T Get(Vector3 position, Quaternion rotation)
        {
            var item = _inactive.Count > 0 ? _inactive.Pop() : _createFunc();
            item.transform.position = position;
            item.transform.rotation = rotation;
            item.gameObject.SetActive(true);
            _actionOnGet?.Invoke(item);
            return item;
        }

        public void Release(T item)
        {
            if (_collectionCheck && _inactive.Contains(item))
            {
                throw new InvalidOperationException("[ObjectPool] Item released twice");
            }

            _actionOnRelease?.Invoke(item);

            if (_inactive.Count < _maxSize)
            {
                _inactive.Push(item);
            }
            else
            {
                _actionOnDestroy?.Invoke(item);
            }
        }

        /// <summary>
        /// Destroys the kept items; items currently out of the pool are left alone.
        /// </summary>
        public void Clear()
        {
            foreach (var item in _inactive)
            {
                _actionOnDestroy?.Invoke(item);
            }

            _inactive.Clear();
        }
    }
}
