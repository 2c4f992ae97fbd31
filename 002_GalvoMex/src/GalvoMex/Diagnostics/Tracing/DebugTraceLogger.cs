using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;


namespace GalvoMex.Diagnostics.Tracing
{
    /// <summary>
    /// Logging class that writes to the debug window. Debuggers pick this up.
    /// </summary>
    internal class DebugTraceLogger : ELROVANDiagnostics
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new DebugTraceLogger.
        /// </summary>
        public DebugTraceLogger()
            : base()
        {
        }

        #endregion Constructors


        #region Methods

        /// <summary>
        /// Debug.WriteLine compiles only into builds with the DEBUG symbol defined, so release
        /// builds write nothing here.
        /// </summary>
        protected override void PerformLog(String formattedLogMessage)
        {
            Debug.WriteLine(formattedLogMessage);
        }

        #endregion Methods
    }
}
