/*
 * Disposable logger that can be switched on or off and has a severity threshold.
 */
using System;

namespace GalvoMex.Diagnostics
{
	public interface ILogger : IDisposable
	{
		bool Enabled { get; set; }
		ELROVANDiagnostics.LogSeverity SeverityThreshhold { get; set; }
	}
}
