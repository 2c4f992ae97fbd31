using System;

namespace GalvoMex.ExceptionHandling
{
	/// <summary>
	/// Implementation of the <see cref="ExceptionSink"></see> class designed to
	/// post exceptions to console.
	/// </summary>
	public class ConsoleExceptionSink : ExceptionSink
	{
		#region Public Methods

		/// <summary>
		/// Logs the exception to a console window.
		/// </summary>
		/// <param name="message">The exception message to log.</param>
		/// <param name="source">The source identifier to use when logging.</param>
		public override void LogException(string message, string source)
		{
			// Write the message to Console out.
			Console.WriteLine("[{0}]: {1}", DateTime.Now.ToString("HH:mm:ss"), message);
		}

		#endregion
	} //ConsoleExceptionSink
} //GalvoMex.ExceptionHandling
