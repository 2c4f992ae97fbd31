/*
 * Reads log entries back from the trace file. The constructor opens the file through TraceX, Read
 * fetches the serialized text and parses it into a list of MMFLogEntry objects, and Dispose or the
 * finalizer closes the file again.
 */
using System;
using System.Collections.Generic;

namespace GalvoMex.Diagnostics.Tracing
{
	internal class MemoryMappedFileReader : IDisposable
	{
		#region Constructors

		public MemoryMappedFileReader()
		{
			TraceX.OpenTraceFile();
		}
		
		#endregion

		#region Methods

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		
		protected virtual void Dispose( bool disposing )
		{
			TraceX.CloseTraceFile();
		}

		~MemoryMappedFileReader()
		{
			Dispose( false );
		}

		public List<MMFLogEntry> Read()
		{
			string serializedEntries = TraceX.Read();
			return MMFLogEntry.ParseList( serializedEntries );
		}

		#endregion
	} // class
} // namespace
