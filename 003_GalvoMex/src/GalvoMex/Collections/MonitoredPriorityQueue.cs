/*
 * Wraps the base priority queue so every change runs under one lock and each enqueue signals an
 * event. StartMonitoring resets the stop event and starts a background thread, and StopMonitoring
 * sets that event. Derived classes must implement ItemDequeued.
 */
namespace GalvoMex.Collections
{
    using System.Collections.Generic;
    using System.Threading;
    
    public abstract partial class MonitoredPriorityQueue<P, T> : PriorityQueue<P, T>
    {
        /// <summary>
        /// Set while the lock is still held, so it is signalled only once the new entry is already
        /// in the queue.
        /// </summary>
        private readonly ManualResetEvent _entryAdded;

        private readonly ManualResetEvent _stop;

        /// <summary>
        /// Guards both Enqueue overloads, PurgeQueue and Dequeue.
        /// </summary>
        private object _lockMe;

        protected abstract void ItemDequeued(T entry);
        
        public MonitoredPriorityQueue()
        {
            this._entryAdded = new ManualResetEvent(false);
            this._stop = new ManualResetEvent(false);
            this._lockMe = new object();
        }

        public MonitoredPriorityQueue(P priority, IEnumerable<T> collection)
        {
            this._entryAdded = new ManualResetEvent(false);
            this._stop = new ManualResetEvent(false);
            this._lockMe = new object();
            // Enqueued here, once the lock and events exist, not by the base constructor.
            this.Enqueue(priority, new List<T>(collection));
        }

        public void StartMonitoring()
        {
            this._stop.Reset();

            var monitorThread = new Thread(this.QueueReaderThreaded);
            // A background thread does not keep the process alive on exit.
            monitorThread.IsBackground = true;
            monitorThread.Start();
            monitorThread.Name = this.GetType().Name;
        }

        public void StopMonitoring()
        {
            this._stop.Set();
        }

        public sealed override void Enqueue(P priority, T entry)
        {
            lock (this._lockMe)
            {
                base.Enqueue(priority, entry);

                this._entryAdded.Set();
            }
        }

        public sealed override void Enqueue(P priority, List<T> entries)
        {
            lock (this._lockMe)
            {
                base.Enqueue(priority, entries);

                this._entryAdded.Set();
            }
        }

        public void PurgeQueue()
        {
            lock (this._lockMe)
            {
                this.Clear();
            }
        }
        
        private T Dequeue()
        {
            // An empty queue returns without taking the lock. The second check is needed because
            // PurgeQueue can empty the queue between the checks.
            if (this.Count > 0)
            {
                lock (this._lockMe)
                {
                    if (this.Count > 0)
                    {
                        return base.Dequeue();
                    }
                }
            }

            // An empty queue and a stored default(T) give the same result.
            return default(T);
        }
    }
}
