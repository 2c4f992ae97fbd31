// Stand-in for Microsoft Sync Framework's file provider (Microsoft.Synchronization.Files.dll), which
// no package serves: only the members TelneZo calls. A FileSyncProvider scans its folder under the
// filter and keeps, in its metadata file, the files it last synced (relative path, size, last write
// time), so a later run tells a file deleted on one side from a file new on the other. Recycle
// options are accepted and not applied: deleted and overwritten files are removed.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Synchronization.Files
{
    [Flags]
    internal enum FileSyncOptions
    {
        None = 0,
        RecycleDeletedFiles = 1,
        RecyclePreviousFileOnUpdates = 2,
        RecycleConflictLoserFiles = 4,
        CompareFileStreams = 8
    }

    internal enum ChangeType
    {
        Create,
        Delete,
        Update,
        Rename
    }

    internal enum SkipReason
    {
        ApplicationRequest,
        ConflictLoserWriteError,
        DestinationFileError
    }

    internal class FileSyncScopeFilter
    {
        public FileSyncScopeFilter()
        {
            SubdirectoryExcludes = new StringCollection();
            FileNameExcludes = new StringCollection();
            FileNameIncludes = new StringCollection();
        }

        public FileAttributes AttributeExcludeMask { get; set; }
        /// <summary>Folder paths relative to the replica root.</summary>
        public StringCollection SubdirectoryExcludes { get; private set; }
        /// <summary>File names, with * and ? as wildcards.</summary>
        public StringCollection FileNameExcludes { get; private set; }
        /// <summary>File names, with * and ? as wildcards; when any is given, only those files take part.</summary>
        public StringCollection FileNameIncludes { get; private set; }

        internal bool Includes(FileInfo file)
        {
            return (file.Attributes & AttributeExcludeMask) == 0 && !Matches(FileNameExcludes, file.Name)
                && (FileNameIncludes.Count == 0 || Matches(FileNameIncludes, file.Name));
        }

        internal bool Includes(DirectoryInfo folder, string relativePath)
        {
            return (folder.Attributes & AttributeExcludeMask) == 0 && !SubdirectoryExcludes.Cast<string>().Any(exclude =>
                string.Equals(exclude.Replace('\\', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar), relativePath, StringComparison.OrdinalIgnoreCase));
        }

        private static bool Matches(StringCollection patterns, string name)
        {
            return patterns.Cast<string>().Any(pattern =>
                Regex.IsMatch(name, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        }
    }

    internal class ApplyingChangeEventArgs : EventArgs
    {
        public ApplyingChangeEventArgs(ChangeType changeType)
        {
            ChangeType = changeType;
        }

        public ChangeType ChangeType { get; private set; }
        public bool SkipChange { get; set; }
    }

    internal class AppliedChangeEventArgs : EventArgs
    {
        public AppliedChangeEventArgs(ChangeType changeType, string oldFilePath, string newFilePath)
        {
            ChangeType = changeType;
            OldFilePath = oldFilePath;
            NewFilePath = newFilePath;
        }

        public ChangeType ChangeType { get; private set; }
        public string OldFilePath { get; private set; }
        public string NewFilePath { get; private set; }
    }

    internal class CopyingFileEventArgs : EventArgs
    {
        public CopyingFileEventArgs(string filePath, int percentCopied)
        {
            FilePath = filePath;
            PercentCopied = percentCopied;
        }

        public string FilePath { get; private set; }
        public int PercentCopied { get; private set; }
    }

    internal class SkippedChangeEventArgs : EventArgs
    {
        public SkippedChangeEventArgs(SkipReason skipReason, string currentFilePath, Exception exception)
        {
            SkipReason = skipReason;
            CurrentFilePath = currentFilePath;
            Exception = exception;
        }

        public SkipReason SkipReason { get; private set; }
        public string CurrentFilePath { get; private set; }
        public Exception Exception { get; private set; }
    }

    internal class FileSyncProvider
    {
        private readonly string _root;
        private readonly FileSyncScopeFilter _filter;
        private readonly FileSyncOptions _options;
        private readonly string _metadataPath;
        // Files on disk now, and files as they were when last synced: relative path -> (size, last write time).
        private Dictionary<string, (long Length, long Time)> _current, _known;

        public FileSyncProvider(Guid replicaId, string replicaRootPath, FileSyncScopeFilter filter, FileSyncOptions options,
            string metadataDirectoryPath, string metadataFileName, string tempDirectoryPath, string pathToSaveConflictLoserFiles)
        {
            // The replicaId, tempDirectoryPath and pathToSaveConflictLoserFiles arguments are
            // ignored in this stub. The Sync Framework provider uses the temp directory while it
            // applies changes and the conflict-loser path to keep conflict losers. This stub
            // copies straight onto the target file (see Copy) and keeps no conflict losers.
            _root = Path.GetFullPath(replicaRootPath);
            _filter = filter ?? new FileSyncScopeFilter();
            _options = options;
            _metadataPath = Path.GetFullPath(Path.Combine(metadataDirectoryPath, metadataFileName));
        }

        public event EventHandler<ApplyingChangeEventArgs> ApplyingChange;
        public event EventHandler<AppliedChangeEventArgs> AppliedChange;
        public event EventHandler<SkippedChangeEventArgs> SkippedChange;
        public event EventHandler<CopyingFileEventArgs> CopyingFile;

        /// <summary>
        /// When set, changes are reported through the events and no file is touched.
        /// </summary>
        public bool PreviewMode { get; set; }

        /// <summary>
        /// Scans the folder (a missing folder holds no files) and reads the metadata file.
        /// </summary>
        public void DetectChanges()
        {
            _current = new Dictionary<string, (long, long)>();
            Scan(new DirectoryInfo(_root), string.Empty);
            _known = new Dictionary<string, (long, long)>();
            if (File.Exists(_metadataPath))
                foreach (string[] item in File.ReadAllLines(_metadataPath).Select(line => line.Split('\t')))
                    _known[item[0]] = (long.Parse(item[1]), long.Parse(item[2]));
        }

        private void Scan(DirectoryInfo folder, string relativePath)
        {
            if (!folder.Exists)
                return;
            foreach (FileInfo file in folder.GetFiles())
                if (file.FullName != _metadataPath && _filter.Includes(file))
                    _current[Path.Combine(relativePath, file.Name)] = (file.Length, file.LastWriteTimeUtc.Ticks);
            foreach (DirectoryInfo subfolder in folder.GetDirectories())
                if (_filter.Includes(subfolder, Path.Combine(relativePath, subfolder.Name)))
                    Scan(subfolder, Path.Combine(relativePath, subfolder.Name));
        }

        /// <summary>
        /// Writes the files last synced; in preview only a missing metadata file is written.
        /// </summary>
        internal void SaveMetadata()
        {
            if (PreviewMode && File.Exists(_metadataPath))
                return;
            using (var stream = new FileStream(_metadataPath, FileMode.OpenOrCreate))
            using (var writer = new StreamWriter(stream))
            {
                stream.SetLength(0);
                foreach (var item in _known)
                    writer.WriteLine(item.Key + "\t" + item.Value.Length + "\t" + item.Value.Time);
            }
        }

        /// <summary>
        /// Applies to this replica what the source changed since the last sync: creates, updates,
        /// renames, then deletes. When both sides changed a file, the later write wins; a file
        /// changed here is not deleted.
        /// </summary>
        internal void ApplyChanges(FileSyncProvider source)
        {
            List<string> changed = source._current.Keys.Where(name => !source.Unchanged(name)).ToList();
            List<string> deleted = source._known.Keys.Where(name => !source._current.ContainsKey(name)).ToList();
            var renames = new List<(string Old, string New)>();
            foreach (string oldName in deleted.ToList())
            {
                string newName = changed.FirstOrDefault(name => !source._known.ContainsKey(name) && source._current[name] == source._known[oldName]);
                if (newName != null && Unchanged(oldName) && !_current.ContainsKey(newName))
                {
                    renames.Add((oldName, newName));
                    changed.Remove(newName);
                    deleted.Remove(oldName);
                }
            }
            List<string> creates = changed.Where(name => !_current.ContainsKey(name)).ToList();

            foreach (string name in creates)
                Apply(source, ChangeType.Create, null, name, () => Copy(source, name));
            foreach (string name in changed.Except(creates))
            {
                if (SameContent(source, name))
                    Record(source, name, name);
                else if (Unchanged(name) || source._current[name].Time >= _current[name].Time)
                    Apply(source, ChangeType.Update, name, name, () => Copy(source, name));
            }
            foreach (var rename in renames)
                Apply(source, ChangeType.Rename, rename.Old, rename.New, () =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FullPath(rename.New)));
                    File.Move(FullPath(rename.Old), FullPath(rename.New));
                });
            foreach (string name in deleted)
            {
                if (!_current.ContainsKey(name))
                    Record(source, name, null);
                else if (Unchanged(name))
                    Apply(source, ChangeType.Delete, name, null, () => File.Delete(FullPath(name)));
            }
        }

        private void Apply(FileSyncProvider source, ChangeType changeType, string oldName, string newName, Action change)
        {
            var applying = new ApplyingChangeEventArgs(changeType);
            ApplyingChange?.Invoke(this, applying);
            string path = FullPath(newName ?? oldName);
            if (applying.SkipChange)
            {
                SkippedChange?.Invoke(this, new SkippedChangeEventArgs(SkipReason.ApplicationRequest, path, null));
                return;
            }
            if (!PreviewMode)
            {
                try
                {
                    change();
                }
                catch (Exception ex)
                {
                    SkippedChange?.Invoke(this, new SkippedChangeEventArgs(SkipReason.DestinationFileError, path, ex));
                    return;
                }
                Record(source, oldName, newName);
            }
            AppliedChange?.Invoke(this, new AppliedChangeEventArgs(changeType, oldName, newName));
        }

        // Notes a file as synced on both sides (or, with no new name, as gone from both).
        private void Record(FileSyncProvider source, string oldName, string newName)
        {
            if (PreviewMode)
                return;
            if (oldName != null)
            {
                source._known.Remove(oldName);
                _known.Remove(oldName);
                _current.Remove(oldName);
            }
            if (newName != null)
            {
                var file = new FileInfo(FullPath(newName));
                _current[newName] = (file.Length, file.LastWriteTimeUtc.Ticks);
                _known[newName] = _current[newName];
                source._known[newName] = source._current[newName];
            }
        }

        private void Copy(FileSyncProvider source, string name)
        {
            string from = source.FullPath(name), to = FullPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            using (var input = File.OpenRead(from))
            using (var output = new FileStream(to, FileMode.Create, FileAccess.Write))
            {
                var buffer = new byte[81920];
                long copied = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    copied += read;
                    CopyingFile?.Invoke(this, new CopyingFileEventArgs(name, (int)(copied * 100 / input.Length)));
                }
            }
            File.SetLastWriteTimeUtc(to, File.GetLastWriteTimeUtc(from));
        }

        private bool SameContent(FileSyncProvider source, string name)
        {
            if (source._current[name].Length != _current[name].Length)
                return false;
            if ((_options & FileSyncOptions.CompareFileStreams) == 0)
                return source._current[name].Time == _current[name].Time;
            return File.ReadAllBytes(source.FullPath(name)).SequenceEqual(File.ReadAllBytes(FullPath(name)));
        }

        private bool Unchanged(string name)
        {
            return _known.TryGetValue(name, out var known) && _current.TryGetValue(name, out var current) && known == current;
        }

        private string FullPath(string name)
        {
            return Path.Combine(_root, name);
        }
    }
}
