using System;

namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// This class holds additional information when the ProgressChanged customEvent is invoked on a task.
    /// </summary>
    internal class TaskProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Sender TaskName
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// Progress of the task in percent, 100 when the task finishes
        /// </summary>
        public int Percentage { get; set; }
        /// <summary>
        /// Objects that holds additional details about the task or message for current progress
        /// </summary>
        public string Message { get; set; }
    }
}
