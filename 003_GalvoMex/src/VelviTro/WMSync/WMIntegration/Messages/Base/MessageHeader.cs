/*
 * Builds and reads a small binary header that carries the message type, which defaults to Unknown
 * until set. CreateHeader writes a start marker byte, then the type as a four-byte int, then an
 * end marker, six bytes in all. FromBytes wraps the bytes in a MemoryStream and hands them to
 * FromStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using GalvoMex;

namespace VelviTro.WMSync.WMIntegration.Messages.Base
{
    [Serializable]
    public partial class MessageHeader
    {
        /// <summary>
        /// These two bytes frame the header so a reader can find where it starts and where it ends.
        /// </summary>
        const byte BOH_MARKER = 0xFC;
        const byte EOH_MARKER = 0xFD;

        public MessageHeader()
        {
            MessageType = WMMessageType.Unknown;
        }

        public WMMessageType MessageType { get; internal set; }

        public override string ToString()
        {
            return string.Format("<MessageType>{0}</MessageType>", MessageType.ToString());
        }

        public static MessageHeader FromBytes(byte[] headerbytes)
        {
            MemoryStream stream = new MemoryStream(headerbytes);
            return FromStream(stream);
        }

        public byte[] CreateHeader()
        {
            //<BOH><Message Type><EOH>
            List<byte> data = new List<byte>();
            data.Add(BOH_MARKER);
            // BitConverter uses the machine's byte order, so on a little-endian host a type value
            // of 3 gives FC 03 00 00 00 FD.
            data.AddRange(BitConverter.GetBytes((int)MessageType));
            data.Add(EOH_MARKER);
            return data.ToArray();
        }
    }
}
