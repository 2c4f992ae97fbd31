namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// Provides a way mechanism to write messages to memory mapped file
	/// to the trace content.
	/// </summary>
	internal class MemoryMappedFileLogger : ELROVANDiagnostics
	{
		#region Constructors

		/// <summary>
		/// Initializes an instance of the file based logger for the desired file	
		/// </summary>
		public MemoryMappedFileLogger(LogSeverity threshold ) : base( threshold )
		{
		}
		#endregion Constructors

		#region Methods
	
		/// <summary>
		/// Formates the given message
		/// </summary>
		/// <param name="entry">The entry which must be formatted</param>
		/// <param name="separator">This argument is ignored</param>
		protected override string FormatMessage(LogEntry entry, string separator)
		{
			// FormatMessage and PerformLog pass the entry through this field, so the two must run
			// in sequence on one instance without another entry in between.
			this.mmfEntry = new MMFLogEntry();

			this.mmfEntry.Category = entry.Category;
			this.mmfEntry.Message = entry.Message;
			this.mmfEntry.Severity = entry.Severity.ToString();
			// Seven fractional digits keep the full DateTime tick precision in the shared trace.
			this.mmfEntry.Timestamp = entry.Timestamp.ToString( @"yyyy-MM-dd HH:mm:ss.fffffff" );
			this.mmfEntry.CallerType = entry.CallerType.ToString();
			this.mmfEntry.CallerMethod = entry.CallerMethod.ToString();
			this.mmfEntry.ProcessName = entry.ProcessName;
			this.mmfEntry.ProcessID = entry.ProcessID.ToString();
			this.mmfEntry.ThreadID = entry.ThreadID.ToString();
			this.mmfEntry.UserName = entry.UserName;
			this.mmfEntry.MachineName = entry.MachineName;
			this.mmfEntry.Version = entry.Version;
	
			// The returned text is ignored; PerformLog writes the stored entry instead.
			return string.Empty;
		}

		/// <summary>
		/// Writes the traceinformation.
		/// </summary>
		/// <param name="formattedLogMessage">The message to log.</param>
		protected override void PerformLog(string formattedLogMessage)
		{
			_writer.Write( this.mmfEntry );
			// Cleared so an entry is written at most once.
			this.mmfEntry = null;
		}

		protected override void Dispose(bool disposing)
		{
			// The writer is only disposed on an explicit Dispose; its own finalizer closes the
			// trace file otherwise.
			if (disposing)
			_writer.Dispose();

			base.Dispose (disposing);
		}

		#endregion Methods

		#region Fields
		private MemoryMappedFileWriter _writer = new MemoryMappedFileWriter();
		private MMFLogEntry mmfEntry;
		#endregion
	} // class
} // namespace
