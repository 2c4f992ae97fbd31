using System.Threading;
using GalvoMex;

namespace VelviTro.WMSync
{
    partial class Program
    {
        /// <summary>
        /// With CatchException, an exception on the UI thread comes here and the program runs on.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ExceptionHandler.HandleException(e.Exception, "Unhandled exception on the UI thread");
        }
    }
}
