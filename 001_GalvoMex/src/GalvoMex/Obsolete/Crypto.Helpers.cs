using System;

namespace GalvoMex
{
    static class ELROVANString
    {
        public static class Constant
        {
            // Zero padding cut back to 2 or 4 hex digits, and the hex number format.
            public const string N2 = "00";
            public const string N4 = "0000";
            public const string Hexa = "0000";
            public const string X = "X";
        }
    }
}

namespace System.Windows
{
    /// <summary>
    /// Reports exceptions that Crypto swallows to the error trace.
    /// </summary>
    class Tracker
    {
        public static readonly Tracker Instance = new Tracker();

        public void Report(Exception exception)
        {
            GalvoMex.ELROVANDiagnostics.TraceError(exception.ToString());
        }
    }
}
