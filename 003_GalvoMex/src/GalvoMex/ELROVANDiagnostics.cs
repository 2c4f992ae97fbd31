using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using GalvoMex.Collections;
using GalvoMex.Diagnostics.Tracing;
using Microsoft.Win32;
using System.Threading;

namespace GalvoMex
{
    /// <summary>
    /// Facilitates diagnostic and monitoring tracing related operations.
    /// </summary>
    /// <remarks>
    /// <para>Overall logging output may be controlled from the Windows registry.</para>
    /// </remarks>
    public abstract partial class ELROVANDiagnostics : Diagnostics.ILogger
    {
        #region Public Constants
        private const string KEY_TRACELOGGER = "<trace>";
        private const string KEY_CONSOLELOGGER = "<console>";
        private const string KEY_MMFLOGGER = "<MMFTRACELOGGER>";
        private const string CAT_LOOKUP = "<LOOKUP>";

        /// <summary>
        /// Used by derived classes to separate argument keys in log messages.
        /// </summary>
        protected const string FORMAT_SEPARATOR = "ᐸ";
        #endregion

        #region Public Enums

        /// <summary>
        /// Severity of logged event - reference http://www.apache.org/dev/logging-guidelines.html
        /// </summary>
        public enum LogSeverity
        {
            /// <summary>
            /// The numbers must stay in ascending order of importance, because ShouldLog compares
            /// them as integers.
            /// </summary>
            Debug = 1,
            Information = 2,
            Status = 3,
            Success = Status,
            Warning = 4,
            Error = 5,
            Critical = 6,
            Fatal = 7
        }
        #endregion

        #region Private Class Members
        /// <summary>
        /// Roughly speaking, <seealso cref="_masterlogSwitch"/> represents a configuration "reasonably locked at the factory", ie. "per-Machine".
        /// <para />
        /// (Cast-iron sounding terms such as "per-Machine" can never really be guaranteed to be roughly speaking.
        /// There is always  the, hopefully exceptional, case where <see cref="_masterlogSwitch"/> may have been updated during a runtime session,
        /// causing inconsistencies, hence <seealso cref="EnableLoggingMasterSwitch"/> being exposed as a public property of this class.)
        /// </summary>
        private static bool _masterlogSwitch = false;
        private static object _loggersLock = new object();
        #endregion
        #region Private Class (Static) Members - Initialized Once
        private static int _processID;
        private static string _machineName;
        private static string _userName;
        private static string _processName;
        private static Dictionary<Type, string> _typeCategoryAssociations;
        private static IDictionary<string, Diagnostics.ILogger> _loggers;
        private static RegistryMonitor _registrySettingsMonitor;
        /// <summary>
        /// Singleton lock
        /// </summary>
        private static object _resloggerLock = new object();
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static MemoryMappedFileLogger _reslogger = null;
        /// <summary>
        /// Trace queue
        /// </summary>
        private static LogQueue _tolog = new LogQueue();
        #endregion

        #region Class Construction and Initialization

        /// <summary>
        /// Hook up monitoring of logging configuration in Windows Registry.
        /// </summary>
        static ELROVANDiagnostics()
        {
            // This runs first, while the master switch still holds its false default, so the
            // starting state comes from the registry only: the machine value if present, otherwise
            // the user value.
            LoadLoggingOptions();

            // Changes under either hive's diagnostics key reload the options through
            // LoadLoggingOptions, so logging can be switched on or off while the process runs.
            _registrySettingsMonitor = new RegistryMonitor();
            _registrySettingsMonitor.RegChanged += new EventHandler<RegistryChangedEventArgs>(_registrySettingsMonitor_RegistryChanged);
            _registrySettingsMonitor.RegisterKeyToMonitor(RegistryHive.LocalMachine, RegistryView.Registry32, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY);
            _registrySettingsMonitor.RegisterKeyToMonitor(RegistryHive.CurrentUser, RegistryView.Registry32, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY);
            // The change notification goes through advapi32.dll, so it is started on Windows only.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                _registrySettingsMonitor.Start();
            }

            _loggers = new Dictionary<string, Diagnostics.ILogger>();
            _typeCategoryAssociations = new Dictionary<Type, string>();

