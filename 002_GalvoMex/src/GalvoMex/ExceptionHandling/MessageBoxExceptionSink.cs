namespace GalvoMex.ExceptionHandling
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// An exception handling sink which logs exceptions as a popup MessageBox.
    /// </summary>
    internal class MessageBoxExceptionSink : ExceptionSink
    {
        /// <summary>
        /// Logs an exception to a MessageBox dialog.
        /// </summary>
        /// <param name="message">The message that describes the exception.</param>
        /// <param name="source">The subsystem which caused the exception.</param>
        public override void LogException(string message, string source)
        {
            // Shows a modal dialog on the calling thread, so HandleException blocks until the user
            // dismisses it.
            MessageBox.Show(message, "Exception in " + source + ".", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
