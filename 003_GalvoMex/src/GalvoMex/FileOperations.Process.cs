using System;
using System.Diagnostics;

namespace GalvoMex
{
    public static partial class FileOperations
    {
        /// <summary>
        /// Starts the file through the shell (elevated when forced) and hands the running process to the caller,
        /// who closes it. A start that fails, or is refused elevation, returns false without reporting.
        /// </summary>
        public static bool Execute(string filePath,
                                   string arguments,
                                   string workingDirectory,
                                   ProcessWindowStyle windowStyle,
                                   bool waitForIdleInput,
                                   out Process process,
                                   bool forceRunElevated = false)
        {
            process = new Process();
            try
            {
                ProcessStartInfo info = process.StartInfo;
                info.FileName = filePath;
                info.WorkingDirectory = workingDirectory;
                info.Arguments = arguments;
                // Shell execution is required for the runas verb to raise an elevation prompt.
                info.UseShellExecute = true;
                info.WindowStyle = windowStyle;
                if (forceRunElevated)
                {
                    info.Verb = "runas";
                }
                try
                {
                    process.Start();
                }
                catch
                {
                    process.Dispose();
                    process = null;
                    return false;
                }
                if (waitForIdleInput)
                {
                    process.WaitForInputIdle(10000);
                }
                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                return false;
            }
        }
    }
}
