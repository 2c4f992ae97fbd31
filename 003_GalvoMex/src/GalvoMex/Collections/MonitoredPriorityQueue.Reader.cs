namespace GalvoMex.Collections
{
    using System;
    using System.Threading;

    public abstract partial class MonitoredPriorityQueue<P, T>
    {
        /// <summary>
        /// Blocking queue reader: hands each entry, highest priority first, to ItemDequeued until stopped.
        /// </summary>
        private void QueueReaderThreaded()
        {
            WaitHandle[] handles = new WaitHandle[] { this._stop, this._entryAdded };
            while (!this._stop.WaitOne(0, false))
            {
                // Stop is index 0 so it wins when both events are set at once.
                if (WaitHandle.WaitAny(handles, Timeout.Infinite, false) != 1)
                {
                    return;
                }

                try
                {
                    this._entryAdded.Reset();
                    while (this.Count > 0)
                    {
                        if (this._stop.WaitOne(0, false))
                        {
                            break;
                        }
                        this.ItemDequeued(this.Dequeue());
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                    // Wakes the reader again for the items after the one that failed.
                    this._entryAdded.Set();
                }
            }
        }
    }
}
