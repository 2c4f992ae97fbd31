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
                // Synchronises the current working directory, resolved to an absolute path.
                sync.PerformBackgroundSync(Path.GetFullPath("."));
                Logger.Instance.Write("Synchronisatie met de FileShare server geslaagd.");
                // Success exits with code 255, not 0.
                Environment.Exit(255);
            }
            catch (Exception exc)
            {
                Logger.Instance.Write(Utils.ExceptionInfo(exc));
                Environment.Exit(1);
            }
        }
    }
}
