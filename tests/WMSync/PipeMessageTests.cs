/*
 * Checks that every registered request and response class parses an XML message and writes back
 * exactly the same XML. Each case wraps its XML in the pipe frame and creates the matching class
 * from its type and direction through WMgrMessageManager. It then deserializes the frame and
 * compares OuterXml with the input. The checks therefore cover element order, optional fields and
 * empty messages.
 */
using System.IO;
using System.Text;
using VelviTro.WMSync.WMIntegration.Messages;
using VelviTro.WMSync.WMIntegration.Messages.Base;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// Each request and response class reads its XML and writes the same XML back.
    /// </summary>
    public class PipeMessageTests
    {
        /// <summary>
        /// Fixed GUIDs in braced upper-case form, so the written XML can be compared as text.
        /// </summary>
        private const string G1 = "{6F9619FF-8B86-D011-B42D-00C04FC964FF}";
        private const string G2 = "{0A1B2C3D-4E5F-4061-8293-A4B5C6D7E8F9}";
        /// <summary>
        /// All request fields, including the optional ClientName; Minimal leaves ClientName out to
        /// show that it round-trips when absent.
        /// </summary>
        private const string Fields = "<LocalFolder>/home/u/local</LocalFolder><RemoteFolder>/srv/u/remote</RemoteFolder><SettingsContainerGuid>"
            + G1 + "</SettingsContainerGuid><ClientName>PC01</ClientName><Direction>2</Direction><WaitForCompletion>Yes</WaitForCompletion>";
        private const string Minimal = "<LocalFolder>L</LocalFolder><RemoteFolder>R</RemoteFolder><SettingsContainerGuid>" + G2
            + "</SettingsContainerGuid><Direction>3</Direction><WaitForCompletion>No</WaitForCompletion>";
        /// <summary>
        /// Status response body listing two GUIDs, each with its own status code.
        /// </summary>
        private const string Statuses = "<SyncGuids><SyncGuid><Id>" + G1 + "</Id><StatusCode>2</StatusCode></SyncGuid><SyncGuid><Id>"
            + G2 + "</Id><StatusCode>-1</StatusCode></SyncGuid></SyncGuids>";

        static PipeMessageTests()
        {
            // Registers the message classes once, before any test, so CreateInstanceFor can find
            // them.
            WMSyncProcess.RegisterMessageTypes();
        }

        [Theory]
        [InlineData(RequestResponse.Request, 2, "<SyncRequests><SyncRequest>" + Fields + "<MaxHistoryItems>3</MaxHistoryItems></SyncRequest><SyncRequest>"
            + Minimal + "<MaxHistoryItems>5</MaxHistoryItems></SyncRequest></SyncRequests>")]
        [InlineData(RequestResponse.Request, 3, "<SyncGuids><SyncGuid>" + Fields + "</SyncGuid><SyncGuid>" + Minimal + "</SyncGuid></SyncGuids>")]
        [InlineData(RequestResponse.Request, 4, "<SyncRequests><SyncRequest>" + Fields + "<FilePattern>*.xml</FilePattern></SyncRequest></SyncRequests>")]
        [InlineData(RequestResponse.Request, 5, "<SyncGuids><SyncGuid><SyncGuid>" + G1 + "</SyncGuid></SyncGuid><SyncGuid><SyncGuid>" + G2
            + "</SyncGuid></SyncGuid></SyncGuids>")]
        [InlineData(RequestResponse.Request, 7, "<SyncRequests><SyncRequest>" + Fields + "</SyncRequest></SyncRequests>")]
        [InlineData(RequestResponse.Request, 8, "<SyncRequests><SyncRequest>" + Minimal + "</SyncRequest></SyncRequests>")]
        [InlineData(RequestResponse.Request, 9999, null)]
        [InlineData(RequestResponse.Response, 0, "<Info>PENDING</Info>")]
        [InlineData(RequestResponse.Response, 2, Statuses)]
        [InlineData(RequestResponse.Response, 3, Statuses)]
        [InlineData(RequestResponse.Response, 5, Statuses)]
        public void MessageXmlRoundTrips(RequestResponse direction, int messageType, string body)
        {
            string root = "ELROVAN." + direction + "." + messageType;
            // A null body becomes a self-closing root written as "<X />", the same form OuterXml
            // uses for an empty element.
            string xml = body == null ? "<" + root + " />" : "<" + root + ">" + body + "</" + root + ">";
            var frame = new MemoryStream();
            // Builds the frame by hand: a 0xFE start marker, then the XML through
            // BinaryWriter.Write(string), which prefixes its UTF-16 byte count as a 7-bit varint,
            // then a 0xFF end marker.
            var writer = new BinaryWriter(frame, Encoding.Unicode);
            writer.Write((byte)0xFE);
            writer.Write(xml);
            writer.Write((byte)0xFF);
            frame.Position = 0;

            BaseMessage message = WMgrMessageManager.CreateInstanceFor((WMMessageType)messageType, direction);
            message.Deserialize(frame);

            // Exact string equality, so any reordering, dropped attribute or change in formatting
            // fails the test.
            Assert.Equal(xml, message.ToXmlNode().OuterXml);
        }
    }
}
