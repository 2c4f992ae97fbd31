using System;
using System.IO;
using System.Text;

namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// This is a concrete implementation of the logger interface that allows
	/// logging messages to the file system. 
	/// </summary>
	public class FileLogger : ELROVANDiagnostics
	{
		#region Constructors

		/// <summary>
		/// Initializes an instance of the file based logger for the desired file
		/// </summary>
		/// <param name="logfileFullName">log file name</param>
		/// <param name="deleteIfExists">deletes an existing log file first</param>
		public FileLogger(string logfileFullName, bool deleteIfExists) : base(LogSeverity.Information)
		{
			_filename = logfileFullName;

			// Runs before any write, so with deleteIfExists the first entry starts a fresh file.
			if (deleteIfExists)
				ClearLog();
		}
		#endregion Constructors

		#region Overrides

		/// <summary>
		/// Formates the given message into the log format
		/// and makes available for logging
		/// </summary>
		/// <param name="entry">The entry which must be formatted</param>
		/// <param name="separator">This argument is ignored</param>
		protected override string FormatMessage(LogEntry entry, string separator)
		{
			// Nine parts are timestamp, severity, category, caller type and message with " | "
			// between them; the "u" format gives universal sortable time ending in Z.
			string[] logMessageParts = new string[9];
			logMessageParts[0] = entry.Timestamp.ToString("u");
			logMessageParts[1] = " | ";
			logMessageParts[2] = entry.Severity.ToString();
			logMessageParts[3] = " | ";
			logMessageParts[4] = entry.Category;
			logMessageParts[5] = " | ";
			logMessageParts[6] = entry.CallerType;
			logMessageParts[7] = " | ";
			logMessageParts[8] = entry.Message;
			return string.Concat(logMessageParts);
		}

		/// <summary>
		/// Writes the message onto the log file
		/// </summary>
		/// <param name="formattedLogMessage">The message to log.</param>
		protected override sealed void PerformLog(string formattedLogMessage)
		{
			FileStream fout = null;

			try
			{
				// check if there is enough space to write
				if (!CheckDiskspace())
					return;

				// open the file within a using block to release an exclusive stream
				// after every write operation
				using(fout = File.Open(GetLogFileName(), 
					FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
				{
					// OpenOrCreate starts at position zero, so the seek to the end is required to
					// append; without it old content would be overwritten.
					fout.Seek(0, SeekOrigin.End);
					// Disposing the writer also disposes fout; the outer using then disposes an
					// already closed stream, which is harmless.
					using(StreamWriter sw = new StreamWriter(fout, Encoding.UTF8)) 
					{
						sw.WriteLine(formattedLogMessage);
						sw.Flush();
						sw.Close();
					}
				}
			}
			catch
			{}
		}

		#endregion Overrides

		#region Methods

		/// <summary>
		/// checks if there is enough space left on the volume
		/// (currently always returns true)
		/// </summary>
		private bool CheckDiskspace()
		{
			return true;

		}

		/// <summary>
		/// Deletes the specified log file.
		/// </summary>
		/// <returns>true if the contents are deleted successfully false otherwise.</returns>
		public bool ClearLog()
		{
			bool returnValue;

			try
			{
				String filename = GetLogFileName();

				if (File.Exists(filename))
				{
					File.Delete(filename);
				}
				returnValue = true;
			}
			catch (Exception)
			{
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// returns the log file name
		/// </summary>
		private string GetLogFileName()
		{
            return _filename;
		}

		#endregion Methods

        #region Fields

        private string _filename = string.Empty;
        private string _rootdir = string.Empty;

        #endregion

	} // class
} // namespace
