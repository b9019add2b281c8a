/*
 * A List that acts as a bounded first-in, first-out queue. Add and Enqueue append an item, then
 * drop items from the front until Count is at most Size: with Size 3, enqueueing a, b, c, d leaves
 * b, c, d. The methods that would insert or reorder items are declared to throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;


namespace RoboCritters
{
    public class FixedSizedQueue<T> : List<T>
    {
        public Int32 Size { get; private set; }

        public FixedSizedQueue(Int32 size)
        {
            Size = size;
        }

        public void Add(T item) => Enqueue(item);

        public void AddRange(IEnumerable<T> collection) => throw new NotSupportedException();

        public void Insert(Int32 index, T item) => throw new NotSupportedException();

        public void InsertRange(Int32 index, IEnumerable<T> collection) => throw new NotSupportedException();

        public void Reverse() => throw new NotSupportedException();

        public void Reverse(Int32 index, Int32 count) => throw new NotSupportedException();

        public void Sort() => throw new NotSupportedException();

        public void Sort(Comparison<T> comparison) => throw new NotSupportedException();

        public void Sort(IComparer<T> comparer) => throw new NotSupportedException();

        public void Sort(Int32 index, Int32 count, IComparer<T> comparer) => throw new NotSupportedException();

        public void Enqueue(T obj)
        {
            base.Add(obj);
            lock (this)
            {
                while (Count > Size)
                {
                    RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Removes and returns the oldest item. On an empty queue the index access throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T Dequeue()
        {
            var removed = this[0];
            RemoveAt(0);
            return removed;
        }

        /// <summary>
        /// Returns the oldest item without removing it, and throws the same way when the queue is
        /// empty.
        /// </summary>
        public T Peek() => this[0];
    }
}
