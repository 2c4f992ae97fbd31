/*
 * Event data carrying the RegistryLocation that changed, which the raiser assigns through
 * ChangedItem.
 */
using System;

namespace GalvoMex
{
    public class RegistryChangedEventArgs : EventArgs
    {
        public RegistryChangedEventArgs()
            : base()
        {
        }

        public RegistryLocation ChangedItem { get; set; }
    }
}
