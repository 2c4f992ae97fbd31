using System;

namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// Provides a way mechanism to write messages to trace context.
	/// </summary>
	internal class ConsoleLogger : ELROVANDiagnostics
	{
		#region Constructors

		public ConsoleLogger()
			: base(LogSeverity.Information)
		{
		}

		#endregion Constructors

		#region Overrides

		/// <summary>
		/// Returns a formatted message for the writter supplied.
		/// </summary>
		/// <param name="entry">log entry.</param>
		/// <param name="separator">separator.</param>
		protected override string FormatMessage(LogEntry entry, string separator)
		{
			// The timestamp format has a trailing space inside the braces, so the time is followed
			// by two spaces before the separator. The separator argument is not used.
			return string.Format(
				@"{0:HH:mm:ss dd.MM.yyyy } | {1} | {2} | {3}",
				entry.Timestamp,
				entry.Severity,
				entry.Category,
				entry.Message);
		}

		/// <summary>
		/// A thread safe method for writing line to console
		/// </summary>
		/// <param name="formattedLogMessage">formatted log message</param>
		protected override void PerformLog(string formattedLogMessage)
		{
			// Every entry written here is one line on standard output.
			Console.WriteLine(formattedLogMessage);
		}

		#endregion Overrides
	} // class
} // namespace
