using System;
using System.ServiceProcess;
using GalvoMex;

namespace GalvoMex {
    internal class ServiceOperations {
        #region Service Operators
        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>Whether the operation was a success or failure</returns>
        /// <example>
        /// 	<code>ServiceOperations.StartService("Remote Event Monitor Support Service")</code>
        /// </example>
        public static bool StartService(string serviceName) {
            bool retVal = false;
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc != null)
                {
                    // Only a service in the Stopped state is started; a service in any pending
                    // state is left alone and the result depends on its status when read below.
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        // Start the service if the current status is stopped.
                        sc.Start();
                        // Wait for 30 secs and stop if the service is not responding.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(30000d));
                    }
                    // Status is the value cached by the controller and refreshed by WaitForStatus;
                    // if the service was already running, no wait occurs and this returns true.
                    retVal = sc.Status == ServiceControllerStatus.Running;
                }
            } catch (InvalidOperationException) {
            } catch (Exception ex) {
                ELROVANDiagnostics.TraceWarning(ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>Whether the operation was a success or failure</returns>
        /// <example>
        /// 	<code>ServiceOperations.StopService("Remote Event Monitor Support Service")</code>
        /// </example>
        public static bool StopService(string serviceName) {
            bool retVal = false;
            try {
                ServiceController sc = new ServiceController(serviceName);
                if (sc != null)
                {
                    // The mirror of StartService: only a running service is stopped, and a service
                    // that is already stopped counts as success.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        // Stop the service if the current status is running.
                        sc.Stop();
                        // Wait for 30 secs and stop if the service is not responding.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(30000d));
                    }
                    retVal = sc.Status == ServiceControllerStatus.Stopped;
                }
            } catch (InvalidOperationException) {
            } catch (Exception ex) {
                ELROVANDiagnostics.TraceWarning(ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Restarts the service.(Attempts to Stop and Start the service)
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>Whether the operation was a success or failure</returns>
        /// <example>
        /// 	<code>ServiceOperations.RestartService("Remote Event Monitor Support Service")</code>
        /// </example>
        public static bool RestartService(string serviceName) {
            bool retVal = false;
            // Start is attempted only if the stop succeeded, so a service that cannot stop within
            // 30 s is left as it was and the result is false.
            if( StopService(serviceName) ) {
                if ( StartService(serviceName)) {
                    retVal = true;
                }
            }
            return retVal;
        }
        #endregion
    }
}
