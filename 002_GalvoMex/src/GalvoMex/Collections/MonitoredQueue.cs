namespace GalvoMex.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// This is a generic class that monitors an internal queue of type T and will
    /// automatically call ItemDequeued when a new item has been queued.
    /// The queue can be enqued by any method since it is completely thread-safe.
    /// In order to implement a MonitoredQueue, simply create a new class inheriting
    /// from MonitoredQueue and implement the ItemDequeued abstract method.
    /// </summary>        
    internal abstract class MonitoredQueue<T>
    {
        /// <summary>
        /// Only touched under _lockMe, except for the unlocked Count checks in Dequeue and the
        /// reader loop.
        /// </summary>
        private Queue<T> _queue;
        // Being queued into the middle of the _queue MUST set this event.
        private ManualResetEvent _entryAdded = new ManualResetEvent(false);
        // SetEvent method to stop signals threaded operations to stop.
        private ManualResetEvent _stop = new ManualResetEvent(false);
        private object _lockMe = new object();
        private Thread _readerThread;

        /// <summary>
        /// Class constructor
        /// </summary>
        public MonitoredQueue()
        {
            _queue = new Queue<T>();
        }

        /// <summary>
        /// capacity only presizes the queue; it does not bound how many items Enqueue accepts.
        /// </summary>
        public MonitoredQueue(int capacity)
        {
            _queue = new Queue<T>(capacity);
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public MonitoredQueue(IEnumerable<T> collection)
        {
            _queue = new Queue<T>(collection);
        }

        /// <summary>
        /// Start the QueueReader
        /// </summary>
        public void StartMonitoring()
        {
            // One reader thread per call; calling this twice would start two readers racing on the
            // same queue.
            Thread readerThread = _readerThread = new Thread(QueueReaderThreaded);
            readerThread.Name = this.GetType().Name;
            // Background so a reader blocked in WaitAny does not keep the process alive at exit.
            readerThread.IsBackground = true;
            readerThread.Start();
        }

        /// <summary>
        /// Call this to stop the reader thread
        /// </summary>
        public void StopMonitoring()
        {
            // Once set, _stop is never reset, so monitoring cannot be restarted on this instance.
            _stop.Set();
        }

        /// <summary>
        /// Lets the reader hand on what is queued, then stops it and waits for it to end.
        /// </summary>
        public void Dispose()
        {
            while (_queue.Count > 0 && _readerThread != null && _readerThread.IsAlive)
            {
                Thread.Sleep(10);
            }
            StopMonitoring();
            if (_readerThread != null)
            {
                _readerThread.Join();
            }
        }

        /// <summary>
        /// Allows for Enqueuing directly to the underlying queue and signaling
        /// appropriately
        /// </summary>
        public void Enqueue(T entry)
        {
            lock (_lockMe)
            {
                _queue.Enqueue(entry);
            }
            // Set after the lock is released; the reader may already have taken the item, which
            // only costs one spare pass over an empty queue.
            _entryAdded.Set();
        }

        public void Enqueue(List<T> entries)
        {
            // An empty list neither takes the lock nor wakes the reader.
            if (entries.Count > 0)
            {
                lock (_lockMe)
                {
                    foreach (T entry in entries)
                    {
                        _queue.Enqueue(entry);
                    }
                }

                _entryAdded.Set();
            }
        }

        /// <summary>
        /// Abstract method that must be implemented in order to use the QueueReader
        /// It is Asynchronously called when an object is queued into the reader
        /// </summary>
        protected abstract void ItemDequeued(T entry);

        /// <summary>
        /// Call this only from within the QueueReaderThreaded() method
        /// to get an item from the queue.
        /// </summary>
        private T Dequeue()
        {
            // Unlocked fast check; the Count is read again under the lock because another thread
            // may change it in between.
            if (_queue.Count > 0)
            {
                lock (_lockMe)
                {
                    if (_queue.Count > 0)
                    {
                        return _queue.Dequeue();
                    }
                    else
                    {
                        // default(T) is only reachable when the queue empties between the checks,
                        // and it is then passed to ItemDequeued.
                        return default(T);
                    }
                }
            }
            return default(T);
        }

        private void QueueReaderThreaded()
        {
            WaitHandle[] handles = new WaitHandle[2];

            while (true)
            {
                // Checked before waiting so a stop set while the last batch was being drained ends
                // the loop at once.
                if (_stop.WaitOne(0, false))
                {
                    return;
                }

                handles[0] = _stop;
                handles[1] = _entryAdded;

                // _stop sits at index 0 so it wins when both events are signalled together.
                int index = WaitHandle.WaitAny(handles);

                if (index == 1)
                {
                    try
                    {
                        // Reset before draining so an item queued during the drain sets the event
                        // again and is not missed.
                        _entryAdded.Reset();

                        while (_queue.Count > 0)
                        {
                            // Stop is checked per item, so items still queued at stop are left
                            // unprocessed.
                            if (_stop.WaitOne(0, false))
                            {
                                break;
                            }

                            T entry = Dequeue();
                            ItemDequeued(entry);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from ItemDequeued ends only the current drain; the event is
                        // set again so the items still queued are drained on the next pass.
                        System.Diagnostics.Trace.WriteLine(ex);
                        _entryAdded.Set();
                    }
                }
            }
        }
    }
}
