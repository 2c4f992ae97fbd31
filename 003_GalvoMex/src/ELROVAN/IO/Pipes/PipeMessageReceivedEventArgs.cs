/*
 * Event data carrying one complete received message and the Guid of its pipe.
 */
namespace ELROVAN.IO.Pipes
{
    using System;

    public class PipeMessageReceivedEventArgs : EventArgs
    {
        public PipeServer Pipe { get; set; }

        public Guid PipeID { get; set; }

        public Byte[] Message { get; set; }
    }
}
