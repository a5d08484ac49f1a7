// Stand-in for Mirror's SyncList<T> (host mode): a list whose callbacks run at once on each change.
// OnSet/OnRemove and OnChange for a set or removal get the old item; OnClear runs before the list is cleared.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T> : IList<T>
    {
        public enum Operation : byte
        {
            OP_ADD,
            OP_SET,
            OP_INSERT,
            OP_REMOVEAT,
            OP_CLEAR
        }

        /// <summary>
        /// Changes here go only to the callbacks; Mirror's SyncList also records each one to send
        /// to clients, which this stub does not.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        public Action<int> OnAdd;
        public Action<int> OnInsert;
        public Action<int, T> OnSet;
        public Action<int, T> OnRemove;
        public Action OnClear;
        public Action<Operation, int, T> OnChange;

        public int Count => _items.Count;

        /// <summary>
        /// Fixed false in this stub, unlike Mirror, where it is true on a side that may not write
        /// the list, such as a client.
        /// </summary>
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => _items[index];
            set
            {
                T old = _items[index];
                if (EqualityComparer<T>.Default.Equals(old, value))
                {
                    return;
                }
                _items[index] = value;
                OnSet?.Invoke(index, old);
                OnChange?.Invoke(Operation.OP_SET, index, old);
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
            OnAdd?.Invoke(_items.Count - 1);
            OnChange?.Invoke(Operation.OP_ADD, _items.Count - 1, item);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            OnInsert?.Invoke(index);
            OnChange?.Invoke(Operation.OP_INSERT, index, item);
        }

        public void RemoveAt(int index)
        {
            T old = _items[index];
            _items.RemoveAt(index);
            OnRemove?.Invoke(index, old);
            OnChange?.Invoke(Operation.OP_REMOVEAT, index, old);
        }

        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            OnClear?.Invoke();
            OnChange?.Invoke(Operation.OP_CLEAR, 0, default);
            _items.Clear();
        }

        public int IndexOf(T item) => _items.IndexOf(item);

        public bool Contains(T item) => _items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
