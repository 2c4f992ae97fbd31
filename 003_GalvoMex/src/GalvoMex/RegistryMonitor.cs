/*
 * Watches a set of registry locations on one background thread and raises RegChanged when one of
 * them changes. Registrations go into a concurrent dictionary keyed by each location's unique ID
 * and signal a reinit event. Start launches the thread and Stop or Dispose ends it. Whenever the
 * reinit event is set, the thread rebuilds a map from wait handles to items. It then blocks in
 * WaitAny on the terminate event, the reinit event and each item's notify handle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace GalvoMex
{
	public class RegistryMonitor : IDisposable
	{
		#region VARIABLES
		// Locking object for thread start/stop
		private object _threadLock = new object();

		// Registry monitoring thread
		private Thread _thread;
		// Disposed flag
		private bool _disposed;
		// Reinitialize necessarry monitorings
		private ManualResetEvent _eventReInit = new ManualResetEvent(true);
		// Terminating monitor thread
		private ManualResetEvent _eventTerminate = new ManualResetEvent(false);
		// Default filter constants
		private RegChangeNotifyFilter _defaultFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security;
		// List with monitorings
		private ConcurrentDictionary<string, RegMonitorItem> _monitorList = new ConcurrentDictionary<string, RegMonitorItem>();
		#endregion

		#region EVENTS
		// Registry changed event
		public event EventHandler<RegistryChangedEventArgs> RegChanged;
		/// <summary>
		/// Called on the monitor thread; EventOperations.InvokeOnCallerThread does the actual
		/// dispatch to handlers.
		/// </summary>
		protected void OnRegChanged(RegistryLocation changedItem)
		{
			EventOperations.InvokeOnCallerThread(RegChanged, this, new RegistryChangedEventArgs() { ChangedItem = changedItem });
		}
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Checks only for a thread reference, which Stop clears after the thread has been joined.
		/// </summary>
		public bool IsMonitoring
		{
			get { return (_thread != null); }
		}
		private RegChangeNotifyFilter DefaultChangeNotifyFilter
		{
			get { return _defaultFilter; }
			set { _defaultFilter = value; }
		}
		#endregion

		#region PUBLIC FUNCTIONS
		public void RegisterKeyToMonitor(string fullRegistryKey)
		{
			RegisterKeyToMonitor(fullRegistryKey, _defaultFilter);
		}
		public void RegisterKeyToMonitor(string fullRegistryKey, RegistryView view)
		{
			RegisterKeyToMonitor(fullRegistryKey, view, _defaultFilter);
		}
		public void RegisterKeyToMonitor(string fullRegistryKey, RegChangeNotifyFilter filter)
		{
			RegisterKeyToMonitor(fullRegistryKey, RegistryView.Default, filter);
		}
		/// <summary>
		/// A string that cannot be split still produces a location here, with hive 0 and an empty
		/// key, and it is passed on to AddMonitorItem.
		/// </summary>
		public void RegisterKeyToMonitor(string fullRegistryKey, RegistryView view, RegChangeNotifyFilter filter)
		{
			var item = new RegistryLocation(fullRegistryKey, view);
			RegisterKeyToMonitor(item, filter);
		}

		public void RegisterKeyToMonitor(RegistryHive hive, string registryKey)
		{
			RegisterKeyToMonitor(hive, registryKey, _defaultFilter);
		}
		public void RegisterKeyToMonitor(RegistryHive hive, RegistryView view, string registryKey)
		{
			RegisterKeyToMonitor(hive, view, registryKey, _defaultFilter);
		}
		public void RegisterKeyToMonitor(RegistryHive hive, string registryKey, RegChangeNotifyFilter filter)
		{
			RegisterKeyToMonitor(hive, RegistryView.Default, registryKey, filter);
		}
		public void RegisterKeyToMonitor(RegistryHive hive, RegistryView view, string registryKey, RegChangeNotifyFilter filter)
		{
			var item = new RegistryLocation(hive, view, registryKey);
			RegisterKeyToMonitor(item, filter);
		}

		/// <summary>
		/// Every overload ends here; the default filter combines key, attribute, value and security
		/// changes.
		/// </summary>
		public void RegisterKeyToMonitor(RegistryLocation item, RegChangeNotifyFilter filter)
		{
			AddMonitorItem(item, filter);
		}

		// Unregisters a subject
		public bool UnregisterKeyFromMonitor(RegistryHive hive, string registryKey)
		{
			// Goes through RegistryView.Default, so an item registered in another view is not
			// found and false is returned.
			return RemoveMonitorItem(hive, registryKey);
		}
		public bool UnregisterKeyFromMonitor(string fullRegistryKey)
		{
			// Also builds its ID with RegistryView.Default.
			return RemoveMonitorItem(new RegistryLocation(fullRegistryKey).UniqueID);
		}

		//Start monitoring
		public void Start()
		{
			// This check sits outside the try, so a disposed monitor throws to the caller.
			if (_disposed)
				throw new ObjectDisposedException(null, "VolumeMonitor was already stopped.");
			try
			{
				lock (_threadLock)
				{
					if (!IsMonitoring)
					{
						// Reset first, or a new thread would see the signal left by the last Stop
						// and exit at once.
						_eventTerminate.Reset();
						// A new thread starts with an empty map, so it rebuilds it from the list.
						_eventReInit.Set();
						_thread = new Thread(new ThreadStart(MonitorThreaded));
						_thread.Name = "RegistryMonitor";
						_thread.IsBackground = true;
						_thread.Start();
					}

				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
		}
		//Stop monitoring
		public void Stop()
		{
			try
			{
				if (_disposed)
					throw new ObjectDisposedException(null, "VolumeMonitor was already stopped.");
				lock (_threadLock)
				{
					if (_thread != null)
					{
						// Setting terminate wakes WaitAny in the thread; Join under the lock keeps
						// a concurrent Start from creating a second thread until this one has
						// ended.
						_eventTerminate.Set();
						_thread.Join();
						_thread = null;
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
		}
		#endregion

		#region PRIVATE FUNCTIONS
		//Adds a registry item to the monitor
		private void AddMonitorItem(RegistryLocation subject, RegChangeNotifyFilter filter)
		{
			var item = new RegMonitorItem(subject, filter);
			// TryAdd fails on a duplicate unique ID, so registering the same hive, view and key
			// twice keeps the first item and its filter and skips the reinit.
			if (_monitorList.TryAdd(item.Subject.UniqueID, item))
			{
				//Reinit necessarry
				_eventReInit.Set();
			}
		}

		//Removes a registry item from the monitor
		private bool RemoveMonitorItem(RegistryHive hive, string registryKey)
		{
			return RemoveMonitorItem(hive, RegistryView.Default, registryKey);
		}
		//Removes a registry item from the monitor
		private bool RemoveMonitorItem(RegistryHive hive, RegistryView view, string registryKey)
		{
			string uniqueID = RegistryOperations.ConstructUniqueID(hive, view, registryKey);
			return RemoveMonitorItem(uniqueID);
		}
		//Removes a registry item from the monitor
		private bool RemoveMonitorItem(string uniqueID)
		{
			RegMonitorItem value;
			if (_monitorList.TryRemove(uniqueID, out value))
			{
				//Reinit necessarry
				value.Dispose();
				_eventReInit.Set();
				return true;
			}
			return false;
		}
		#endregion

		#region MONITORING
		// Monitoring
		private void MonitorThreaded()
		{
			try
			{
				//Vars
				int index = 0;
				RegMonitorItem changedItem = null;
				// The two control events map to null, so waking on them raises no RegChanged.
				var monMap = new Dictionary<WaitHandle, RegMonitorItem>();
				// Main monitor loop
				while (!_eventTerminate.WaitOne(0, true))
				{
					// A zero timeout only polls; the first pass always rebuilds because Start sets
					// the event.
					if (_eventReInit.WaitOne(0, false))
					{
						// Reset comes before the list is read, so a registration arriving during
						// the rebuild sets the event again and causes another rebuild on the next
						// pass.
						_eventReInit.Reset();
						// Build monitoring map
						monMap.Clear();
						monMap.Add(_eventTerminate, null);
						monMap.Add(_eventReInit, null);
						if (_monitorList.Count > 0)
						{
							foreach (var item in _monitorList.Values)
							{
								monMap.Add(item.EventNotify, item);
								// Init runs for every listed item on each rebuild, including items
								// that were already being watched.
								item.Init();
							}
						}
					}

					//global list for monitors and for the corresponding subjects
					WaitHandle[] monitors = monMap.Keys.ToArray();

					// Wait for notification
					index = WaitHandle.WaitAny(monitors);
					// WaitAny returns an index into monitors, which is mapped back to its item;
					// for example index 0 is the terminate event, giving null, and the loop test
					// then sees terminate set and exits.
					changedItem = monMap[monitors[index]];

					if (changedItem != null)
					{
						// The item is reset before handlers run, then the loop waits again on the
						// same map.
						changedItem.Reset();
						OnRegChanged(changedItem.Subject);
					}
				}
				// Stop working threads
				foreach (var item in _monitorList.Values)
				{
					// Every registered item is stopped here, so the next Start calls Init on all
					// of them again.
					item.Stop();
				}
			}
			catch (Exception e)
			{
				// An exception ends the thread without clearing _thread, so IsMonitoring stays
				// true until Stop.
				ExceptionHandler.HandleException(e);
			}
		}
		#endregion

		#region DISPOSE
		/// <summary>
		/// Stop runs before _disposed is set because Stop rejects a disposed monitor.
		/// </summary>
		public void Dispose()
		{
			// Stop the thread
			Stop();

			// Set disposition flag
			_disposed = true;
			//Surpress finalizer
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
