// Stand-in for the console host library, written from its callers in src/.
using System.Collections;
using System.Collections.Generic;

namespace Petabridge.Cmd.Util
{
    /// <summary>
    /// Holds the latest capacity items, enumerated oldest first.
    /// </summary>
    public sealed class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly int _capacity;
        private readonly Queue<T> _items;

        public CircularBuffer(int capacity)
        {
            _capacity = capacity;
            _items = new Queue<T>(capacity);
        }

        /// <summary>
        /// Adds an item, dropping the oldest once the buffer is full.
        /// </summary>
        public void Add(T item)
        {
            if (_items.Count == _capacity)
                _items.Dequeue();
            _items.Enqueue(item);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