            _userName = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
            _machineName = System.Environment.MachineName;
            // The process name and ID are read once and cached for every entry instead of being
            // queried per message.
            _processName = Process.GetCurrentProcess().ProcessName;
            _processID = Process.GetCurrentProcess().Id;

            // add reserved logging keys
            AddTraceLogger();
        }

        /// <summary>
        /// Initializes a new instance of the ELROVANDiagnostics class.
        /// </summary>
        protected ELROVANDiagnostics(LogSeverity threshold = LogSeverity.Debug)
        {
            // A new writer starts enabled, and the default Debug threshold lets every severity
            // through.
            Enabled = true;
            SeverityThreshhold = threshold;
        }
        #endregion

        #region Public Static Access Members
        /// <summary>
        /// Roughly speaking, <seealso cref="_masterlogSwitch"/> represents a configuration locked at the factory, ie. "per-Machine".
        /// <para />
        /// (Cast-iron sounding terms such as "Part of machine's factory settings" can never really be guaranteed to be roughly speaking.
        /// There is always  the, hopefully exceptional, case where <see cref="_masterlogSwitch"/> may have been updated during a runtime session,
        /// causing inconsistencies, hence <seealso cref="EnableLoggingMasterSwitch"/> being exposed as a public property of this class.)
        /// </summary>
        public static bool EnableLoggingMasterSwitch
        {
            get
            {
                return _masterlogSwitch;
            }
            set
            {
                // Reload so EnableLogging follows the new switch at once. Turning the switch off
                // leaves the registry settings to decide again.
                _masterlogSwitch = value;
                LoadLoggingOptions();
            }
        }

        private static void _registrySettingsMonitor_RegistryChanged(object sender, RegistryChangedEventArgs e)
        {
            LoadLoggingOptions();
        }

        private static void LoadLoggingOptions()
        {
            // Start from the local logging override setting
            bool bRetVal = EnableLoggingMasterSwitch;

            // A true master switch wins outright and no registry values are read. Only when it is
            // false do the registry settings decide.
            if (!bRetVal)
            {
                //Establish whether legit factory logging override specified in registry.
                bool masterloggingOverrideFound = (RegistryOperations.ValueExists(RegistryHive.LocalMachine, RegistryView.Registry32, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY, ELROVANDiagnostics.ENABLE_LOGGING));

                // If the machine value merely exists, it decides, even when it is 0. A user value
                // of 1 is then ignored. Only an exact DWORD of 1 enables logging, and a missing
                // value reads as 0.
                if (masterloggingOverrideFound) // use global logging override setting
                {
                    // source logging switch from registry
                    bRetVal = (RegistryOperations.GetDWord(RegistryHive.LocalMachine, RegistryView.Registry32, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY, ELROVANDiagnostics.ENABLE_LOGGING, 0) == 1);
                }
                else
                {
                    // otherwise use per-user logging setting
                    bRetVal = (RegistryOperations.GetDWord(RegistryHive.CurrentUser, RegistryView.Registry32, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY, ELROVANDiagnostics.ENABLE_LOGGING, 0) == 1);
                }
            }

            // This is the only flag Trace checks, so every caller sees the result of the last
            // reload.
            EnableLogging = bRetVal;
        }

        /// <summary>
        /// Stops the monitor thread.
        /// </summary>
        private static void StopQueueReaderThread()
        {
            // Stops the shared reader thread. Entries queued afterwards are not written by it.
            _tolog.StopMonitoring();
        }

        public static void AddCategoryAssociation(Type type, string category)
        {
            // An existing association is replaced, so the last call for a type decides its
            // category.
            if (_typeCategoryAssociations.ContainsKey(type))
            {
                _typeCategoryAssociations[type] = category;
            }
            else
            {
                _typeCategoryAssociations.Add(type, category);
            }
        }

