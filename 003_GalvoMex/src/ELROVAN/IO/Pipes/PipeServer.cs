/*
 * Runs a Windows/Mono named-pipe server whose name is a GUID string and which waits asynchronously
 * for a client. The constructor creates the stream and starts the wait; if creation fails, the
 * pipe stays null and nothing else is set up. SendMessage starts an asynchronous write, and
 * WriteDone calls Close once the write finishes. EventHandlers holds three events, which other
 * members raise through its internal Fire methods.
 */
#region Using directives
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using GalvoMex;
#endregion
namespace ELROVAN.IO.Pipes {
  public sealed partial class PipeServer {
    private EventHandlers _eventHandlers;

    public PipeServer(Guid pipeID)
      : this(pipeID, new EventHandlers()) {
    }

    public PipeServer(Guid pipeID, EventHandlers eventHandlers) {
      _eventHandlers = eventHandlers;
      // On failure this returns null, so _cps stays unset, no wait begins and SendMessage returns
      // false.
      _pipe = CreateNewServerPipeStream(pipeID);
      if (_pipe != null) {
        _cps = new ConnectedPipeState() { ID = pipeID };
        _cps.Pipe = _pipe;
        // The state argument is null, so the callback reaches the pipe through the fields.
        _pipe.BeginWaitForConnection(new AsyncCallback(ClientConnected), null);
      }
    }

    private static NamedPipeServerStream CreateNewServerPipeStream(Guid pipeID) {
      SecurityIdentifier sec = null;
      NamedPipeServerStream nsp = null;
      try {
        // Named pipes under Mono have neither message mode nor pipe security (a refused try still
        // takes an instance): byte mode there, read frame by frame (ConnectedPipeState), and
        // instances that may overlap for the handover in Close.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
          return new NamedPipeServerStream(pipeID.ToString(), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024);
        }
        PipeSecurity ps = new PipeSecurity();
        // WorldSid is the Everyone group, so any local account gets read/write access to the pipe.
        sec = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        ps.AddAccessRule(new PipeAccessRule(sec, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
        // A maximum of one instance means a second server with the same GUID throws here; the
        // catch then returns null.
        nsp = new NamedPipeServerStream(pipeID.ToString(), PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 1024, 1024, ps, HandleInheritability.None);
      } catch (Exception ex) {
        // Every creation error ends up here, and null is returned.
        ELROVANDiagnostics.TraceCritical("Critical errror: " + ex.ToString());
      }
      return nsp;
    }

    public class EventHandlers {
      public EventHandlers() {
      }

      public event EventHandler<PipeConnectedEventArgs> ClientPipeConnected;

      public event EventHandler<PipeMessageReceivedEventArgs> ClientPipeMessageReceived;

      public event EventHandler<PipeClosedEventArgs> ClientPipeClosed;

      internal void FireClientPipeConnected(PipeServer sender, PipeConnectedEventArgs eventArgs) {
        // Copying the delegate first keeps an unsubscribe between the null check and the call from
        // causing a null invocation.
        EventHandler<PipeConnectedEventArgs> pipeConnected = ClientPipeConnected;
        if (pipeConnected != null) {
          pipeConnected(sender, eventArgs);
        }
      }

      internal void FireClientPipeMessageReceived(PipeServer sender, PipeMessageReceivedEventArgs eventArgs) {
        EventHandler<PipeMessageReceivedEventArgs> dataReceived = ClientPipeMessageReceived;
        if (dataReceived != null) {
          dataReceived(sender, eventArgs);
        }
      }

      internal void FireClientPipeClosed(PipeServer sender, PipeClosedEventArgs eventArgs) {
        EventHandler<PipeClosedEventArgs> pipeClosed = ClientPipeClosed;
        if (pipeClosed != null) {
          pipeClosed(sender, eventArgs);
        }
      }
    }

    private NamedPipeServerStream _pipe;
    private ConnectedPipeState _cps;

    public bool SendMessage(byte[] message) {
      bool result = false;
      try {
        // A null message throws on message.Length, and the empty catch turns that into false.
        if (_pipe != null) {
          _replied = true;
          _pipe.BeginWrite(message, 0, message.Length, new AsyncCallback(WriteDone), _cps);
          // True only means the write was started, not that it completed.
          result = true;
        }
      } catch { }

      return result;
    }

    private void WriteDone(IAsyncResult result) {
      try {
        // If EndWrite throws, Close is skipped.
        _pipe.EndWrite(result);
        Close();
      } catch (Exception ex) {
        return;
      }
    }
  }
}
