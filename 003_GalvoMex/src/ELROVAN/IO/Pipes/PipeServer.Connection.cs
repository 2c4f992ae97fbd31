#region Using directives
using System;
using System.IO;
using System.Linq;
using GalvoMex;
#endregion
namespace ELROVAN.IO.Pipes {
  public sealed partial class PipeServer {
    /// <summary>
    /// Set once a reply is sent; until then the server reads on, past messages it left unanswered
    /// (a client's pings).
    /// </summary>
    private bool _replied;

    private void ClientConnected(IAsyncResult result) {
      try {
        _pipe.EndWaitForConnection(result);
        _eventHandlers.FireClientPipeConnected(this, new PipeConnectedEventArgs() { PipeID = _cps.ID });
        _pipe.BeginRead(_cps.ReadBuffer, 0, _cps.ReadBuffer.Length, new AsyncCallback(ReadDone), _cps);
      } catch (Exception ex) {
        ELROVANDiagnostics.TraceCritical("Pipe connection failed: " + ex.ToString());
        Close();
      }
    }

    /// <summary>
    /// Collects the chunks of one message, hands the whole message on, and reads on until a reply
    /// is sent; the reply's WriteDone then closes the pipe. A client that leaves first closes it.
    /// </summary>
    private void ReadDone(IAsyncResult result) {
      try {
        int readBytes = _pipe.EndRead(result);
        if (readBytes == 0) {
          Close();
          return;
        }

        _cps.Message.AddRange(_cps.ReadBuffer.Take(readBytes));
        if (_cps.IsMessageComplete) {
          byte[] message = _cps.Message.ToArray();
          _cps.ResetBuffer();
          _eventHandlers.FireClientPipeMessageReceived(this, new PipeMessageReceivedEventArgs() { Pipe = this, PipeID = _cps.ID, Message = message });
        }

        if (!_replied) {
          _pipe.BeginRead(_cps.ReadBuffer, 0, _cps.ReadBuffer.Length, new AsyncCallback(ReadDone), _cps);
        }
      } catch (IOException) {
        Close();
      } catch (ObjectDisposedException) {
      }
    }

    /// <summary>
    /// Ends the connection and hands over to whoever listens next (ClientPipeClosed). On Windows the
    /// one instance closes first. Under Mono the pipe is a socket that lives only while an instance
    /// does: the next instance is made first, or a client connecting meanwhile is dropped.
    /// </summary>
    private void Close() {
      bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
      if (!windows) {
        _eventHandlers.FireClientPipeClosed(this, new PipeClosedEventArgs() { PipeID = _cps.ID });
      }
      _pipe.Close();
      if (windows) {
        _eventHandlers.FireClientPipeClosed(this, new PipeClosedEventArgs() { PipeID = _cps.ID });
      }
    }
  }
}
