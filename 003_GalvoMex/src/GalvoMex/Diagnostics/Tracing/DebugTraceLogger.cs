using System.Diagnostics;

namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// Provides a way mechanism to write messages to trace context.
	/// </summary>
	internal class DebugTraceLogger : ELROVANDiagnostics
	{
		#region Constructors


		/// <summary>
		/// Uses the Information threshold, like the console and file loggers.
		/// </summary>
		public DebugTraceLogger() : base( LogSeverity.Information ) {}

		#endregion Constructors

		#region Overrides

		/// <summary>
		/// A thread safe method for writing line to trace output
		/// </summary>
		/// <param name="formattedLogMessage">formatted log message</param>
		protected override void PerformLog(string formattedLogMessage)
		{
			// Goes to every listener registered with Trace, not only the debugger.
			System.Diagnostics.Trace.WriteLine( formattedLogMessage );
		}
	
		#endregion Overrides
	} // class
} // namespace
