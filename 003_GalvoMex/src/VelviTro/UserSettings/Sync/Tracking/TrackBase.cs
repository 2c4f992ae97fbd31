using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GalvoMex;

namespace VelviTro.UserSettings.Sync.Tracking
{
    /// <summary>
    /// Base class of the track file synchronisers and of the track file deleter: lists a container's
    /// track files and keeps the knowledge of the remote folder in the local .upm2 manifest.
    /// </summary>
    public abstract class TrackBase
    {
        /// <summary>
        /// The file filter, with {0} standing for the container's file pattern.
        /// </summary>
        protected abstract string FileFilter { get; }

        /// <summary>
        /// When set, operations are only logged and no file is changed.
        /// </summary>
        public bool Simulate { get; set; }

        /// <summary>
        /// Lists the files of a folder that match the filter. With ignoreMissingFolder a missing folder
        /// gives an empty list; otherwise it throws.
        /// </summary>
        protected ExtendedFileInfoList CreateFileInfoLists(SettingContainer container, string filter, string folder, SyncLocation logicalLocation, bool ignoreMissingFolder)
        {
            var result = new ExtendedFileInfoList() { LogicalLocation = logicalLocation, BaseFolder = folder, Filter = filter };
            if (ignoreMissingFolder && !Directory.Exists(folder))
                return result;

            result.AddRange(Directory.GetFiles(folder, filter).Select(f => new ExtendedFileInfo(f)));
            ELROVANDiagnostics.TraceDebug("Found {0} files with filter '{1}' in '{2}' for setting {3}", result.Count, filter, folder, container.Setting);
            return result;
        }

        /// <summary>
        /// Merges what was known of the target folder at the last sync down into its current list:
        /// known files of this list's filter that are gone are added back (so they are neither copied
        /// nor deleted again), and current files that were never known are left out (so files another
        /// client added are not deleted).
        /// </summary>
        protected void ApplyPreviousKnowledge(ExtendedFileInfoList currentKnowledge, List<FileDigest> previousKnowledge)
        {
            var known = previousKnowledge.Where(p => currentKnowledge.MatchesFilter(p.Filename)).ToList();

            foreach (var prevFile in known)
            {
                if (!currentKnowledge.Exists(c => string.Equals(c.FileInfo.Name, prevFile.Filename, StringComparison.OrdinalIgnoreCase)))
                {
                    ELROVANDiagnostics.TraceInfo("The file '{0}' was known in '{1}' but is gone, keeping it in the sync", prevFile.Filename, currentKnowledge.BaseFolder);
                    currentKnowledge.Add(new ExtendedFileInfo(Path.Combine(currentKnowledge.BaseFolder, prevFile.Filename)));
                }
            }

            currentKnowledge.RemoveAll(c =>
            {
                bool isNew = !known.Exists(p => string.Equals(p.Filename, c.FileInfo.Name, StringComparison.OrdinalIgnoreCase));
                if (isNew)
                    ELROVANDiagnostics.TraceInfo("The file '{0}' has not been synchronised before, leaving it out of the sync", c.FileInfo.FullName);
                return isNew;
            });
        }

        /// <summary>
        /// Writes the container's track files of the remote folder, of every kind, into the local .upm2
        /// manifest, which a later sync up reads as its previous knowledge of the remote folder. Both
        /// passes write this one file, so each writes all kinds.
        /// </summary>
        protected void CreateRemoteManifestLocally(SettingContainer container, string localfolder, string remotefolder)
        {
            var manifest = Manifest.Create(SyncLocation.Remote, localfolder, container, true);

            foreach (var f in CreateFileInfoLists(container, container.FilePattern + "-*", remotefolder, SyncLocation.Remote, false))
                manifest.AddFile(new FileDigest(f.FileInfo.Name, f.FileInfo.Length, f.FileInfo.LastWriteTimeUtc));

            if (!Simulate)
                manifest.Save(true, true);
        }

        /// <summary>
        /// A digest that carries only a file name, which is all the operations need here.
        /// </summary>
        protected class MiniFileDigest : IFileDigest
        {
            public MiniFileDigest(string filename)
            {
                this.Filename = filename;
            }

            public string Filename { get; set; }
        }
    }
}
