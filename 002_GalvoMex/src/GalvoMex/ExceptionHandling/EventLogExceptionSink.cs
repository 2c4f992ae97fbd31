namespace GalvoMex.ExceptionHandling
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// An exception sink which logs events to the Windows Event Log.
    /// </summary>
    internal class EventLogExceptionSink : ExceptionSink
    {
        /// <summary>
        /// Logs the specified message with the associated subsystem source.
        /// </summary>
        /// <param name="message">The message that describes the exception.</param>
        /// <param name="source">The subsystem which caused the exception.</param>
        public override void LogException(string message, string source)
        {
            WriteToEventLog(message, source, EventLogEntryType.Error);
        }

        private static void WriteToEventLog(
            string message,
            string source,
            EventLogEntryType eventType)
        {
            try
            {
                // Creating a source needs administrator rights. If it fails, the outer catch drops
                // the entry without logging it.
                if (!EventLog.SourceExists(source))
                {
                    // The source is registered under this log on first use. After that, later
                    // calls go through SourceExists.
                    EventLog.CreateEventSource(source, ResourceStringProvider.awo(522));
                }

                EventLog.WriteEntry(source, message, eventType);
            }
            catch (Exception)
            {
            }
        }
    }
}
