using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ELROVAN.IO.Pipes;
using GalvoMex;
using VelviTro.WMSync.WMIntegration;
using VelviTro.WMSync.WMIntegration.Messages;
using VelviTro.WMSync.WMIntegration.Messages.Base;
using VelviTro.WMSync.WMIntegration.Messages.Response;
using WMSync.WorkspaceManagerIntegration.Messages.Request;

namespace VelviTro.WMSync
{
    /// <summary>
    /// Sets the program going: the hidden window, the message maps, and the pipe on which the
    /// controlling host sends its requests (WMSync.exe &lt;pipe guid&gt;), one request and one reply
    /// per connection, listening again after each.
    /// </summary>
    public static class WMSyncer
    {
        private static frmSync _form;
        private static Guid _pipeId;
        private static readonly IHandleWorkspaceManagerMessages _messageHandler = new WorkspaceManagerMessageHandler();
        private static bool _shutdownRequested;

        public static void Start()
        {
            _form = new frmSync();
            _form.StartPosition = FormStartPosition.Manual;
            _form.Location = new Point(frmSync.FIXED_COORDINATE, frmSync.FIXED_COORDINATE);
            _form.MakeImmovable();
            _form.Show();

            WMgrMessageManager.RegisterMessageTypes();

            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2 || !Guid.TryParse(args[1], out _pipeId))
            {
                ELROVANDiagnostics.TraceCritical("No pipe GUID given: WMSync.exe <pipe guid>");
                Environment.Exit(1);
            }
            Listen();
        }

        private static void Listen()
        {
            var eventHandlers = new PipeServer.EventHandlers();
            eventHandlers.ClientPipeMessageReceived += PipeMessageReceived;
            eventHandlers.ClientPipeClosed += PipeClosed;
            new PipeServer(_pipeId, eventHandlers);
        }

        /// <summary>
        /// The one instance of the pipe is free again: listen for the next request, or, after the
        /// reply to WMS_SHUTDOWN, end the message loop.
        /// </summary>
        private static void PipeClosed(object sender, PipeClosedEventArgs e)
        {
            if (_shutdownRequested)
                _form.BeginInvoke(new MethodInvoker(Application.Exit));
            else
                Listen();
        }

        /// <summary>
        /// A header, then the request; a type with no request class, or a request that cannot be read
        /// or handled, is answered with the FAILED generic response.
        /// </summary>
        private static void PipeMessageReceived(object sender, PipeMessageReceivedEventArgs e)
        {
            // ClientSidePipe's keep-alive pings carry no request.
            if (Encoding.UTF8.GetString(e.Message).StartsWith("[PING"))
                return;

            ResponseBaseMessage response = null;
            try
            {
                var input = new MemoryStream(e.Message);
                MessageHeader header = MessageHeader.FromStream(input);
                var request = (RequestBaseMessage)WMgrMessageManager.CreateInstanceFor(header.MessageType, RequestResponse.Request);
                if (request == null)
                {
                    ELROVANDiagnostics.TraceWarning("No request class for message type {0}", header.MessageType);
                }
                else
                {
                    request.Deserialize(input);
                    _shutdownRequested = request is WMSShutdownMessageRequest;
                    response = _messageHandler.WorkspaceManagerMessageReceived(request);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Request on the pipe failed");
            }

            response = response ?? GenericResponse.FAILEDResponse;
            var output = new MemoryStream();
            byte[] responseHeader = response.Header.CreateHeader();
            output.Write(responseHeader, 0, responseHeader.Length);
            response.Serialize(output);
            e.Pipe.SendMessage(output.ToArray());
        }
    }
}
