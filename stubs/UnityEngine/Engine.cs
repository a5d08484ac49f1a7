// Stand-in for the Unity engine's player loop (not Unity's API): the host-side frame loop that the example
// and the tests drive. One main thread, engine time advancing a fixed step per frame, a main-thread
// SynchronizationContext pumped each frame, and timers counted in engine time or frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Engine time that one frame advances.</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>Raised by subsystems (tweens, networking) once per frame after Update, before LateUpdate.</summary>
        public static event Action AfterUpdate;

        /// <summary>Raised when the engine is reset, so that stand-ins clear their static state.</summary>
        public static event Action OnReset;

        private static readonly LoopContext Context = new LoopContext();
        private static readonly List<(float time, long order, Action action)> TimeTimers = new List<(float, long, Action)>();
        private static readonly List<(int frame, long order, Action action)> FrameTimers = new List<(int, long, Action)>();
        private static readonly List<Task> Background = new List<Task>();
        private static long _order;
        private static int _mainThreadId = -1;
        internal static bool InFrame;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        /// <summary>Makes the calling thread the engine's main thread and installs its SynchronizationContext.</summary>
        public static void Attach()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>Creates a prefab asset (as a project's prefab file would hold): it is not part of the scene and receives no
        /// messages; Object.Instantiate copies it into the scene.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.IsAsset = true;
            return prefab;
        }

        /// <summary>Sets a serialized field by name, as a scene or prefab file would (searching base classes too).</summary>
        public static T Wire<T>(this T target, string fieldName, object value) where T : class
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        /// <summary>Reads a field by name (searching base classes too).</summary>
        public static object Peek(this object target, string fieldName)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Step(int frames = 1)
        {
            Attach();
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the given span of engine time has passed.</summary>
        public static void RunFor(float seconds)
        {
            Attach();
            float end = Time.time + seconds - FrameStep * 0.5f;
            Pump();
            while (Time.time < end)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds or the span of engine time has passed; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            Attach();
            float end = Time.time + maxSeconds;
            Pump();
            while (!condition())
            {
                if (Time.time >= end)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        /// <summary>Destroys every object and clears time, timers, queues and the stand-ins' static state.</summary>
        public static void Reset()
        {
            Attach();
            WaitForBackground();
            foreach (var go in GameObject.All.ToList())
            {
                Object.DestroyImmediate(go);
            }
            GameObject.All.Clear();
            lock (TimeTimers) TimeTimers.Clear();
            lock (FrameTimers) FrameTimers.Clear();
            while (Context.Queue.TryDequeue(out _)) { }
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Random.Reset();
            Input.mousePosition = Vector3.zero;
            Input.mouseScrollDelta = Vector2.zero;
            OnReset?.Invoke();
        }

        /// <summary>Runs the static [RuntimeInitializeOnLoadMethod] methods (load type AfterSceneLoad) of the given
        /// assemblies, as Unity does once the first scene has loaded.</summary>
        public static void RunAfterSceneLoad(params System.Reflection.Assembly[] assemblies)
        {
            Attach();
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            foreach (var method in assemblies.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(flags)))
            {
                var attribute = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(method, typeof(RuntimeInitializeOnLoadMethodAttribute));
                if (attribute == null || attribute.loadType != RuntimeInitializeLoadType.AfterSceneLoad || method.GetParameters().Length != 0)
                {
                    continue;
                }
                try
                {
                    method.Invoke(null, null);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            Pump();
        }

        /// <summary>Runs the continuations posted to the main thread.</summary>
        public static void Pump()
        {
            Attach();
            int guard = 0;
            while (Context.Queue.TryDequeue(out var item) && guard++ < 100000)
            {
                item.callback(item.state);
            }
        }

        /// <summary>Queues an action to run on the main thread.</summary>
        public static void Post(Action action) => Context.Post(_ => action(), null);

        /// <summary>Runs the action once engine time reaches the given time.</summary>
        public static void At(float time, Action action)
        {
            lock (TimeTimers) TimeTimers.Add((time, _order++, action));
        }

        /// <summary>Runs the action when the given number of frames has passed.</summary>
        public static void AfterFrames(int frames, Action action)
        {
            lock (FrameTimers) FrameTimers.Add((Time.frameCount + Math.Max(0, frames), _order++, action));
        }

        /// <summary>Registers work running on the thread pool; each frame waits for it, so engine time never races the wall clock.</summary>
        public static void TrackBackground(Task task)
        {
            lock (Background) Background.Add(task);
        }

        private static void WaitForBackground()
        {
            Task[] tasks;
            lock (Background)
            {
                tasks = Background.ToArray();
                Background.Clear();
            }
            foreach (var task in tasks)
            {
                try { task.Wait(TimeSpan.FromSeconds(30)); } catch { }
            }
        }

        private static void Frame()
        {
            WaitForBackground();
            Pump();
            InFrame = true;
            try
            {
                Time.Advance(FrameStep);
                GameObject.RunStarts();
                RunTimers();
                Pump();
                GameObject.RunMessage(MonoBehaviour.Message.Update);
                Pump();
                AfterUpdate?.Invoke();
                Pump();
                GameObject.RunMessage(MonoBehaviour.Message.LateUpdate);
                Pump();
                Input.mouseScrollDelta = Vector2.zero;
            }
            finally
            {
                InFrame = false;
            }
            Object.ProcessPendingDestroys();
        }

        private static void RunTimers()
        {
            var due = new List<(long order, Action action)>();
            lock (TimeTimers)
            {
                for (int i = TimeTimers.Count - 1; i >= 0; i--)
                {
                    if (TimeTimers[i].time <= Time.time + 1e-5f)
                    {
                        due.Add((TimeTimers[i].order, TimeTimers[i].action));
                        TimeTimers.RemoveAt(i);
                    }
                }
            }
            lock (FrameTimers)
            {
                for (int i = FrameTimers.Count - 1; i >= 0; i--)
                {
                    if (FrameTimers[i].frame <= Time.frameCount)
                    {
                        due.Add((FrameTimers[i].order, FrameTimers[i].action));
                        FrameTimers.RemoveAt(i);
                    }
                }
            }
            foreach (var (_, action) in due.OrderBy(d => d.order))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                }
                else
                {
                    using var done = new ManualResetEventSlim();
                    Queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => time;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            deltaTime = step;
            time += step;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object Gate = new object();

        /// <summary>Host-side switch (not Unity's): whether log lines are printed to the console.</summary>
        public static bool PrintToConsole = true;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string stack = type == LogType.Exception ? (message as Exception)?.StackTrace ?? string.Empty : string.Empty;
            lock (Gate)
            {
                if (PrintToConsole)
                {
                    string prefix = type switch
                    {
                        LogType.Warning => "Warning: ",
                        LogType.Error => "Error: ",
                        LogType.Exception => "Exception: ",
                        _ => string.Empty
                    };
                    Console.WriteLine($"[{Time.time,8:0.00}] {prefix}{text}");
                }
            }
            Application.RaiseLog(text, stack, type);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() => Values.Clear();
    }
}
