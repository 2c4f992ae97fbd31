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
            // FormatMessage returns no text; it stashes the converted entry in a field that
            // PerformLog reads afterwards.
            MemoryMappedFileLogger r = this;

            MMFLogEntry mmf = new MMFLogEntry();
            mmf.computerName = entry.computerName;
            mmf.deploymentID = entry.deploymentID;
            // eventStack, exception and the other converted fields are dereferenced without null
            // checks; a null one throws here.
            mmf.eventStack = entry.eventStack.ToString();
            // Time is stored as text in the same day/month layout the console logger uses.
            mmf.eventTime = entry.eventTime.ToString("d/M/yyyy HH:mm:ss.fff");
            mmf.eventType = entry.eventType.ToString();
            mmf.exception = entry.exception.ToString();
            mmf.instanceID = entry.instanceID.ToString();
            mmf.message = entry.message;
            mmf.priority = entry.priority.ToString();
            mmf.relatedActivityId = entry.relatedActivityId;
            mmf.roleInstanceID = entry.roleInstanceID;
            mmf.username = entry.username;
            // This local shadows the field, so the assignment through r below is what actually
            // updates the field.
            MMFLogEntry mmfEntry = mmf;

            r.mmfEntry = mmfEntry;
            return string.Empty;
        }
        /// <summary>
        /// Relies on FormatMessage having run just before for the same entry; concurrent logging
        /// through one instance could write the wrong entry.
        /// </summary>
        protected override void PerformLog(String formattedLogMessage)
        {
            _writer.Write(mmfEntry);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Only the writer is released here; the base class handles its own cleanup.
                _writer.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion Methods
    }
}
