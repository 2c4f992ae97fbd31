namespace ELROVAN.IO.Pipes
{
    using System;
    using System.Collections.Generic;
    using System.IO.Pipes;

    /// <summary>
    /// State shared by the async read and write calls on one pipe connection.
    /// </summary>
    internal class ConnectedPipeState
    {
        private Byte[] readBuffer;
        private Byte[] sendBuffer;

        public ConnectedPipeState()
        {
            // Creates the 128-byte read buffer and an empty message list before the first read.
            ResetBuffer();
        }

        public Guid ID { get; set; }

        public PipeStream Pipe { get; set; }

        public List<Byte> Message { get; set; }

        public Byte[] ReadBuffer
        {
            get { return this.readBuffer; }
        }

        public Byte[] SendBuffer
        {
            get
            {
                return this.sendBuffer;
            }

            set
            {
                this.sendBuffer = value;
            }
        }

        /// <summary>
        /// In message mode the pipe tells where a message ends. Named pipes under Mono have byte mode
        /// only; there the message is one whole frame: 0xFC, int32 type, 0xFD, 0xFE, the 7-bit
        /// encoded length and text, 0xFF. Bytes that do not start such a frame count as complete.
        /// </summary>
        public bool IsMessageComplete
        {
            get
            {
                if (Pipe.ReadMode == PipeTransmissionMode.Message)
                    return Pipe.IsMessageComplete;

                if (Message.Count > 0 && Message[0] != 0xFC || Message.Count > 5 && Message[5] != 0xFD
                    || Message.Count > 6 && Message[6] != 0xFE)
                    return true;

                int length = 0;
                for (int i = 7; i < Message.Count && i < 12; i++)
                {
                    length |= (Message[i] & 0x7F) << (7 * (i - 7));
                    if ((Message[i] & 0x80) == 0)
                        return Message.Count >= i + 1 + length + 1;
                }
                return false;
            }
        }

        /// <summary>
        /// Puts new arrays in place instead of clearing the old ones, so a Message array already
        /// handed to an event handler is left untouched.
        /// </summary>
        public void ResetBuffer()
        {
            this.readBuffer = new Byte[128];
            Message = new List<Byte>();
        }
    }
}
