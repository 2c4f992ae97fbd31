/*
 * Logs to a memory mapped file by copying a LogEntry into an MMFLogEntry with every field turned
 * to text. That object is then handed to a MemoryMappedFileWriter instead of a formatted string.
 */
using System;
using System.Diagnostics.Tracing;

namespace GalvoMex.Diagnostics.Tracing
{
    using System;

    /// <summary>
    /// Logging class that writes to a memory mapped file.
    /// </summary>
    internal class MemoryMappedFileLogger : ELROVANDiagnostics
    {
        #region Fields

        private MemoryMappedFileWriter _writer = new MemoryMappedFileWriter();

        #endregion Fields

        /// <summary>
        /// Holds the entry built by the latest FormatMessage call; PerformLog writes whatever is
        /// stored here and ignores its own string argument.
        /// </summary>
        private MMFLogEntry mmfEntry;

        #region Constructors

        public MemoryMappedFileLogger()
            : base()
        {
        }

        #endregion Constructors


        #region Methods

        protected override String FormatMessage(
            LogEntry entry,
            String separator)
        {
            MMFLogEntry mmf = new MMFLogEntry();
            mmf.Category = entry.Category;
            mmf.Message = entry.Message;
            mmf.Severity = entry.Severity.ToString();
            // Uses the same timestamp pattern as ConsoleLogger, so both outputs show times alike.
            mmf.Timestamp = entry.Timestamp.ToString("d/M/yyyy HH:mm:ss.fff");
            mmf.CallerType = entry.CallerType.ToString();
            mmf.CallerMethod = entry.CallerMethod.ToString();
            mmf.ProcessName = entry.ProcessName;
            mmf.ProcessID = entry.ProcessID.ToString();
            mmf.ThreadID = entry.ThreadID.ToString();
            mmf.UserName = entry.UserName;
            mmf.MachineName = entry.MachineName;
            mmf.Version = entry.Version;
            this.mmfEntry = mmf;
            // The returned text is not used for output; the real payload stays in mmfEntry.
            return string.Empty;
        }
        protected override void PerformLog(String formattedLogMessage)
        {
            _writer.Write(mmfEntry);
        }

        /// <summary>
        /// Disposes the writer only on explicit disposal, then lets the base class clean up its own
        /// part.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _writer.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion Methods
    }
}
