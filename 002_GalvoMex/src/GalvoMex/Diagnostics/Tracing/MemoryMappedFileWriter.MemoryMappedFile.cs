namespace GalvoMex.Diagnostics.Tracing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Text;

    internal partial class MemoryMappedFileWriter
    {
        /// <summary>
        /// The shared trace buffer: a named memory mapping that holds an int32 byte count followed
        /// by the entries in their UTF-16 storage form. A full buffer starts again from empty.
        /// </summary>
        internal static class MemoryMappedFile
        {
            /// <summary>
            /// 1 &lt;&lt; 20 = 1,048,576 bytes, and that includes the 4-byte count at offset 0. So
            /// at most 1,048,572 bytes of entries fit.
            /// </summary>
            const int Capacity = 1 << 20;
            static readonly object _lock = new object();
            static System.IO.MemoryMappedFiles.MemoryMappedFile _buffer;

            public static string GetFilename()
            {
                // The name depends only on the user name, so every process of the same user opens
                // the same mapping. _lock orders writers within one process only.
                return "GalvoMex.Trace." + Environment.UserName;
            }

            public static void WriteToBuffer(MMFLogEntry entry, bool forView)
            {
                // UTF-16 takes two bytes per char. ReadAll decodes with the same encoding, so the
                // two must stay paired.
                byte[] data = Encoding.Unicode.GetBytes(entry.ToString(forView));
                lock (_lock)
                {
                    if (_buffer == null)
                    {
                        // The mapping is opened on first write and kept in _buffer afterwards.
                        _buffer = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen(GetFilename(), Capacity);
                    }
                    using (MemoryMappedViewAccessor view = _buffer.CreateViewAccessor())
                    {
                        int used = view.ReadInt32(0);
                        // Worked case: with 1,048,000 bytes used and a 600-byte entry, 4 +
                        // 1,048,000 + 600 > 1,048,576. Writing restarts at offset 4 and every
                        // earlier entry is dropped.
                        if (used < 0 || 4 + used + data.Length > Capacity)
                        {
                            used = 0;
                        }
                        view.WriteArray(4 + used, data, 0, Math.Min(data.Length, Capacity - 4));
                        view.Write(0, used + data.Length);
                    }
                }
            }

            /// <summary>
            /// OpenExisting throws FileNotFoundException when no writer has created the mapping.
            /// That case gives an empty list rather than an error.
            /// </summary>
            public static List<MMFLogEntry> ReadAll(string fileName)
            {
                try
                {
                    using (var mapping = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(fileName))
                    using (MemoryMappedViewAccessor view = mapping.CreateViewAccessor())
                    {
                        // The count covers the entry bytes only, so they are read from offset 4.
                        byte[] data = new byte[view.ReadInt32(0)];
                        view.ReadArray(4, data, 0, data.Length);
                        return MMFLogEntry.ParseList(Encoding.Unicode.GetString(data));
                    }
                }
                catch (FileNotFoundException)
                {
                    return new List<MMFLogEntry>();
                }
            }
        }
    }
}
