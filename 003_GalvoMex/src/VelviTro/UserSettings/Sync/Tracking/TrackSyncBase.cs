using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GalvoMex;
using VelviTro.Common;
using VelviTro.UserSettings.Sync.Operations;
using VelviTro.UserSettings.Sync.Scanners;

namespace VelviTro.UserSettings.Sync.Tracking
{
    /// <summary>
    /// Abstract base class TrackSyncBase that emulates synchronisation operations for settings
    /// between a local and a remote folder.
    /// </summary>
    /// <remarks>
    /// Abstract Base class TrackSyncBase contains operations that can be used by all derived classes.
    /// 
    /// Methods:<br />
    /// <see cref="Sync(SettingContainer, DirectionTypes, string, string, bool)"/>, method to synchronize local dir w remote dir in the given direction.
    /// <see cref="SyncDown"/>, method to synchronize down, i.e. copy remote dir to local dir
    /// <see cref="SyncUp"/>, method to synchronize up, i.e. copy local dir to remote dir
    /// <see cref="Sync(SettingContainer, ExtendedFileInfoList, ExtendedFileInfoList)"/>, method to execute sync with per-file logic for the two parameter lists.
    ///
    /// Event handlers:<br />
    /// None<br />
    /// Also see TrackBase for more methods.
    /// </remarks>
    public abstract class TrackSyncBase : TrackBase
    {
        /// <summary>
        /// TrackSyncBase constructor, protected, since there should not be no TrackSyncBase's.
        /// </summary>
        protected TrackSyncBase()
        {
        }

