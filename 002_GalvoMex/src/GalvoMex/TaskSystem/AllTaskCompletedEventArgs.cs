using System;

namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// Task completed event args
    /// Passed to the task subscribers in the all task completed event
    /// </summary>
    class AllTaskCompletedEventArgs : EventArgs
    {
    }
}
