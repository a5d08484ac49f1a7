// Stand-in for deVoid.Utils Signals: one instance per signal type, listeners added once per handler,
// dispatched in the order they were added.
using System;
using System.Collections.Generic;

namespace deVoid.Utils
{
    public interface ISignal
    {
        string Hash { get; }
    }

    public static class Signals
    {
        private static readonly Dictionary<Type, ISignal> Instances = new Dictionary<Type, ISignal>();

        static Signals()
        {
            UnityEngine.Engine.OnReset += Clear;
        }

        public static T Get<T>() where T : ISignal, new()
        {
            lock (Instances)
            {
                if (!Instances.TryGetValue(typeof(T), out var signal))
                {
                    signal = new T();
                    Instances[typeof(T)] = signal;
                }
                return (T)signal;
            }
        }

        /// <summary>Drops every signal with its listeners (called when the engine is reset).</summary>
        public static void Clear()
        {
            lock (Instances)
            {
                Instances.Clear();
            }
        }
    }

    public abstract class ABaseSignal<TDelegate> : ISignal where TDelegate : Delegate
    {
        private readonly List<TDelegate> _callbacks = new List<TDelegate>();

        public string Hash => GetType().FullName;

        public void AddListener(TDelegate handler)
        {
            if (!_callbacks.Contains(handler))
            {
                _callbacks.Add(handler);
            }
        }

        public void RemoveListener(TDelegate handler) => _callbacks.Remove(handler);

        protected TDelegate[] Callbacks => _callbacks.ToArray();
    }

    public abstract class ASignal : ABaseSignal<Action>
    {
        public void Dispatch()
        {
            foreach (var callback in Callbacks) callback();
        }
    }

    public abstract class ASignal<T> : ABaseSignal<Action<T>>
    {
        public void Dispatch(T arg1)
        {
            foreach (var callback in Callbacks) callback(arg1);
        }
    }

    public abstract class ASignal<T, U> : ABaseSignal<Action<T, U>>
    {
        public void Dispatch(T arg1, U arg2)
        {
            foreach (var callback in Callbacks) callback(arg1, arg2);
        }
    }

    public abstract class ASignal<T, U, V> : ABaseSignal<Action<T, U, V>>
    {
        public void Dispatch(T arg1, U arg2, V arg3)
        {
            foreach (var callback in Callbacks) callback(arg1, arg2, arg3);
        }
    }
}
