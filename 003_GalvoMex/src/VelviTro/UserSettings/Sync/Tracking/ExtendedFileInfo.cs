using System;
using System.IO;

namespace VelviTro.UserSettings.Sync.Tracking
{
    /// <summary>
    /// A track file and the parts of its name. A track file is named
    /// "&lt;pattern&gt;-&lt;key&gt;[_&lt;mark&gt;].&lt;kind&gt;.xml": the entry after the last '-' holds the key, and
    /// an optional mark after its last '_'. Files with the same name apart from the mark are the same
    /// file; the one without a mark is the main file of its list.
    /// </summary>
    public class ExtendedFileInfo
    {
        public ExtendedFileInfo(string filename)
        {
            FileInfo = new FileInfo(filename);
        }

        public FileInfo FileInfo { get; set; }

        /// <summary>
        /// The mark of the name, or empty when it has none.
        /// </summary>
        public string Mark
        {
            get
            {
                int start, length;
                return FindMark(out start, out length) ? FileInfo.Name.Substring(start + 1, length - 1) : string.Empty;
            }
        }

        /// <summary>
        /// The name with its mark (and the '_' before it) left out.
        /// </summary>
        public string NameWithoutMark
        {
            get
            {
                int start, length;
                return FindMark(out start, out length) ? FileInfo.Name.Remove(start, length) : FileInfo.Name;
            }
        }

        public bool EqualsWithoutMark(ExtendedFileInfo other)
        {
            return other != null && string.Equals(NameWithoutMark, other.NameWithoutMark, StringComparison.CurrentCultureIgnoreCase);
        }

        private bool FindMark(out int start, out int length)
        {
            string name = FileInfo.Name;
            int entryStart = name.LastIndexOf('-') + 1;
            int entryEnd = name.IndexOf('.', entryStart);
            if (entryEnd < 0)
                entryEnd = name.Length;

            start = entryEnd > entryStart ? name.LastIndexOf('_', entryEnd - 1, entryEnd - entryStart) : -1;
            length = entryEnd - start;
            return start >= 0;
        }
    }
}
