/*
 * An IList wrapper that takes a lock around every access to an inner List. Enumeration runs over a
 * copy that Clone makes under the lock, so a foreach sees a snapshot and is not affected by adds
 * or removes made during the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace RoboCritters
{
    public class ThreadSafeList<T> : IList<T>
    {
        /// <summary>
        /// The lock object is static, so every instance with the same type argument shares it, and
        /// a long operation on one list blocks the others.
        /// </summary>
        protected static Object _lock = new Object();
        protected List<T> _interalList = new List<T>();

        /// <summary>
        /// Returns an enumerator over a fresh copy, so later changes do not show in the loop, and
        /// each call copies the whole list.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return Clone().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Clone().GetEnumerator();
        }

        public Int32 Count
        {
            get
            {
                lock (_lock)
                {
                    return _interalList.Count;
                }
            }
        }

        public Boolean IsReadOnly
        {
            get
            {
                lock (_lock)
                {
                    // Passes the question to the inner List, which reports false.
                    return (_interalList as ICollection<T>).IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Both accessors throw ArgumentOutOfRangeException for an index outside 0 to Count - 1, as
        /// the inner List does.
        /// </summary>
        public T this[int index]
        {
            get
            {
                lock (_lock)
                {
                    return (_interalList as IList<T>)[index];
                }
            }
            set
            {
                lock (_lock)
                {
                    (_interalList as IList<T>)[index] = value;
                }
            }
        }

        /// <summary>
        /// Copies item by item while holding the lock. The new list is separate from this one, so
        /// the caller can change it freely, though reference-type items are still the same objects.
        /// </summary>
        public List<T> Clone()
        {
            List<T> newList = new List<T>();

            lock (_lock)
            {
                _interalList.ForEach(x =>
                    {
                        newList.Add(x);
                    });
            };

            return newList;
        }

        public Int32 IndexOf(T item)
        {
            lock (_lock)
            {
                return (_interalList as IList<T>).IndexOf(item);
            }
        }

        public void Insert(Int32 index, T item)
        {
            lock (_lock)
            {
                (_interalList as IList<T>).Insert(index, item);
            }
        }

        public void RemoveAt(Int32 index)
        {
            lock (_lock)
            {
                (_interalList as IList<T>).RemoveAt(index);
            }
        }

        public void Add(T item)
        {
            lock (_lock)
            {
                (_interalList as ICollection<T>).Add(item);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                (_interalList as ICollection<T>).Clear();
            }
        }

        public Boolean Contains(T item)
        {
            lock (_lock)
            {
                return (_interalList as ICollection<T>).Contains(item);
            }
        }

        public void CopyTo(T[] array, Int32 arrayIndex)
        {
            lock (_lock)
            {
                (_interalList as ICollection<T>).CopyTo(array, arrayIndex);
            }
        }

        public Boolean Remove(T item)
        {
            lock (_lock)
            {
                return (_interalList as ICollection<T>).Remove(item);
            }
        }
    }
}
