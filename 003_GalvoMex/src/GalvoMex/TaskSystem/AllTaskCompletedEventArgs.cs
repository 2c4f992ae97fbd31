/*
 * Event payload with no data of its own beyond the base EventArgs.
 */
using System;

namespace GalvoMex.TaskSystem;

public class AllTaskCompletedEventArgs : EventArgs
{
}
