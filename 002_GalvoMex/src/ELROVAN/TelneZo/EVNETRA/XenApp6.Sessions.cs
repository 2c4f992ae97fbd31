namespace ELROVAN.TelneZo.EVNETRA
{
    using System;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using System.Xml;

    using GalvoMex;

    /// <summary>
    /// The request types that act on the farm's sessions, servers and application list. Each one
    /// passes the children of the request's inputs node to its command as parameters, the way
    /// AddPSParameters does for publishing, and writes what the farm returns into the response.
    /// </summary>
    internal partial class XenApp6
    {
        // The farm's session commands.
        private const string CMD_GETSESSION = "Get-Session";
        private const string CMD_STOPSESSION = "Stop-Session";
        private const string CMD_DISCONNECTSESSION = "Disconnect-Session";
        private const string CMD_RESETSESSION = "Reset-Session";
        private const string CMD_SENDSESSIONMESSAGE = "Send-SessionMessage";
        private const string CMD_ENABLESERVERLOGON = "Enable-ServerLogOn";

        /// <summary>
        /// Lists the farm's applications, narrowed by the request's inputs when it has any.
        /// </summary>
        public bool LoadAppList(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            bool success = false;

            try
            {
                if (this.InvokeRequest(nodeRequest, ResourceStringProvider.awo(3809), false, out psos))
                {
                    this.WriteObjects(nodeRequest, psos);
                    success = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// Allows logons on the server the request names.
        /// </summary>
        public bool Logon(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            return this.InvokeRequest(nodeRequest, CMD_ENABLESERVERLOGON, true, out psos);
        }

        /// <summary>
        /// Lists the sessions that match the request's criteria; no match is still a success.
        /// </summary>
        public bool Search(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            bool success = false;

            try
            {
                if (this.InvokeRequest(nodeRequest, CMD_GETSESSION, false, out psos))
                {
                    this.WriteObjects(nodeRequest, psos);
                    success = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        public bool Logoff(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            return this.InvokeRequest(nodeRequest, CMD_STOPSESSION, true, out psos);
        }

        public bool Disconnect(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            return this.InvokeRequest(nodeRequest, CMD_DISCONNECTSESSION, true, out psos);
        }

        public bool Reset(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            return this.InvokeRequest(nodeRequest, CMD_RESETSESSION, true, out psos);
        }

        /// <summary>
        /// Writes the state of the sessions the request names; true only when the farm knows one.
        /// </summary>
        public bool Status(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            bool success = false;

            try
            {
                if (this.InvokeRequest(nodeRequest, CMD_GETSESSION, true, out psos))
                {
                    this.WriteObjects(nodeRequest, psos);
                    success = psos.Count > 0;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// The answer is the return value: true when the farm has a session that matches the
        /// request's criteria.
        /// </summary>
        public bool IsActive(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            bool success = false;

            try
            {
                if (this.InvokeRequest(nodeRequest, CMD_GETSESSION, true, out psos))
                {
                    success = psos.Count > 0;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        public bool SendMessage(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            return this.InvokeRequest(nodeRequest, CMD_SENDSESSIONMESSAGE, true, out psos);
        }

        /// <summary>
        /// Writes the number of sessions that match the request's criteria into the response.
        /// </summary>
        public bool NStatus(XmlNode nodeRequest)
        {
            Collection<PSObject> psos = null;
            bool success = false;

            try
            {
                if (this.InvokeRequest(nodeRequest, CMD_GETSESSION, false, out psos))
                {
                    XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474), psos.Count.ToString());
                    success = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// Runs one command with the children of the inputs node as its parameters. A missing
        /// inputs node is an error only when the command needs inputs; errors go to the error node.
        /// </summary>
        private bool InvokeRequest(XmlNode nodeRequest, string command, bool inputsRequired, out Collection<PSObject> psos)
        {
            string errMsg = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            bool success = false;
            bool validated = true;

            psos = new Collection<PSObject>();

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null && inputsRequired)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated && !this.GetPowerShellObject(out ps))
                {
                    errMsg = ResourceStringProvider.awo(1755);
                    validated = false;
                }

                if (validated)
                {
                    ELROVANDiagnostics.Trace(command);
                    ps.AddCommand(command);

                    if (nodeMenuObjects != null)
                    {
                        validated = this.AddPSParameters(ps, nodeMenuObjects, false, true);
                    }

                    if (validated)
                    {
                        psos = ps.Invoke();
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if (ps != null)
                {
                    ps.Dispose();
                }

                if (!string.IsNullOrEmpty(errMsg))
                {
                    XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1183), errMsg);
                }
            }
            return success;
        }

        /// <summary>
        /// Writes each returned object into the response as one item holding its properties, or
        /// its text when it has none.
        /// </summary>
        private void WriteObjects(XmlNode nodeRequest, Collection<PSObject> psos)
        {
            XmlNode nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));

            foreach (PSObject pso in psos)
            {
                XmlNode nodeItem = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2741));

                foreach (PSPropertyInfo property in pso.Properties)
                {
                    XmlOperations.CreateNode(nodeItem, property.Name, Convert.ToString(property.Value));
                }

                if (!nodeItem.HasChildNodes)
                {
                    nodeItem.InnerText = pso.ToString();
                }
            }
        }
    }
}
