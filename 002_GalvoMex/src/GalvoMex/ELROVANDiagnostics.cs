/*
 * Collects log messages from static Trace calls, stamps each one with its caller, category and
 * process details, and queues it so that a queue handler can pass it to every registered logger.
 * Loggers are keyed in a shared static map guarded by one lock, which both registration and
 * delivery take. Each logger subclass filters by its own severity threshold, formats the entry
 * through FormatMessage and writes it in PerformLog. ServiceOperations starts, stops or restarts a
 * Windows service and reports whether it reached the wanted state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using GalvoMex.Collections;
using GalvoMex.Diagnostics;

namespace GalvoMex
{
    public abstract partial class ELROVANDiagnostics : IDisposable, ILogger
    {

        /// <summary>
        /// Values rise with importance from Debug = 1 to Fatal = 7, so ShouldLog can filter with a
        /// plain &gt;= comparison.
        /// </summary>
        public enum LogSeverity
        {
            Debug = 1,
            Info,
            Status,
            Warning,
            Error,
            Critical,
            Fatal
        }

        public class LogEntry
        {
            bool _initialized;

            /// <summary>
            /// The timestamp is taken here, on the calling thread before queueing, so it records
            /// when Trace was called rather than when a logger wrote the entry.
            /// </summary>
            public LogEntry(int threadID)
            {
                this.Timestamp = DateTime.Now;

                this.ThreadID = threadID;
            }
            #region Public Properties
            public DateTime Timestamp { get; private set; }
            public LogSeverity Severity { get; set; }
            public string Message { get; set; }
            public string Category { get; set; }
            public System.Type CallerType { get; set; }
            public System.Reflection.MethodBase CallerMethod { get; set; }
            public string ProcessName { get; private set; }
            public string Version { get; set; }
            public int ProcessID { get; set; }
            public int ThreadID { get; set; }
            public string MachineName { get; set; }
            public string UserName { get; set; }
            #endregion //Public Properties

            /// <summary>
            /// Fills caller, category and process fields once. The _initialized flag turns any
            /// repeat call into a no-op, so an entry's caller is never taken from a later,
            /// different stack.
            /// </summary>
            public static  void FillDiagnostics(LogEntry entry)
            {

                if(entry._initialized)
                    return;

                MethodBase method = null;
                MethodBase logMethod = MethodInfo.GetCurrentMethod();

                // The walk starts at frame 1 to skip FillDiagnostics itself.
                for (int i = 1; ; i++)
                {
                    StackFrame sf = new StackFrame(i);
                    method = sf.GetMethod();
                    // Frames from LogEntry and ELROVANDiagnostics are skipped, so the first frame
                    // outside both is taken as the caller. Any new logging wrapper must live in
                    // one of these two types, or it will be reported as the caller.
                    if (method.DeclaringType != logMethod.DeclaringType
                        && method.DeclaringType != typeof(ELROVANDiagnostics))
                        break;
                }
                string value;
                entry.CallerType = method.DeclaringType;
                entry.CallerMethod = method;
                // Only the default category is replaced: the caller type's registered category is
                // used if there is one, otherwise the CAT_LOOKUP marker. An explicit category
                // passed to Trace is kept as given.
                if (entry.Category == "ELROVANDiagnostics")
                {
                    if (!_typeCategoryAssociations.TryGetValue(entry.CallerType, out value))
                        value = CAT_LOOKUP;
                    entry.Category = value;
                }
                entry.Version = ELROVANDiagnostics.Version.ToString();
                entry.MachineName = ELROVANDiagnostics._machineName;
                entry.ProcessName = ELROVANDiagnostics._processName;
                entry.ProcessID = ELROVANDiagnostics._processID;
                entry.UserName = ELROVANDiagnostics._userName;
                entry._initialized = true;
            }
        }

        const string KEY_TRACELOGGER = "<trace>";
        const string KEY_CONSOLELOGGER = "<console>";
        const string KEY_MMFLOGGER = "<MMFTRACELOGGER>";
        const string CAT_LOOKUP = "<LOOKUP>";

        protected const string FORMAT_SEPARATOR = "ᐸ";
        static readonly object _loggersLock = new object();
        static int _processID;
        static string _machineName;
        static string _userName;
        static string _processName;
        /// <summary>
        /// Maps a caller type to the category used when a message is traced without one; filled by
        /// AddCategoryAssociation.
        /// </summary>
        static Dictionary<Type, string> _typeCategoryAssociations;
        static IDictionary<string, ILogger> _loggers;
        static LogQueue _tolog;

        static ELROVANDiagnostics()
        {
            _processID = Process.GetCurrentProcess().Id;
            _machineName = Environment.MachineName;
            _userName = String.Concat(Environment.UserDomainName, @"\", Environment.UserName);
            _processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            _tolog = new LogQueue();
            _typeCategoryAssociations = new Dictionary<Type, string>();

            _loggers = new Dictionary<String, ILogger>();
            EnableLogging = true;
        }

        protected ELROVANDiagnostics()
        {
            // A new logger starts enabled with the lowest threshold, so it receives every severity
            // until a caller raises SeverityThreshhold.
            Enabled = true;
            SeverityThreshhold = LogSeverity.Debug;
        }

        internal static void StopQueueReaderThread()
        {
            _tolog.Dispose();
        }

        /// <summary>
        /// Later calls for the same type overwrite the earlier category. This map is not guarded by
        /// _loggersLock.
        /// </summary>
        public static void AddCategoryAssociation(Type type, string category)
        {
            if (!_typeCategoryAssociations.ContainsKey(type))
            {
                _typeCategoryAssociations.Add(type, category);
                return;
            }
            _typeCategoryAssociations[type] = category;
        }

        /// <summary>
        /// The first logger registered under a key wins; a later one with the same key is ignored
        /// and is not disposed here.
        /// </summary>
        public static void AddLogger(string key, ILogger logger)
        {
            lock (_loggersLock)
            {
                if (!_loggers.ContainsKey(key))
                    _loggers.Add(key, logger);
            }
        }

        /// <summary>
        /// The logger is disposed inside the lock, so the queue cannot deliver to it once it has
        /// been removed.
        /// </summary>
        public static void RemoveLogger(string key)
        {
            ILogger logger;

            lock (_loggersLock)
            {
                if (_loggers.TryGetValue(key, out logger))
                {
                    _loggers.Remove(key);
                    logger.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike RemoveLogger and DisposeAllLoggers, this only empties the map and does not call
        /// Dispose on the removed loggers.
        /// </summary>
        public static void RemoveAllLoggers()
        {
            lock (_loggersLock)
            {
                _loggers.Clear();
            }
        }

        public static void AddELROVANTraceLogger()
        {
            AddLogger(KEY_MMFLOGGER, new Diagnostics.Tracing.MemoryMappedFileLogger());
        }

        /// <summary>
        /// Because of Conditional("TRACE"), calls to this method are left out of callers compiled
        /// without the TRACE symbol.
        /// </summary>
        [Conditional("TRACE")]
        public static void AddTraceLogger()
        {
            AddLogger(KEY_TRACELOGGER, new Diagnostics.Tracing.DebugTraceLogger());
        }

        public static void AddConsoleLogger()
        {
            AddLogger(KEY_CONSOLELOGGER, new Diagnostics.Tracing.ConsoleLogger());
        }

        /// <summary>
        /// Reports the version of the assembly that contains this class. FillDiagnostics copies it
        /// into every entry as a string.
        /// </summary>
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public static bool EnableLogging
        {
            get;
            set;
        }

        #region Tracing
        /// <summary>
        /// The overloads without a category pass the "ELROVANDiagnostics" placeholder, which
        /// FillDiagnostics swaps for the caller type's category. Trace without a severity logs at
        /// Info.
        /// </summary>
        public static void Trace(string message)
        {
            Trace("ELROVANDiagnostics", message);
        }
        public static void Trace(string category, string message)
        {
            Trace(LogSeverity.Info, category, message);
        }
        public static void TraceError(string message)
        {
            TraceError("ELROVANDiagnostics", message);
        }
        public static void TraceError(string category, string message)
        {
            Trace(LogSeverity.Error, category, message);
        }
        public static void TraceFatal(string message)
        {
            TraceFatal("ELROVANDiagnostics", message);
        }
        public static void TraceFatal(string category, string message)
        {
            Trace(LogSeverity.Fatal, category, message);
        }
        public static void TraceCritical(string message)
        {
            TraceCritical("ELROVANDiagnostics", message);
        }
        public static void TraceCritical(string category, string message)
        {
            Trace(LogSeverity.Critical, category, message);
        }
        public static void TraceWarning(string message)
        {
            TraceWarning("ELROVANDiagnostics", message);
        }
        public static void TraceWarning(string category, string message)
        {
            Trace(LogSeverity.Warning, category, message);
        }
        public static void TraceInfo(string message)
        {
            TraceInfo("ELROVANDiagnostics", message);
        }
        public static void TraceInfo(string category, string message)
        {
            Trace(LogSeverity.Info, category, message);
        }
        public static void TraceDebug(string message)
        {
            TraceDebug("ELROVANDiagnostics", message);
        }
        public static void TraceDebug(string category, string message)
        {
            Trace(LogSeverity.Debug, category, message);
        }

        public static void Trace(LogSeverity severity, string category, string message)
        {
            LogEntry entry = new LogEntry(Thread.CurrentThread.ManagedThreadId);
            entry.Severity = severity;
            entry.Category = category;
            entry.Message = message;
            Trace(entry);
        }

        /// <summary>
        /// When EnableLogging is false, the entry is dropped before the stack walk, so a disabled
        /// trace costs no diagnostics work.
        /// </summary>
        static void Trace(LogEntry entry)
        {
            if (!EnableLogging)
                return;
            LogEntry.FillDiagnostics(entry);
            _tolog.Enqueue(entry);
        }
        #endregion

        public static void DisposeAllLoggers()
        {
            // Under the lock, and the disposed loggers are taken out of the map, so the queue
            // never writes to one of them.
            lock (_loggersLock)
            {
                foreach (ELROVANDiagnostics logger in _loggers.Values)
                {
                    logger.Dispose();
                }
                _loggers.Clear();
            }
        }

        /// <summary>
        /// Example result: "MyApp.Worker.RunᐸTime:…Thread:7Severity:ErrorCategory:IOᐸMessage:disk
        /// full". The caller type and method come first, then FORMAT_SEPARATOR, the header fields,
        /// another separator and the message. The invariant culture keeps the timestamp format the
        /// same on every machine.
        /// </summary>
        protected virtual string FormatMessage(LogEntry entry, string separator)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}{1}Time:{2}Thread:{3}Severity:{4}Category:{5}{6}Message:{7}", entry.CallerType + "." + entry.CallerMethod.Name, separator, entry.Timestamp, entry.ThreadID, entry.Severity.ToString(), entry.Category, separator, entry.Message);
        }

        public LogSeverity SeverityThreshhold
        {
            get;
            set;
        }

        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// With a threshold of Warning (4), an Error entry (5) passes and an Info entry (2) is
        /// skipped. A disabled logger skips everything.
        /// </summary>
        bool ShouldLog(LogSeverity severity)
        {
            return (Enabled && severity >= SeverityThreshhold);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Receives the text FormatMessage built for an entry that already passed ShouldLog.
        /// </summary>
        protected abstract void PerformLog(string formattedLogMessage);
        /// <summary>
        /// Empty hook for subclasses that hold resources; Dispose calls it with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        private class LogQueue : MonitoredQueue<LogEntry>
        {
            public LogQueue()
                : base(1000)
            {
                StartMonitoring();
            }

            /// <summary>
            /// Handles each entry the base queue hands over, skipping nulls. Delivery runs under
            /// _loggersLock, so adding or removing a logger waits until the current entry has gone
            /// to every logger. Each logger formats separately because FormatMessage can be
            /// overridden.
            /// </summary>
            protected override void ItemDequeued(LogEntry entry)
            {
                if (entry == null)
                    return;

                lock (_loggersLock)
                {
                    foreach (ELROVANDiagnostics logger in _loggers.Values)
                    {
                        if (logger.ShouldLog(entry.Severity))
                        {
                            logger.PerformLog(logger.FormatMessage(entry, FORMAT_SEPARATOR));
                        }
                    }
                }
            }
        }

    }

    class ServiceOperations
    {
        public ServiceOperations()
        {
        }
        /// <summary>
        /// Waits up to 30 seconds for a stopped service to reach Running, then reads the status
        /// again. A service that is already running returns true without a start call. An
        /// InvalidOperationException returns false without a report; any other exception, including
        /// a wait timeout, goes to ExceptionHandler and also returns false.
        /// </summary>
        public static bool StartService(string serviceName)
        {
            TimeSpan startWait = TimeSpan.FromMilliseconds(30000);
            bool started = false;
            try
            {
                ServiceController ctl = new ServiceController(serviceName);

                if (ctl != null)
                {
                    if (ctl.Status == ServiceControllerStatus.Stopped)
                    {
                        ctl.Start();
                        ctl.WaitForStatus(ServiceControllerStatus.Running, startWait);
                    }
                    started = (ctl.Status == ServiceControllerStatus.Running);
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return started;
        }

        /// <summary>
        /// Mirrors StartService: only a running service gets a stop request, and the method returns
        /// whether the status reads Stopped after a wait of up to 30 seconds.
        /// </summary>
        public static bool StopService(string serviceName)
        {
            TimeSpan stopWait = TimeSpan.FromMilliseconds(30000);
            bool stopped = false;
            try
            {
                ServiceController ctl = new ServiceController(serviceName);

                if (ctl != null)
                {
                    if (ctl.Status == ServiceControllerStatus.Running)
                    {
                        ctl.Stop();
                        ctl.WaitForStatus(ServiceControllerStatus.Stopped, stopWait);
                    }
                    stopped = (ctl.Status == ServiceControllerStatus.Stopped);
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return stopped;
        }

        /// <summary>
        /// Start is tried only after the stop succeeds. A service that was already stopped counts
        /// as stopped, so in that case the method simply starts it.
        /// </summary>
        public static bool RestartService(string serviceName)
        {
            bool restarted = false;
            if (ServiceOperations.StopService(serviceName))
            {
                if (ServiceOperations.StartService(serviceName))
                    restarted = true;
            }
            return restarted;
        }
    }
}
