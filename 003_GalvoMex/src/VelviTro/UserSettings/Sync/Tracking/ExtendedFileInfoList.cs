using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelviTro.UserSettings.Sync.Tracking
{
    /// <summary>
    /// The track files of one folder that match one filter.
    /// </summary>
    public class ExtendedFileInfoList : List<ExtendedFileInfo>
    {
        public SyncLocation LogicalLocation { get; set; }

        public string BaseFolder { get; set; }

        /// <summary>
        /// The file filter the list was made with, e.g. "{GUID}-*.file.xml".
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// The first file without a mark, or null.
        /// </summary>
        public ExtendedFileInfo MainFile
        {
            get { return this.FirstOrDefault(f => f.Mark.Length == 0); }
        }

        /// <summary>
        /// Tells whether a file name matches <see cref="Filter"/>, without regard to case.
        /// </summary>
        public bool MatchesFilter(string filename)
        {
            string pattern = "^" + Regex.Escape(Filter).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(filename, pattern, RegexOptions.IgnoreCase);
        }
    }
}
