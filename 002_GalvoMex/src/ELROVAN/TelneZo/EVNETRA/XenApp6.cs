/*
 * Carries out farm administration for published applications, driven by XML requests. Each public
 * method reads the request's menu-objects child, runs one or more PowerShell commands and appends
 * response, error, declined or not-found nodes to the request. GetPowerShellObject builds every
 * PowerShell instance with a snap-in loaded, and callers dispose it in finally blocks, mostly
 * creating a new instance per command rather than reusing one. Publish and PublishContent first
 * ensure the target folder exists (CreateFolder, FolderExists), look the application up by its
 * distinguished name (AppExists), then create or update it with parameters built from the XML
 * (AddPSParameters). Publish then moves, renames, sets the load evaluator and syncs file types.
 * Most exceptions are caught, passed to ExceptionHandler and turned into a false return.
 */
namespace ELROVAN.TelneZo.EVNETRA
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Threading;
    using System.Xml;

    using GalvoMex;
    using Microsoft.Win32;

    internal partial class XenApp6
    {
        /// <summary>
        /// The constructor sets nothing up; each method below creates and disposes its own
        /// PowerShell objects per call.
        /// </summary>
        public XenApp6()
        {
        }

        /// <summary>
        /// Delegates with loadCommonSnapIn false, so only the first snap-in is registered. Callers
        /// must dispose ps whenever it comes back non-null, even when the result is false.
        /// </summary>
        private bool GetPowerShellObject(out PowerShell ps)
        {
            bool success = false;
            ps = null;

            try
            {
                success = this.GetPowerShellObject(out ps, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return success;
        }

        /// <summary>
        /// Creates a fresh PowerShell instance and registers one snap-in on its runspace
        /// configuration, plus a second when loadCommonSnapIn is true; Publish asks for the second
        /// on the instance it uses to encode the icon. The snap-in warning returned in pfex is not
        /// examined, so the result depends only on whether an exception is thrown. If AddPSSnapIn
        /// throws, ps still refers to the instance created first, so the caller receives it to
        /// dispose while the result is false.
        /// </summary>
        private bool GetPowerShellObject(out PowerShell ps, bool loadCommonSnapIn)
        {
            PSSnapInException pfex;
            bool success = false;
            ps = null;

            try
            {
                ps = PowerShell.Create();
                // The snap-in is registered before any command is added, so the commands that
                // callers add later can use its cmdlets.
                ps.Runspace.RunspaceConfiguration.AddPSSnapIn(ResourceStringProvider.awo(1428), out pfex);

                if (loadCommonSnapIn)
                {
                    ps.Runspace.RunspaceConfiguration.AddPSSnapIn(ResourceStringProvider.awo(1451), out pfex);
                }

                if (ps != null)
                {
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
        /// Adds a response node with a list child, runs one query command and adds one child per
        /// returned object, taking the child text from a single named property. The response nodes
        /// are created only after a PowerShell object was obtained. A returned object lacking that
        /// property makes Properties[...] null and throws; the exception is caught and the method
        /// returns false, with the partly filled list left in the request.
        /// </summary>
        public bool GetLoadEvaluators(XmlNode nodeRequest)
        {
            bool success = false;
            PowerShell ps = null;
            XmlNode nodeResponse = null;
            XmlNode nodeLoadEvaluators = null;

            try
            {
                if (this.GetPowerShellObject(out ps))
                {
                    nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                    nodeLoadEvaluators = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(1481));

                    // AddCommand returns the same instance, so the chain adds the command and
                    // Invoke runs it at once. The loop walks the finished result collection, not a
                    // live pipeline.
                    foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(1496)).Invoke())
                    {
                        XmlOperations.CreateNode(nodeLoadEvaluators, ResourceStringProvider.awo(1516), pso.Properties[ResourceStringProvider.awo(1530)].Value.ToString());
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1548) + pso.Properties[ResourceStringProvider.awo(1530)].Value.ToString());
                    }

                    // Success only means the command ran; an empty result still returns true with
                    // an empty list node.
                    success = true;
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
            }
            return success;
        }

        /// <summary>
        /// Unlike GetLoadEvaluators, the response and list nodes are added before the PowerShell
        /// object is created, so they appear even when it cannot be made. The folder query gets a
        /// path parameter with a fixed value, the same root CreateFolder starts from, plus a switch
        /// parameter. Each result's string form becomes one child node. Returns true only when at
        /// least one folder came back; an empty result leaves the empty list node and returns
        /// false.
        /// </summary>
        public bool GetAppFolders(XmlNode nodeRequest)
        {
            bool success = false;
            PowerShell ps = null;
            XmlNode nodeResponse = null;
            XmlNode nodeDirs = null;
            // Starts as an empty collection and is replaced by whatever Invoke returns.
            Collection<PSObject> psos = new Collection<PSObject>();

            try
            {
                nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                nodeDirs = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(1557));

                if (this.GetPowerShellObject(out ps))
                {
                    ps.AddCommand(ResourceStringProvider.awo(1565));
                    ps.AddParameter(ResourceStringProvider.awo(1578), ResourceStringProvider.awo(1589));
                    // AddParameter with only a name adds a switch parameter that carries no value.
                    ps.AddParameter(ResourceStringProvider.awo(1602));
                    psos = ps.Invoke();

                    if (psos != null)
                    {
                        System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(1610));
                        System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(1641) + psos.Count);

                        // Zero results leave success false even though the command ran without
                        // error.
                        if (psos.Count != 0)
                        {
                            foreach (PSObject pso in psos)
                            {
                                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1548) + pso.ToString());
                                System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(1548) + pso.ToString());
                                XmlOperations.CreateNode(nodeDirs, ResourceStringProvider.awo(1672), pso.ToString());
                            }
                            success = true;
                        }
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
            }
            return success;
        }

        /// <summary>
        /// Runs one command and reads two properties from the first result object only; each value
        /// stays empty when its property is missing or null. The response node holding both values
        /// is written whether or not the call succeeded, so a failure gives empty strings, plus an
        /// error node when no PowerShell object could be created.
        /// </summary>
        public bool GetFarmInfo(XmlNode nodeRequest)
        {
            string category = string.Empty;
            string key = string.Empty;
            string errMsg = string.Empty;
            bool success = false;
            PowerShell ps = null;
            XmlNode nodeResponse = null;
            Collection<PSObject> psos = null;

            try
            {
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1679));

                if (this.GetPowerShellObject(out ps))
                {
                    ps.AddCommand(ResourceStringProvider.awo(1699));
                    psos = ps.Invoke();

                    // Success needs at least one returned object; it is set even when that first
                    // object is null, in which case both values stay empty.
                    if (psos != null && psos.Count > 0)
                    {
                        if (psos[0] != null)
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1710));

                            // Properties[...] returns null for an unknown name, so both the
                            // property and its value are checked before ToString is called.
                            if (psos[0].Properties[ResourceStringProvider.awo(1732)] != null && psos[0].Properties[ResourceStringProvider.awo(1732)].Value != null)
                            {
                                category = psos[0].Properties[ResourceStringProvider.awo(1732)].Value.ToString();
                            }

                            if (psos[0].Properties[ResourceStringProvider.awo(1741)] != null && psos[0].Properties[ResourceStringProvider.awo(1741)].Value != null)
                            {
                                key = psos[0].Properties[ResourceStringProvider.awo(1741)].Value.ToString();
                            }
                        }

                        success = true;
                        ELROVANDiagnostics.Trace(category);
                        ELROVANDiagnostics.Trace(key);
                    }
                }
                else
                {
                    errMsg = ResourceStringProvider.awo(1755);
                }

                // Written after the branch above, so the caller always finds both value nodes,
                // possibly empty.
                nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(1732), category);
                XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(1741), key);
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

                // Placed in finally so the error node is added even if building the response
                // throws afterwards.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1183), errMsg);
                }
            }
            return success;
        }

        /// <summary>
        /// Overload for callers that do not report declined accounts; the list is discarded and the
        /// result of the full overload is returned unchanged.
        /// </summary>
        private bool AddPSParameters(PowerShell ps, XmlNode nodeProperties, bool publishAsContent, bool update)
        {
            List<string> declined = null;
            bool success = false;

            try
            {
                success = this.AddPSParameters(ps, nodeProperties, publishAsContent, update, out declined);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// Rewrites separators in folderPath with the same resource-string replacement CreateFolder
        /// uses, then treats everything before the last replacement separator as the parent path.
        /// It lists the parent's children and compares each result's string form with the whole
        /// rewritten path. A path with no separator returns false without any query. Example: for a
        /// path ending in A/B, the parent up to A is listed and true is returned only if one child
        /// reads back exactly as the full A/B path.
        /// </summary>
        private bool FolderExists(string folderPath)
        {
            bool success = false;
            PowerShell ps = null;
            string relPath = string.Empty;
            int slashIndex = 0;

            try
            {
                folderPath = folderPath.Replace(ResourceStringProvider.awo(581), ResourceStringProvider.awo(1791));
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1793) + folderPath);
                // LastIndexOf with a string argument uses culture-sensitive comparison; the index
                // is used only to cut off the last level.
                slashIndex = folderPath.LastIndexOf(ResourceStringProvider.awo(1791));

                if (slashIndex != -1)
                {
                    relPath = folderPath.Substring(0, slashIndex);
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1806) + relPath);

                    if (this.GetPowerShellObject(out ps))
                    {
                        foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(1565)).AddParameter(ResourceStringProvider.awo(1578), relPath).Invoke())
                        {
                            ELROVANDiagnostics.Trace(pso.ToString());

                            // String.Equals is ordinal and case-sensitive, so a folder that
                            // differs only in case counts as missing and CreateFolder will try to
                            // create it.
                            if (pso.ToString().Equals(folderPath))
                            {
                                success = true;
                                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1821));
                                // Stops at the first match; later results are not traced.
                                break;
                            }
                        }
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
            }
            return success;
        }

        /// <summary>
        /// Creates every missing level of folderPath below the fixed root held in relPath, one
        /// level at a time from the top. Example: root R and input R/A/B; removing the root plus
        /// one separator leaves A/B, which splits into A and B; R/A is checked and created if
        /// absent, then R/A/B. The root and its separator are stripped by length without checking
        /// that folderPath starts with them. Returns true once the loop finishes, including when a
        /// level's create command could not be built; a null or empty path returns false.
        /// </summary>
        public bool CreateFolder(string folderPath)
        {
            bool success = false;
            PowerShell ps = null;
            string[] parts;
            string relPath = ResourceStringProvider.awo(1589);
            string curPath = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(folderPath))
                {
                    folderPath = folderPath.Replace(ResourceStringProvider.awo(581), ResourceStringProvider.awo(1791));
                    // The root folder itself has no levels below it to create.
                    curPath = folderPath.Length > relPath.Length ? folderPath.Remove(0, relPath.Length + 1) : string.Empty;
                    // RemoveEmptyEntries keeps doubled or trailing slashes from producing empty
                    // levels.
                    parts = curPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int ix = 0; ix < parts.Length; ix++)
                    {
                        // relPath grows level by level, so each existence check and create call
                        // sees the full path down to that level.
                        relPath = relPath + '/' + parts[ix];

                        // FolderExists opens and disposes its own PowerShell object, separate from
                        // ps here; existing levels are skipped without creating one.
                        if (this.FolderExists(relPath))
                        {
                            continue;
                        }

                        // Without a PowerShell object the level is skipped and the loop goes on to
                        // deeper levels.
                        if (!this.GetPowerShellObject(out ps))
                        {
                            continue;
                        }

                        // The create command gets only the path parameter for this level; its
                        // result is not inspected.
                        ps.AddCommand(ResourceStringProvider.awo(1835));
                        ps.AddParameter(ResourceStringProvider.awo(1578), relPath);
                        ps.Invoke();
                        // A new instance is made per level because a PowerShell object keeps the
                        // commands added to it; reusing one would pile up parameters.
                        ps.Dispose();
                    }

                    success = true;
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
            }
            return success;
        }

        /// <summary>
        /// Turns each child of nodeProperties into one parameter on the command the caller already
        /// added to ps. The child's element name is the parameter name, a type attribute chooses
        /// how its text is converted, and an ignore attribute (default false) skips it. For a
        /// create (update false) an application-type parameter is added first, as int 3 for Content
        /// when publishAsContent is true, else int 1 for ServerInstalled; updates leave the type
        /// alone. declined starts as a new empty list and is replaced only when an accounts list is
        /// validated. Returns false when any conversion throws, leaving ps with the parameters
        /// added so far.
        /// </summary>
        private bool AddPSParameters(PowerShell ps, XmlNode nodeProperties, bool publishAsContent, bool update, out List<string> declined)
        {
            List<string> values = null;
            List<string> accountsOK = null;
            string paramType = string.Empty;
            string paramName = string.Empty;
            string paramValue = string.Empty;
            bool success = false;
            bool ignore = false;

            // Assigned before the try so every caller gets a non-null list even when the method
            // fails.
            declined = new List<string>();

            try
            {
                if (!update)
                {
                    if (publishAsContent)
                    {
                        // The enum is cast to int, so the command receives the number 3, not the
                        // enum name.
                        ps.AddParameter(ResourceStringProvider.awo(1848), (int)ApplicationType.Content);
                    }
                    else
                    {
                        ps.AddParameter(ResourceStringProvider.awo(1848), (int)ApplicationType.ServerInstalled);
                    }
                }

                foreach (XmlNode nodeProperty in nodeProperties.ChildNodes)
                {
                    // A missing type attribute gives a value that matches none of the three types
                    // below, so such a property falls through to the plain string branch.
                    paramType = XmlOperations.GetAttributeValue(nodeProperty, ResourceStringProvider.awo(1189));
                    ignore = XmlOperations.GetBoolAttributeValue(nodeProperty, ResourceStringProvider.awo(1864), false);
                    paramName = nodeProperty.Name;
                    paramValue = nodeProperty.InnerText;
                    // Each property is traced with its type, name and text before it is filtered,
                    // so ignored properties also appear in the trace.
                    ELROVANDiagnostics.Trace(string.Concat(new string[] {
                        ResourceStringProvider.awo(1869),
                        paramType,
                        ResourceStringProvider.awo(1882),
                        paramName,
                        ResourceStringProvider.awo(1890),
                        paramValue
                    }));

                    if (ignore)
                    {
                        continue;
                    }

                    // Boolean type: true only when the text equals one specific resource string
                    // exactly; any other text, including empty, becomes false.
                    if (paramType == ResourceStringProvider.awo(1899))
                    {
                        if (paramValue == ResourceStringProvider.awo(845))
                        {
                            ps.AddParameter(paramName, true);
                        }
                        else
                        {
                            ps.AddParameter(paramName, false);
                        }
                    }
                    else if (paramType == ResourceStringProvider.awo(1907))
                    {
                        // List type: each child element's text becomes one array member, in
                        // document order; a list with no children gives an empty array.
                        values = new List<string>();
                        accountsOK = new List<string>();
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1924));

                        foreach (XmlNode nodeListMember in nodeProperty.ChildNodes)
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1942) + nodeListMember.InnerText);
                            values.Add(nodeListMember.InnerText);
                        }

                        // The accounts list, whose name Publish and UpdateUsers also use, is
                        // filtered through ValidateAccounts instead of being passed as written.
                        if (paramName == ResourceStringProvider.awo(1952))
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1961));

                            // Invalid accounts are declined; the valid ones are passed on.
                            if (values.Count > 0)
                            {
                                // ValidateAccounts replaces both accountsOK and declined with its
                                // own lists, so only this last accounts list decides what the
                                // caller sees as declined.
                                this.ValidateAccounts(values, out accountsOK, out declined);
                            }

                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(1975));
                            // With an empty list ValidateAccounts is not called, accountsOK stays
                            // the empty list made above and an empty array is passed, with nothing
                            // declined.
                            ps.AddParameter(paramName, accountsOK.ToArray());
                        }
                        else
                        {
                            ps.AddParameter(paramName, values.ToArray());
                        }
                    }
                    else if (paramType == ResourceStringProvider.awo(1919))
                    {
                        // Numeric type with empty text is skipped, so no parameter is added for it
                        // at all.
                        if (string.IsNullOrEmpty(paramValue))
                        {
                            continue;
                        }

                        // Only these three names are parsed as integers; any other numeric-typed
                        // property is traced and dropped. int.Parse throws FormatException or
                        // OverflowException on bad text, which the catch below turns into false.
                        if (paramName == ResourceStringProvider.awo(2003)
                            || paramName == ResourceStringProvider.awo(2013)
                            || paramName == ResourceStringProvider.awo(2024))
                        {
                            ps.AddParameter(paramName, int.Parse(paramValue));
                        }
                        else
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2040) + paramName + ResourceStringProvider.awo(2060));
                        }
                    }
                    else
                    {
                        // Any other type, or none, passes the raw inner text as a string
                        // parameter.
                        ps.AddParameter(paramName, paramValue);
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// Looks up the application by the distinguished name in the request and removes it by its
        /// browser name. An application that cannot be found is not treated as an error: no error
        /// node is written and false is returned. Error nodes come only from a missing menu-objects
        /// node or a PowerShell object that could not be made.
        /// </summary>
        public bool Unpublish(XmlNode nodeRequest)
        {
            string browserName = string.Empty;
            string appName = string.Empty;
            string errMsg = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            bool success = false;
            bool validated = true;

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    appName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));

                    // AppExists returns the browser name, which the remove command needs instead
                    // of the distinguished name.
                    if (this.AppExists(appName, out browserName))
                    {
                        if (!this.GetPowerShellObject(out ps))
                        {
                            errMsg = ResourceStringProvider.awo(1755);
                            validated = false;
                        }

                        if (validated)
                        {
                            ps.AddCommand(ResourceStringProvider.awo(2136));
                            ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                            // The command's output is ignored; success means only that Invoke did
                            // not throw.
                            ps.Invoke();
                            success = true;
                        }
                    }
                }

                // Inside the try, so an exception thrown earlier skips the error node and only
                // ExceptionHandler sees it.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1183), errMsg);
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
            }

            return success;
        }

        /// <summary>
        /// Follows the create-or-update path of Publish but with publishAsContent true, so a new
        /// application gets type Content; there is no icon, move, rename, load evaluator or file
        /// type handling. The folder is created first and a failure stops before the application is
        /// touched. Errors are both written to the request and traced in finally.
        /// </summary>
        public bool PublishContent(XmlNode nodeRequest)
        {
            string errMsg = string.Empty;
            string folderPath = string.Empty;
            string appName = string.Empty;
            string browserName = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            bool success = false;
            bool validated = true;
            bool isNew = false;

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    folderPath = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(1578));
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2169));

                    // The error text wraps the folder path between two resource strings.
                    if (!this.CreateFolder(folderPath))
                    {
                        errMsg = ResourceStringProvider.awo(2192) + folderPath + ResourceStringProvider.awo(2241);
                        validated = false;
                    }
                }

                // Runs only when the folder exists, so a folder failure keeps the earlier error
                // message.
                if (validated && !this.GetPowerShellObject(out ps))
                {
                    errMsg = ResourceStringProvider.awo(1755);
                    validated = false;
                }

                if (validated)
                {
                    appName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));

                    // The browser name from the lookup is kept only for the update branch.
                    if (this.AppExists(appName, out browserName))
                    {
                        isNew = false;
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2243));
                    }
                    else
                    {
                        isNew = true;
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2259));
                    }

                    if (isNew)
                    {
                        // For a new application the request keeps its display name and folder
                        // children, which AddPSParameters passes to the create command.
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2274) + XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2281)));
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2293));
                        ps.AddCommand(ResourceStringProvider.awo(2301));
                    }
                    else
                    {
                        // The found browser name is set on the request's properties, which
                        // AddPSParameters turns into parameters, so the update command can
                        // identify the application.
                        XmlOperations.SetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2157), browserName);
                        // Display name and folder are removed because AddPSParameters would
                        // otherwise pass every child, including these, to the update command.
                        RemoveChildNode(nodeMenuObjects, ResourceStringProvider.awo(2281));
                        RemoveChildNode(nodeMenuObjects, ResourceStringProvider.awo(1578));
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2319));
                        ps.AddCommand(ResourceStringProvider.awo(2330));
                    }

                    // The update flag is !isNew, so only a create receives the application-type
                    // parameter; the command is invoked only when every parameter was built.
                    if (this.AddPSParameters(ps, nodeMenuObjects, true, !isNew))
                    {
                        ps.Invoke();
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
                    ELROVANDiagnostics.Trace(errMsg);
                }
            }
            return success;
        }

        /// <summary>
        /// Creates or updates a server-installed application in stages, each gated by validated:
        /// menu node, two PowerShell objects (the second with the extra snap-in for icon encoding),
        /// folder creation, then lookup. An existing application is found under the requested
        /// distinguished name; otherwise the name is rebuilt from folder and display name, and a
        /// clash appends the application id to the display name. After the create or update, an
        /// existing application is moved when its folder differs and renamed when its display name
        /// changed, ignoring case; then the load evaluator and file types are applied. The response
        /// gets the final name, display name and declined accounts.
        /// </summary>
        public bool Publish(XmlNode nodeRequest)
        {
            PowerShell ps = null;
            PowerShell psCommon = null;
            XmlNode nodeMenuObjects = null;
            XmlNode nodeResponse = null;
            XmlNode nodeAccounts = null;
            XmlNode nodeDeclined = null;
            XmlNode nodeFileTypes = null;
            Collection<PSObject> psos = null;
            string appName = string.Empty;
            string folderPath = string.Empty;
            string displayName = string.Empty;
            string existingDisplayName = string.Empty;
            string browserName = string.Empty;
            string applicationId = string.Empty;
            string applicationType = string.Empty;
            string capPrefix = string.Empty;
            string iconFile = string.Empty;
            string iconData = string.Empty;
            string loadEvaluator = string.Empty;
            string errMsg = string.Empty;

            bool success = false;
            bool validated = true;
            bool exists = false;
            bool createNew = false;

            List<string> declined = null;

            try
            {
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2348));
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2363));

                    if (!this.GetPowerShellObject(out ps))
                    {
                        errMsg = ResourceStringProvider.awo(1755);
                        validated = false;
                    }
                }

                if (validated)
                {
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2394));

                    // psCommon is a second instance with both snap-ins; it is used only for icon
                    // encoding and is disposed in finally.
                    if (!this.GetPowerShellObject(out psCommon, true))
                    {
                        errMsg = ResourceStringProvider.awo(1755);
                        validated = false;
                    }
                }

                if (validated)
                {
                    nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                    appName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));
                    displayName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2281));
                    folderPath = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(1578));
                    capPrefix = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2432));
                    applicationId = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2442));
                    iconFile = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2445));
                    // The load evaluator is read now but applied only after the application has
                    // its final browser name.
                    loadEvaluator = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(1516));

                    // Encode the icon file, if one was given, for the application.
                    if (!string.IsNullOrEmpty(iconFile) && File.Exists(iconFile))
                    {
                        psCommon.AddCommand(ResourceStringProvider.awo(2454));
                        psCommon.AddParameter(ResourceStringProvider.awo(2466), iconFile);
                        // The first result's string form becomes the icon data; an empty result
                        // leaves iconData empty and no icon parameter is added.
                        psos = psCommon.Invoke();

                        if (psos != null && psos.Count > 0)
                        {
                            iconData = psos[0].ToString();
                        }
                    }

                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2169));

                    // A folder failure is traced and reported, and validated false skips
                    // everything that touches the application.
                    if (!this.CreateFolder(folderPath))
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2475) + folderPath + ResourceStringProvider.awo(2500));
                        errMsg = ResourceStringProvider.awo(2192) + folderPath + ResourceStringProvider.awo(2241);
                        validated = false;
                    }
                }

                // The flag is traced so the trace shows whether the application stage runs.
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2502) + validated.ToString());

                if (validated)
                {
                    // The four-out overload also returns the existing display name, used below to
                    // detect a rename.
                    if (this.AppExists(appName, out browserName, out applicationType, out existingDisplayName))
                    {
                        exists = true;
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2524));
                    }
                    else
                    {
                        exists = false;
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2539));
                        // The distinguished name is rebuilt from the requested folder and display
                        // name, e.g. folder F and display name D give F, the resource separator,
                        // then D.
                        appName = folderPath + ResourceStringProvider.awo(581) + displayName;
                    }

                    // A new application gets a unique name when the display name is already taken in the folder.
                    if (!exists)
                    {
                        // Checks whether the rebuilt name is already taken in the folder.
                        if (this.AppExists(appName, out browserName))
                        {
                            // Example: display name Mail and id 42 become Mail followed by the
                            // opening delimiter, 42 and the closing delimiter. If even that name
                            // exists, createNew stays false and the update branch below works on
                            // that existing application, whose browser name this lookup returned.
                            displayName = displayName + ResourceStringProvider.awo(2555) + applicationId + ResourceStringProvider.awo(2558);
                            appName = folderPath + ResourceStringProvider.awo(581) + displayName;

                            if (!this.AppExists(appName, out browserName))
                            {
                                createNew = true;
                                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2259));
                            }
                        }
                        else
                        {
                            createNew = true;
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2259));
                        }
                    }

                    if (createNew)
                    {
                        // A new browser name is built from the possibly suffixed display name; it
                        // and the display name are set on the request properties so
                        // AddPSParameters passes them to the create command.
                        browserName = this.ConstructBrowserName(displayName, applicationId, capPrefix);
                        XmlOperations.SetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2157), browserName);
                        XmlOperations.SetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2281), displayName);
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2293));
                        ps.AddCommand(ResourceStringProvider.awo(2301));
                    }
                    else
                    {
                        // Same as PublishContent: the browser name identifies the application, and
                        // display name and folder are removed so they are not sent as parameters;
                        // move and rename below handle them.
                        XmlOperations.SetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2157), browserName);
                        RemoveChildNode(nodeMenuObjects, ResourceStringProvider.awo(2281));
                        RemoveChildNode(nodeMenuObjects, ResourceStringProvider.awo(1578));
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2319));
                        ps.AddCommand(ResourceStringProvider.awo(2330));
                    }

                    if (!string.IsNullOrEmpty(iconData))
                    {
                        // The icon parameter is added only when encoding produced data, so an
                        // update without an icon file keeps the current icon.
                        ps.AddParameter(ResourceStringProvider.awo(2560), iconData);
                    }

                    // Ensures a list-typed accounts child exists, so AddPSParameters always passes
                    // an accounts parameter, an empty array when the request had none.
                    if (!XmlOperations.NodeExist(nodeMenuObjects, ResourceStringProvider.awo(1952)))
                    {
                        nodeAccounts = XmlOperations.CreateNode(nodeMenuObjects, ResourceStringProvider.awo(1952));
                        XmlOperations.SetAttributeValue(nodeAccounts, ResourceStringProvider.awo(1189), ResourceStringProvider.awo(1907));
                    }

                    // A request whose parameters cannot be built is not sent; the catch reports it.
                    if (!this.AddPSParameters(ps, nodeMenuObjects, false, !createNew, out declined))
                    {
                        throw new InvalidOperationException();
                    }

                    // The result is not read; failures surface as exceptions caught below.
                    ps.Invoke();
                    // ps is disposed here and reassigned below; the finally block disposes
                    // whichever instance it holds last.
                    ps.Dispose();

                    // Move an existing application when it lives in another folder.
                    if (!createNew && !this.IsSameFolderPath(folderPath, appName))
                    {
                        // The move stage starts fresh regardless of the earlier flag.
                        validated = true;

                        if (!this.GetPowerShellObject(out ps))
                        {
                            errMsg = ResourceStringProvider.awo(1755);
                            validated = false;
                        }

                        if (validated)
                        {
                            // The move command takes the current browser name and the requested
                            // folder as target.
                            ps.AddCommand(ResourceStringProvider.awo(2576));
                            ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                            ps.AddParameter(ResourceStringProvider.awo(2595), folderPath);
                            ps.Invoke();
                            ps.Dispose();
                        }
                    }

                    // appName is rebuilt from the target folder and requested display name, so the
                    // rename check and the response use the new location.
                    if (!createNew)
                    {
                        appName = folderPath + ResourceStringProvider.awo(581) + displayName;
                    }

                    // Rename an existing application when its display name changed.
                    if (!createNew && string.Compare(displayName, existingDisplayName, true) != 0)
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2608) + displayName + ResourceStringProvider.awo(2500));
                        validated = true;

                        // If the new name is already taken, the id suffix is tried; if that is
                        // taken too, validated is false and the rename is skipped with no error
                        // message.
                        if (this.AppExists(appName))
                        {
                            displayName = displayName + ResourceStringProvider.awo(2555) + applicationId + ResourceStringProvider.awo(2558);
                            appName = folderPath + ResourceStringProvider.awo(581) + displayName;

                            if (this.AppExists(appName))
                            {
                                validated = false;
                            }
                        }

                        if (validated)
                        {
                            if (!this.GetPowerShellObject(out ps))
                            {
                                errMsg = ResourceStringProvider.awo(1755);
                                validated = false;
                            }

                            if (validated)
                            {
                                // The old browser name identifies the application; the new display
                                // name is passed next.
                                ps.AddCommand(ResourceStringProvider.awo(2630));
                                ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                                ps.AddParameter(ResourceStringProvider.awo(2651), displayName);
                                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2666) + browserName);
                                // The new browser name is built from the new display name after
                                // the old one was passed, so browserName holds the new value for
                                // SetLoadEvaluator and the file type steps below.
                                browserName = this.ConstructBrowserName(displayName, applicationId, capPrefix);
                                ps.AddParameter(ResourceStringProvider.awo(2691), browserName);
                                ps.Invoke();
                            }
                        }
                    }

                    // The result is ignored, so a failed load evaluator change does not affect
                    // success.
                    this.SetLoadEvaluator(browserName, loadEvaluator);
                    // When file types are present, success comes from ProcessFileTypes; when
                    // absent, an existing application loses all its file types and a new one gets
                    // none.
                    nodeFileTypes = nodeMenuObjects.SelectSingleNode(ResourceStringProvider.awo(2710));

                    if (nodeFileTypes != null)
                    {
                        success = this.ProcessFileTypes(browserName, nodeFileTypes);
                    }
                    else
                    {
                        if (!createNew)
                        {
                            this.RemoveAllFileTypesFromApp(browserName);
                        }

                        success = true;
                    }
                }

                // Prefixes the resource separator unless appName already starts with a backslash;
                // this also runs after a failed validation, when appName may be empty.
                if (appName.IndexOf('\\') != 0)
                {
                    appName = ResourceStringProvider.awo(581) + appName;
                }

                // nodeResponse exists only when validation passed the PowerShell stages; otherwise
                // these calls get a null parent.
                XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2118), appName);
                XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2281), displayName);

                // declined stays null unless AddPSParameters ran, so accounts are reported only
                // after a create or update was attempted.
                if (declined != null && declined.Count > 0)
                {
                    nodeDeclined = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2724));

                    foreach (string account in declined)
                    {
                        XmlOperations.CreateNode(nodeDeclined, ResourceStringProvider.awo(2741), account);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the full exception text is written into the request's
                // error child.
                this.HandleException(ResourceStringProvider.awo(2746), nodeRequest, ex);
            }
            finally
            {
                if (ps != null)
                {
                    ps.Dispose();
                }

                // psCommon is disposed apart from ps because it is never reassigned after the icon
                // step.
                if (psCommon != null)
                {
                    psCommon.Dispose();
                }

                if (!string.IsNullOrEmpty(errMsg))
                {
                    XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1183), errMsg);
                }
            }
            return success;
        }

        /// <summary>
        /// A blank name, or one equal to a specific resource value once lower-cased, selects a
        /// command without an evaluator name parameter; any other name goes to the named-evaluator
        /// command. Both commands get the browser name. Returns false when no PowerShell object
        /// could be made or a command throws.
        /// </summary>
        private bool SetLoadEvaluator(string browserName, string loadEvaluator)
        {
            bool success = false;
            PowerShell ps = null;

            try
            {
                if (this.GetPowerShellObject(out ps))
                {
                    // ToLower uses the current culture; the reserved value is compared in lower
                    // case, so its letter case in the request does not matter.
                    bool useDefault = string.IsNullOrEmpty(loadEvaluator) || loadEvaluator.ToLower() == ResourceStringProvider.awo(2754);

                    if (!useDefault)
                    {
                        ps.AddCommand(ResourceStringProvider.awo(2792));
                        ps.AddParameter(ResourceStringProvider.awo(1530), loadEvaluator);
                    }
                    else
                    {
                        ps.AddCommand(ResourceStringProvider.awo(2759));
                    }

                    ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                    ps.Invoke();
                    success = true;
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
            }
            return success;
        }

        /// <summary>
        /// Compares the requested file types with those registered for the application. It starts
        /// from the requested list, and for each registered type, after a leading resource prefix
        /// is stripped, it removes a match from the requested list or marks the type for removal.
        /// What remains requested goes to AddFileTypesToApp in one call; each marked type goes to
        /// RemoveFileTypeFromApp separately. Example: requested doc and txt, registered doc and
        /// pdf, gives add txt and remove pdf. Returns true in every case, including after a caught
        /// exception.
        /// </summary>
        private bool ProcessFileTypes(string browserName, XmlNode nodeFileTypes)
        {
            bool success = false;
            List<string> fileTypesIn = new List<string>();
            List<string> fileTypesRemove = new List<string>();
            PowerShell ps = null;
            string appType = string.Empty;

            try
            {
                System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(2823));
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2823));

                foreach (XmlNode nodeFileType in nodeFileTypes.ChildNodes)
                {
                    System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(2868) + nodeFileType.InnerText);
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2868) + nodeFileType.InnerText);
                    // Entries are kept in request order; duplicate entries stay in the list.
                    fileTypesIn.Add(nodeFileType.InnerText);
                }

                System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(2889) + browserName);
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2889) + browserName);

                if (this.GetPowerShellObject(out ps))
                {
                    System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(2936) + browserName);
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2936) + browserName);

                    // Every returned object is processed; each holds an array of registered types.
                    foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(2975)).AddParameter(ResourceStringProvider.awo(2157), browserName).Invoke())
                    {
                        System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(2990));
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(2990));
                        System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3029) + pso.Properties[ResourceStringProvider.awo(3060)].Value.GetType().ToString());
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3029) + pso.Properties[ResourceStringProvider.awo(3060)].Value.GetType().ToString());

                        // The cast throws InvalidCastException when the property holds something
                        // other than a string array; the catch ends the comparison and nothing is
                        // added or removed.
                        string[] applicationTypes = (string[])pso.Properties[ResourceStringProvider.awo(3060)].Value;

                        for (int ix = 0; ix < applicationTypes.Length; ix++)
                        {
                            System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3071) + applicationTypes[ix]);
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3071) + applicationTypes[ix]);
                            appType = applicationTypes[ix];

                            // Substring(1) drops exactly one character after the prefix test.
                            if (appType.StartsWith(ResourceStringProvider.awo(374)))
                            {
                                appType = appType.Substring(1);
                            }

                            // What is already registered needs no adding; what is not requested any more gets removed.
                            if (fileTypesIn.Contains(appType))
                            {
                                // List.Remove is case-sensitive and removes only the first equal
                                // entry, so a duplicate requested type still gets added.
                                fileTypesIn.Remove(appType);
                            }
                            else
                            {
                                fileTypesRemove.Add(appType);
                            }
                        }
                    }
                }

                System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3091) + fileTypesIn.Count + ResourceStringProvider.awo(3107) + fileTypesRemove.Count);

                // Both steps run only when the PowerShell query did not throw, because they sit
                // inside the same try.
                if (fileTypesIn.Count > 0)
                {
                    System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3117));
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3117));
                    this.AddFileTypesToApp(browserName, fileTypesIn);
                }

                if (fileTypesRemove.Count > 0)
                {
                    System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3154));
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3154));

                    foreach (string appFileType in fileTypesRemove)
                    {
                        System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3194) + appFileType);
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3215) + appFileType);
                        this.RemoveFileTypeFromApp(browserName, appFileType);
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
            }

            // Set after the try and finally, so the caller never sees false from this method.
            success = true;
            return success;
        }

        /// <summary>
        /// Temporarily registers each file type in the local machine registry under a program id
        /// made from the upper-cased type plus a resource suffix (doc gives DOC followed by the
        /// suffix). It then runs a farm command for this machine name, waits two seconds and adds
        /// the program ids to the application in one command. The registry is then put back: prior
        /// default values are restored and keys this method created are deleted. Returns true only
        /// when the add command ran.
        /// </summary>
        private bool AddFileTypesToApp(string browserName, List<string> fileTypes)
        {
            List<string> progIds = new List<string>();
            List<string> keysToRemove = new List<string>();
            // Maps each file type whose extension key already existed to its prior default value,
            // so that value can be written back afterwards.
            Dictionary<string, string> previousValues = new Dictionary<string, string>();
            PowerShell ps = null;
            bool success = false;
            bool updated = false;
            bool registered = false;
            string progId = string.Empty;
            string extCommand = string.Empty;

            try
            {
                // Register the file types on this server temporarily so the farm can pick them up.
                foreach (string fileType in fileTypes)
                {
                    progId = fileType.ToUpper() + ResourceStringProvider.awo(3245);
                    progIds.Add(progId);

                    if (RegistryOperations.KeyExists(RegistryHive.LocalMachine, ResourceStringProvider.awo(3249) + fileType))
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3268) + fileType + ResourceStringProvider.awo(3280));
                        extCommand = RegistryOperations.GetString(RegistryHive.LocalMachine, ResourceStringProvider.awo(3296) + fileType, string.Empty, string.Empty);
                        // The default (unnamed) value is read with an empty fallback.
                        previousValues.Add(fileType, extCommand);
                    }
                    else
                    {
                        // The extension key did not exist before, so it is queued for deletion
                        // instead of restoration.
                        keysToRemove.Add("." + fileType);
                    }

                    // The empty value name writes the key's default value, pointing the extension
                    // at the program id.
                    RegistryOperations.SetString(RegistryHive.LocalMachine, ResourceStringProvider.awo(3296) + fileType, "", progId);
                    RegistryOperations.SetString(RegistryHive.LocalMachine, ResourceStringProvider.awo(3315) + progId, "", ResourceStringProvider.awo(374) + fileType + ResourceStringProvider.awo(3333));
                    RegistryOperations.SetString(RegistryHive.LocalMachine, ResourceStringProvider.awo(3315) + progId + ResourceStringProvider.awo(3376), "", ResourceStringProvider.awo(3396));
                    // Every program id key is created here, so each is queued for deletion.
                    keysToRemove.Add(progId);
                    registered = true;
                }

                // updated starts true and is cleared only when the machine command cannot be
                // issued.
                updated = true;

                // The registry is restored and the temporary keys are deleted even when a farm
                // command throws.
                try
                {
                    if (registered)
                    {
                        if (this.GetPowerShellObject(out ps))
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3408) + Environment.MachineName);
                            ps.AddCommand(ResourceStringProvider.awo(3432));
                            // Environment.MachineName scopes the command to the server that holds
                            // the temporary registry entries.
                            ps.AddParameter(ResourceStringProvider.awo(3450), Environment.MachineName);
                            ps.Invoke();
                            // Blocks the calling thread for two seconds after the machine command
                            // before the application's file types are changed.
                            Thread.Sleep(2000);
                            ps.Dispose();
                        }
                        else
                        {
                            // Without the machine command the application update is skipped and
                            // the method returns false, but the registry is still restored below.
                            updated = false;
                        }
                    }

                    if (updated && this.GetPowerShellObject(out ps))
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3461) + browserName + ResourceStringProvider.awo(2500));
                        ps.AddCommand(ResourceStringProvider.awo(3489));
                        ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                        // The program ids, not the bare file types, are passed to the application.
                        ps.AddParameter(ResourceStringProvider.awo(2710), progIds);
                        ps.Invoke();
                        success = true;
                    }
                }
                finally
                {
                    // ps may already be disposed above; it is disposed again here before the
                    // registry work.
                    if (ps != null)
                    {
                        ps.Dispose();
                    }

                    // Restore the registry as it was.
                    if (previousValues.Count > 0)
                    {
                        // Restores the prior default value of every extension key that existed
                        // before.
                        foreach (KeyValuePair<string, string> previous in previousValues)
                        {
                            RegistryOperations.SetString(RegistryHive.LocalMachine, ResourceStringProvider.awo(3296) + previous.Key, "", previous.Value);
                        }
                    }

                    if (keysToRemove.Count > 0)
                    {
                        foreach (string key in keysToRemove)
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3515) + key + ResourceStringProvider.awo(2500));
                            // DeleteSubKeyTree throws when a key is missing, which ends the loop
                            // and lands in the outer catch, leaving later keys in place.
                            Registry.LocalMachine.DeleteSubKeyTree(ResourceStringProvider.awo(3315) + key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// Builds the program id the same way AddFileTypesToApp does (upper-case type plus the same
        /// suffix) and removes it from the application. Returns true once the command ran; its
        /// result is not read.
        /// </summary>
        private bool RemoveFileTypeFromApp(string browserName, string fileType)
        {
            bool success = false;
            PowerShell ps = null;
            string progId = string.Empty;

            // Traced before the try, so the trace line appears even when the command then fails.
            System.Diagnostics.Trace.WriteLine(ResourceStringProvider.awo(3539) + fileType + ResourceStringProvider.awo(3558) + browserName);

            try
            {
                progId = fileType.ToUpper() + ResourceStringProvider.awo(3245);

                if (this.GetPowerShellObject(out ps))
                {
                    ps.AddCommand(ResourceStringProvider.awo(3565));
                    ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                    ps.AddParameter(ResourceStringProvider.awo(2710), progId);
                    ps.Invoke();
                    success = true;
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
            }
            return success;
        }

        /// <summary>
        /// Reads one property from each object the file type query returns, then removes all of
        /// them from the application in a single command on a second PowerShell object. An
        /// application with no file types gets no remove command and still returns true. Publish
        /// calls this for an existing application whose request has no file types node.
        /// </summary>
        private bool RemoveAllFileTypesFromApp(string browserName)
        {
            PowerShell ps = null;
            bool success = false;
            List<string> fileTypes = new List<string>();

            try
            {
                if (this.GetPowerShellObject(out ps))
                {
                    foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(2975)).AddParameter(ResourceStringProvider.awo(2157), browserName).Invoke())
                    {
                        fileTypes.Add(pso.Properties[ResourceStringProvider.awo(3594)].Value.ToString());
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3607) + pso.Properties[ResourceStringProvider.awo(3594)].Value.ToString());
                    }

                    // The query instance is disposed before a new one is made for the remove
                    // command.
                    ps.Dispose();

                    if (fileTypes.Count > 0 && this.GetPowerShellObject(out ps))
                    {
                        ps.AddCommand(ResourceStringProvider.awo(3565));
                        ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                        ps.AddParameter(ResourceStringProvider.awo(2710), fileTypes.ToArray());
                        ps.Invoke();
                    }

                    success = true;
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
            }
            return success;
        }

        /// <summary>
        /// Builds a suffix from a resource prefix plus capPrefix, adds the application id between
        /// the two resource delimiters when one is given, then prepends as much of the display name
        /// as fits in 38 characters. Example: a 10-character suffix leaves 28, so a 40-character
        /// display name is cut to its first 28 characters, giving 38 in all. When the suffix alone
        /// is 38 or longer the display name is left out and the suffix is returned unchanged. A
        /// null display name throws, and the catch returns the suffix alone.
        /// </summary>
        private string ConstructBrowserName(string displayName, string applicationId, string capPrefix)
        {
            string browserName = string.Empty;
            int displayCount = 0;

            try
            {
                browserName = ResourceStringProvider.awo(1141) + capPrefix;

                if (!string.IsNullOrEmpty(applicationId))
                {
                    browserName = browserName + ResourceStringProvider.awo(2555) + applicationId + ResourceStringProvider.awo(2558);
                }

                // A browser name holds at most 38 characters.
                displayCount = 38 - browserName.Length;

                if (displayCount > 0)
                {
                    if (displayName.Length > displayCount)
                    {
                        browserName = displayName.Substring(0, displayCount) + browserName;
                    }
                    else
                    {
                        browserName = displayName + browserName;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return browserName;
        }

        /// <summary>
        /// Overload that returns only whether the application exists; all outputs of the full
        /// overload are discarded.
        /// </summary>
        private bool AppExists(string distinguishedName)
        {
            string browserName = string.Empty;
            string applicationType = string.Empty;
            string displayName = string.Empty;
            bool exists = false;

            try
            {
                exists = this.AppExists(distinguishedName, out browserName, out applicationType, out displayName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return exists;
        }

        /// <summary>
        /// Overload that returns the browser name too; it stays empty whenever the result is false.
        /// </summary>
        private bool AppExists(string distinguishedName, out string browserName)
        {
            string applicationType = string.Empty;
            string displayName = string.Empty;
            bool exists = false;

            browserName = string.Empty;

            try
            {
                exists = this.AppExists(distinguishedName, out browserName, out applicationType, out displayName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return exists;
        }

        /// <summary>
        /// Returns true only when the folder part of the distinguished name (everything before the
        /// last separator, either slash) equals folderPath, ignoring case. A name without a
        /// separator, or with an empty folder part, counts as a different folder.
        /// </summary>
        private bool IsSameFolderPath(string folderPath, string distinguishedName)
        {
            string path = string.Empty;
            int slashIndex = 0;

            try
            {
                // A null or empty name leaves path empty, and the comparison below is then true
                // only when folderPath is empty too.
                if (!string.IsNullOrEmpty(distinguishedName))
                {
                    // Either slash counts, but path keeps its original separators, so folders
                    // written with different slashes compare as different.
                    slashIndex = distinguishedName.LastIndexOfAny(new char[] { '\\', '/' });

                    if (slashIndex == -1)
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3652));
                        return false;
                    }

                    path = distinguishedName.Substring(0, slashIndex);

                    if (string.IsNullOrEmpty(path))
                    {
                        return false;
                    }
                }

                // Case-insensitive comparison. Example: folder A/B and name a/b/App give folder
                // part a/b, which matches, so Publish does not move the application.
                if (string.Compare(folderPath, path, true) == 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Checks if a given application already exists in its folder, based on its distinguished name.
        /// </summary>
        private bool AppExists(string distinguishedName, out string browserName, out string applicationType, out string displayName)
        {
            PowerShell ps = null;
            bool exists = false;
            string folderPath = string.Empty;
            string appName = string.Empty;
            int slashIndex = 0;

            // The outputs are set to empty first so every false return leaves empty strings.
            browserName = string.Empty;
            displayName = string.Empty;
            applicationType = string.Empty;

            try
            {
                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3685));

                if (!string.IsNullOrEmpty(distinguishedName))
                {
                    // Backslashes become slashes so both separator styles split the same way.
                    distinguishedName = distinguishedName.Replace('\\', '/');
                    slashIndex = distinguishedName.LastIndexOf('/');

                    if (slashIndex == -1)
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3702));
                        return false;
                    }

                    // Example: Root/Sub/App gives application App and folder Root/Sub.
                    appName = distinguishedName.Substring(slashIndex + 1);
                    folderPath = distinguishedName.Substring(0, slashIndex);
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3728) + appName);
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3750) + folderPath);

                    // A leading or trailing slash leaves one part empty, and the name counts as
                    // not existing without any query.
                    if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(folderPath))
                    {
                        return false;
                    }

                    if (this.GetPowerShellObject(out ps))
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3772) + distinguishedName);
                        // Lists the applications in the folder and matches the last part of the
                        // name against each display name property, exactly and case-sensitively;
                        // the first match wins.
                        foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(3809)).AddParameter(ResourceStringProvider.awo(1578), folderPath).Invoke())
                        {
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3827) + pso.Properties[ResourceStringProvider.awo(2281)].Value.ToString());

                            if (!pso.Properties[ResourceStringProvider.awo(2281)].Value.ToString().Equals(appName))
                            {
                                continue;
                            }

                            // The three outputs are read from the matching object; a missing
                            // property throws and the catch returns false with whatever outputs
                            // were already set.
                            applicationType = pso.Properties[ResourceStringProvider.awo(1848)].Value.ToString();
                            browserName = pso.Properties[ResourceStringProvider.awo(2157)].Value.ToString();
                            displayName = pso.Properties[ResourceStringProvider.awo(2281)].Value.ToString();
                            exists = true;
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3852) + browserName);
                            break;
                        }
                    }
                }
                else
                {
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3891));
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
            }
            // Traced after the finally, so it appears on every path except the early returns,
            // which skip it.
            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3929));
            return exists;
        }

        /// <summary>
        /// Brings an application's accounts in line with the requested list. Current and requested
        /// accounts are keyed by their trimmed, lower-cased names, so comparison ignores case and
        /// surrounding spaces. Requested accounts missing from the current set are added in one
        /// command, and current accounts missing from the request are removed in another. Accounts
        /// failing ValidateAccount are reported as declined but stay in the requested set used for
        /// the comparison. A request naming the same account twice, in any case, makes
        /// Dictionary.Add throw, which is caught and returns false.
        /// </summary>
        public bool UpdateUsers(XmlNode nodeRequest)
        {
            string errMsg = string.Empty;
            string instanceName = string.Empty;
            string browserName = string.Empty;
            string accountName = string.Empty;
            string accountValue = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            XmlNode nodeAccounts = null;
            XmlNode nodeResponse = null;
            XmlNode nodeDeclined = null;
            List<string> accountsAdd = new List<string>();
            List<string> accountsRemove = new List<string>();
            List<string> declined = new List<string>();
            Dictionary<string, string> currentAccounts = new Dictionary<string, string>();
            Dictionary<string, string> requestedAccounts = new Dictionary<string, string>();
            bool success = false;
            bool validated = true;

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects != null)
                {
                    instanceName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));
                    ELROVANDiagnostics.Trace(ResourceStringProvider.awo(3944) + instanceName);
                    nodeAccounts = nodeMenuObjects.SelectSingleNode(ResourceStringProvider.awo(1952));

                    if (nodeAccounts == null)
                    {
                        errMsg = ResourceStringProvider.awo(3978);
                        validated = false;
                    }
                }
                else
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                // A missing application while still validated leads to the not-found message at
                // the end.
                if (validated && this.AppExists(instanceName, out browserName))
                {
                    if (!this.GetPowerShellObject(out ps))
                    {
                        errMsg = ResourceStringProvider.awo(1755);
                        validated = false;
                    }

                    if (validated)
                    {
                        // The accounts the application has now.
                        foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(4021)).AddParameter(ResourceStringProvider.awo(2157), browserName).Invoke())
                        {
                            // The name keys the comparison; the other property's value is what is
                            // passed when the account is removed.
                            accountName = pso.Properties[ResourceStringProvider.awo(4035)].Value.ToString().Trim();
                            accountValue = pso.Properties[ResourceStringProvider.awo(4054)].Value.ToString().Trim();
                            currentAccounts.Add(accountName.ToLower(), accountValue);
                        }

                        ps.Dispose();

                        // The accounts requested.
                        foreach (XmlNode nodeAccount in nodeAccounts.ChildNodes)
                        {
                            accountName = nodeAccount.InnerText.Trim();
                            // The key is lower-cased but the value keeps the request's spelling,
                            // which is what gets added.
                            requestedAccounts.Add(accountName.ToLower(), accountName);

                            // Each account is checked with its own query, so a long list means one
                            // PowerShell object per account.
                            if (!this.ValidateAccount(accountName))
                            {
                                declined.Add(accountName);
                            }
                        }

                        foreach (KeyValuePair<string, string> account in requestedAccounts)
                        {
                            if (!currentAccounts.ContainsKey(account.Key))
                            {
                                accountsAdd.Add(account.Value);
                                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(4064) + account.Value);
                            }
                        }

                        foreach (KeyValuePair<string, string> account in currentAccounts)
                        {
                            if (!requestedAccounts.ContainsKey(account.Key))
                            {
                                accountsRemove.Add(account.Value);
                                ELROVANDiagnostics.Trace(ResourceStringProvider.awo(4070) + account.Key);
                            }
                        }

                        // The add and remove steps run independently; a failure to create the
                        // object for one still lets the other run.
                        if (accountsAdd.Count > 0)
                        {
                            if (this.GetPowerShellObject(out ps))
                            {
                                ps.AddCommand(ResourceStringProvider.awo(4079));
                                ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                                ps.AddParameter(ResourceStringProvider.awo(1952), accountsAdd.ToArray());
                                ps.Invoke();
                                ps.Dispose();
                            }
                            else
                            {
                                errMsg = ResourceStringProvider.awo(1755);
                                validated = false;
                            }
                        }

                        if (accountsRemove.Count > 0)
                        {
                            if (this.GetPowerShellObject(out ps))
                            {
                                ps.AddCommand(ResourceStringProvider.awo(4104));
                                ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                                ps.AddParameter(ResourceStringProvider.awo(1952), accountsRemove.ToArray());
                                ps.Invoke();
                            }
                            else
                            {
                                errMsg = ResourceStringProvider.awo(1755);
                                validated = false;
                            }
                        }

                        // success stays false when either PowerShell object could not be created.
                        if (validated)
                        {
                            success = true;
                        }
                    }
                }
                else if (validated)
                {
                    errMsg = ResourceStringProvider.awo(4335);
                }

                // The response node is created only when there are declined accounts.
                if (declined.Count > 0)
                {
                    nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                    nodeDeclined = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2724));

                    foreach (string account in declined)
                    {
                        XmlOperations.CreateNode(nodeDeclined, ResourceStringProvider.awo(2741), account);
                    }
                }

                if (!string.IsNullOrEmpty(errMsg))
                {
                    XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1183), errMsg);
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
            }
            return success;
        }

        /// <summary>
        /// Answers whether the application exists, returning its type and browser name in a
        /// response node. The response is written after the try, only on success. An application
        /// that cannot be found returns false without an error node; an error node appears only
        /// when the menu-objects node is missing.
        /// </summary>
        public bool ApplicationExists(XmlNode nodeRequest)
        {
            string errMsg = string.Empty;
            string startApp = string.Empty;
            string browserName = string.Empty;
            string applicationType = string.Empty;
            string displayName = string.Empty;
            XmlNode nodeMenuObjects = null;
            XmlNode nodeResponse = null;
            bool success = false;
            bool validated = true;

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    startApp = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));

                    if (this.AppExists(startApp, out browserName, out applicationType, out displayName))
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            if (success)
            {
                nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4132), applicationType);
                XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2157), browserName);
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1183), errMsg);
            }
            return success;
        }

        /// <summary>
        /// A mode value in the request selects adding or removing, and with it the list node whose
        /// accounts are read. Each account is validated alone: valid ones are accepted, blank ones
        /// skipped, others declined. For each application node, when at least one account was
        /// accepted and the application exists, one add or remove command is sent with all accepted
        /// accounts; otherwise the node's second value is listed as not found. With no accepted
        /// accounts every application is therefore listed as not found. Returns true whenever no
        /// exception occurs, even when an error message is written.
        /// </summary>
        public bool AddRemoveRAM(XmlNode nodeRequest)
        {
            string errMsg = string.Empty;
            string applicationName = string.Empty;
            string browserName = string.Empty;
            string userAccount = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            XmlNode nodeList = null;
            XmlNode nodeResponse = null;
            bool success = false;
            bool validated = true;
            bool addRAM = false;
            List<string> accepted = new List<string>();
            List<string> declined = new List<string>();
            List<string> notFound = new List<string>();

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    addRAM = false;

                    // Any value other than the one resource string, including a missing one, means
                    // remove.
                    if (XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(4144)) == ResourceStringProvider.awo(4151))
                    {
                        addRAM = true;
                        nodeList = nodeMenuObjects.SelectSingleNode(ResourceStringProvider.awo(4157));
                    }
                    else
                    {
                        nodeList = nodeMenuObjects.SelectSingleNode(ResourceStringProvider.awo(4169));
                    }

                    if (nodeList != null)
                    {
                        foreach (XmlNode node in nodeList.ChildNodes)
                        {
                            userAccount = node.InnerText.Trim();

                            if (this.ValidateAccount(userAccount))
                            {
                                accepted.Add(userAccount);
                                continue;
                            }

                            // Blank entries are neither accepted nor declined.
                            if (!string.IsNullOrEmpty(userAccount.Trim()))
                            {
                                declined.Add(userAccount);
                            }
                        }
                    }
                    else
                    {
                        errMsg = ResourceStringProvider.awo(4184);
                        validated = false;
                    }
                }

                if (validated)
                {
                    nodeList = nodeMenuObjects.SelectSingleNode(ResourceStringProvider.awo(4200));

                    if (nodeList != null)
                    {
                        foreach (XmlNode node in nodeList.ChildNodes)
                        {
                            if (accepted.Count > 0)
                            {
                                // The lookup name and the not-found entry come from two different
                                // children of the application node.
                                applicationName = XmlOperations.GetNodeValue(node, ResourceStringProvider.awo(4213));

                                if (this.AppExists(applicationName, out browserName))
                                {
                                    if (!this.GetPowerShellObject(out ps))
                                    {
                                        errMsg = ResourceStringProvider.awo(1755);
                                        // An application whose PowerShell object fails is skipped
                                        // without a not-found entry; the error message written is
                                        // the last one set.
                                        continue;
                                    }

                                    if (addRAM)
                                    {
                                        ps.AddCommand(ResourceStringProvider.awo(4079));
                                    }
                                    else
                                    {
                                        ps.AddCommand(ResourceStringProvider.awo(4104));
                                    }

                                    ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                                    // The same accepted accounts go to every application in the
                                    // list.
                                    ps.AddParameter(ResourceStringProvider.awo(1952), accepted.ToArray());
                                    ps.Invoke();
                                    ps.Dispose();
                                    continue;
                                }

                                notFound.Add(XmlOperations.GetNodeValue(node, ResourceStringProvider.awo(4231)));
                            }
                            else
                            {
                                notFound.Add(XmlOperations.GetNodeValue(node, ResourceStringProvider.awo(4231)));
                            }
                        }
                    }
                    else
                    {
                        validated = false;
                        errMsg = ResourceStringProvider.awo(4247);
                    }
                }

                // The response node is always created once the try gets this far, even after a
                // validation failure.
                nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));

                if (declined != null && declined.Count > 0)
                {
                    nodeList = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(2724));

                    foreach (string decline in declined)
                    {
                        XmlOperations.CreateNode(nodeList, ResourceStringProvider.awo(4296), decline);
                    }
                }

                if (notFound != null && notFound.Count > 0)
                {
                    nodeList = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4304));

                    foreach (string missing in notFound)
                    {
                        XmlOperations.CreateNode(nodeList, ResourceStringProvider.awo(4323), missing);
                    }
                }

                success = true;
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
        /// Gathers an application's accounts, servers and core details with three queries, each on
        /// its own PowerShell object. The response node is created in the accounts stage and reused
        /// by the later ones. Success requires the last query to return at least one object;
        /// earlier stages can succeed and still leave success false.
        /// </summary>
        public bool GetApplicationInfo(XmlNode nodeRequest)
        {
            string errMsg = string.Empty;
            string applicationName = string.Empty;
            string browserName = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            XmlNode nodeResponse = null;
            XmlNode nodeList = null;
            XmlNode nodeAccount = null;
            Collection<PSObject> psos = null;
            bool success = false;
            bool validated = true;

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    // This instance is created before the lookup and held while AppExists runs its
                    // own query.
                    if (!this.GetPowerShellObject(out ps))
                    {
                        errMsg = ResourceStringProvider.awo(1755);
                        validated = false;
                    }
                }

                if (validated)
                {
                    applicationName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));

                    // A missing application sets the not-found message and skips all three
                    // queries.
                    if (!this.AppExists(applicationName, out browserName))
                    {
                        errMsg = ResourceStringProvider.awo(4335);
                        validated = false;
                    }
                }

                if (validated)
                {
                    nodeResponse = XmlOperations.CreateNode(nodeRequest, ResourceStringProvider.awo(1474));
                    nodeList = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4367));

                    foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(4021)).AddParameter(ResourceStringProvider.awo(2157), browserName).Invoke())
                    {
                        nodeAccount = XmlOperations.CreateNode(nodeList, ResourceStringProvider.awo(2741));
                        // Each account node gets three children from three different properties of
                        // the returned object.
                        XmlOperations.CreateNode(nodeAccount, ResourceStringProvider.awo(4373), pso.Properties[ResourceStringProvider.awo(4035)].Value.ToString());
                        XmlOperations.CreateNode(nodeAccount, ResourceStringProvider.awo(4392), pso.Properties[ResourceStringProvider.awo(4404)].Value.ToString());
                        XmlOperations.CreateNode(nodeAccount, ResourceStringProvider.awo(4416), pso.Properties[ResourceStringProvider.awo(4428)].Value.ToString());
                    }

                    ps.Dispose();
                }

                // A new instance is needed for each query because the previous one holds its
                // command.
                if (validated && !this.GetPowerShellObject(out ps))
                {
                    errMsg = ResourceStringProvider.awo(1755);
                    validated = false;
                }

                if (validated)
                {
                    nodeList = XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4440));

                    foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(4448)).AddParameter(ResourceStringProvider.awo(2157), browserName).Invoke())
                    {
                        XmlOperations.CreateNode(nodeList, ResourceStringProvider.awo(2741), pso.Properties[ResourceStringProvider.awo(3450)].Value.ToString());
                    }

                    ps.Dispose();
                }

                if (validated && !this.GetPowerShellObject(out ps))
                {
                    errMsg = ResourceStringProvider.awo(1755);
                    validated = false;
                }

                if (validated)
                {
                    // The same command AppExists runs with a folder parameter, filtered here by
                    // browser name.
                    ps.AddCommand(ResourceStringProvider.awo(3809));
                    ps.AddParameter(ResourceStringProvider.awo(2157), browserName);
                    psos = ps.Invoke();

                    if (psos != null && psos.Count > 0)
                    {
                        // Only the first result is read; the type, browser name and a third
                        // property each become one response child.
                        XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4461), psos[0].Properties[ResourceStringProvider.awo(1848)].Value.ToString());
                        XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4477), psos[0].Properties[ResourceStringProvider.awo(2157)].Value.ToString());
                        XmlOperations.CreateNode(nodeResponse, ResourceStringProvider.awo(4489), psos[0].Properties[ResourceStringProvider.awo(4497)].Value.ToString());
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
                    ELROVANDiagnostics.Trace(errMsg);
                }
            }
            return success;
        }

        /// <summary>
        /// Updates an existing application's properties from the request, using AddPSParameters in
        /// update mode so no application-type parameter is added. The browser name found by the
        /// lookup is set on the request's properties first, so the update command can identify the
        /// application. Errors are written to the request in finally.
        /// </summary>
        public bool SetClientFolder(XmlNode nodeRequest)
        {
            string errMsg = string.Empty;
            string applicationName = string.Empty;
            string browserName = string.Empty;
            PowerShell ps = null;
            XmlNode nodeMenuObjects = null;
            bool success = false;
            bool validated = true;

            try
            {
                nodeMenuObjects = nodeRequest.SelectSingleNode(ResourceStringProvider.awo(2062));

                if (nodeMenuObjects == null)
                {
                    errMsg = ResourceStringProvider.awo(2073);
                    validated = false;
                }

                if (validated)
                {
                    applicationName = XmlOperations.GetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2118));

                    // The PowerShell object is only created for an existing application; a missing
                    // one is reported as not found.
                    if (!this.AppExists(applicationName, out browserName))
                    {
                        errMsg = ResourceStringProvider.awo(4335);
                        validated = false;
                    }
                    else if (!this.GetPowerShellObject(out ps))
                    {
                        errMsg = ResourceStringProvider.awo(1755);
                        validated = false;
                    }

                    if (validated)
                    {
                        // Written before AddPSParameters runs, so the browser name is among the
                        // parameters it builds.
                        XmlOperations.SetNodeValue(nodeMenuObjects, ResourceStringProvider.awo(2157), browserName);
                        ps.AddCommand(ResourceStringProvider.awo(2330));

                        // The command is invoked only when every parameter converted without an
                        // exception.
                        if (this.AddPSParameters(ps, nodeMenuObjects, false, true))
                        {
                            ps.Invoke();
                            success = true;
                        }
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
        /// Returns true when the account query by name returns at least one object. A blank or
        /// whitespace name returns false without a query; a null name throws on Trim and the catch
        /// returns false.
        /// </summary>
        private bool ValidateAccount(string accountName)
        {
            PowerShell ps = null;
            bool success = false;

            try
            {
                if (!string.IsNullOrEmpty(accountName.Trim()))
                {
                    if (this.GetPowerShellObject(out ps))
                    {
                        foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(4021)).AddParameter(ResourceStringProvider.awo(4035), accountName).Invoke())
                        {
                            ELROVANDiagnostics.Trace(pso.Properties[ResourceStringProvider.awo(4035)].Value.ToString());
                            success = true;
                        }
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
            }
            return success;
        }

        /// <summary>
        /// Sends all names in one query and accepts the names the results carry back, taking their
        /// spelling from the farm rather than the request. Names absent from the results, compared
        /// exactly and case-sensitively, are declined. When the result count equals the input count
        /// no comparison is made and nothing is declined. A null list returns false with both lists
        /// empty.
        /// </summary>
        private bool ValidateAccounts(List<string> accountNames, out List<string> accountsOK, out List<string> accountsDeclined)
        {
            PowerShell ps = null;
            bool success = false;

            // Default them just in case one of the next few statements fails.
            accountsOK = new List<string>();
            accountsDeclined = new List<string>();

            try
            {
                // The null check comes before the PowerShell object is created, so a null list
                // creates none.
                if (accountNames != null && this.GetPowerShellObject(out ps))
                {
                    foreach (PSObject pso in ps.AddCommand(ResourceStringProvider.awo(4021)).AddParameter(ResourceStringProvider.awo(4035), accountNames.ToArray()).Invoke())
                    {
                        ELROVANDiagnostics.Trace(ResourceStringProvider.awo(4505) + pso.Properties[ResourceStringProvider.awo(4035)].Value.ToString());
                        accountsOK.Add(pso.Properties[ResourceStringProvider.awo(4035)].Value.ToString());
                    }

                    // Equal counts skip the name comparison entirely.
                    if (accountNames.Count != accountsOK.Count)
                    {
                        foreach (string account in accountNames)
                        {
                            if (accountsOK.Contains(account))
                            {
                                continue;
                            }

                            // Accounts that did not come back are declined.
                            ELROVANDiagnostics.Trace(ResourceStringProvider.awo(4518) + account);
                            accountsDeclined.Add(account);
                        }
                    }

                    success = true;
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
            }
            return success;
        }

        /// <summary>
        /// Writes the full exception text, with its stack trace, to the trace and to the request's
        /// error child.
        /// </summary>
        private void HandleException(string Procedure, XmlNode xmlNode, Exception ex)
        {
            ELROVANDiagnostics.Trace(ex.ToString());
            XmlOperations.SetNodeValue(xmlNode, ResourceStringProvider.awo(1183), ex.ToString());
        }

        /// <summary>
        /// Removes the first child matching the XPath name; when none matches, the node is left
        /// unchanged.
        /// </summary>
        private static void RemoveChildNode(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);

            if (child != null)
            {
                node.RemoveChild(child);
            }
        }

        /// <summary>
        /// The numeric values are the ints passed as the application-type parameter;
        /// AddPSParameters uses Content (3) and ServerInstalled (1).
        /// </summary>
        private enum ApplicationType : int
        {
            Unknown = 0,
            ServerInstalled = 1,
            ServerDesktop = 2,
            Content = 3,
            StreamedToServer = 4,
            StreamedToClient = 5,
            StreamedToClientOrInstalled = 6,
            StreamedToClientOrStreamedToServer = 7
        }
    }
}
