// Stand-in for PrimeTween: Tween.Delay, Tween.Custom and Tween.AudioVolume, with OnComplete, Stop and await,
// advanced by engine time once per frame (Engine.AfterUpdate) and cleared when the engine resets.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PrimeTween
{
    public struct TweenSettings
    {
        public float duration;
    }

    public readonly struct Tween
    {
        private static readonly List<Runner> Running = new List<Runner>();
        private readonly Runner _runner;

        static Tween()
        {
            Engine.AfterUpdate += Tick;
            Engine.OnReset += () => Running.Clear();
        }

        private Tween(Runner runner) => _runner = runner;

        public bool isAlive => _runner != null && Running.Contains(_runner);

        public static Tween Delay(float duration) => Start(duration, null, null);

        /// <summary>Tweens a number from start to end, passing each value to the callback. PrimeTween's form takes floats;
        /// one file writes the type argument (Custom&lt;float&gt;), so here it is one method generic over number types.</summary>
        public static Tween Custom<T>(T startValue, T endValue, float duration, Action<T> onValueChange) where T : INumberBase<T>
        {
            return Start(duration, null, t => onValueChange(startValue + (endValue - startValue) * T.CreateChecked(t)));
        }

        public static Tween AudioVolume(AudioSource target, float endValue, TweenSettings settings)
        {
            float startValue = target.volume;
            return Start(settings.duration, target, t => target.volume = startValue + (endValue - startValue) * t);
        }

        public Tween OnComplete(Action onComplete)
        {
            if (_runner != null)
            {
                _runner.Complete += onComplete;
            }
            return this;
        }

        /// <summary>Stops the tween where it is, without calling OnComplete; an await on it returns.</summary>
        public void Stop()
        {
            if (isAlive)
            {
                _runner.End();
            }
        }

        /// <summary>An await returns (on the main thread) when the tween completes or is stopped.</summary>
        public Awaiter GetAwaiter() => new Awaiter(this);

        private static Tween Start(float duration, UnityEngine.Object target, Action<float> onProgress)
        {
            var runner = new Runner
            {
                StartTime = Time.time,
                Duration = duration,
                Target = target,
                Progress = onProgress
            };
            Running.Add(runner);
            return new Tween(runner);
        }

        private static void Tick()
        {
            foreach (var runner in Running.ToArray())
            {
                if (!Running.Contains(runner))
                {
                    continue;
                }
                if (runner.Target is not null && !runner.Target)
                {
                    // PrimeTween stops a tween whose target was destroyed.
                    runner.End();
                    continue;
                }
                float t = runner.Duration <= 0f ? 1f : Mathf.Clamp01((Time.time - runner.StartTime) / runner.Duration);
                try
                {
                    // PrimeTween's default ease is OutQuad.
                    runner.Progress?.Invoke(1f - (1f - t) * (1f - t));
                    if (t >= 1f)
                    {
                        runner.End();
                        runner.Complete?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    runner.End();
                }
            }
        }

        private sealed class Runner
        {
            internal float StartTime;
            internal float Duration;
            internal UnityEngine.Object Target;
            internal Action<float> Progress;
            internal Action Complete;
            internal Action Awaiting;

            internal void End()
            {
                if (Running.Remove(this) && Awaiting != null)
                {
                    Engine.Post(Awaiting);
                }
            }
        }

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Tween _tween;

            internal Awaiter(Tween tween) => _tween = tween;

            public bool IsCompleted => !_tween.isAlive;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) => _tween._runner.Awaiting += continuation;
        }
    }
}
