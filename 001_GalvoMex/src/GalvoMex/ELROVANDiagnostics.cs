using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using GalvoMex.Collections;
using GalvoMex.Diagnostics;
using System.Reflection;

namespace GalvoMex {
	/// <summary>
	/// Facilitates logging and tracing within the ELROVAN application suite.
	/// </summary>
	internal abstract partial class ELROVANDiagnostics : IDisposable, ILogger {

		#region Members
		// Key constants used for internal loggers
		private const string KEY_TRACELOGGER = "<trace>";
		private const string KEY_CONSOLELOGGER = "<console>";
		private const string KEY_MMFLOGGER = "<MMFTRACELOGGER>";

		// Category lookup key constant.
		private const string CAT_LOOKUP = "<LOOKUP>";

		// Separator that divides the tokens specified within the default formatter.
		protected const string FORMAT_SEPARATOR = "ᐸ";

		// Lock object for performing operations on the logger list.
		private static Object _loggersLock;
		// The log operation queue and processing thread.
		private static LogQueue _tolog;

		// Cached constant values.
		private static int _processID;
		private static string _machineName;
		private static string _userName;
		private static string _processName;

		// Lookup for determining the category associated with the specified types
		// used for auto-categorization.
		private static Dictionary<Type, string> _typeCategoryAssociations;

		// Lookup of logger instances.
		private static IDictionary<string, ILogger> _loggers;
		#endregion

		/// <summary>
		/// Implemented by derived classes to provide the type-specific Logging functionality.
		/// </summary>
		/// <param name="formattedLogMessage">The formatted log message.</param>
		protected abstract void PerformLog(string formattedLogMessage);

		static ELROVANDiagnostics() {
			_loggersLock = new Object();
			_typeCategoryAssociations = new Dictionary<Type, string>();
			// A SortedList keeps loggers in key order, which fixes the order in which each entry
			// reaches them.
			_loggers = new SortedList<string, ILogger>();
			_processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLower();
			_processID = System.Diagnostics.Process.GetCurrentProcess().Id;
			_machineName = Environment.MachineName;
			// StartInfo on the current process usually has an empty UserName, so this value may be
			// blank.
			_userName = System.Diagnostics.Process.GetCurrentProcess()
				.StartInfo.UserName;
			_tolog = new LogQueue();
		}
		protected ELROVANDiagnostics() {
			this.Enabled = true;
			this.SeverityThreshhold = LogSeverity.Debug;
		}

		// Stop the queue reader thread.
		private static void StopQueueReaderThread() {
			// Marks the queue as complete for adding; entries traced after this are not expected
			// to be processed.
			_tolog.StopMonitoring();
		}

		/// <summary>
		/// Associates a category with a type. This allows log entries to be automatically categorized based on
		/// the caller's type.
		/// </summary>
		/// <example>
		/// ELROVANDiagnostics.AddCategoryAssociation(this.GetType(), "Profile");
		/// ELROVANDiagnostics.TraceInfo("Started profile processing.");
		/// </example>
		/// <param name="type">The associated type.</param>
		/// <param name="category">The category to use when the assigned type is observed.</param>
		public static void AddCategoryAssociation(Type type, string category) {
			// Remove any existing association to allow overwrites.
			if (_typeCategoryAssociations.ContainsKey(type)) {
				_typeCategoryAssociations.Remove(type);
			}
			_typeCategoryAssociations.Add(type, category);
		}

		#region Logger Management
		/// <summary>
		/// Adds a logger.
		/// </summary>
		/// <param name="key">The key of the logger.</param>
		/// <param name="logger">The logger instance.</param>
		public static void AddLogger(string key, ILogger logger) {
			lock (_loggersLock) {
				// A duplicate key is ignored without notice; the instance passed in is not
				// registered and not disposed.
				if (!_loggers.ContainsKey(key)) {
					_loggers.Add(key, logger);
				}
			}
		}
		/// <summary>
		/// Removes the logger with the specified key. The logger is disposed after removal.
		/// </summary>
		/// <param name="key">The key of the logger to remove.</param>
		public static void RemoveLogger(string key) {
			lock (_loggersLock) {
				ILogger logger;
				if (_loggers.TryGetValue(key, out logger)) {
					// Removal and disposal both happen under the lock, so the queue thread cannot
					// write to a logger that is being disposed.
					_loggers.Remove(key);
					logger.Dispose();
				}
			}
		}
		/// <summary>
		/// Removes all loggers.
		/// </summary>
		public static void RemoveAllLoggers() {
			lock (_loggersLock) {
				// Loggers are cleared without being disposed, unlike RemoveLogger.
				_loggers.Clear();
			}
		}

