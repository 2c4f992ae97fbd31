/*
 * Starts WMSync by configuring logging and exiting if another instance already holds the named
 * single-instance token. It then installs unhandled-exception handlers, starts WMSyncer and runs a
 * message loop with no form until Application.Exit is called. The AppDomain handler reports
 * crashes through a message box and ExceptionHandler.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using GalvoMex;

namespace VelviTro.WMSync
{
    partial class Program
    {
        static void Main(string[] args)
        {
            
            // Setup runs first so the duplicate-instance warning below reaches the configured
            // loggers.
            ExceptionsAndLoggingSettings.Setup("WMSync", true);


            bool singleInstance = GalvoMex.SingleInstance.IsFirstInstance("ELROVAN_WORKSPACEMANAGER_WMSYNC");
            if (!singleInstance)
            {
                ELROVANDiagnostics.TraceWarning("Multiple instances opens!");
                return;
            }

            Application.EnableVisualStyles();

            
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            // CatchException routes Windows Forms thread exceptions to
            // Application_ThreadException.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.SetCompatibleTextRenderingDefault(false);

            WMSyncer.Start();
            var ctx = new ApplicationContext();

            ELROVANDiagnostics.TraceInfo("Starting message loop until Application.Exit is called");
            // With no form, this returns only after Application.Exit.
            Application.Run();
        }

        [Conditional("DEBUG")]
        static void ConditionallyShow(string message)
        {
            MessageBox.Show(message);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
                MessageBox.Show("Unhandled exception", "WMSync");
                try
                {
                    // A new exception is thrown and caught so HandleException receives an
                    // exception object, while the original exception's text is passed as the
                    // message.
                    throw new InvalidOperationException();

                }
                catch (Exception anyException)
                {
                    ExceptionHandler.HandleException(anyException, e.ExceptionObject.ToString());
                }
                return;
            }

            MessageBox.Show("Unhandled Exception", "WMSync");
            try
            {
                throw new InvalidOperationException();
            }
            catch (Exception anyException)
            {
                // Convert.ToString turns a null ExceptionObject into an empty string.
                ExceptionHandler.HandleException(anyException, Convert.ToString(e.ExceptionObject));
            }
        }


    }
}
