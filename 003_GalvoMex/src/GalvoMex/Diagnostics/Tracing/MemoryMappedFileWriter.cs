/*
 * Writes log entries to the trace file. The constructor opens the file through TraceX, Write
 * serializes each entry with ToString(false) before passing it on, and Dispose or the finalizer
 * closes the file.
 */
using System;

namespace GalvoMex.Diagnostics.Tracing
{
	internal class MemoryMappedFileWriter : IDisposable
	{
		#region Constructors

		public MemoryMappedFileWriter()
		{
			TraceX.OpenTraceFile();
		}

		#endregion

		#region Methods

		public void Write( MMFLogEntry entry )
		{
			TraceX.Write( entry.ToString( false ) );
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		
		protected virtual void Dispose( bool disposing )
		{
			TraceX.CloseTraceFile();
		}

		~MemoryMappedFileWriter()
		{
			Dispose( false );
		}

		#endregion
	} // class
} // namespace
