using System.Diagnostics;

namespace GalvoMex.ExceptionHandling
{
	/// <summary>
	/// Implementation of the <see cref="ExceptionSink"></see> class designed to
	/// post exceptions to Windows Event Log.
	/// </summary>
	public class EventLogExceptionSink : ExceptionSink
	{
		#region Public Methods

		/// <summary>
		/// Logs the exception to the Windows Event Log.
		/// </summary>
		/// <param name="message">The exception message to log.</param>
		/// <param name="source">The source that caused the exception.</param>
		public override void LogException(string message, string source)
		{
			// Write the message to Event Log
			WriteToEventLog(message, source, EventLogEntryType.Error);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Writes to the event log.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="source">Source that caused the exception.</param>
		/// <param name="eventType">Type of the event.</param>
		private static void WriteToEventLog(string message, string source, EventLogEntryType eventType)
		{
			// The message, source and entry type are passed as they are; all formatting is done by
			// EventLogOperations.
			EventLogOperations.Write(message, source, eventType);
		}

		#endregion
	} //EventLogExceptionSink
} //GalvoMex.ExceptionHandling
