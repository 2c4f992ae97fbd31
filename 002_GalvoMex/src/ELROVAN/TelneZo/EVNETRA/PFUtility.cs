using System;
using System.Xml;

namespace ELROVAN.TelneZo.EVNETRA
{
    /// <summary>
    /// Request-file helpers of the program.
    /// </summary>
    internal static class PFUtility
    {
        /// <summary>
        /// The node that names the request and holds its inputs: the request file's root element.
        /// </summary>
        public static XmlNode GetRequestTypeNode(XmlDocument doc)
        {
            return doc.DocumentElement;
        }

        /// <summary>
        /// Writes an exception into the program's trace.
        /// </summary>
        public static void WriteLine(Exception ex)
        {
            Trace.Add(ex.ToString());
        }
    }
}
