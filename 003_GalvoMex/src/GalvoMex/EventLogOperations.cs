/*
 * Writes entries to the Windows event log, creating the source under the Application log on first
 * use, and swallows any failure so logging never throws to the caller.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex {
    public static class EventLogOperations {
        private static string _processName;

        static EventLogOperations() {
        }

        /// <summary>
        /// The process name is looked up once and cached, and the first Write overload uses it as
        /// the event source.
        /// </summary>
        private static string ProcessName => _processName ??= Process.GetCurrentProcess().ProcessName;

        public static void Write(string message, EventLogEntryType eventType) {
            Write(message, ProcessName, eventType);
        }

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "If this operation fails, do not stop the service.")]
        public static void Write(string message, string source, EventLogEntryType eventType) {
            try {
                if (!EventLog.SourceExists(source)) {
                    EventLog.CreateEventSource(source, "Application");
                }

                EventLog.WriteEntry(source, message, eventType);
            } catch (Exception) {
                // Do nothing.
            }
        }
    }
}
