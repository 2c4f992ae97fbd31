/*
 * Event data holding the client Guid, which also names the pipe.
 */
namespace ELROVAN.IO.Pipes
{
    using System;

    public class PipeConnectedEventArgs : EventArgs
    {
        public Guid PipeID { get; set; }
    }
}
