using System.IO;

namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
    public partial class MessageHeader
    {
        /// <summary>
        /// Reads the 6 bytes CreateHeader writes and leaves the stream at the message that follows;
        /// a wrong marker throws InvalidDataException.
        /// </summary>
        public static MessageHeader FromStream(Stream stream)
        {
            //<BOH><Message Type><EOH>
            var reader = new BinaryReader(stream);
            if (reader.ReadByte() != BOH_MARKER)
            {
                throw new InvalidDataException("Bad header start");
            }

            var header = new MessageHeader();
            header.MessageType = (WMMessageType)reader.ReadInt32();
            if (reader.ReadByte() != EOH_MARKER)
            {
                throw new InvalidDataException("Bad header end");
            }
            return header;
        }
    }
}
