/*
 * Synchronises the top-level files of a local and a remote folder, plus one printer preferences
 * file in a subfolder, while a lock is held on both folders. SynchronizeForFiles checks both
 * folders, stores the parameters, registers itself as running, and runs SynchroniseFilesTask on
 * the calling thread or in the background. A continuation calls UnregisterRunning when the task
 * ends. Under the lock, the task runs one pass for a one-way request, or an upload pass followed
 * by a download pass for a bidirectional one. Each pass lists both folders, builds copy,
 * do-nothing and delete operations, and executes them; after a download it also saves a copy of
 * the remote manifest locally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalvoMex;
using VelviTro.UserSettings.Sync.Capturing;
using VelviTro.UserSettings.Sync.Operations;

namespace VelviTro.UserSettings.Sync.Files
{
    public class OtherFilesSynchroniser : Synchroniser
    {
        /// <summary>
        /// Path relative to each sync folder. It names the only file outside the top level that is
        /// synchronised, and it is recognised by this suffix in listings, operations and cleanup.
        /// </summary>
        private const string KLUDGED_PrinterPreferences_FILE = @"UserPref\PrinterPreferences.dat";
        /// <summary>
        /// Combined with each folder to give the lock files. Listed files ending in this name plus
        /// Locker.LOCKFILE_EXTENSION are left out of every pass.
        /// </summary>
        private const string LOCKFILENAME = "WMSYNC";

        /// <summary>
        /// Replaced on each call to SynchronizeForFiles.
        /// </summary>
        internal Task<SyncResult> Task { get; private set; }

        /// <summary>
        /// Returns _syncStatus as it stands once the task has finished (wait true) or just after it
        /// has started (wait false). A missing folder returns a new Failed status instead, and
        /// nothing is registered or started.
        /// </summary>
        public SyncStatus SynchronizeForFiles(
            DirectionTypes direction, string localFolder, string remoteFolder,
            bool wait)
        {
            if (!this.EnsureFolderExists(localFolder))
            {
                return new SyncStatus { Phase = SyncPhase.FailedStartingSourceFolderNotExists, Status = SyncStatusCode.Failed };
            }
            if (!this.EnsureFolderExists(remoteFolder))
            {
                return new SyncStatus { Status = SyncStatusCode.Failed, Phase = SyncPhase.FailedStartingTargetFolderNotExists };
            }

            // A new container with a fresh Guid and an empty name. Its Setting is the key passed
            // to UnregisterRunning when the task ends.
            SettingContainer settingsContainer = new SettingContainer(Guid.NewGuid(), String.Empty);

            Parameters = new FilesTaskParameters
                {
                    SettingsContainer = settingsContainer,
                    Direction = direction,
                    LocalFolder = localFolder,
                    RemoteFolder = remoteFolder
                };

            this.UpdateSyncStatus(SyncStatusCode.Running);

            // The task is created unstarted, so the continuation and the registration are in place
            // before any work runs.
            Task = new Task<SyncResult>(SynchroniseFilesTask, Parameters);
            // A ContinueWith with default options runs whether the task completes or faults, so
            // the run is unregistered in both cases.
            Task.ContinueWith(t => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));

            // Registering before Start means the manager knows of this run before the continuation
            // can unregister it.
            Singleton<SynchroniserManager>.Instance.RegisterRunning(this);

            if (wait)
                Task.RunSynchronously();
            else
                Task.Start();

            return _syncStatus;
        }

        private SyncResult SynchroniseFilesTask(object o)
        {
            // Adapts the task's object state to the typed overload.
            return SynchroniseFilesTask(o as FilesTaskParameters);
        }

        private SyncResult SynchroniseFilesTask(FilesTaskParameters parameters)
        {
            // Returned as created; the outcome is reported only through UpdateSyncStatus.
            var syncResult = new SyncResult();

            this.UpdateSyncPhase(SyncPhase.LaunchingSynchronizationProcess);

            try
            {
                string localLockFile = Path.Combine(parameters.LocalFolder, LOCKFILENAME);
                string remoteLockFile = Path.Combine(parameters.RemoteFolder, LOCKFILENAME);

                // The using block disposes the lock helper even when a pass throws.
                using (var locker = new LockerHelper(localLockFile, remoteLockFile))
                {
                    if (locker.Lock())
                    {
                        // A bidirectional request runs as an upload followed by a download. The
                        // direction is then set back so the parameters keep the caller's request.
                        if (parameters.Direction == DirectionTypes.Bidirectional)
                        {
                            parameters.Direction = DirectionTypes.LocalToRemote;
                            SynchroniseFilesOneDirection(parameters);
                            parameters.Direction = DirectionTypes.RemoteToLocal;
                            SynchroniseFilesOneDirection(parameters);
                            parameters.Direction = DirectionTypes.Bidirectional;
                        }
                        else
                        {
                            this.SynchroniseFilesOneDirection(parameters);
                        }

                        // Phases advance to completed only after every pass has run and the lock
                        // is released.
                        this.UpdateSyncPhase(SyncPhase.CompletingSynchronizationProcess);
                        locker.Unlock();
                        this.UpdateSyncPhase(SyncPhase.SynchronizationProcessCompleted);
                        this.UpdateSyncStatus(SyncStatusCode.Completed);
                    }
                    else
                    {
                        // If the lock cannot be taken, no pass runs and the status becomes Failed.
                        ELROVANDiagnostics.TraceError("Unable to lock at this time, cancelling this time synchronization");
                        this.UpdateSyncStatus(SyncStatusCode.Failed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from listing, manifests or operations ends the run with a Failed
                // status; the empty result is still returned.
                ExceptionHandler.HandleException(ex);

                this.UpdateSyncStatus(SyncStatusCode.Failed);
            }
            return syncResult;
        }

        private void SynchroniseFilesOneDirection(FilesTaskParameters parameters)
        {
            Manifest previousManifest = null;
            List<FileDigest> previousKnowledge;
            List<FileOperationBase> detectedChanges = null;
            DirectionTypes direction;

            this.UpdateSyncPhase(SyncPhase.RetrievingCurrentSettings);
            
            // Only top-level files are listed. Names ending in ".nsync" or the lock file name are
            // excluded, compared case-insensitively.
            var localFiles = Directory.GetFiles(parameters.LocalFolder, "*", SearchOption.TopDirectoryOnly)
                .Where(path => !path.EndsWith(".nsync", StringComparison.CurrentCultureIgnoreCase) && !path.EndsWith(LOCKFILENAME + Locker.LOCKFILE_EXTENSION, StringComparison.CurrentCultureIgnoreCase))
                .Select(@file => new FileInfo(@file))
                .ToList();

            UpdateSyncPhase(SyncPhase.RetrievingTargetSettings);

            var remoteFiles = Directory.GetFiles(parameters.RemoteFolder, "*", SearchOption.TopDirectoryOnly)
                .Where(path => !path.EndsWith(".nsync", StringComparison.CurrentCultureIgnoreCase) && !path.EndsWith(LOCKFILENAME + Locker.LOCKFILE_EXTENSION, StringComparison.CurrentCultureIgnoreCase))
                .Select(@file => new FileInfo(@file))
                .ToList();

            // We track the local and the remote preference file.
            string localPreferencesFile = Path.Combine(parameters.LocalFolder, KLUDGED_PrinterPreferences_FILE);
            // The preferences file lives in a subfolder, so the top-level listing cannot already
            // contain it; it is appended here when present.
            if (FileOperations.FileExists(localPreferencesFile))
                localFiles.Add(new FileInfo(localPreferencesFile));

            string remotePreferencesFile = Path.Combine(parameters.RemoteFolder, KLUDGED_PrinterPreferences_FILE);
            if (FileOperations.FileExists(remotePreferencesFile))
                remoteFiles.Add((new FileInfo(remotePreferencesFile)));

            // The name is "." plus the machine name. It builds the local manifest path both when
            // an upload loads it and when a download writes it, so an upload reads what the last
            // download saved.
            var localSettingsIdentifier = new SettingContainer(
                    Guid.Empty,
                    string.Format(".{0}", Environment.MachineName));

            // Only uploads consult the manifest. On a first bidirectional run the upload finds no
            // manifest and stops; the download that follows writes one.
            if (parameters.Direction == DirectionTypes.LocalToRemote)
            {
                bool signatureOk;
                previousManifest = Manifest.Load(
                    Manifest.ConstructFileFullName(parameters.LocalFolder, localSettingsIdentifier, false),
                    SyncLocation.Remote,
                    out signatureOk);

                // With no manifest, the pass ends with status Completed and performs no copy or
                // delete. In a bidirectional run the download pass still follows.
                if (previousManifest == null)
                {
                    string error = "Something goes wrong!! The local manifest is not available, skipping the synchronization of the folder '{0}'";
                    ELROVANDiagnostics.TraceError(error, parameters.LocalFolder);
                    this.UpdateSyncStatus(SyncStatusCode.Completed);
                    return;
                }

                // The remote list is reshaped to the files the manifest knows, which limits the
                // deletes cleanup can add on the remote side.
                previousKnowledge = previousManifest.Files;

                // The locally stored copy of the remote manifest describes the previously synchronized remote files.
                ApplyPreviousKnowledge(remoteFiles, previousKnowledge, parameters.RemoteFolder);
            }

            UpdateSyncPhase(SyncPhase.DetectingDifferences);

            detectedChanges = DetectChanges(parameters, localFiles, remoteFiles);

            // Copies are detected first; cleanup then adds deletes for target files that no copy
            // or do-nothing operation covers.
            direction = parameters.Direction;

            // Complete the sync logical operations (to execute), by deleting additional files on the target directory.
            switch (direction)
            {
                // On download, every listed local file with no counterpart in the remote list is
                // deleted.
                case DirectionTypes.RemoteToLocal:
                    UpdateSyncPhase(SyncPhase.CleanupLocalFolder);
                    CleanupTarget(detectedChanges, SyncLocation.Local, localFiles);
                    break;
                // On upload, only files in the reshaped remote list can be deleted, so remote
                // files never seen by a previous download are kept.
                case DirectionTypes.LocalToRemote:
                    UpdateSyncPhase(SyncPhase.CleanupRemoteFolder);
                    CleanupTarget(detectedChanges, SyncLocation.Remote, remoteFiles);
                    break;
            }

            // All operations run in list order: copies and do-nothing first, then deletes, each
            // given the SimulationMode flag.
            detectedChanges.ForEach(operation => operation.Execute(SimulationMode));

            // After a download, store a copy of the remote manifest in the Local folder.
            if (parameters.Direction == DirectionTypes.RemoteToLocal)
                this.CreateRemoteManifestLocally(localSettingsIdentifier, parameters.LocalFolder, parameters.RemoteFolder);
        }

        /// <summary>
        /// Reads the manifest at the remote folder's path and runs VerifyAndFix. It then points the
        /// manifest at the local folder's path and saves it there unless in simulation mode.
        /// </summary>
        private Manifest CreateRemoteManifestLocally(
            SettingContainer container,
            string localfolder, string remotefolder)
        {
            var manifest = new ManifestOtherFiles(SyncLocation.Remote, Manifest.ConstructFileFullName(remotefolder, container, false), container);

            manifest.VerifyAndFix(null);

            manifest.FilePath = Manifest.ConstructFileFullName(localfolder, container, false);

            manifest.Info = string.Format("Manifest generated by Octopus Sync - {0} - {1}", remotefolder, DateTime.UtcNow.ToSortableString());

            if (this.SimulationMode == false)
                manifest.Save(true, true);

            return manifest;
        }

        /// <summary>
        /// Example: remote files {a, b, c} and a manifest listing {a, d}. The missing d is added as
        /// a FileInfo under the folder, then b and c are removed, leaving {a, d}. Names are matched
        /// case-insensitively, ignoring folders.
        /// </summary>
        private static void ApplyPreviousKnowledge(List<FileInfo> currentKnowledge, List<FileDigest> previousKnowledge, string folder)
        {
            // Add the previously known files which are missing from the current files.
            foreach (var prevFile in previousKnowledge)
            {
                // The stored filename is taken relative to the target folder, so a file added back
                // here is looked for, and deleted, in that folder.
                var prevRemoteFileInfo = new FileInfo(Path.Combine(folder, prevFile.Filename));

                // First, find the old file in the current files of the target storage..
                var localFoundFile = currentKnowledge.Find(r => String.Equals(r.Name, prevRemoteFileInfo.Name, StringComparison.OrdinalIgnoreCase));

                // A file added here does not exist on disk, so DetectCopyOperations cannot report
                // it as unchanged.
                if (localFoundFile == null)
                {
                    ELROVANDiagnostics.TraceInfo(@"The file ""{0}"" exists in the previousKnowledge set but not in currentKnowledge."
                            + " It needs to be successfully re-synced in the further processing stages (Adding this file to the currentKnowledge).",
                        prevRemoteFileInfo.Name);

                    currentKnowledge.Add(prevRemoteFileInfo);
                }
            }

            var newFiles = new List<FileInfo>();

            // Now find the current files which did not exist in the previous knowledge.
            foreach (var currentFile in currentKnowledge)
            {
                // Current files the manifest does not list are collected first and removed after
                // the loop, because removing while enumerating currentKnowledge would throw.
                if (previousKnowledge.Exists(r => String.Equals(r.Filename, currentFile.Name, StringComparison.OrdinalIgnoreCase)) == false)
                {
                    ELROVANDiagnostics.TraceInfo(@"The file ""{0}"" exists in the targetFiles folder, but has not been previously synchronized (Removing this file from the sync).", currentFile.FullName);
                    newFiles.Add(currentFile);
                }
            }

            // Remove the new current files from the currentKnowledge.
            foreach (var newFile in newFiles)
                currentKnowledge.Remove(newFile);
        }

        /// <summary>
        /// Complete the sync logical operations (to execute), by deleting additional files on the target directory.
        /// </summary>
        private static void CleanupTarget(
            List<FileOperationBase> detectedChanges, SyncLocation logicalLocation,
            IEnumerable<FileInfo> fileNames)
        {
            // Builds the set of target names already covered by an operation. The preferences file
            // is keyed by its relative path, so a top-level file with the same short name does not
            // shield it, or the reverse.
            var skipFiles = new List<string>();
            foreach (var operation in detectedChanges)
            {
                var fileName = operation.Target.Filename;
                if (operation.TargetPath.EndsWith(KLUDGED_PrinterPreferences_FILE))
                    fileName = KLUDGED_PrinterPreferences_FILE;
                skipFiles.Add(fileName);
            }

            // Evaluated lazily in the loop below. It reads skipFiles, which is complete by then,
            // and enumerates fileNames, not detectedChanges, so the adds below do not disturb it.
            var unknownList = fileNames.Where(fileInfo => skipFiles.Contains(fileInfo.FullName.EndsWith(KLUDGED_PrinterPreferences_FILE) ? KLUDGED_PrinterPreferences_FILE : fileInfo.Name) == false);

            foreach (var file in unknownList)
            {
                // The delete uses the file's own directory, so the preferences file is removed
                // from its subfolder, not from the top level.
                detectedChanges.Add(
                    new DeleteOperation(
                        logicalLocation,
                        file.DirectoryName,
                        new MiniFileDigest
                        {
                            Filename = file.Name
                        }));
            }
        }

        /// <summary>
        /// Returns one operation per source file: a copy to the target folder, or nothing to do when the
        /// target holds a file of that name with the same length and write time. The printer preferences
        /// file keeps its relative path on the target.
        /// </summary>
        private static IEnumerable<FileOperationBase> DetectCopyOperations(
            SyncLocation sourceLocation, List<FileInfo> sourceFiles,
            SyncLocation targetLocation, string targetFolder, List<FileInfo> targetFiles)
        {
            foreach (var sourceFile in sourceFiles)
            {
                var targetName = sourceFile.FullName.EndsWith(KLUDGED_PrinterPreferences_FILE) ? KLUDGED_PrinterPreferences_FILE : sourceFile.Name;
                // The target is matched by short name only, case-insensitively; the first match in
                // the list is used.
                var targetFile = targetFiles.Find(t => String.Equals(t.Name, sourceFile.Name, StringComparison.OrdinalIgnoreCase));

                // Example: source and target both 120 bytes and written at the same UTC time gives
                // do-nothing. A different length or time, no match, or a target that no longer
                // exists on disk gives a copy.
                if (targetFile != null && targetFile.Exists && targetFile.Length == sourceFile.Length && targetFile.LastWriteTimeUtc == sourceFile.LastWriteTimeUtc)
                    yield return new DoNothingOperation(targetLocation, targetFolder, new MiniFileDigest { Filename = targetName });
                else
                    yield return new CopyOperation(sourceLocation, sourceFile.DirectoryName, new MiniFileDigest { Filename = sourceFile.Name },
                        targetLocation, targetFolder, new MiniFileDigest { Filename = targetName });
            }
        }

        /// <summary>
        /// Handles only one-way directions; Bidirectional throws, so callers split it into two
        /// passes first.
        /// </summary>
        private static List<FileOperationBase> DetectChanges(
            FilesTaskParameters parameters,
            List<FileInfo> localFiles, List<FileInfo> remoteFiles)
        {
            // Detect changes from Local to Remote, from Remote to Local depending on plugin parameters.
            var detectedChanges = new List<FileOperationBase>();

            DirectionTypes direction = parameters.Direction;

            switch (direction)
            {
                case DirectionTypes.RemoteToLocal:
                    // Detect changes from Remote to Local.
                    detectedChanges.AddRange(DetectCopyOperations(SyncLocation.Remote, remoteFiles, SyncLocation.Local, parameters.LocalFolder, localFiles));
                    break;
                case DirectionTypes.LocalToRemote:
                    // Detect changes from Local to Remote.
                    detectedChanges.AddRange(DetectCopyOperations(SyncLocation.Local, localFiles, SyncLocation.Remote, parameters.RemoteFolder, remoteFiles));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return detectedChanges;
        }

        /// <summary>
        /// Carries only a file name, which is all the operations built in this class are given.
        /// </summary>
        private class MiniFileDigest : IFileDigest
        {
            public string Filename { get; set; }
        }
    }
}
