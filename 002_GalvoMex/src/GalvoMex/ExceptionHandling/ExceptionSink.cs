namespace GalvoMex.ExceptionHandling
{
    /// <summary>
    /// Defines an abstract notification system for sinking exceptions
    /// to an error message notifier.
    /// </summary>
    internal abstract class ExceptionSink
    {
        /// <summary>
        /// Logs an exception to the associated notification system.
        /// </summary>
        /// <param name="message">The message that describes the exception.</param>
        /// <param name="source">The subsystem which caused the exception.</param>
        public abstract void LogException(string message, string source);
    }
}
