/*
 * Formats each log entry as its bracketed timestamp followed by the message, and writes it to
 * standard output.
 */
using System;

namespace GalvoMex.Diagnostics.Tracing
{
    using System;

    internal class ConsoleLogger : ELROVANDiagnostics
    {
        #region Constructors

        public ConsoleLogger()
            : base()
        {
        }

        #endregion Constructors

        #region Methods

        protected override String FormatMessage(
            LogEntry entry,
            String separator)
        {
            // Ignores the separator and every field except time and message; day and month have no
            // leading zeros, hours run 0–23, and milliseconds are kept.
            String format = "[{0}] {1}";
            return string.Format(format,
                entry.Timestamp.ToString("d/M/yyyy HH:mm:ss.fff"),
                entry.Message);
        }

        protected override void PerformLog(String formattedLogMessage)
        {
            Console.WriteLine(formattedLogMessage);
        }

        #endregion Methods
    }
}
