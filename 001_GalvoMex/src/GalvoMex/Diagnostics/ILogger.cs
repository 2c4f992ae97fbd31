/*
 * Declares logger members: an on/off switch, a severity threshold and disposal.
 */
namespace GalvoMex.Diagnostics
{
    interface ILogger
    {
        bool Enabled { get; set; }

        ELROVANDiagnostics.LogSeverity SeverityThreshhold { get; set; }

        void Dispose();
    }
}
