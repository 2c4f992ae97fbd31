using System;
using System.IO;
using System.Xml.Serialization;
using GalvoMex;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Provides information about a file to be synchronized.
    /// </summary>
    [Serializable()]
    [XmlRoot("file", Namespace = "", IsNullable = false)]
    public class FileDigest : ICloneable, IFileDigest
    {
        /// <summary>
        /// Hashes that start with this marker are treated as invalid by HashIsValid.
        /// </summary>
        private const string INVALID_HASH_MARKER = "#";

        private string _filename;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDigest"/> class.
        /// </summary>
        public FileDigest()
        {
        }
        /// <summary>
        /// Takes the group as given instead of deriving it from the file name, so the group may
        /// disagree with the extension.
        /// </summary>
        public FileDigest(FileGroup group, string fileName, long length, DateTime lastWriteDateTimeUtc)
        {
            Filename = fileName;
            Group = group;
            Length = length;
            FileDateTimeUtc = lastWriteDateTimeUtc;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDigest"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="length">The length.</param>
        /// <param name="lastWriteDateTimeUtc">The last write date time UTC.</param>
        public FileDigest(string fileName, long length, DateTime lastWriteDateTimeUtc)
        {
            // Filename must be set first, because its setter splits the name and
            // DetermineFileGroup reads the resulting extension and suffix.
            Filename = fileName;            
            Group = DetermineFileGroup();
            Length = length;
            FileDateTimeUtc = lastWriteDateTimeUtc;
        }

        /// <summary>
        /// Determines the group of this file.
        /// </summary>
        /// <returns><see cref="FileGroup"/> of this file.</returns>
        private FileGroup DetermineFileGroup()
        {
            FileGroup group = FileGroup.Unknown;

            // An extension matching neither constant leaves the group Unknown; a restore suffix
            // moves the file into the user groups.
            if (FileExtensionWithoutHistorySuffix.Equals(CommandLetConstants.FILE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
            {
                group = (IsRestoreFile) ? FileGroup.User : FileGroup.Application;
            }
            else if (FileExtensionWithoutHistorySuffix.Equals(CommandLetConstants.MANIFEST_FILE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
            {
                group = (IsRestoreFile) ? FileGroup.UserManifest : FileGroup.Manifest;
            }

            return group;
        }

        /// <summary>
        /// Gets a value indicating whether this file is a history file or not.
        /// </summary>
        /// <value><c>true</c> if this file is a history file; otherwise, <c>false</c>.</value>
        [XmlIgnore()]
        public bool IsHistoryFile
        {
            get
            {
                // Throws if HistorySuffix is still null, which happens when Filename was never
                // set.
                return HistorySuffix.ToUpperInvariant().Contains(CommandLetConstants.FILE_EXTENSION_HISTORY);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this file is a restore file or not.
        /// </summary>
        /// <value><c>true</c> if this file is a restore file; otherwise, <c>false</c>.</value>
        [XmlIgnore()]
        public bool IsRestoreFile
        {
            get
            {
                // Like IsHistoryFile, this looks for the marker anywhere in the upper-cased
                // suffix, not just at its start.
                return HistorySuffix.ToUpperInvariant().Contains(CommandLetConstants.FILE_EXTENSION_RESTORE);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this file is the main file in this workspace or not.
        /// </summary>
        /// <value><c>true</c> if this file is the main file; otherwise, <c>false</c>.</value>
        [XmlIgnore()]
        public bool IsMainFile
        {
            // A null suffix, left when no filename was set, does not count as a main file.
            get { return (HistorySuffix == string.Empty); }
        }

        /// <summary>
        /// Gets the history suffix, or empty in case its the main file.
        /// </summary>
        /// <value>The history suffix.</value>
        [XmlIgnore()]
        public string HistorySuffix { get; private set; }

        /// <summary>
        /// Gets the file extension without any history suffix.
        /// </summary>
        /// <value>The file extension without history suffix.</value>
        [XmlIgnore()]
        public string FileExtensionWithoutHistorySuffix { get; private set; }

        [XmlIgnore()]
        public string FileNameWithoutExtension { get; private set; }

        [XmlIgnore()]
        public string Extension { get; private set; }

        /// <summary>
        /// Changes the history suffix of this file.
        /// </summary>
        /// <param name="newSuffix">The new suffix for this file.</param>
        public void ChangeHistorySuffix(string newSuffix)
        {
            // The new suffix must keep its leading underscore, because SplitFilename keeps it and
            // CombineFileName rebuilds the name from the suffix.
            HistorySuffix = newSuffix;

            CombineFileName();
        }

        /// <summary>
        /// Splits the filename into parts, such as its extension, without its history suffix.
        /// </summary>
        private void SplitFilename()
        {
            // Path.GetFileNameWithoutExtension strips only the last extension, so "a.b.ext_h1"
            // gives "a.b".
            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(Filename);
            string extension = ExtractExtension();

            // The suffix starts at the first underscore inside the extension, for example
            // ".ext_h1" splits into ".ext" and "_h1". An underscore at index 0 cannot occur, since
            // the extension begins with its dot.
            int suffixIndex = extension.IndexOf('_');
            if (suffixIndex > 0)
            {
                FileExtensionWithoutHistorySuffix = extension.Substring(0, suffixIndex);                
                HistorySuffix = extension.Substring(suffixIndex);                
            }
            else
            {
                FileExtensionWithoutHistorySuffix = extension;
                HistorySuffix = string.Empty;
            }
        }

        /// <summary>
        /// Path.GetExtension returns null for a null name; that is turned into an empty string so
        /// callers can use string methods safely.
        /// </summary>
        private string ExtractExtension()
        {
            string result = Path.GetExtension(Filename);
            if (string.IsNullOrEmpty(result))
            {
                result = string.Empty;
            }
            Extension = result;
            return result;
        }

        private void CombineFileName()
        {
            // Writes the backing field directly and does not call the Filename setter, so the
            // split parts are not recomputed; only Extension is refreshed afterwards. The parts are
            // joined, not passed to Path.ChangeExtension, which would drop a dotted part of the
            // name ("a.b" + ".ext" must stay "a.b.ext").
            _filename = (FileNameWithoutExtension ?? Filename) + string.Format(CommandLetConstants.FORMAT_STRING_AS_PARAMETER, FileExtensionWithoutHistorySuffix, HistorySuffix);
            ExtractExtension();
        }

        /// <summary>
        /// Gets a value indicating whether the hash of this instanceS is valid or not.
        /// </summary>
        /// <value><c>true</c> if hash is valid; otherwise, <c>false</c>.</value>
        public bool HashIsValid
        {
            // Throws if Hash is null, so a digest must have a hash before this is read.
            get { return (Hash.StartsWith(INVALID_HASH_MARKER) == false); }
        }

        /// <summary>
        /// Invalidates the hash.
        /// </summary>
        public void InvalidateHash()
        {
            // The random GUID keeps each invalidated hash unique, so two invalidated digests never
            // match in EqualsByHash.
            Hash = string.Format(CommandLetConstants.FORMAT_STRING_AS_PARAMETER, INVALID_HASH_MARKER, Guid.NewGuid());
        }

        /// <summary>
        /// Equalses the by hash.
        /// </summary>
        /// <param name="other">The other <see cref="FileDigest"/>.</param>
        /// <returns><c>true</c>if both instances are the same; otherwise, <c>false</c>.</returns>
        public bool EqualsByHash(FileDigest other)
        {
            if (other == null)
            {
                return false;
            }
            // Hashes are compared without regard to case; a null Hash on the other digest throws.
            return other.Hash.Equals(Hash, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Equalses the by file date time.
        /// </summary>
        /// <param name="other">The other <see cref="FileDigest"/>.</param>
        /// <returns><c>true</c>if both instances are the same; otherwise, <c>false</c>.</returns>
        public bool EqualsByFileDate(FileDigest other)
        {
            if (other == null)
            {
                return false;
            }
            // Compares the full DateTime value including ticks, so values that differ only in
            // sub-second precision do not match.
            return other.FileDateTimeUtc.Equals(FileDateTimeUtc);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A <see cref="FileDigest" />, which is cloned from this instance.</returns>
        public FileDigest Clone()
        {
            // Derived fields are copied after Filename, because assigning Filename re-splits the
            // name and would overwrite them.
            FileDigest result = new FileDigest();
            result.Group = Group;
            result.Filename = Filename;
            result.Extension = Extension;
            result.Hash = Hash;
            result.Length = Length;
            result.FileDateTimeUtc = FileDateTimeUtc;
            result.FileExtensionWithoutHistorySuffix = FileExtensionWithoutHistorySuffix;
            result.FileNameWithoutExtension = FileNameWithoutExtension;
            result.HistorySuffix = HistorySuffix;

            return result;
        }

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A digest without an extension, including one with no filename, renders as an empty
            // string.
            if (string.IsNullOrEmpty(Extension)  == true)
            {
                return string.Empty;
            }
            return string.Format("{0}.{1}*{2}|[{3}, {4}]", Group, Extension, Hash, Length, FileDateTimeUtc.ToSortableString());
        }

        /// <summary>
        /// Gets or sets the group, this file belongs to.
        /// </summary>
        /// <value>The file group.</value>
        [XmlElement("group")]
        public FileGroup Group { get; set; }

        /// <summary>
        /// Gets or sets the filename, excluding any path.
        /// </summary>
        /// <value>The filename.</value>
        [XmlElement("filename")]
        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                // Every assignment, including one made during XML deserialization, also recomputes
                // the derived name parts.
                _filename = value;
                SplitFilename();
            }
        }

        /// <summary>
        /// Gets or sets the file hash.
        /// </summary>
        /// <value>The file hash.</value>
        [XmlElement("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Gets or sets the file length.
        /// </summary>
        /// <value>The file length.</value>
        [XmlElement("length")]
        public long Length { get; set; }

        /// <summary>
        /// Gets or sets the file last write date time.
        /// </summary>
        /// <value>The file date time.</value>
        [XmlElement("timestamp")]
        public DateTime FileDateTimeUtc { get; set; }
    }
}
