// Stand-in for Cysharp UniTask's task types (UniTask, UniTask<T>, UniTaskVoid) and their async method
// builders, built on Task: an await resumes on the main thread through the engine's main-thread queue. An async method's
// UniTask<T> that is still running when returned can be awaited once (Preserve() gives one that can be awaited again).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        /// <summary>
        /// Unlike UniTask&lt;T&gt; here, this type has no once-only check, so a UniTask from an
        /// async method can be awaited again. UniTask allows it only one await.
        /// </summary>
        private readonly Task _task;

        internal UniTask(Task task) => _task = task;

        /// <summary>The underlying Task (a default UniTask is a completed one).</summary>
        public Task AsTask() => _task ?? Task.CompletedTask;

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        /// <summary>Runs without awaiting; an exception is logged (a cancellation is not, as UniTask does).</summary>
        public void Forget() => Report(AsTask());

        private static void Report(Task task)
        {
            if (!task.IsCompleted)
            {
                ResumeOnMainThread(task, () => Report(task));
            }
            else if (task.IsFaulted)
            {
                Log(task.Exception.InnerException);
            }
        }

        internal static void Log(Exception exception)
        {
            if (!(exception is OperationCanceledException))
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>Queues the continuation to the main thread once the task completes, whichever thread completes it.</summary>
        internal static void ResumeOnMainThread(Task task, Action continuation)
        {
            // Queued at once by the completing thread (a ConfigureAwait(false) continuation would hop to the pool first).
            task.ContinueWith(_ => Engine.Post(continuation), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Task _task;

            internal Awaiter(Task task) => _task = task;

            public bool IsCompleted => _task.IsCompleted;

            public void GetResult() => _task.GetAwaiter().GetResult();

            public void OnCompleted(Action continuation) => ResumeOnMainThread(_task, continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;
        // Set for an async method's task that was still running when returned: as UniTask, it may be awaited once.
        private readonly StrongBox<bool> _awaited;

        internal UniTask(Task<T> task, bool awaitOnce = false)
        {
            _task = task;
            _awaited = awaitOnce ? new StrongBox<bool>() : null;
        }

        /// <summary>The underlying Task (a default UniTask&lt;T&gt; is a completed one holding default(T)).</summary>
        public Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter()
        {
            if (_awaited != null)
            {
                if (_awaited.Value)
                {
                    throw new InvalidOperationException("Already awaited: a UniTask can be awaited once unless preserved.");
                }
                _awaited.Value = true;
            }
            return new Awaiter(AsTask());
        }

        /// <summary>A task that can be awaited any number of times.</summary>
        public UniTask<T> Preserve() => new UniTask<T>(AsTask());

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Task<T> _task;

            internal Awaiter(Task<T> task) => _task = task;

            public bool IsCompleted => _task.IsCompleted;

            public T GetResult() => _task.GetAwaiter().GetResult();

            public void OnCompleted(Action continuation) => UniTask.ResumeOnMainThread(_task, continuation);
        }
    }

    /// <summary>The return type of a fire-and-forget async method: an exception it throws is logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult() => _builder.SetResult();

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _builder;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { _builder = AsyncTaskMethodBuilder<T>.Create() };

        public UniTask<T> Task => new UniTask<T>(_builder.Task, !_builder.Task.IsCompleted);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult(T result) => _builder.SetResult(result);

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult() => _builder.SetResult();

        /// <summary>Nobody awaits a UniTaskVoid, so its exception is logged where it is thrown.</summary>
        public void SetException(Exception exception)
        {
            UniTask.Log(exception);
            _builder.SetResult();
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
