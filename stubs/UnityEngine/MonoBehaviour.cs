// Stand-in for UnityEngine's MonoBehaviour (coroutines, Invoke), ScriptableObject and the coroutine yield types.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield at once; it stops with its object (deactivated or destroyed).</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"{name}: no coroutine runs on an inactive object.");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Scene.Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Done = true;
        }

        /// <summary>Calls the named method (any access) after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) => Scene.Invokes.Add(new Scene.PendingInvoke(this, methodName, Time.time + time));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>A new instance (field initializers run), then its Awake and OnEnable, as Unity does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Scene.Send(instance, "Awake");
            Scene.Send(instance, "OnEnable");
            return instance;
        }
    }

    /// <summary>A running coroutine: a stack of nested IEnumerators, advanced once a frame after Update.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal bool Done;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private Coroutine _waitFor;
        private float _resumeAt;
        private bool _realtime;
        private int _frame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal void Tick()
        {
            if (Done || _frame == Scene.Frame || (_waitFor != null && !_waitFor.Done)) return;
            if (!Time.Reached(_resumeAt, _realtime)) return;
            Advance();
        }

        internal void Advance()
        {
            _frame = Scene.Frame;
            _waitFor = null;
            _resumeAt = 0f;
            _realtime = false;
            while (!Done && _stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    Done = true;
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: _stack.Push(nested); continue;
                    case WaitForSeconds wait: _resumeAt = Time.time + wait.Seconds; break;
                    case WaitForSecondsRealtime wait: _resumeAt = Time.unscaledTime + wait.Seconds; _realtime = true; break;
                    case Coroutine other: _waitFor = other; break;
                }
                return;
            }
            Done = true;
        }
    }

    /// <summary>Waits this many seconds of scaled time.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    /// <summary>Waits this many seconds of unscaled time.</summary>
    public sealed class WaitForSecondsRealtime
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float time) => Seconds = time;
    }
}
