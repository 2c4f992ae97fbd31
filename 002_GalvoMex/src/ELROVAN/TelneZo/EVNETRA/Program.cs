/*
 * Command-line entry point that runs one request described in an XML file and reports its outcome
 * through the process exit code. The first argument names the file. Its request-type node picks
 * one XenApp6 operation, which receives that node, and the whole document is then saved back over
 * the same file. A file logger is registered first, and the diagnostics queue reader is stopped
 * just before the final exit.
 */
using System;
using System.Xml;
using GalvoMex;

namespace ELROVAN.TelneZo.EVNETRA
{
    class Program
    {
        #region Constants
        /// <summary>
        /// Zero is the starting value and is kept when the file gives no document or an exception
        /// is caught; success is 255, not zero, so callers must not read zero as success.
        /// </summary>
        private const int EXITCODE_UNDEFINEDERROR = 0;
        private const int EXITCODE_INVALIDPARMS = 1;
        private const int EXITCODE_FILEDOESNOTEXIST = 2;
        private const int EXITCODE_REQUESTFAILED = 3;
        private const int EXITCODE_SUCCESS = 255;
        #endregion
        static void Main(string[] args)
        {
            XmlDocument doc = null;
            String RequestFile = String.Empty;
            string requestType = String.Empty;
            bool success = false;
            XenApp6 xa = new XenApp6();
            int result = EXITCODE_UNDEFINEDERROR;
            // The parameterless constructor leaves the path empty, so log lines go to
            // PFXA6Command.log beside the base directory.
            ELROVANDiagnostics.AddLogger("PFXA6Command", new FileTraceLogger());
            try
            {
                // These early exits end the process at once, so the trace summary and the queue
                // reader shutdown at the end of Main are not reached.
                if (args.Length == 0)
                {
                    Environment.Exit(EXITCODE_INVALIDPARMS);
                }
                RequestFile = args[0];
                if (!System.IO.File.Exists(RequestFile))
                {
                    Environment.Exit(EXITCODE_FILEDOESNOTEXIST);
                }

                // Load the request file settings
                Trace.Add("Start");
                Trace.Add("Load");
                doc = XmlOperations.CreateDocumentFromFile(RequestFile);
                // When loading gives no document, nothing is saved and the result stays at the
                // undefined-error code 0.
                if (doc != null)
                {
                    XmlNode node = PFUtility.GetRequestTypeNode(doc);
                    if (XmlOperations.NodeExist(node, ""))
                    {
                        XmlOperations.RemoveNode(node, "");
                    }
                    requestType = XmlOperations.GetNodeValue(node, "");
                    Trace.Add("requestType = " + requestType);

                    // Matching is exact and case-sensitive; each case hands the same request-type
                    // node to the XenApp6 method of the same name and keeps its boolean outcome.
                    switch (requestType)
                    {
                        case "LoadAppList":
                            {
                                success = xa.LoadAppList(node);
                                break;
                            }
                        case "Logon":
                            {
                                success = xa.Logon(node);
                                break;
                            }
                        case "Search":
                            {
                                success = xa.Search(node);
                                break;
                            }
                        case "Logoff":
                            {
                                success = xa.Logoff(node);
                                break;
                            }
                        case "Disconnect":
                            {
                                success = xa.Disconnect(node);
                                break;
                            }
                        case "Reset":
                            {
                                success = xa.Reset(node);
                                break;
                            }
                        case "Status":
                            {
                                success = xa.Status(node);
                                break;
                            }
                        case "IsActive":
                            {
                                success = xa.IsActive(node);
                                break;
                            }
                        case "SendMessage":
                            {
                                success = xa.SendMessage(node);
                                break;
                            }
                        case "NStatus":
                            {
                                success = xa.NStatus(node);
                                break;
                            }
                        case "GetLoadEvaluators":
                            {
                                success = xa.GetLoadEvaluators(node);
                                break;
                            }
                        case "GetAppFolders":
                            {
                                success = xa.GetAppFolders(node);
                                break;
                            }
                        case "GetFarmInfo":
                            {
                                success = xa.GetFarmInfo(node);
                                break;
                            }
                        case "Publish":
                            {
                                success = xa.Publish(node);
                                break;
                            }
                        case "PublishContent":
                            {
                                success = xa.PublishContent(node);
                                break;
                            }
                        case "Unpublish":
                            {
                                success = xa.Unpublish(node);
                                break;
                            }
                        case "UpdateUsers":
                            {
                                success = xa.UpdateUsers(node);
                                break;
                            }
                        case "ApplicationExists":
                            {
                                success = xa.ApplicationExists(node);
                                break;
                            }
                        case "AddRemoveRAM":
                            {
                                success = xa.AddRemoveRAM(node);
                                break;
                            }
                        case "GetApplicationInfo":
                            {
                                success = xa.GetApplicationInfo(node);
                                break;
                            }
                        case "SetClientFolder":
                            {
                                success = xa.SetClientFolder(node);
                                break;
                            }
                        default:
                            {
                                // An unknown type overwrites the request-type node's value with a
                                // message that the saved file carries back; success stays false,
                                // giving exit code 3.
                                XmlOperations.SetNodeValue(PFUtility.GetRequestTypeNode(doc), "", "Unknown request type");
                                break;
                            }
                    }
                    // Saving happens for every loaded request, known or not, before the exit code
                    // is chosen, so any change made to the document during handling is written
                    // over the request file.
                    doc.Save(RequestFile);
                    if (success)
                    {
                        result = EXITCODE_SUCCESS;
                    }
                    else
                    {
                        result = EXITCODE_REQUESTFAILED;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from loading or saving, leaves result at 0, because
                // every assignment to result comes after the last call that can throw.
                PFUtility.WriteLine(ex);
            }
            Trace.Add("Result: " + result);
            Trace.ShowAll();
            // Comes after the trace summary, so the trace lines above have already been passed to
            // the diagnostics class.
            ELROVANDiagnostics.StopQueueReaderThread();
            Environment.Exit(result);
        }
    }
}
