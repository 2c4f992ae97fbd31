using System;
using System.Globalization;
using System.Text;

namespace GalvoMex
{
    /// <summary>
    /// The system's ANSI code page, which Crypto works in.
    /// </summary>
    static class ANSI
    {
        public static byte[] GetBytes(string value) { return Encoding.Default.GetBytes(value); }

        public static string GetString(byte[] value) { return Encoding.Default.GetString(value); }
    }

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

    static class Utility
    {
        public static class String
        {
            public static Encoding UTF8 { get { return Encoding.UTF8; } }
        }

        public static class Date
        {
            public static int TicksOfNow { get { return (int)DateTime.Now.Ticks; } }
        }

        public static IFormatProvider _Culture() { return CultureInfo.InvariantCulture; }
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
