/*
 * Runs one synchronisation job from the file given as the first argument, traces either success or
 * the built error message, and ends the process with the matching exit code.
 */
using System;
using System.IO;
using ELROVAN.TelneZo.Common;
using ELROVAN.TelneZo.Sync;

namespace ELROVAN.TelneZo
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                SyncOperations sync = new SyncOperations();
                // Runs the job file named by the first argument, resolved to an absolute path.
                sync.ProcessSyncDocument(Path.GetFullPath(args[0]));
                GalvoMex.ELROVANDiagnostics.Trace("Synchronisatie met de FileShare server geslaagd.");
                Environment.Exit(ExceptionOperations.EXITCODE_SUCCESS);
            }
            catch (Exception exc)
            {
                // Any failure lands here, including a missing argument, because args[0] then
                // throws IndexOutOfRangeException.
                GalvoMex.ELROVANDiagnostics.Trace(UtilityException.BuildErrorMessage(exc));
                Environment.Exit(ExceptionOperations.EXITCODE_FAILEDINIT);
            }
        }
    }
}
