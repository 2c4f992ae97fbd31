using System;
using System.Collections.Generic;
using System.Threading;
namespace GalvoMex.Collections
{
	/// <summary>
	/// Subclasses supply ItemDequeued, which runs on one background thread per StartMonitoring
	/// call, one item at a time in queue order.
	/// </summary>
	public abstract class  MonitoredQueue<T>
	{
		#region Private Variables

		private Queue<T> _queue = null;

		private ManualResetEvent _entryAdded = null;
		private ManualResetEvent _stop = null;
		private Object _lockMe = null;

		#endregion

		#region Constructors

		public MonitoredQueue()
		{
			_entryAdded = new ManualResetEvent(false);
			_stop = new ManualResetEvent(false);
			_lockMe = new Object();
			_queue = new Queue<T>();
		}

		public MonitoredQueue(int capacity)
		{
			_entryAdded = new ManualResetEvent(false);
			_stop = new ManualResetEvent(false);
			_lockMe = new Object();
			_queue = new Queue<T>(capacity);
		}

		public MonitoredQueue(IEnumerable<T> collection)
		{
			_entryAdded = new ManualResetEvent(false);
			_stop = new ManualResetEvent(false);
			_lockMe = new Object();
			_queue = new Queue<T>(collection);
		}
		
		/// <summary>
		/// Each call starts a new thread, so calling it twice without stopping gives two readers of
		/// the same queue.
		/// </summary>
		public void StartMonitoring()
		{
			_stop.Reset();

			Thread queueMonitorDevice = new
				Thread(new ThreadStart(QueueReaderThreaded));
			
			queueMonitorDevice.Name = GetType().Name;
			queueMonitorDevice.IsBackground = true;
			queueMonitorDevice.Start();
		}

		public void StopMonitoring()
		{
			// The reader finishes the item it is handling, then exits; items still queued stay for
			// the next start.
			_stop.Set();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Blocking Queue Implementation
		/// </summary>
		private void QueueReaderThreaded()
		{
			int flagIndex = -1;
			while (!_stop.WaitOne(0, false))
			{
				// wait for either a new entry or stop
				WaitHandle[] handles = new WaitHandle[2];
				handles[0] = _stop;
				handles[1] = _entryAdded;
				// Stop is index 0 so it wins when both events are set at once.
				flagIndex = WaitHandle.WaitAny(handles, Timeout.Infinite, false);

				// identify which event was triggered
				if (flagIndex != 1)
				{
					return;
				}

				try 
				{
					// reset event before entering processing loop
					_entryAdded.Reset();
					while (_queue.Count > 0) 
					{
						// check if the stop flag is set,
						// this allows the thread to stop before every
						// item has been processed
						if (_stop.WaitOne(0, false)) 
						{
							break;
						}
						T entry = Dequeue();
						// An exception here aborts the rest of this batch; the catch below wakes
						// the reader again for the remaining items.
						ItemDequeued(entry);
					}
				} 
				catch (Exception e) 
				{
					// we do not want this polling device to die,
					// exceptions are passed on to the handler
					ExceptionHandler.HandleException(e);
					_entryAdded.Set();
				}
				// keep on polling
			}
		}

		#endregion

		#region Implementation

		protected abstract void ItemDequeued(T entry);

		public int Count
		{
			get
			{
				lock (_lockMe)
				{
					return _queue.Count;
				}
			}
		}
		public void Enqueue(T entry)
		{
			lock (_lockMe)
			{
				_queue.Enqueue(entry);
			}
			// Set outside the lock so the reader is never woken while the lock is held.
			_entryAdded.Set();
		}
		
		public virtual void Enqueue(List<T> entries)
		{
			// An empty list returns early and does not wake the reader.
			if (entries.Count <= 0)
				return;
            
			lock (_lockMe)
			{
				foreach (T entry in entries)
				{
					_queue.Enqueue(entry);
				}
			}
			_entryAdded.Set();
		}

		/// <summary>
		/// Only clears pending items; the one being processed still completes.
		/// </summary>
		public void PurgeQueue()
		{
			lock (_lockMe)
			{
				_queue.Clear();
			}
		}
        
		private T Dequeue()
		{
			// Unlocked fast check; the count is checked again under the lock.
			if (_queue.Count <= 0)
				return default(T);

			lock (_lockMe)
			{
                
				if (_queue.Count > 0)
				{
					return _queue.Dequeue();
				}
				else
					return default(T);
			}
		}
		
		#endregion
	}
}
