using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GalvoMex.Collections
{
    /// <summary>
    /// Hands out values by priority key, smallest key first as the SortedDictionary orders them,
    /// and first-in first-out among values that share a key.
    /// </summary>
    public class PriorityQueue<P, V>
    {
        /// <summary>
        /// Also serves as the lock object for every operation that touches the queues.
        /// </summary>
        private SortedDictionary<P, Queue<V>> list = new SortedDictionary<P, Queue<V>>();
        private int _overallCount;

        // Priority to use when none is specified
        public P DefaultPriority { get; set; }

        public PriorityQueue()
        {
            this.DefaultPriority = default(P);
        }

        public PriorityQueue(P defaultPriority)
        {
            this.DefaultPriority = defaultPriority;

        }

        /// <summary>
        /// Convenience method; all values will get the passed in priority
        /// </summary>
        /// <param name="priority">Priority for all values</param>
        /// <param name="collection">Initial values for the queue</param>
        public PriorityQueue(P priority, IEnumerable<V> collection) : this()
        {
            foreach (var item in collection)
            {
                this.Enqueue(priority, item);
            }
        }

        /// <summary>
        /// Enqueue a new V, with the default priority
        /// </summary>
        /// <param name="value">The new value to enqueue</param>
        public virtual void Enqueue(V value)
        {
            Enqueue(DefaultPriority, value);
        }

        /// <summary>
        /// Enqueue a new V, with a specified priority
        /// </summary>
        /// <param name="priority">The priority for the new value</param>
        /// <param name="value">The new value to enqueue</param>
        public virtual void Enqueue(P priority, V value)
        {
            lock (list)
            {
                Queue<V> q;
                // A queue is created on the first value for a key; Dequeue removes it again once
                // it is empty.
                if (!list.TryGetValue(priority, out q))
                {
                    q = new Queue<V>();
                    list.Add(priority, q);
                }
                q.Enqueue(value);
                Interlocked.Increment(ref _overallCount);
            }
        }

        /// <summary>
        /// Enqueue a list of new V, with a specified priority
        /// </summary>
        /// <param name="priority">The priority for the new values</param>
        /// <param name="entries">The new values to enqueue</param>
        public virtual void Enqueue(P priority, List<V> entries)
        {
            // Monitor locks are reentrant, so the nested Enqueue calls take the same lock again,
            // and other threads never see part of the batch.
            lock (list)
            {
                foreach (var element in entries)
                {
                    Enqueue(priority, element);
                }
            }
        }

        /// <summary>
        /// Dequeue the next item, which is the item with the first, most important priority
        /// </summary>
        /// <returns>The most important item in the queue, or the default value when the queue is empty</returns>
        public V Dequeue()
        {
            V temp = default(V);
            lock (list)
            {
                // An empty queue returns default(V), which a caller cannot tell apart from a
                // stored default value.
                if (!IsEmpty)
                {
                    // First() gives the lowest key, e.g. with keys 1 and 5 the values under 1 come
                    // out first.
                    var priorityValues = list.First();
                    temp = priorityValues.Value.Dequeue();
                    Interlocked.Decrement(ref _overallCount);
                    // Queues that became empty are removed, so the dictionary never holds empty queues
                    if (priorityValues.Value.Count == 0)
                    {
                        list.Remove(priorityValues.Key);
                    }
                }
            }
            return temp;
        }

        /// <summary>
        /// Current number of items in all containers
        /// </summary>
        public int Count
        {
            // Read without taking the lock; it is kept in step with the queues inside every locked
            // change.
            get { return _overallCount; }
        }

        public bool IsEmpty
        {
            get { return this.list.Count == 0; }
        }

        public void Clear()
        {
            lock (list)
            {
                list.Clear();
                Interlocked.Exchange(ref _overallCount, 0);
            }
        }

        public SortedDictionary<P, int> CountsPerPriority
        {
            get
            {
                // Returns a copy, so callers can enumerate it while other threads keep changing
                // the queue.
                var d = new SortedDictionary<P, int>();

                lock (list)
                {
                    foreach (P key in list.Keys)
                    {
                        d.Add(key, list[key].Count);
                    }
                }

                return d;
            }
        }

    }
}
