using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// The shared-memory trace: one named memory-mapped file that writers append entries to and readers take
	/// whole. It holds the number of bytes used (int32), then the UTF-16 text. An entry that no longer fits
	/// starts the trace over. Opened and closed by reference count; a named mutex guards the content.
	/// </summary>
	internal static class TraceX
	{
		private const string MAP_NAME = "ELROVANTraceX";
		private const string MUTEX_NAME = "ELROVANTraceXLock";
		private const int CAPACITY = 4 * 1024 * 1024;
		private const int HEADER = sizeof(int);

		private static readonly object _lock = new object();
		private static int _openCount;
		private static MemoryMappedFile _map;
		private static MemoryMappedViewAccessor _view;
		private static Mutex _mutex;

		public static void OpenTraceFile()
		{
			lock (_lock)
			{
				if (_openCount++ > 0) return;

				_mutex = new Mutex(false, MUTEX_NAME);
				_map = MemoryMappedFile.CreateOrOpen(MAP_NAME, CAPACITY);
				_view = _map.CreateViewAccessor(0, CAPACITY);
			}
		}

		public static void CloseTraceFile()
		{
			lock (_lock)
			{
				if (_openCount == 0 || --_openCount > 0) return;

				_view.Dispose();
				_map.Dispose();
				_mutex.Dispose();
				_view = null;
				_map = null;
				_mutex = null;
			}
		}

		public static void Write(string text)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(text ?? string.Empty);
			if (HEADER + bytes.Length > CAPACITY) return;

			Locked(() =>
			{
				int used = _view.ReadInt32(0);
				if (used < 0 || HEADER + used + bytes.Length > CAPACITY)
				{
					used = 0;
				}
				_view.WriteArray(HEADER + used, bytes, 0, bytes.Length);
				_view.Write(0, used + bytes.Length);
			});
		}

		public static string Read()
		{
			string content = string.Empty;

			Locked(() =>
			{
				int used = _view.ReadInt32(0);
				if (used <= 0 || HEADER + used > CAPACITY) return;

				byte[] bytes = new byte[used];
				_view.ReadArray(HEADER, bytes, 0, used);
				content = Encoding.Unicode.GetString(bytes);
			});

			return content;
		}

		private static void Locked(Action action)
		{
			lock (_lock)
			{
				if (_view == null) return;

				try
				{
					_mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
					// The mutex is ours now; the previous owner ended without releasing it.
				}
				try
				{
					action();
				}
				finally
				{
					_mutex.ReleaseMutex();
				}
			}
		}
	}
}
