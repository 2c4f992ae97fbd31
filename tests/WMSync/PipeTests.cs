/*
 * Exercises the named-pipe protocol at two levels. Against a live WMSync it checks status for an
 * unknown GUID, the failure answer for a type with no request class, recovery after a corrupted
 * frame, and shutdown. It also runs ClientSidePipe against an in-process echo PipeServer to check
 * stopping and restarting. The rest pins the byte layout: a six-byte header with the type between
 * 0xFC and 0xFD, and a message frame with the length-prefixed UTF-16 XML between 0xFE and 0xFF.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using ELROVAN.IO.Pipes;
using VelviTro.WMSync.WMIntegration.Messages;
using VelviTro.WMSync.WMIntegration.Messages.Base;
using VelviTro.WMSync.WMIntegration.Messages.Request;
using Xunit;

namespace Tests.WMSync
{
    public class PipeTests
    {
        static PipeTests()
        {
            WMSyncProcess.RegisterMessageTypes();
        }

        private static XmlElement Xml(string xml)
        {
            // Asserting first makes a missing reply fail with a clear message instead of an
            // exception inside LoadXml.
            Assert.NotNull(xml);
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        [Fact]
        public void HostGetsUnknownForNeverSyncedGuid_FailedForTypeWithoutRequestClass_AndShutdownEndsWMSync()
        {
            using (var wmsync = new WMSyncProcess())
            {
                Guid neverSynced = Guid.NewGuid();
                XmlElement status = Xml(wmsync.SendWithHost(5, "<ELROVAN.Request.5><SyncGuids><SyncGuid><SyncGuid>"
                    + neverSynced.ToString("B") + "</SyncGuid></SyncGuid></SyncGuids></ELROVAN.Request.5>"));
                Assert.Equal("ELROVAN.Response.5", status.Name);
                Assert.Equal(neverSynced, new Guid(status.SelectSingleNode("SyncGuids/SyncGuid/Id").InnerText));
                // A GUID that was never synced is answered with status code 0 rather than an
                // error.
                Assert.Equal("0", status.SelectSingleNode("SyncGuids/SyncGuid/StatusCode").InnerText);

                XmlElement handshake = Xml(wmsync.SendWithHost((int)WMMessageType.WMS_HANDSHAKE, "<ELROVAN.Request.1 />"));
                // The handshake is answered with a type 0 response whose Info reads FAILED, not a
                // type 1 response.
                Assert.Equal("ELROVAN.Response.0", handshake.Name);
                Assert.Equal("FAILED", handshake.SelectSingleNode("Info").InnerText);

                XmlElement shutdown = Xml(wmsync.SendWithHost(9999, "<ELROVAN.Request.9999 />"));
                Assert.Equal("OK", shutdown.SelectSingleNode("Info").InnerText);
                // After the shutdown reply the process must exit with code 0 within 30 seconds;
                // its output serves as the failure message.
                Assert.True(wmsync.WaitForExit(30000), wmsync.Output);
                Assert.Equal(0, wmsync.Process.ExitCode);
            }
        }

        [Fact]
        public void MalformedFrameGetsFailedAndWMSyncListensAgain()
        {
            using (var wmsync = new WMSyncProcess())
            {
                byte[] frame = WMSyncProcess.Frame(5, "<ELROVAN.Request.5 />");
                // Overwrites one byte of an otherwise valid frame, so parsing must fail.
                frame[6] = 0x00;
                Assert.Equal("FAILED", Xml(wmsync.SendFrame(frame)).SelectSingleNode("Info").InnerText);

                // A well-formed request right after the failure proves that WMSync keeps serving
                // the pipe.
                Assert.Equal("ELROVAN.Response.5", Xml(wmsync.Send(5, "<ELROVAN.Request.5><SyncGuids /></ELROVAN.Request.5>")).Name);
            }
        }

        [Fact]
        public void ClientPipeStopsWhenAStartFailsOrTheServerCloses_AndStartsAgain()
        {
            Guid pipeId = Guid.NewGuid();
            var client = new ClientSidePipe();
            Assert.False(client.Start(pipeId));
            // With no server, Start fails and can be called again after a failure.
            Assert.False(client.Start(pipeId));

            // A server that answers each message with itself, then closes its end.
            var handlers = new PipeServer.EventHandlers();
            handlers.ClientPipeMessageReceived += (sender, e) => e.Pipe.SendMessage(e.Message);
            var closed = new ManualResetEvent(false);
            client.PipeClosed += (sender, e) => closed.Set();
            // The server is not stored; it lives only as long as its pipe keeps it alive.
            new PipeServer(pipeId, handlers);
            Assert.True(client.Start(pipeId));
            client.SendMessage(WMSyncProcess.Frame(5, "<ELROVAN.Request.5 />"));
            // The echo server closes its end after replying, which must raise PipeClosed on the
            // client.
            Assert.True(closed.WaitOne(TimeSpan.FromSeconds(30)));

            // A new server on the same pipe id; the same client must start and connect again after
            // the earlier close.
            new PipeServer(pipeId, handlers);
            Assert.True(client.Start(pipeId));
            Assert.True(client.IsConnected);
            client.Stop();
        }

        [Fact]
        public void HeaderHoldsTypeAsInt32BetweenMarkers()
        {
            byte[] header = new SyncStatusMessageRequest().Header.CreateHeader();
            // Type 5 as a little-endian Int32 between the 0xFC and 0xFD markers: six bytes in all.
            Assert.Equal(new byte[] { 0xFC, 5, 0, 0, 0, 0xFD }, header);
            Assert.Equal(WMMessageType.WMS_GET_SYNC_STATUS, MessageHeader.FromBytes(header).MessageType);

            // A wrong end marker, and below a wrong start marker, must each raise
            // InvalidDataException.
            header[5] = 0xFF;
            Assert.Throws<InvalidDataException>(() => MessageHeader.FromBytes(header));
            Assert.Throws<InvalidDataException>(() => MessageHeader.FromBytes(new byte[] { 0x00, 5, 0, 0, 0, 0xFD }));
        }

        [Fact]
        public void MessageIsLengthPrefixedUtf16BetweenMarkers()
        {
            var request = new SyncStatusMessageRequest() { IsTestPurposeMessage = true, CallerTraceInfo = "agent" };
            request.SyncRequests.Add(Guid.NewGuid());
            request.SyncRequests.Add(Guid.NewGuid());
            var stream = new MemoryStream();
            request.Serialize(stream);
            byte[] frame = stream.ToArray();

            // The XML is longer than 127 bytes, so its length takes two 7-bit groups.
            int length = (frame[1] & 0x7F) | (frame[2] << 7);
            Assert.Equal(0xFE, frame[0]);
            Assert.True(frame[1] >= 0x80 && frame[2] < 0x80);
            // The payload fills the whole frame except four bytes: the start marker, two length
            // bytes and the end marker.
            Assert.Equal(frame.Length - 4, length);
            Assert.Equal(0xFF, frame.Last());
            // IsTestPurposeMessage is written as an empty TestPurposeMessage attribute, and
            // CallerTraceInfo as an attribute holding its value.
            Assert.StartsWith("<ELROVAN.Request.5 TestPurposeMessage=\"\" CallerTraceInfo=\"agent\"><SyncGuids>",
                Encoding.Unicode.GetString(frame, 3, length));

            var read = new SyncStatusMessageRequest();
            read.Deserialize(new MemoryStream(frame));
            Assert.True(read.IsTestPurposeMessage);
            Assert.Equal("agent", read.CallerTraceInfo);
            // Reading the frame back restores both attributes and both GUIDs in order.
            Assert.Equal(request.SyncRequests, read.SyncRequests);
        }

        [Fact]
        public void WrongStartOrEndMarkerIsRejected()
        {
            var stream = new MemoryStream();
            new SyncStatusMessageRequest().Serialize(stream);
            byte[] frame = stream.ToArray();

            // A broken end marker is rejected; the marker is restored before the start marker is
            // broken, so each throw has a single cause.
            frame[frame.Length - 1] = 0x00;
            Assert.Throws<InvalidDataException>(() => new SyncStatusMessageRequest().Deserialize(new MemoryStream(frame)));
            frame[frame.Length - 1] = 0xFF;
            frame[0] = 0xFF;
            Assert.Throws<InvalidDataException>(() => new SyncStatusMessageRequest().Deserialize(new MemoryStream(frame)));
        }
    }
}
