/*
 * Logger contract exposing Dispose, an enable switch and a settable severity threshold.
 */
#region


#endregion

namespace GalvoMex.Diagnostics {
    public interface ILogger {
        void Dispose();
        bool Enabled { get; set; }
        ELROVANDiagnostics.LogSeverity SeverityThreshhold { get; set; }
    }
}
