using System;
using System.Collections.Generic;
using Mirror;

namespace VALVATOR.Networking
{
    // A networked string-keyed dictionary whose item actions run on each change, on the server and on clients.
    public abstract class SyncDictionaryBase<T> : NetworkBehaviour
    {
        private readonly SyncDictionary<string, T> dictionary = new();

        public Action<string, T> OnItemAddedAction;
        public Action<string, T> OnItemChangedAction;
        public Action<string, T> OnItemRemovedAction;

        public ICollection<string> Keys => dictionary.Keys;
        public int Count => dictionary.Count;

        private void Awake()
        {
            // OnAdd gives only the key, so the value is read from the dictionary.
            dictionary.OnAdd += key => OnItemAddedAction?.Invoke(key, dictionary[key]);
            // The old value is dropped; listeners get the new one.
            dictionary.OnSet += (key, _) => OnItemChangedAction?.Invoke(key, dictionary[key]);
            // The key is already gone, so the removed value comes from the event.
            dictionary.OnRemove += (key, oldValue) => OnItemRemovedAction?.Invoke(key, oldValue);
            // Each entry gets one removal call, read from the entries present when the clear is
            // reported.
            dictionary.OnClear += () =>
            {
                foreach (var (key, value) in dictionary)
                {
                    OnItemRemovedAction?.Invoke(key, value);
                }
            };
        }

        /// <summary>
        /// Throws if the key already exists. Set overwrites instead.
        /// </summary>
        public void Add(string key, T value) => dictionary.Add(key, value);

        // Adds the key if it is missing.
        public void Set(string key, T value) => dictionary[key] = value;

        public bool Remove(string key) => dictionary.Remove(key);

        public void Clear() => dictionary.Clear();

        public bool TryGet(string key, out T value) => dictionary.TryGetValue(key, out value);

        public bool ContainsKey(string key) => dictionary.ContainsKey(key);

        // Re-raises the changed action for every entry, so that listeners see the current values.
        public void RefreshAllItems()
        {
            // A copy is iterated, so handlers may change the dictionary during the loop.
            foreach (var (key, value) in new List<KeyValuePair<string, T>>(dictionary))
            {
                OnItemChangedAction?.Invoke(key, value);
            }
        }
    }
}
