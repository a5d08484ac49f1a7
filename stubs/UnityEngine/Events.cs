// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners, called in the order they were added. The
// events are [Serializable] classes, so a serialized event field left null is given an instance.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Holds runtime listeners only. Unity's UnityEvent also calls the persistent listeners set
        /// in the inspector, and those have no counterpart here.
        /// </summary>
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate listener) => _listeners.Add(listener);

        // Removes every registration of the listener (a delegate to the same method on the same target).
        protected void Remove(Delegate listener) => _listeners.RemoveAll(l => l.Equals(listener));

        // Listeners added or removed while the event runs take effect from the next call.
        protected Delegate[] Snapshot() => _listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot())
            {
                call(arg0);
            }
        }
    }
}
