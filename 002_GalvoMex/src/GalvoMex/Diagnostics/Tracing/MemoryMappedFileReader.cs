/*
 * Reads back the list of MMFLogEntry objects from the memory mapped log, finding the file through
 * the same MemoryMappedFileWriter.MemoryMappedFile member that the writer uses.
 */
using System;
using System.Collections.Generic;

namespace GalvoMex.Diagnostics.Tracing
{
    using System;
    using System.Collections.Generic;

    internal class MemoryMappedFileReader : IDisposable
    {
        #region Constructors

        public MemoryMappedFileReader()
        {
        }

        #endregion Constructors

        #region Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook; the reader holds no resources, so disposing only stops finalization.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }

        public List<MMFLogEntry> Read()
        {
            String fName = MemoryMappedFileWriter.MemoryMappedFile.GetFilename();
            return MemoryMappedFileWriter.MemoryMappedFile.ReadAll(fName);
        }

        #endregion Methods
    }
}
