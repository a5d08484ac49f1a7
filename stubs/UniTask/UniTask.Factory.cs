// Stand-in for UniTask's static factory (Delay, DelayFrame, Yield, WhenAll, RunOnThreadPool, SwitchToMainThread,
// Void) and GetCancellationTokenOnDestroy: delays count engine time and frames through the engine's timers.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>The player-loop step a wait resumes in; the stand-in's frame has one such step.</summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    public readonly partial struct UniTask
    {
        /// <summary>Completes once the given span of engine time has passed (engine time has no time scale).</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            float due = Time.time + (float)delayTimeSpan.TotalSeconds;
            return Wait(done => Engine.At(due, done), cancellationToken);
        }

        /// <summary>Completes once the given number of frames has passed.</summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            return Wait(done => Engine.AfterFrames(delayFrameCount, done), cancellationToken);
        }

        /// <summary>Completes in the next frame.</summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            return Wait(done => Engine.AfterFrames(1, done), cancellationToken);
        }

        public static async UniTask<(T1, T2, T3)> WhenAll<T1, T2, T3>(UniTask<T1> task1, UniTask<T2> task2, UniTask<T3> task3)
        {
            await new UniTask(Task.WhenAll(task1.AsTask(), task2.AsTask(), task3.AsTask()));
            return (await task1, await task2, await task3);
        }

        /// <summary>Runs the function on the thread pool; each frame waits for it, so engine time does not run ahead of
        /// the work, and its result returns to the main thread in the next frame (the files pass configureAwait true).</summary>
        public static UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true)
        {
            var source = new TaskCompletionSource<T>();
            Engine.TrackBackground(Task.Run(() =>
            {
                try
                {
                    T result = func();
                    Engine.Post(() => source.SetResult(result));
                }
                catch (Exception e)
                {
                    Engine.Post(() => source.SetException(e));
                }
            }));
            return new UniTask<T>(source.Task);
        }

        public static SwitchToMainThreadAwaitable SwitchToMainThread() => default;

        public static void Void(Func<UniTaskVoid> asyncAction) => asyncAction().Forget();

        /// <summary>A wait that a timer completes; a cancellation ends it at once, throwing OperationCanceledException at the await.</summary>
        private static UniTask Wait(Action<Action> schedule, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new UniTask(Task.FromCanceled(cancellationToken));
            }
            var source = new TaskCompletionSource();
            var registration = cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            schedule(() =>
            {
                registration.Dispose();
                source.TrySetResult();
            });
            return new UniTask(source.Task);
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => Engine.IsMainThread;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) => Engine.Post(continuation);

            public void UnsafeOnCompleted(Action continuation) => Engine.Post(continuation);
        }
    }

    public static class UniTaskCancellationExtensions
    {
        /// <summary>A token cancelled when the component is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour) => monoBehaviour.destroyCancellationToken;
    }
}
