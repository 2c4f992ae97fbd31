namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// The texts of the file operations.
    /// </summary>
    internal static class SyncElrovan
    {
        internal const string OperationAlreadyExecuted = "The operation has already been executed.";
        internal const string ExceptionOperationFailed = "Operation failed: ";
        /// <summary>{0} simulation stamp, {1} success or failure, {2} the operation.</summary>
        internal const string LogOperationExecutedFormat = "{0}{1}: {2}";
        internal const string SimulationStamp = "[Simulation] ";
        internal const string Success = "Success";
        internal const string Failed = "Failed";
        /// <summary>{0} operation, {1} source file, {2} its location, {3} target file, {4} its location.</summary>
        internal const string OPERATION_DUALFILE_ToStringFormat = "{0} {1} ({2}) -> {3} ({4})";
        /// <summary>{0} operation, {1} file, {2} its location.</summary>
        internal const string OPERATION_SINGLEFILE_ToStringFormat = "{0} {1} ({2})";
    }
}
