using System;

namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// Event arguments for <see cref="Task.TaskProgress"/> event.
    /// </summary>
    public class TaskProgressEventArgs: EventArgs
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TaskProgressEventArgs()
        {
        }

        /// <summary>
        /// Plain settable properties with no checks; Percentage is not limited to any range, and
        /// the strings may be null.
        /// </summary>
        public string TaskName { get; set; }
        public int Percentage { get; set; }
        public string Message { get; set; }
    }
}
