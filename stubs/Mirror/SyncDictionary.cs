// Stand-in for Mirror's SyncDictionary<TKey, TValue> (host mode): a dictionary whose callbacks run at once on each
// change. OnSet/OnRemove and OnChange for a set or removal get the old value; OnClear runs before it is cleared.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        public enum Operation : byte
        {
            OP_ADD,
            OP_CLEAR,
            OP_REMOVE,
            OP_SET
        }

        /// <summary>
        /// Changes here go only to the callbacks; Mirror's SyncDictionary also records each one to
        /// send to clients, which this stub does not.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public Action<TKey> OnAdd;
        public Action<TKey, TValue> OnSet;
        public Action<TKey, TValue> OnRemove;
        public Action OnClear;
        public Action<Operation, TKey, TValue> OnChange;

        public int Count => _items.Count;

        /// <summary>
        /// Fixed false in this stub; in Mirror it is true where this side may not write the object,
        /// such as a client, and false on a host.
        /// </summary>
        public bool IsReadOnly => false;

        public ICollection<TKey> Keys => _items.Keys;

        public ICollection<TValue> Values => _items.Values;

        /// <summary>Setting an existing key to a different value raises OnSet; a new key raises OnAdd.</summary>
        public TValue this[TKey key]
        {
            get => _items[key];
            set
            {
                if (!_items.TryGetValue(key, out var old))
                {
                    Add(key, value);
                    return;
                }
                if (EqualityComparer<TValue>.Default.Equals(old, value))
                {
                    return;
                }
                _items[key] = value;
                OnSet?.Invoke(key, old);
                OnChange?.Invoke(Operation.OP_SET, key, old);
            }
        }

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
            OnAdd?.Invoke(key);
            OnChange?.Invoke(Operation.OP_ADD, key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            if (!_items.Remove(key, out var old))
            {
                return false;
            }
            OnRemove?.Invoke(key, old);
            OnChange?.Invoke(Operation.OP_REMOVE, key, old);
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            OnClear?.Invoke();
            OnChange?.Invoke(Operation.OP_CLEAR, default, default);
            _items.Clear();
        }

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => _items.GetEnumerator();

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
