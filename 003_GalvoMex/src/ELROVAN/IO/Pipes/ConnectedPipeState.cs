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