		/// <summary>
		/// Starts the ELROVAN trace logger.
		/// </summary>
		public static void AddELROVANTraceLogger() {
			AddLogger(KEY_MMFLOGGER, new ELROVANTraceLogger());
		}
		/// <summary>
		/// Starts a logger that writes to <see cref="System.Diagnostics.Trace"/>.
		/// </summary>
		/// <remarks>
		/// This method conditional on TRACE being defined.
		/// </remarks>
		[Conditional("TRACE")]
		public static void AddTraceLogger() {
			AddLogger(KEY_TRACELOGGER, new Diagnostics.Tracing.DebugTraceLogger());
		}
		/// <summary>
		/// Starts a logger that writes to stdout.
		/// </summary>
		public static void AddConsoleLogger() {
			AddLogger(KEY_CONSOLELOGGER, new ConsoleLogger());
		}
		#endregion

		/// <summary>
		/// Retrieves the version of ELROVANDiagnostics.
		/// </summary>
		public static Version Version {
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to enable logging.
		/// </summary>
		public static bool EnableLogging {
			get;
			set;
		}


		#region Static interface
		/// <summary>
		/// Starts trace message (equivalent to <see cref="ELROVANDiagnostics.LogSeverity.Info"/> severity).
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void Trace(String message) {
			Trace(CAT_LOOKUP, message);
		}

		/// <summary>
		/// Starts trace message (equivalent to <see cref="ELROVANDiagnostics.LogSeverity.Info"/> severity) 
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void Trace(String category, String message) {
			Trace(LogSeverity.Info, category, message);
		}

		/// <summary>
		/// Starts an informational message.
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void TraceInfo(String message) {
			TraceInfo(CAT_LOOKUP, message);
		}
		/// <summary>
		/// Starts an informational message.
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void TraceInfo(String category, String message) {
			Trace(LogSeverity.Info, category, message);
		}
		/// <summary>
		/// Starts a debug message.
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void TraceDebug(String message) {
			TraceDebug(CAT_LOOKUP, message);
		}
		/// <summary>
		/// Starts a debug message.
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void TraceDebug(String category, String message) {
			Trace(LogSeverity.Debug, category, message);
		}
		/// <summary>
		/// Starts a warning message.
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void TraceWarning(String message) {
			TraceWarning(CAT_LOOKUP, message);
		}
		/// <summary>
		/// Starts a warning message.
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void TraceWarning(String category, String message) {
			Trace(LogSeverity.Warning, category, message);
		}

		/// <summary>
		/// Starts an error message.
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void TraceError(String message) {
			TraceError(CAT_LOOKUP, message);
		}
		/// <summary>
		/// Starts an error message.
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void TraceError(String category, String message) {
			Trace(LogSeverity.Error, category, message);
		}

		/// <summary>
		/// Starts a critical message.
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void TraceCritical(String message) {
			TraceCritical(CAT_LOOKUP, message);
		}
		/// <summary>
		/// Starts a critical message.
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void TraceCritical(String category, String message) {
			Trace(LogSeverity.Critical, category, message);
		}

		/// <summary>
		/// Starts a fatal message.
		/// </summary>
		/// <param name="message">The message to trace.</param>
		public static void TraceFatal(String message) {
			TraceFatal(CAT_LOOKUP, message);
		}
		/// <summary>
		/// Starts a fatal message.
		/// </summary>
		/// <param name="category">Category to classify the message as.</param>
		/// <param name="message">The message to trace.</param>
		public static void TraceFatal(String category, String message) {
			Trace(LogSeverity.Fatal, category, message);
		}
		#endregion

		/// <summary>
		/// Diagnostics message interface.
		/// </summary>
		/// <param name="severity">The severity of the message.</param>
		/// <param name="category">The category of the message.</param>
		/// <param name="message">The string containing the specified message.</param>
		public static void Trace(LogSeverity severity, string category, string message) {
			// The thread id is captured here, on the calling thread, because the entry is
			// formatted later on the queue thread.
			LogEntry entry = new LogEntry(Thread.CurrentThread.ManagedThreadId);
			entry.Severity = severity;
			entry.Category = category;
			entry.Message = message;
			Trace(entry);
		}

		// Logs the specified log entry.
		private static void Trace(LogEntry entry) {
			// EnableLogging defaults to false, so nothing is queued or resolved until it is set;
			// the stack walk runs on the calling thread before the entry is queued.
			if (ELROVANDiagnostics.EnableLogging) {
				LogEntry.FillDiagnostics(entry);
				_tolog.Enqueue(entry);
			}
		}

		// Disposes off all registered loggers.
		public static void DisposeAllLoggers() {
			// Disposed and removed under _loggersLock, as in RemoveLogger, so the queue thread
			// writes to none of them afterwards.
			lock (_loggersLock) {
				foreach (ELROVANDiagnostics logger in _loggers.Values) {
					logger.Dispose();
				}
				_loggers.Clear();
			}
		}

		#region Formatting
		/// <summary>
		/// Returns a formatted string from the specified log entry.
		/// </summary>
		/// <param name="entry">The log entry to format.</param>
		/// <param name="separator">The separator placed into the formatted message.</param>
		/// <returns>The formatted message.</returns>
		protected virtual string FormatMessage(LogEntry entry, string separator) {
			// The timestamp written is the time of formatting on the queue thread, not
			// entry.Timestamp from when the entry was created.
			return String.Format(CultureInfo.InvariantCulture, FORMAT_FULL,
				DateTime.Now, entry.Category, entry.Severity.ToString(), entry.CallerType, entry.CallerMethod.Name,
				entry.Message, separator);
		}
		#endregion

		#region Properties and Methods
		/// <summary>
		/// Gets or sets the minimum severity this logger will record.
		/// </summary>
		public LogSeverity SeverityThreshhold { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this logger is enabled.
		/// </summary>
		public bool Enabled { get; set; }

		// Determines whether the specified severity level should be logged.
		private bool ShouldLog(LogSeverity severity) {
			// This is an inclusive comparison on the enum order, so the default threshold of Debug
			// (1) lets every severity through; Warning (4) would drop Debug, Info and Status.
			return this.Enabled && severity >= this.SeverityThreshhold;
		}
		#endregion

		#region Disposal
		/// <summary>
		/// Releases all resources used by this <see cref="T:GalvoMex.ELROVANDiagnostics"/> instance.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources belonging to this instance.
		/// </summary>
		/// <param name="disposing">if set to <see langword="true"/> also releases managed
		/// resources within this instance.</param>
		protected virtual void Dispose(bool disposing) {
		}
		#endregion

		/// <summary>
		/// Logger queue reader class.
		/// </summary>
		private class LogQueue : MonitoredQueue<LogEntry> {
			/// <summary>
			/// The queue is created in the static constructor and starts reading at once, so
			/// entries can be processed as soon as any logger is added.
			/// </summary>
			public LogQueue() : base(1000) {
				this.StartMonitoring();
			}
			/// <summary>
			/// Runs on the queue's reader thread. Each logger applies its own Enabled flag and
			/// threshold, so one entry may reach some loggers and not others.
			/// </summary>
			protected override void ItemDequeued(LogEntry entry) {
				if (entry != null) {
					// Send entry to all available loggers for logging.
					lock (_loggersLock) {
						// The cast assumes every registered ILogger is a ELROVANDiagnostics; any
						// other implementation would throw an InvalidCastException here.
						foreach (ELROVANDiagnostics logger in _loggers.Values) {
							if (logger.ShouldLog(entry.Severity)) {
								logger.PerformLog(logger.FormatMessage(entry, FORMAT_SEPARATOR));
							}
						}
					}
				}
			}
		}


		#region Types
		/// <summary>
		/// Represents a log entry.
		/// </summary>
		public class LogEntry {
			private bool _initialized;

			/// <summary>
			/// Initializes a new instance of the <see cref="LogEntry"/> class.
			/// </summary>
			/// <param name="threadID">The thread ID.</param>
			public LogEntry(int threadID) {
				this.Timestamp = DateTime.Now;
				this.ThreadID = threadID;
			}
			#region Values
			/// <summary>
			/// Timestamp when this entry was created.
			/// </summary>
			public DateTime Timestamp { get; private set; }
			/// <summary>
			/// The severity of this entry.
			/// </summary>
			public LogSeverity Severity { get; set; }
			/// <summary>
			/// The message of this entry.
			/// </summary>
			public string Message { get; set; }
			/// <summary>
			/// The category of this entry.
			/// </summary>
			public string Category { get; set; }
			/// <summary>
			/// The type that initiated this log entry.
			/// </summary>
			public Type CallerType { get; set; }
			/// <summary>
			/// The method that initiated this log entry.
			/// </summary>
			public MethodBase CallerMethod { get; set; }
			/// <summary>
			/// Optional threadId.
			/// </summary>
			public int ThreadID { get; set; }

			/// <summary>
			/// The process name.
			/// </summary>
			public string ProcessName { get; private set; }
			/// <summary>
			/// The version of ELROVAN.
			/// </summary>
			public string Version { get; set; }
			/// <summary>
			/// The process id.
			/// </summary>
			public int ProcessID { get; set; }
			/// <summary>
			/// The machine name of the log entry.
			/// </summary>
			public string MachineName { get; set; }
			/// <summary>
			/// The user name of the log entry.
			/// </summary>
			public string UserName { get; set; }
			#endregion

			/// <summary>
			/// Fills diagnostic information for the LogEntry.
			/// </summary>
			/// <param name="entry">The entry to populate with diagnostic information</param>
			public static void FillDiagnostics(LogEntry entry) {
				// The flag makes a second call on the same entry a no-op, so an entry keeps the
				// caller found on its first pass.
				if (!entry._initialized) {
					// Fill constant fields.
					entry.MachineName = _machineName;
					entry.ProcessID = _processID;
					entry.UserName = _userName;
					entry.ProcessName = _processName;
					// Application.ProductVersion comes from Windows Forms and is read again for
					// every new entry.
					entry.Version = Application.ProductVersion;
					entry._initialized = true;

					// Determine calling method by going back until a method outside the diagnostic types is found.
					MethodBase callerMethod = MethodBase.GetCurrentMethod();
					Type entryType = callerMethod.DeclaringType;
					Type callingType;

					// The walk starts at frame 1 and skips every frame declared by LogEntry or
					// ELROVANDiagnostics, so the first frame outside both is reported as the
					// caller. Frames of a derived logger type or a helper such as
					// ServiceOperations are not skipped.
					int i = 1;
					do {
						System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(
							i);
						callerMethod = frame.GetMethod();
						callingType = callerMethod.DeclaringType;
						i++;
					} while (callingType == entryType || callingType == typeof (ELROVANDiagnostics));
					entry.CallerMethod = callerMethod;
					entry.CallerType = callingType;
					
					// Only the single-argument overloads pass CAT_LOOKUP, so an explicit category
					// is never replaced; a caller type with no association gets "not set".
					if (entry.Category.Equals(CAT_LOOKUP)) {
						string category = "";
						if (!_typeCategoryAssociations.TryGetValue(entry.CallerType, out category)) {
							category = "not set";
						}
						entry.Category = category;
					}
				}
			}
		}
		/// <summary>
		/// Severity of a log entry.
		/// </summary>
		public enum LogSeverity {
			/// <summary>
			/// Severity used for trace messages.
			/// </summary>
			Debug = 1,
			/// <summary>
			/// Severity used for informational messages.
			/// </summary>
			Info,
			/// <summary>
			/// Severity used for status messages.
			/// </summary>
			Status,
			/// <summary>
			/// Severity used for warning messages.
			/// </summary>
			Warning,
			/// <summary>
			/// Severity used for error messages.
			/// </summary>
			Error,
			/// <summary>
			/// Severity used for critical messages.
			/// </summary>
			Critical,
			/// <summary>
			/// Severity used for fatal messages.
			/// </summary>
			Fatal
		}
		#endregion
	}
}
