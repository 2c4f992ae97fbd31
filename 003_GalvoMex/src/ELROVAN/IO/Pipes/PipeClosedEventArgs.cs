/*
 * Event data naming, by its Guid, the pipe whose connection closed.
 */
namespace ELROVAN.IO.Pipes
{
    using System;

    public class PipeClosedEventArgs : EventArgs
    {
        public Guid PipeID { get; set; }
    }
}
