namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// Idle is zero, so a default or unset task state reads as Idle.
    /// </summary>
    enum TaskState
    {
        /// <summary>
        /// Identifies the Idle task state.
        /// </summary>
        Idle = 0x00000000,

        /// <summary>
        /// Identifies the Running task state.
        /// </summary>
        Running = 0x00000001,

        /// <summary>
        /// Identifies the Finished task state.
        /// </summary>
        Finished = 0x00000002,
    }
}
