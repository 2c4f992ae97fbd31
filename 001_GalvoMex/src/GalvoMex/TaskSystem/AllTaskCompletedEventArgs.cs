/*
 * Declares an event-argument type that adds no fields or members to EventArgs.
 */
using System;

namespace GalvoMex.TaskSystem
{
    class AllTaskCompletedEventArgs : EventArgs
    {

    }
}
