/*
 * Configures process-wide exception sinks and diagnostic loggers from registry values under the
 * WMSYNC key. Setup always installs an event-log sink and a warning-level trace logger. It adds a
 * message-box sink only when the LocalMachine value ShowExceptionMessages is 1. When micro logging
 * is enabled, it also adds a file logger and stores that logger's directory in LogLocation.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using GalvoMex;
using GalvoMex.Diagnostics.Tracing;
using GalvoMex.ExceptionHandling;

namespace VelviTro.WMSync
{
    public static class ExceptionsAndLoggingSettings
    {
        /// <summary>
        /// Calls are removed at compile time unless DEBUG is defined, and it breaks only when a
        /// debugger is attached.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ConditionallyDebuggerBreak()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        /// <summary>
        /// True when EnableMicroLogging equals 1 in either LocalMachine or CurrentUser; 0 is passed
        /// as the default, and any other number such as 2 counts as false.
        /// </summary>
        public static bool EnableMicroLogging
        {
            get
            {
                bool enableMicroLogging = (1 == RegistryOperations.GetDWord(RegistryHive.LocalMachine, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "EnableMicroLogging", 0));
                enableMicroLogging |= (1 == RegistryOperations.GetDWord(RegistryHive.CurrentUser, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "EnableMicroLogging", 0));
                return enableMicroLogging;
            }
        }

        /// <summary>
        /// Assigned only on Setup's micro-logging path, once the directory is resolved.
        /// </summary>
        public static string LogLocation { get; private set; }

        public static void Setup(string prefixName = "WMSync", bool includeELROVANTraceLogger = true)
        {
            ExceptionHandler.ClearExceptionSinks();
            ExceptionHandler.AddExceptionSink<EventLogExceptionSink>();

            bool showExceptionMessages = (1 == RegistryOperations.GetDWord(RegistryHive.LocalMachine, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "ShowExceptionMessages", 0));
            if (showExceptionMessages)
            {
                ExceptionHandler.AddExceptionSink<MessageBoxExceptionSink>();
            }
            ExceptionHandler.IncludeFullStacktrace = true;

            ELROVANDiagnostics.RemoveAllLoggers();
            ELROVANDiagnostics.AddELROVANTraceLogger(ELROVANDiagnostics.LogSeverity.Warning);

            // Same test as EnableMicroLogging; when it is false, Setup ends with only the
            // event-log sink and trace logger in place.
            bool enableMicroLogging = (1 == RegistryOperations.GetDWord(RegistryHive.LocalMachine, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "EnableMicroLogging", 0));
            enableMicroLogging |= (1 == RegistryOperations.GetDWord(RegistryHive.CurrentUser, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "EnableMicroLogging", 0));
            if (!enableMicroLogging)
                return;

            string filenameAndPath = "";
            try
            {
                // Defaults to 1 when absent; ToAnEnum is given Information as its fallback.
                int logFileLogSeverity = RegistryOperations.GetDWord(RegistryHive.LocalMachine, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "LogFileLogSeverity", 1);
                ELROVANDiagnostics.LogSeverity minimumfileLoggingSeverity = ELROVANDiagnostics.LogSeverity.Information;
                minimumfileLoggingSeverity = logFileLogSeverity.ToAnEnum(minimumfileLoggingSeverity);


                string logDirectory = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "LogLocation", "");
                // LocalMachine wins; CurrentUser is read only when that value is empty or
                // whitespace.
                if (string.IsNullOrWhiteSpace(logDirectory))
                    logDirectory = RegistryOperations.GetString(RegistryHive.CurrentUser, RegistryView.Default, "SOFTWARE\\ELROVAN\\WMSYNC", "LogLocation", "");
                // A configured directory that does not exist is logged and discarded, so the temp
                // path is used.
                if (!string.IsNullOrWhiteSpace(logDirectory) && Directory.Exists(logDirectory) == false)
                {
                    ELROVANDiagnostics.TraceWarning("Warning; The logLocation " + logDirectory);
                    logDirectory = "";
                }

                if (string.IsNullOrWhiteSpace(logDirectory))
                    logDirectory = System.IO.Path.GetTempPath();

                LogLocation = logDirectory;

                // These stay 0 or empty if a lookup throws, so the logger is still created.
                int processId = 0;
                int sessionId = 0;
                string userName = "";
                try
                {
                    userName = Environment.UserName.Replace("\\", "");
                }
                catch { }
                try
                {
                    Process p = Process.GetCurrentProcess();
                    processId = p.Id;
                    sessionId = p.SessionId;
                }
                catch { }

                // The prefix, with backslashes turned into dashes, becomes a composite format: {0}
                // session id, {1} process id, {2} user name, {3} current time. The default prefix
                // yields WMSync.log.
                string filenameFormat = string.Concat(
                    prefixName.Replace("\\", "-"),
                    ".log" 
                    );
                string filename = string.Format(filenameFormat, sessionId, processId, userName, DateTime.Now);
                filenameAndPath = System.IO.Path.Combine(logDirectory, filename);
                var newLogger = new FileLogger(filenameAndPath, true)
                {
                    SeverityThreshhold = minimumfileLoggingSeverity
                };

                ELROVANDiagnostics.AddLogger("WMSync", newLogger);

            }
            catch (Exception anyExceptions)
            {
                // filenameAndPath is still empty if the failure happened before the path was
                // built.
                ExceptionHandler.HandleException(anyExceptions, "Error unable to setup ELROVANDiagnostics default loggers; Disable in registry(\"" + filenameAndPath + "\")");
            }
        }

    }
}
