using System;

namespace GalvoMex {
	internal abstract partial class ELROVANDiagnostics {
		// Slots: time, category, severity, caller type, caller method, message, separator.
		private const string FORMAT_FULL = "{0}ᐸ{1}ᐸ{2}ᐸ{3}ᐸ{4}ᐸ{5}{6}";

		/// <summary>
		/// Publishes each formatted entry into the shared-memory trace, for a trace reader to pick up.
		/// </summary>
		private class ELROVANTraceLogger : ELROVANDiagnostics {
			private ELROVAN.MemoryMappedFile _file = ELROVAN.MemoryMappedFile.FindFile(KEY_MMFLOGGER);

			protected override void PerformLog(string formattedLogMessage) {
				ELROVAN.MemoryMappedFile.Write(_file, formattedLogMessage);
			}

			protected override void Dispose(bool disposing) {
				ELROVAN.MemoryMappedFile.CloseFile(_file);
			}
		}
	}
}

namespace GalvoMex.Diagnostics {
	/// <summary>
	/// Logger that writes to stdout.
	/// </summary>
	internal class ConsoleLogger : ELROVANDiagnostics {
		protected override void PerformLog(string formattedLogMessage) {
			Console.WriteLine(formattedLogMessage);
		}
	}
}