        /// <summary>
        /// Adds the specified logger to the collection of loggers to be used for diagnostic tracing.
        /// </summary>
        /// <param name="key">Key by which to reference logger instance.</param>
        /// <param name="logger">Reference to logger instance.</param>
        public static void AddLogger(string key, Diagnostics.ILogger logger)
        {
            lock (_loggersLock)
            {
                // The first logger added under a key wins. A later add with the same key is
                // ignored and that logger is not stored.
                if (!_loggers.ContainsKey(key))
                {
                    _loggers.Add(key, logger);
                }
            }
        }

        /// <summary>
        /// Removes the specified logger instance from the collection of loggers to be used for diagnostic tracing.
        /// </summary>
        /// <param name="key">Key of logger instance to remove.</param>
        public static void RemoveLogger(string key)
        {
            lock (_loggersLock)
            {
                Diagnostics.ILogger l;

                if (_loggers.TryGetValue(key, out l))
                {
                    _loggers.Remove(key);

                    // Removal also disposes the logger, so a caller must not reuse an instance
                    // after removing it.
                    l.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes all logger instances from the collection of loggers to be used for diagnostic tracing.
        /// </summary>
        public static void RemoveAllLoggers()
        {
            lock (_loggersLock)
            {
                // Every logger is disposed before the collection is cleared, all under the lock,
                // so the queue thread never delivers to a logger that is half removed.
                foreach (ELROVANDiagnostics logger in _loggers.Values)
                {
                    logger.Dispose();
                }

                _loggers.Clear();
            }
        }

        private static MemoryMappedFileLogger GetELROVANLoggerSingleInstance(LogSeverity threshold)
        {
            // Double-checked creation. The inner check stops two threads that both saw null from
            // creating two instances.
            if (_reslogger == null)
            {
                lock (_resloggerLock)
                {
                    if (_reslogger == null)
                    {
                        // The threshold is applied only when the instance is created. Later calls
                        // return the existing instance with its original threshold.
                        _reslogger = new MemoryMappedFileLogger(threshold);
                    }
                }
            }
            return _reslogger;
        }

        public static void AddELROVANTraceLogger(LogSeverity threshold = LogSeverity.Debug)
        {
            MemoryMappedFileLogger logger = GetELROVANLoggerSingleInstance(threshold);
            // Only the first registration under this key takes effect, so repeated calls add
            // nothing.
            AddLogger(KEY_MMFLOGGER, logger);
        }

        /// <summary>
        /// Adds a trace logger instance to the collection of loggers to be used for diagnostic tracing.
        /// </summary>
        [Conditional("TRACE")]
        public static void AddTraceLogger()
        {
            AddLogger(KEY_TRACELOGGER, new Diagnostics.Tracing.DebugTraceLogger());
        }

        /// <summary>
        /// Adds a console logger instance to the collection of loggers to be used for diagnostic tracing.
        /// </summary>
        public static void AddConsoleLogger()
        {
            AddLogger(KEY_CONSOLELOGGER, new Diagnostics.Tracing.ConsoleLogger());
        }

        public static Version Version
        {
            // This reports the assembly containing this class, not the application that hosts it.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Gets or sets a value indicating if logging is currently enabled or not.
        /// </summary>
        /// <remarks>
        /// <seealso cref="EnableLoggingMasterSwitch"/> is the master switch when logging.
        /// </remarks>
        public static bool EnableLogging
        {
            get;
            set;
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Information"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void Trace(string message, params object[] args)
        {
            // Passing the lookup marker makes FillDiagnostics choose the category from the
            // caller's type association.
            TraceWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Information"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Information, category, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Error"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceError(string message, params object[] args)
        {
            TraceErrorWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Error"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceErrorWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Error, category, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Fatal"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceFatal(string message, params object[] args)
        {
            TraceFatalWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Fatal"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceFatalWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Fatal, category, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Critical"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceCritical(string message, params object[] args)
        {
            TraceCriticalWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Critical"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceCriticalWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Critical, category, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Warning"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceWarning(string message, params object[] args)
        {
            TraceWarningWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Warning"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceWarningWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Warning, category, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Information"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceInfo(string message, params object[] args)
        {
            TraceInfoWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Information"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceInfoWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Information, category, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Debug"/> level.
        /// </summary>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceDebug(string message, params object[] args)
        {
            TraceDebugWithCategory(ELROVANDiagnostics.CAT_LOOKUP, message, args);
        }

        /// <summary>
        /// Traces the given message - uses <see cref="LogSeverity.Debug"/> level.
        /// </summary>
        /// <param name="category">Category of message.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void TraceDebugWithCategory(string category, string message, params object[] args)
        {
            Trace(LogSeverity.Debug, category, message, args);
        }

        /// <summary>
        /// Traces the given message.
        /// </summary>
        /// <param name="severity">Severity of event to log.</param>
        /// <param name="category">Category of event to log.</param>
        /// <param name="message">Message to trace (supports formatting).</param>
        /// <param name="args">When <paramref name="message"/> contains format items, this specifies the objects of which to denote the string value in the output.</param>
        public static void Trace(LogSeverity severity, string category, string message, params object[] args)
        {
            // A null message is dropped silently rather than raising an error.
            if (message == null) return;

            // Checked before any formatting, so disabled logging costs no String.Format or stack
            // walk.
            if (!(EnableLogging)) return;

            string parsedMessage = string.Empty;
            int threadID = System.Threading.Thread.CurrentThread.ManagedThreadId;

            try
            {
                // The message is used verbatim when there are no args, so braces in a plain
                // message are not treated as format items.
                if (args != null && args.Length > 0)
                {
                    parsedMessage = String.Format(CultureInfo.InvariantCulture, message, args);
                }
                else
                {
                    parsedMessage = message;
                }
            }
            catch
            {
                // Format items that do not match the args leave the message unformatted.
                parsedMessage = message;
            }

            // The timestamp is taken now, at call time, not when the entry is written out.
            var entry = new LogEntry(threadID);
            entry.Severity = severity;
            entry.Category = category;


            // The stack walk has to run here on the calling thread. Once the entry is dequeued on
            // the queue thread, the caller's frames are no longer on the stack.
            LogEntry.FillDiagnostics(entry);
            entry.Message = parsedMessage;

            // Enlist in Queue to perform logging off of Calling Thread.

            _tolog.EnqueueItem(entry);
        }// Trace()

        public static void DisposeAllLoggers()
        {
            RemoveAllLoggers();
        }

        protected virtual string FormatMessage(LogEntry entry, string separator)
        {
            // The fields are joined with ᐸ and the separator is appended after the message. {0} is
            // the time of formatting on the queue thread, not entry.Timestamp.
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0}ᐸ{1}ᐸ{2}ᐸ{3}ᐸ{4}ᐸ{5}{6}",
                DateTime.Now,//{0}
                entry.Category,//{1}
                entry.Severity.ToString(),//{2}
                entry.CallerType,//{3}
                entry.CallerMethod,//{4}
                entry.Message,//{5}
                separator//{6}
                );
        }
        #endregion

        #region Public Instance Access Members
        /// <summary>
        /// Severity threshold for derived logger instance.
        /// </summary>
        public LogSeverity SeverityThreshhold { get; set; }

        /// <summary>
        /// Flag indicating whether this logger instance is allowed to perform tracing.
        /// </summary>
        public bool Enabled { get; set; }

        private bool ShouldLog(LogSeverity severity)
        {
            if (!Enabled)
            {
                return false;
            }
            else
            {
                // Severity values rise with importance, so the comparison is numeric. For example,
                // a threshold of Warning (4) passes Error (5) and Fatal (7) but drops Info (2).
                return ((int)severity >= (int)SeverityThreshhold);
            }
        }
        #endregion

        #region IDisposable Implementation
        protected class LogEntry
        {
            bool _initialized = false;

            public LogEntry(int threadID)
            {
                Timestamp = DateTime.Now;
                ThreadID = threadID;
            }

            public DateTime Timestamp { get; private set; }

            public LogSeverity Severity { get; set; }

            public String Message { get; set; }

            public String Category { get; set; }

            public String CallerType { get; set; }

            public String CallerMethod { get; set; }

            public String ProcessName { get; private set; }

            public String Version { get; set; }

            public int ProcessID { get; set; }

            public int ThreadID { get; set; }

            public String MachineName { get; set; }

            public String UserName { get; set; }

            public static void FillDiagnostics(LogEntry entry)
            {
                // Repeat calls on an already filled entry do nothing, so the caller and category
                // are fixed by the first call.
                if (entry._initialized) return;

                MethodBase m = MethodBase.GetCurrentMethod();
                Type t = m.DeclaringType;
                // Get calling method by looking for the first occurence on the stack
                // that does not resolve to the "VelviTro.Core.Diagnostics"
                // assembly.
                for (int i = 1; true; i++)
                {
                    m = new StackFrame(i).GetMethod();

                    // Skips frames declared by LogEntry itself.
                    if (m.DeclaringType == t) continue;
                    // Skips frames declared by ELROVANDiagnostics or any type it derives from or
                    // implements, including the Trace overloads that lead here.
                    if (m.DeclaringType.IsAssignableFrom(typeof(ELROVANDiagnostics))) continue;

                    // Map obfuscated names from the stack back to readable ones.
                    entry.CallerMethod = Diagnostics.DeobfuscationSupport.Map(String.Format("{0}.{1}", m.DeclaringType, m)).Trim();
                    entry.CallerType = Diagnostics.DeobfuscationSupport.Map(m.DeclaringType.ToString()).Trim();
                    // Only the lookup marker triggers resolution from the caller's type. An
                    // explicit category passed by the caller is kept as it is.
                    if (entry.Category == ELROVANDiagnostics.CAT_LOOKUP)
                    {
                        string category;

                        // A type with no association keeps the lookup marker as its category.
                        if (!_typeCategoryAssociations.TryGetValue(m.DeclaringType, out category)) category = ELROVANDiagnostics.CAT_LOOKUP;

                        entry.Category = category;
                    }
                    // This is the version of the entry assembly. It can differ from the Version
                    // property, which reports the executing assembly.
                    entry.Version = (EntryAssemblyInfo.Instance.Version);
                    // Set other variables which are not affected by calling thread.
                    entry.ProcessName = _processName;
                    entry.ProcessID = _processID;
                    entry.MachineName = _machineName;
                    entry.UserName = _userName;
                    entry._initialized = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Every ELROVANDiagnostics entry passes through this single static queue. Writers run on
        /// its monitoring thread, never on the thread that called Trace.
        /// </summary>
        private class LogQueue : MonitoredQueue<LogEntry>
        {
            public LogQueue()
                : base(100)
            {
                // Monitoring starts as soon as the static field is initialised, so the reader
                // thread exists before the static constructor body runs.
                StartMonitoring();
            }

            public void EnqueueItem(LogEntry entry)
            {
                Enqueue(entry);
            }

            protected override void ItemDequeued(LogEntry entry)
            {
                if (entry == null) return;

                // NOTE: 
                // You cannot remove or add handlers 
                // within the following "foreach" on _loggers.Values.
                // If you do, the next attempt to MoveNext() on the 
                // enumerator will fail with an InvalidOperationException 
                // indicating that the list was modified.
                lock (_loggersLock)
                {
                    // The loop casts each value to ELROVANDiagnostics. A registered ILogger that
                    // does not derive from this class would throw InvalidCastException here.
                    foreach (ELROVANDiagnostics logger in _loggers.Values)
                    {
                        // Each writer applies its own Enabled flag and threshold, so one entry can
                        // reach some writers and not others.
                        if (logger.ShouldLog(entry.Severity))
                        {
                            string traceMessage = logger.FormatMessage(entry, FORMAT_SEPARATOR);

                            logger.PerformLog(traceMessage);
                        }
                    }// foreach

                }// lock
            } // ItemDequeued
        } // LogQueue
        #endregion

        protected abstract void PerformLog(string formattedLogMessage);

        #region Protected Implementation of IDisposable
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "What we have is indeed correct.")]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// 
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// 
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing">Flag indicating whether or not dispose should reclaim both managed and unmanaged resources.
        /// If this parameter is set to false, only unmanaged resources should be released.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Finalizer for the <see cref="ELROVANDiagnostics"/> class.
        /// </summary>
        ~ELROVANDiagnostics()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
        #endregion
    }
}
