// Stand-in for Unity's scene and message dispatch: the live objects, lifecycle calls by method name, destroys, coroutines, invokes and trigger pairs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal sealed class PendingInvoke
        {
            internal readonly MonoBehaviour Owner;
            internal readonly string Method;
            internal readonly float At;
            internal PendingInvoke(MonoBehaviour owner, string method, float at) { Owner = owner; Method = method; At = at; }
        }

        /// <summary>Every GameObject made (scene and prefab parts), in creation order; destroyed ones are purged.</summary>
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> PendingDestroys = new List<(Object, float)>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        internal static HashSet<(Collider, Collider)> TriggerPairs = new HashSet<(Collider, Collider)>();
        internal static int Frame;

        private static readonly Dictionary<(System.Type, string, bool), MethodInfo> Methods = new Dictionary<(System.Type, string, bool), MethodInfo>();

        /// <summary>
        /// Calls the named instance method (any access, the most derived declaration) if the type
        /// has one; an exception is logged, as Unity does.
        /// </summary>
        internal static object Send(object target, string name, Collider other = null)
        {
            var key = (target.GetType(), name, other != null);
            if (!Methods.TryGetValue(key, out var method))
            {
                var args = other != null ? new[] { typeof(Collider) } : System.Type.EmptyTypes;
                for (var t = target.GetType(); method == null && t != null && t != typeof(Object); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
                Methods[key] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(target, other != null ? new object[] { other } : null); }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        /// <summary>Components of the scene's active objects, as a snapshot.</summary>
        internal static List<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (var go in Objects.ToArray())
                if (go.IsLive) list.AddRange(go._components);
            return list;
        }

        /// <summary>Awake (once) then OnEnable (if enabled), component by component, when it comes alive.</summary>
        internal static void Wake(Component c)
        {
            if (c._destroyed || !c._gameObject.IsLive) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b._enabled && !c._enabledCalled && !c._destroyed && c._gameObject.IsLive)
            {
                c._enabledCalled = true;
                Send(c, "OnEnable");
            }
        }

        internal static void Disable(Component c)
        {
            if (!c._enabledCalled) return;
            c._enabledCalled = false;
            Send(c, "OnDisable");
        }

        /// <summary>The object (and its active children) just became active in the scene.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var c in go._components.ToArray()) Wake(c);
            foreach (var child in go.transform._children.ToArray())
                if (child.gameObject._activeSelf && go.IsLive) Activate(child.gameObject);
        }

        /// <summary>The object (and its active children) stopped being active: OnDisable, coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                Disable(c);
                StopCoroutines(c);
            }
            foreach (var child in go.transform._children.ToArray())
                if (child.gameObject._activeSelf) Deactivate(child.gameObject);
        }

        private static void StopCoroutines(Component c)
        {
            foreach (var coroutine in Coroutines)
                if (coroutine.Owner == c) coroutine.Done = true;
        }

        internal static void RunStarts()
        {
            foreach (var c in LiveComponents())
            {
                if (!c._enabledCalled || c._started || c._destroyed) continue;
                c._started = true;
                if (Send(c, "Start") is IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine);
            }
        }

        internal static void Broadcast(string method)
        {
            foreach (var c in LiveComponents())
                if (c._started && c._enabledCalled && !c._destroyed) Send(c, method);
        }

        /// <summary>OnTriggerEnter on both objects for each pair of enabled colliders that starts to overlap, either a trigger.</summary>
        internal static void RunTriggers()
        {
            // Overlap here is only a test of the two axis-aligned bounds, and no Rigidbody is
            // looked for; Unity tests the colliders' real shapes and sends trigger messages only
            // when one of the pair has a Rigidbody.
            var colliders = LiveComponents().OfType<Collider>().Where(c => c.enabled).Select(c => (c, c.bounds)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            for (int j = i + 1; j < colliders.Count; j++)
            {
                var (a, boundsA) = colliders[i];
                var (b, boundsB) = colliders[j];
                if (a._gameObject == b._gameObject || !(a.isTrigger || b.isTrigger) || !boundsA.Intersects(boundsB)) continue;
                now.Add((a, b));
                if (!TriggerPairs.Contains((a, b)) && !TriggerPairs.Contains((b, a))) entered.Add((a, b));
            }
            // A pair that stops overlapping is simply dropped, because this stub sends only
            // OnTriggerEnter, while Unity also sends OnTriggerStay and OnTriggerExit.
            TriggerPairs = now;
            foreach (var (a, b) in entered)
            {
                SendToObject(a._gameObject, b);
                SendToObject(b._gameObject, a);
            }
        }

        private static void SendToObject(GameObject go, Collider other)
        {
            if (go._destroyed) return;
            foreach (var c in go._components.ToArray()) Send(c, "OnTriggerEnter", other);
        }

        internal static void RunCoroutines()
        {
            foreach (var coroutine in Coroutines.ToArray()) coroutine.Tick();
            Coroutines.RemoveAll(c => c.Done);
        }

        internal static void RunInvokes()
        {
            foreach (var invoke in Invokes.ToArray())
            {
                if (!Time.Reached(invoke.At)) continue;
                Invokes.Remove(invoke);
                if (!Object.Dead(invoke.Owner)) Send(invoke.Owner, invoke.Method);
            }
        }

        internal static void RunDestroys()
        {
            while (true)
            {
                var due = PendingDestroys.Where(p => Time.Reached(p.at)).ToList();
                if (due.Count == 0) break;
                PendingDestroys.RemoveAll(p => Time.Reached(p.at));
                foreach (var (obj, _) in due) DestroyNow(obj);
            }
            Objects.RemoveAll(go => go._destroyed);
        }

        /// <summary>OnDisable and OnDestroy as Unity calls them, then the object reads as null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (Object.Dead(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.IsLive) Deactivate(go);
                    SendDestroy(go);
                    MarkDestroyed(go);
                    go.transform._parent?._children.Remove(go.transform);
                    break;
                default:
                    // A destroyed component that is not a ScriptableObject is only flagged here,
                    // with no OnDisable or OnDestroy call; Unity calls OnDisable on a destroyed
                    // MonoBehaviour that was enabled and OnDestroy on one whose object had been
                    // active.
                    if (obj is ScriptableObject)
                    {
                        Send(obj, "OnDisable");
                        Send(obj, "OnDestroy");
                    }
                    obj._destroyed = true;
                    break;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (var c in go._components.ToArray())
                if (c._awoken) Send(c, "OnDestroy");
            foreach (var child in go.transform._children.ToArray()) SendDestroy(child.gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            foreach (var c in go._components) MarkDestroyed(c);
            foreach (var child in go.transform._children) MarkDestroyed(child.gameObject);
        }

        private static void MarkDestroyed(Component c)
        {
            c._destroyed = true;
            StopCoroutines(c);
            Invokes.RemoveAll(i => ReferenceEquals(i.Owner, c));
        }

        /// <summary>Destroys every scene root at once and drops all pending work.</summary>
        internal static void Clear()
        {
            foreach (var go in Objects.ToArray())
                if (go.IsInScene && go.transform._parent == null) DestroyNow(go);
            Objects.Clear();
            PendingDestroys.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            TriggerPairs.Clear();
        }
    }
}
