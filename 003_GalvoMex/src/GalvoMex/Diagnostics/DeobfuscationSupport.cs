using System.IO;

namespace GalvoMex.Diagnostics
{
    /// <summary>
    /// The purpose of this class is to provide functionality that
    /// can be used with an Obfuscator to translate obfuscated
    /// exception messages to deobfuscated ones.  In order to keep
    /// this framework free from requiring a third-party deobfuscator
    /// dll this deobfuscator simply passes through the text.
    /// </summary>
    public static class DeobfuscationSupport
    {
        /// <summary>
        /// The empty static constructor keeps the type from being marked beforefieldinit.
        /// </summary>
        static DeobfuscationSupport()
        {
        }

        /// <summary>
        /// Takes an obfuscated exception message and de-obfuscates it
        /// so that it shows more readable later.  This is a passthough
        /// method at this point.
        /// </summary>
        /// <param name="text">A string of the exception message that is
        /// the ToString representation of the exception from the
        /// obfuscated assembly</param>
        /// <returns>The original string...this process is currently a
        /// passthrough</returns>
        public static string Map(string text)
        {
            // Returns the input unchanged, null included.
            return text;
        }

        /// <summary>
        /// Kept for compatibility with callers that supply map data; the
        /// data is not used since mapping is a passthrough
        /// </summary>
        /// <param name="data"></param>
        public static void Initialize(Stream data)
        {
            
        }
    }
}
