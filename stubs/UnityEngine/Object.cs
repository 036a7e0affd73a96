// Stand-in for UnityEngine.Object: names, "destroyed equals null", Destroy, Find and Instantiate (a serializer-like copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private string _name = "";
        internal bool _destroyed;

        /// <summary>A component shares its GameObject's name.</summary>
        public string name
        {
            get => this is Component c ? c.gameObject.name : _name;
            set { if (this is Component c) c.gameObject.name = value; else _name = value; }
        }

        internal static bool Dead(Object o) => (object)o == null || o._destroyed;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
            => (object)a == null || (object)b == null ? Dead(a) && Dead(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !Dead(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>Destroyed at the end of the frame, or once t seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Dead(obj)) Scene.PendingDestroys.Add((obj, Time.time + t));
        }

        /// <summary>The first active, enabled component of type T in the scene, or null.</summary>
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>The active, enabled components of type T in the scene, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => Scene.LiveComponents().OfType<T>().Where(c => !(c is Behaviour b) || b.enabled).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, default, default);

        /// <summary>The copy keeps the original's local pose under the new parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Clone(original, null, true, position, rotation);

        // Copies the original's whole GameObject hierarchy: new objects and component instances (their
        // field initializers run), then the serialized fields, with references into the hierarchy
        // pointed at the copies. The copy comes alive (Awake, OnEnable) before this returns.
        private static T Clone<T>(T original, Transform parent, bool setPose, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);

            var t = copy.transform;
            if (parent != null) t.Attach(parent);
            else
            {
                t._localPosition = source.transform.position;
                t._localRotation = source.transform.rotation;
            }
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            if (copy.IsLive) Scene.Activate(copy);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { _activeSelf = source._activeSelf };
            Transform from = source.transform, to = go.transform;
            map[source] = go;
            map[from] = to;
            to._localPosition = from._localPosition;
            to._localRotation = from._localRotation;
            to._localScale = from._localScale;
            foreach (var c in source._components)
            {
                if (c is Transform) continue;
                var n = go.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                map[c] = n;
            }
            foreach (var child in from._children) CopyHierarchy(child.gameObject, map).transform.Attach(to);
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        // Public or [SerializeField] fields of a serializable type, or [SerializeReference]; never
        // static, readonly or [NonSerialized].
        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (f.IsDefined(typeof(SerializeReference))) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType);
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
            bool marked = t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsValueType ? marked || t.Namespace == "UnityEngine" : marked && !t.IsAbstract;
        }

        // Object references are remapped into the copy or kept; everything else is copied by value.
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            // A boxed struct is already a copy; a class gets a new instance.
            var copy = type.IsValueType ? value
                : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