        /// <summary>
        /// Syncronize method, synchronizes the setting in the given direction.
        /// </summary>
        /// <remarks>
        /// Logic
        /// 
        /// get files
        /// scan local files
        /// scan remote files
        /// 
        /// for each file in source
        /// 	rename target-file if needed
        /// 
        /// for each file in source
        /// 	if file not exist in target then copy to target
        /// 
        /// copy main file if source is newer and differs in size
        /// 
        /// for each file in target
        /// 	if file not exist in source then delete target file
        /// 
        /// </remarks>
        /// <param name="container">Container object with setting info.</param>
        /// <param name="direction">Direction for sync action, Remote to local, Local to remote or bothways</param>
        /// <param name="localfolder">Name of local holder for for record path info</param>
        /// <param name="remotefolder">Name of remote holder for for record path info</param>
        public void Sync(SettingContainer container, DirectionTypes direction, string localfolder, string remotefolder, bool simulate = false)
        {
            Simulate = simulate;
            try
            {
                switch (direction)
                {
                    case DirectionTypes.Unknown:
                        ELROVANDiagnostics.TraceError("Trying to sync Somehow");
                        break;
                    case DirectionTypes.RemoteToLocal:
                        SyncDown(container, localfolder, remotefolder);
                        break;
                    case DirectionTypes.LocalToRemote:
                        // SyncUp's target list is built from the manifest that SyncDown writes, so
                        // a sync down that has already run can change what SyncUp treats as
                        // already known remotely.
                        SyncUp(container, localfolder, remotefolder);
                        break;
                    case DirectionTypes.BothWays:
                        // Down runs before up, so remote changes reach the local folder before
                        // local files are pushed. Local files that have no remote counterpart are
                        // deleted in the down pass before the up pass can copy them.
                        SyncDown(container, localfolder, remotefolder);
                        SyncUp(container, localfolder, remotefolder);
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are passed to ExceptionHandler and not rethrown, so a caller cannot tell
                // a failed sync from a successful one.
                ExceptionHandler.HandleException(e);
            }
        }


        /// <summary>
        /// Synchronize down, i.e. restore user settings from remote folder to local folder
        /// </summary>
        /// <param name="container">Container object with setting info.</param>
        /// <param name="localfolder">Name of local folder for for record path info</param>
        /// <param name="remotefolder">Name of remote folder for for record path info</param>
        /// <seealso cref="SyncUp"/>
        private void SyncDown(SettingContainer container, string localfolder, string remotefolder)
        {
            var searchPattern = string.Format(FileFilter, container.FilePattern);

            ELROVANDiagnostics.TraceInfo("Loading files from {2} and {1} with pattern {0} for setting {3}", searchPattern, remotefolder, localfolder, container.Setting);

            var targetFileInfos = CreateFileInfoLists(container, searchPattern, localfolder, SyncLocation.Local, false);
            var sourceFileInfos = CreateFileInfoLists(container, searchPattern, remotefolder, SyncLocation.Remote, false);

            Sync(container, sourceFileInfos, targetFileInfos);

            // The remote state is recorded locally after the down pass, so that a later SyncUp can
            // load it as previous knowledge of the remote folder.
            CreateRemoteManifestLocally(container, localfolder, remotefolder);

            ELROVANDiagnostics.TraceInfo("Finished sync down with pattern {0} from {1} to {2} for setting {3}", searchPattern, remotefolder, localfolder, container.Setting);
        }

        /// <summary>
        /// Synchronize up, i.e. copy local user settings to remote folder
        /// </summary>
        /// <param name="container">Container object with setting info.</param>
        /// <param name="localfolder">Name of local folder fir for record path info</param>
        /// <param name="remotefolder">Name of remote folder for for record path info</param>
        /// <seealso cref="SyncDown"/>
        private void SyncUp(SettingContainer container, string localfolder, string remotefolder)
        {
            var searchPattern = string.Format(FileFilter, container.FilePattern);

            ELROVANDiagnostics.TraceInfo("Loading files from {1} and {2} with pattern {0} for setting {3}", searchPattern, localfolder, remotefolder, container.Setting);

            var sourceFileInfos = CreateFileInfoLists(container, searchPattern, localfolder, SyncLocation.Local, false);

            var targetFileInfos = CreateFileInfoLists(container, searchPattern, remotefolder, SyncLocation.Remote, false);
            bool signatureOk;
            // The manifest is read from the local folder (the true argument), not the remote one.
            // It holds what the remote looked like at the last sync down, and it is merged into
            // the freshly scanned remote list.
            var prevRemoteFileInfos = Manifest.LoadOrCreate(Manifest.ConstructFileFullName(localfolder, container, true), SyncLocation.Remote, container, out signatureOk).Files;    
            ApplyPreviousKnowledge(targetFileInfos, prevRemoteFileInfos);

            Sync(container, sourceFileInfos, targetFileInfos);

            ELROVANDiagnostics.TraceInfo("Finished sync up with pattern {0} from {1} to {2} for setting {3}", searchPattern, localfolder, remotefolder, container.Setting);
        }

        /// <summary>
        /// Synchronize from source to target based on in-data from the two parameters, given 
        /// that a file in source-filelist does not exist in target-filelist, copy that info to target folder.<br /><br />
        /// Target files that have no counterpart in the source are deleted.
        /// </summary>
        /// <param name="container">Setting and file-pattern info</param>
        /// <param name="sourceFileInfos">Container with list of files in source files to sync</param>
        /// <param name="targetFileInfos">Container with list of files in target file</param>
        private void Sync(SettingContainer container, ExtendedFileInfoList sourceFileInfos, ExtendedFileInfoList targetFileInfos)
        {
            try
            {
                foreach (ExtendedFileInfo renamedSource in sourceFileInfos)
                {
                    // Matching uses EqualsWithoutMark, so files that differ only by their mark
                    // count as the same file. A name difference on such a match leads to a rename,
                    // not a copy plus a delete.
                    ExtendedFileInfo currentFile = targetFileInfos.FirstOrDefault(lf => lf.EqualsWithoutMark(renamedSource));
                    if (currentFile != null &&
                        !string.Equals(currentFile.FileInfo.Name, renamedSource.FileInfo.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        var renameFilename = renamedSource.FileInfo.Name;
                        if (!currentFile.FileInfo.Exists)
                            ELROVANDiagnostics.TraceWarning("Skipping rename of '{0}' since it doesn't exist!", currentFile.FileInfo.FullName);
                        else
                            new RenameOperation(targetFileInfos.LogicalLocation, targetFileInfos.BaseFolder, 
                                new MiniFileDigest(currentFile.FileInfo.Name), 
                                new MiniFileDigest(renameFilename)).Execute(Simulate);

                        // The entry is renamed even when the rename was skipped or simulated, so
                        // the copy and delete passes below treat the file as already renamed. The
                        // new FileInfo points at the new name in the target folder.
                        currentFile.FileInfo = new FileInfo(Path.Combine(targetFileInfos.BaseFolder, renameFilename));
                    }
                }

                // Loop through source and determine if a file should be copied
                foreach (var sourceFile in sourceFileInfos)
                {
                    ExtendedFileInfo targetFile = targetFileInfos.FirstOrDefault(lf => lf.EqualsWithoutMark(sourceFile));
                    if (targetFile == null)
                    {
                        var filename = sourceFile.FileInfo.Name;
                        if (!sourceFile.FileInfo.Exists)
                            ELROVANDiagnostics.TraceWarning("Skipping copy of '{0}' since it doesn't exist!", sourceFile.FileInfo.FullName);
                        else
                            new CopyOperation(sourceFileInfos.LogicalLocation, sourceFileInfos.BaseFolder, 
                                new MiniFileDigest(sourceFile.FileInfo.Name), 
                                targetFileInfos.LogicalLocation, targetFileInfos.BaseFolder, 
                                new MiniFileDigest(filename)).Execute(Simulate);

                        // The new entry is added even when the copy was skipped or simulated. This
                        // keeps the delete pass from treating it as an orphan, and the source name
                        // is kept on the target side.
                        targetFileInfos.Add(new ExtendedFileInfo(filename));
                    }
                }

                var targetMainFile = targetFileInfos.MainFile;
                var sourceMainFile = sourceFileInfos.MainFile;

                if (targetMainFile != null && sourceMainFile != null &&
                    targetMainFile.FileInfo.Exists && sourceMainFile.FileInfo.Exists)
                {
                    ELROVANDiagnostics.TraceInfo("  Checking main file '{0}'...", sourceMainFile.FileInfo.FullName);
                    // Result 0 means equal length, so the file is skipped even if the contents
                    // differ. Result 1 means the lengths differ and the source is newer, so the
                    // file is copied. Result 2 means the target is newer or has the same time, so
                    // the file is skipped. For example, a 120-byte source written later than a
                    // 118-byte target gives 1.
                    switch (targetMainFile.FileInfo.Length == sourceMainFile.FileInfo.Length ? 0 : targetMainFile.FileInfo.LastWriteTimeUtc < sourceMainFile.FileInfo.LastWriteTimeUtc ? 1 : 2)
                    {
                        case 1:
                            // This check repeats the Exists test from the enclosing condition, so
                            // the warning branch is never reached here.
                            if (!sourceMainFile.FileInfo.Exists)
                                ELROVANDiagnostics.TraceWarning("Skipping copy of main file '{0}' since it doesn't exist!", sourceMainFile.FileInfo.FullName);
                            else
                                new CopyOperation(sourceFileInfos.LogicalLocation, sourceFileInfos.BaseFolder, 
                                    new MiniFileDigest(sourceMainFile.FileInfo.Name),
                                    targetFileInfos.LogicalLocation, targetFileInfos.BaseFolder,
                                    new MiniFileDigest(targetMainFile.FileInfo.Name)).Execute(Simulate);
                            // A new FileInfo is created so that later reads of length and time are
                            // not served from the cached file state.
                            targetMainFile.FileInfo = new FileInfo(targetMainFile.FileInfo.FullName);
                            break;
                        default:
                            ELROVANDiagnostics.TraceInfo("  Skipping copy of main file: '{0}', '{1}'", targetMainFile.FileInfo.FullName, sourceMainFile.FileInfo.FullName);
                            break;
                    }
                }
                else
                {
                    ELROVANDiagnostics.TraceWarning("Do NOT copy main file from '{0}' to '{2}' since missing status is {1}/{3}",
                        sourceFileInfos.BaseFolder, sourceMainFile == null, targetFileInfos.BaseFolder, targetMainFile == null);
                }

                // The loop walks a snapshot array because targetFileInfos is changed by Remove
                // inside the loop.
                var targetFileArray = new ExtendedFileInfo[targetFileInfos.Count];
                targetFileInfos.CopyTo(targetFileArray);

                /////////////////////////////////////////////////
                // Determine if a file should be deleted,
                // file by file.
                /////////////////////////////////////////////////
                for (int targetIndex = 0; targetIndex < targetFileArray.Length; targetIndex++)
                {
                    var targetFile = targetFileArray[targetIndex];
                    var sourceFile = sourceFileInfos.FirstOrDefault(rf => rf.EqualsWithoutMark(targetFile));

                    // Every source entry has a target by now, so only targets with no source
                    // counterpart get this far.
                    if (sourceFile == null)
                    {
                        if (targetFile.FileInfo.Exists)
                        {
                            new DeleteOperation(targetFileInfos.LogicalLocation, targetFileInfos.BaseFolder, 
                                new MiniFileDigest(targetFile.FileInfo.Name)).Execute(Simulate);
                            // The entry is removed only when a delete was attempted. Entries for
                            // files that do not exist stay in the list.
                            targetFileInfos.Remove(targetFile);
                        }
                        else
                            ELROVANDiagnostics.TraceWarning("Skipping delete of '{0}' since it doesn't exist!", targetFile.FileInfo.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
