// Stand-in for Cysharp.Threading.Tasks (UniTask): awaitable tasks run on the engine's one frame loop, no threads.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>A promise that completes once; continuations run inline when it completes.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public class UniTask
    {
        /// <summary>
        /// UniTask is a class here that any number of awaiters can wait on, whereas Cysharp's
        /// UniTask is a struct meant to be awaited only once.
        /// </summary>
        private Action _continuations;
        private ExceptionDispatchInfo _error;

        public static UniTask CompletedTask { get; } = Done();

        public bool IsCompleted { get; private set; }

        internal bool TryComplete(ExceptionDispatchInfo error)
        {
            if (IsCompleted) return false;
            IsCompleted = true;
            _error = error;
            var continuations = _continuations;
            _continuations = null;
            continuations?.Invoke();
            return true;
        }

        internal void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else _continuations += continuation;
        }

        internal void ThrowIfFaulted() => _error?.Throw();

        public Awaiter GetAwaiter() => new Awaiter(this);

        /// <summary>Runs without being awaited; an exception is logged instead of lost.</summary>
        public void Forget() => OnCompleted(() =>
        {
            if (_error != null) Debug.LogError(_error.SourceException.ToString());
        });

        /// <summary>Completes at once if the predicate already holds, else on the first frame it does.</summary>
        public static UniTask WaitUntil(Func<bool> predicate)
        {
            if (predicate()) return CompletedTask;
            return FrameWaits.Add(predicate);
        }

        /// <summary>Completes once this many milliseconds of scaled time (Time.deltaTime) have passed, to within 10 µs.</summary>
        public static UniTask Delay(int millisecondsDelay)
        {
            double elapsed = 0d;
            return FrameWaits.Add(() => (elapsed += Time.deltaTime) * 1000d >= millisecondsDelay - 0.01);
        }

        private static UniTask Done()
        {
            var task = new UniTask();
            task.TryComplete(null);
            return task;
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask _task;
            public Awaiter(UniTask task) => _task = task;
            public bool IsCompleted => _task.IsCompleted;
            public void GetResult() => _task.ThrowIfFaulted();
            public void OnCompleted(Action continuation) => _task.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => _task.OnCompleted(continuation);
        }
    }

    /// <summary>A promise of a value.</summary>
    public class UniTask<T> : UniTask
    {
        internal T Result;

        public new Awaiter GetAwaiter() => new Awaiter(this);

        public new readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;
            public Awaiter(UniTask<T> task) => _task = task;
            public bool IsCompleted => _task.IsCompleted;
            public T GetResult()
            {
                _task.ThrowIfFaulted();
                return _task.Result;
            }
            public void OnCompleted(Action continuation) => _task.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => _task.OnCompleted(continuation);
        }
    }

    /// <summary>Return type of fire-and-forget async methods; their exceptions are logged by the builder.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    public class UniTaskCompletionSource<T>
    {
        public UniTask<T> Task { get; } = new UniTask<T>();

        public bool TrySetResult(T result)
        {
            if (Task.IsCompleted) return false;
            Task.Result = result;
            return Task.TryComplete(null);
        }
    }

    /// <summary>Polls the pending waits once per frame in EngineLoop.FrameWork; Reset drops them.</summary>
    internal static class FrameWaits
    {
        private static List<(Func<bool> done, UniTask task)> _waits = new List<(Func<bool>, UniTask)>();

        static FrameWaits()
        {
            EngineLoop.FrameWork += Tick;
            EngineLoop.ResetWork += () => _waits.Clear();
        }

        public static UniTask Add(Func<bool> done)
        {
            var task = new UniTask();
            _waits.Add((done, task));
            return task;
        }

        private static void Tick()
        {
            // Waits added by continuations during this tick are first polled next frame.
            var batch = _waits;
            _waits = new List<(Func<bool>, UniTask)>();
            var keep = new List<(Func<bool>, UniTask)>();
            foreach (var wait in batch)
            {
                bool done;
                try
                {
                    done = wait.done();
                }
                catch (Exception e)
                {
                    wait.task.TryComplete(ExceptionDispatchInfo.Capture(e));
                    continue;
                }
                if (done) wait.task.TryComplete(null);
                else keep.Add(wait);
            }
            keep.AddRange(_waits);
            _waits = keep;
        }
    }

    /// <summary>Resumes an async method's state machine, boxed once at its first suspension.</summary>
    internal sealed class Resumer
    {
        private Action _moveNext;

        public Action For<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => _moveNext ??= ((IAsyncStateMachine)stateMachine).MoveNext;
    }

    public sealed class AsyncUniTaskMethodBuilder
    {
        private readonly Resumer _resumer = new Resumer();
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(_resumer.For(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(_resumer.For(ref stateMachine));
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder();
        public UniTask Task { get; } = new UniTask();
        public void SetResult() => Task.TryComplete(null);
        /// <summary>
        /// An OperationCanceledException faults the task like any other error here; in UniTask it
        /// marks the task canceled instead.
        /// </summary>
        public void SetException(Exception exception) => Task.TryComplete(ExceptionDispatchInfo.Capture(exception));
    }

    public sealed class AsyncUniTaskVoidMethodBuilder
    {
        private readonly Resumer _resumer = new Resumer();
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(_resumer.For(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(_resumer.For(ref stateMachine));
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder();
        public UniTaskVoid Task => default;

        public void SetResult()
        {
        }

        /// <summary>
        /// Every exception is logged here, cancellation included, whereas UniTask by default drops
        /// OperationCanceledException from fire-and-forget methods without logging it.
        /// </summary>
        public void SetException(Exception exception) => Debug.LogError(exception.ToString());
    }
}
