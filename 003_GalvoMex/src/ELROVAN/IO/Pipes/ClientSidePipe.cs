namespace ELROVAN.IO.Pipes
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using System.Linq;

    using GalvoMex;

    /// <summary>
    /// Client end of a named pipe to a local server; every outcome of connecting, reading and
    /// writing is reported through the events below rather than by exceptions.
    /// </summary>
    public class ClientSidePipe
    {
        public event EventHandler<PipeConnectedEventArgs> PipeConnected;

        public event EventHandler<PipeConnectedEventArgs> PipeConnectFailed;

        public event EventHandler<PipeConnectedEventArgs> PipeClosed;

        public event EventHandler<PipeMessageReceivedEventArgs> PipeMessageReceived;

        public event EventHandler<PipeConnectedEventArgs> PipeMessageSent;

        /// <summary>
        /// Starts true so Start runs only once until the pipe stops (Stop, a failed Start or the
        /// server closing it); Stop and the ping loop both read it.
        /// </summary>
        private bool _isStopped;

        /// <summary>
        /// Identifies this client in every ping message; it is fixed for the life of the object.
        /// </summary>
        private Guid _id;

        private ConnectedPipeState _cps;
        
        public ClientSidePipe()
        {
            _isStopped = true;
            _id = Guid.NewGuid();
        }

        public bool IsConnected
        {
            get { return (_cps != null) ? _cps.Pipe.IsConnected : false; }
        }

        /// <summary>
        /// Returns true at once if already started; otherwise tries to connect and returns whether
        /// it did.
        /// </summary>
        public bool Start(Guid clientID)
        {
            string pipeName;
            NamedPipeClientStream pipe;
            bool result; //true connect , false not!
            Int32 connectionAttemptCount;

            if (_isStopped == false)
                return true;

            _isStopped = false;

            // The pipe name is the clientID's GUID string, so the server must listen under that
            // exact text.
            pipeName = clientID.ToString();
            pipe = new NamedPipeClientStream(
                ".",
                pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous
                );
            // Ten tries of 100 ms each give the server about one second to appear.
            connectionAttemptCount = 10;

            while ((pipe.IsConnected == false) && (_isStopped == false) && (connectionAttemptCount > 0))
            {
                try { pipe.Connect(100); }

                catch (Exception ex)
                {
                    // The counter is decremented only after this check and the loop stops before
                    // it reaches zero, so connect errors are always swallowed here.
                    if (connectionAttemptCount == 0)
                        throw ex;
                }

                connectionAttemptCount -= 1;
            }

            if (pipe.IsConnected == true)
            {
                // Message mode lets IsMessageComplete mark where each message written by the
                // server ends.
                // Under Mono named pipes have no message mode; ConnectedPipeState then finds the end
                // of each frame itself.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    pipe.ReadMode = PipeTransmissionMode.Message;

                _cps = new ConnectedPipeState();
                _cps.ID = clientID;
                _cps.Pipe = pipe;

                // Raised before the first read is queued, so handlers run before any message can
                // arrive.
                if (PipeConnected != null)
                    PipeConnected(this, new PipeConnectedEventArgs() { PipeID = clientID });

                _cps.Pipe.BeginRead(_cps.ReadBuffer, 0, _cps.ReadBuffer.Length,
                    new AsyncCallback(PipeReadCompleted), _cps);

                result = true;
            }

            else
            {
                if (PipeConnectFailed != null)
                    PipeConnectFailed(this, new PipeConnectedEventArgs() { PipeID = clientID });

                ELROVANDiagnostics.TraceWarning("Failed to connect to Guid {0}", clientID);

                // Not started, so a later Start tries to connect again.
                _isStopped = true;
                result = false;
            }

            return result;
        }

        public void Stop()
        {
            try
            {
                if (_isStopped == false)
                {
                    _isStopped = true;
                    // Closing the pipe makes pending reads and writes fail, and their callbacks
                    // call Stop again; _isStopped is already true, so that second call does
                    // nothing.
                    _cps.Pipe.Close();

                    if (PipeClosed != null)
                        PipeClosed(this, new PipeConnectedEventArgs() { PipeID = _cps.ID });
                }
            }

            catch (Exception) { }
        }

        /// <summary>
        /// Does nothing when not connected; the message is not queued for later.
        /// </summary>
        public void SendMessage(byte[] message)
        {
            try
            {
                if (_cps != null)
                {
                    if (_cps.Pipe.IsConnected == true)
                        _cps.Pipe.BeginWrite(message, 0, message.Length, new AsyncCallback(PipeWriteCompleted), _cps);
                }
            }

            catch (ObjectDisposedException ex)
            {
                Stop();
            }
        }

        private void PipeWriteCompleted(IAsyncResult ar)
        {
            try
            {
                ConnectedPipeState cps = (ConnectedPipeState)ar.AsyncState;
                cps.Pipe.EndWrite(ar);

                if (PipeMessageSent != null)
                    PipeMessageSent(this, new PipeConnectedEventArgs() { PipeID = cps.ID });
            }

            catch (IOException ex)
            {
                Stop();
            }

            catch (ObjectDisposedException ex)
            {
                Stop();
            }
        }

        /// <summary>
        /// Collects chunks of up to 128 bytes until the pipe reports the message complete, then
        /// raises one event with the whole message and reads again.
        /// </summary>
        private void PipeReadCompleted(IAsyncResult ar)
        {
            //extract the ConnectedPipeState object from the AsynchState member
            ConnectedPipeState cps = (ConnectedPipeState)ar.AsyncState;

            try
            {
                Int32 intReadBytes = cps.Pipe.EndRead(ar);;

                // A read of zero bytes adds nothing; it is what a read on a disconnected pipe
                // returns.
                if (intReadBytes > 0)
                    cps.Message.AddRange(cps.ReadBuffer.ToList().GetRange(0, intReadBytes));

                //completed reading a complete message
                if (cps.IsMessageComplete == true)
                {
                    //call the event for PipeMessageReceived
                    if (PipeMessageReceived != null)
                        PipeMessageReceived(this, new PipeMessageReceivedEventArgs() { PipeID = cps.ID, Message = cps.Message.ToArray() });

                    //reset the ConnectedPipeState object internal byte array, which is used to store the received data from the client, including the accompanied list
                    //so it is ready to receive more data from the client
                    cps.ResetBuffer();
                }

                //if PipeStream.BeginRead is called while the pipe is disconnected,
                //the operation will immediately signal completion while the result of the read operation set to 0.
                //Under Mono IsConnected stays true after the server has closed, so a read of 0 ends it too.
                if (cps.Pipe.IsConnected == true && intReadBytes > 0)
                {
                    ELROVANDiagnostics.TraceDebug("Pipe still connected! More messages to receive.");

                    //continue to read, so we can call the same delegate with the next message
                    cps.Pipe.BeginRead(cps.ReadBuffer, 0, cps.ReadBuffer.Length,
                        new AsyncCallback(PipeReadCompleted), cps);
                }

                else
                {
                    ELROVANDiagnostics.TraceDebug("Pipe was disconnected by the client!");

                    // Stopped like a local Stop: the pipe is closed, PipeClosed is raised and a
                    // later Start connects again.
                    Stop();
                }
            }

            catch (IOException ex)
            {
                Stop();
            }

            catch (ObjectDisposedException ex)
            {
                Stop();
            }
        }

        /// <summary>
        /// Must be called after a successful Start; before that _cps is null.
        /// </summary>
        public void StartPinging()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(PingOfLifeLoop), _cps);
        }

        /// <summary>
        /// Sends the first ping; after that each write completion sends the next. This thread only
        /// waits until Stop so that it keeps its pool thread busy.
        /// </summary>
        private void PingOfLifeLoop(Object state)
        {
            UTF8Encoding encoding;
            Byte[] message;

            ConnectedPipeState cps = (ConnectedPipeState)state;

            encoding = new UTF8Encoding();
            // The tick count makes each ping's text distinct, for example "[PING <id>; 12345]".
            message = encoding.GetBytes(String.Format("[PING {0}; {1}]", _id, System.Environment.TickCount));
            cps.Pipe.BeginWrite(message, 0, message.Length,
                new AsyncCallback(PipePingWriteCompleted), cps);

            while (_isStopped == false)
            {
                Thread.Sleep(128);
            }
        }

        private void PipePingWriteCompleted(IAsyncResult ar)
        {
            UTF8Encoding encoding;
            Byte[] message;

            ConnectedPipeState cps = (ConnectedPipeState)ar.AsyncState;

            try
            {
                cps.Pipe.EndWrite(ar);

                // Spaces pings about 103 ms apart plus write time; this blocks the I/O completion
                // thread.
                Thread.Sleep(103);

                encoding = new UTF8Encoding();
                message = encoding.GetBytes(String.Format("[PING {0}; {1}]", _id, System.Environment.TickCount));
                cps.Pipe.BeginWrite(message, 0, message.Length,
                    new AsyncCallback(PipePingWriteCompleted), cps);
            }

            catch (IOException ex)
            {
                Stop();
            }

            catch (ObjectDisposedException ex)
            {
                Stop();
            }
        }
    }
}
