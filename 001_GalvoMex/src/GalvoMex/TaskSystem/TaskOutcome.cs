namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// Unknown is zero, so a default or unset outcome reads as Unknown rather than Success or
    /// Failed.
    /// </summary>
    enum TaskOutcome
    {
        /// <summary>
        /// Identifies an unknown Task outcome status.
        /// </summary>
        Unknown = 0x0,

        /// <summary>
        /// Identifies a successful Task outcome status.
        /// </summary>
        Success = 0x00000001,

        /// <summary>
        /// Identifies a failed Task outcome status.
        /// </summary>
        Failed = 0x00000002,
    }
}
