// Stand-in for UnityEngine's GameObject, Component and Behaviour: components, activation and lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _prefab;

        public Transform transform { get; }

        /// <summary>A new object is a root of the scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddRaw(typeof(Transform));
            Scene.Objects.Add(this);
        }

        /// <summary>
        /// Host entry: an object outside the scene, as a prefab asset is. Its components get no
        /// lifecycle calls and it is never found or updated; Instantiate makes live copies of it.
        /// Make each part with CreatePrefab and SetParent it under the prefab's root.
        /// </summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { _prefab = true };

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        /// <summary>In the scene (its root is not a prefab) and not destroyed.</summary>
        internal bool IsInScene
        {
            get
            {
                var t = transform;
                while (t._parent != null) t = t._parent;
                return !_destroyed && !t.gameObject._prefab;
            }
        }

        internal bool IsLive => IsInScene && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasLive = IsLive;
            _activeSelf = value;
            if (!wasLive && IsLive) Scene.Activate(this);
            else if (wasLive && !IsLive) Scene.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the [RequireComponent] types first; Awake and OnEnable run at once on a live object.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in require.Types)
                    if (required != null && GetComponent(required) == null) AddComponent(required);
            var component = AddRaw(type);
            if (IsLive) Scene.Wake(component);
            return component;
        }

        internal Component AddRaw(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            return component;
        }

        public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>This object first, then its children depth first; inactive objects are skipped.</summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list)
        {
            if (!activeInHierarchy) return;
            foreach (var c in _components)
                if (c is T t) list.Add(t);
            foreach (var child in transform._children) child.gameObject.Collect(list);
        }

        /// <summary>This object first, then its parents.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t._parent)
                if (t.gameObject.TryGetComponent<T>(out var found)) return found;
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken, _enabledCalled, _started;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled => _enabled;

        /// <summary>Enabled on a live object: between its OnEnable and OnDisable.</summary>
        public bool isActiveAndEnabled => _enabledCalled;
    }
}
