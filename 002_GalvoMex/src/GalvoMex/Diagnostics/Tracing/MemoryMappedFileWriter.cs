/*
 * Passes each MMFLogEntry on to MemoryMappedFile.WriteToBuffer. The instance keeps no state of its
 * own, so all writers go through the same static member.
 */
using System;

namespace GalvoMex.Diagnostics.Tracing
{
    using System;
    using System.Security.Cryptography;

    internal partial class MemoryMappedFileWriter : IDisposable
    {
        #region Constructors

        public MemoryMappedFileWriter()
        {
        }

        #endregion Constructors

        #region Methods

        public void Write(MMFLogEntry entry)
        {
            MemoryMappedFile.WriteToBuffer(entry, false);
        }

        #endregion Methods

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook for subclasses; this class has nothing to release.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }

        #endregion IDisposable Implementation
    }
}
