/*
 * Runs syncing and deleting of capture files between a local and a remote folder as tasks that
 * SynchroniserManager tracks while they run. Each public entry point checks both folders and fills
 * a CaptureTaskParameters, stored in Parameters. It then sets the status to Synchronising and
 * builds a task whose continuation unregisters the setting. Finally it registers itself and runs
 * the task on the calling thread or starts it. The sync task locks both manifests, checks them,
 * then runs four ManifestSyncer passes over file groups 1 to 4, each starting from the manifests
 * the previous pass produced. The delete task locks and hands the work to CaptureFileDeleter.
 */
using GalvoMex;
using VelviTro.Manifests;
using VelviTro.Services.FileService;
using VelviTro.UserSettings;
using VelviTro.UserSettings.Files;
using VelviTro.UserSettings.Sync;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace VelviTro.UserSettings.Sync.Capturing
{
    public class CaptureSynchroniser : Synchroniser
    {
        public CaptureSynchroniser()
        {
        }

        /// <summary>
        /// Holds the task built by the latest call to either entry point; each call replaces it.
        /// </summary>
        internal Task<SyncResult> Task { get; private set; }

        /// <summary>
        /// Deletes capture files for the given direction. Returns a Failed status with no task
        /// started when a folder cannot be made available. Otherwise it returns the shared status
        /// as it stands once Start returns, or once the task has finished when wait is true.
        /// </summary>
        public SyncStatus DeleteCaptureFiles(SettingContainer settingsContainer, DirectionTypes direction,
            string localFolder, string remoteFolder, bool wait)
        {
            // Prepare the folders
            if (!EnsureFolderExists(localFolder))
            {
                return new SyncStatus
                {
                    Status = SyncStatusCode.Failed,
                    Phase = SyncPhase.LocalFolderUnavailable
                };
            }
            if (!EnsureFolderExists(remoteFolder))
            {
                return new SyncStatus
                {
                    Status = SyncStatusCode.Failed,
                    Phase = SyncPhase.RemoteFolderUnavailable
                };
            }

            // Do the actual deletion as indicated
            CaptureTaskParameters taskParameters = new CaptureTaskParameters();
            taskParameters.SettingsContainer = settingsContainer;
            taskParameters.LocalFolder = localFolder;
            taskParameters.RemoteFolder = remoteFolder;
            taskParameters.Direction = direction;
            // Parameters is assigned before the manifest paths are filled in; since it holds the
            // same object, the task still sees those paths.
            this.Parameters = taskParameters;
            // These paths are stored, but DeleteCaptureTask builds its own lock paths from
            // FilePattern instead.
            taskParameters.LocalManifestFile = Manifest.ConstructFileFullName(localFolder, settingsContainer, false);
            taskParameters.RemoteManifestFile = Manifest.ConstructFileFullName(remoteFolder, settingsContainer, false);

            // Set before the task exists, so a caller that does not wait gets Synchronising back
            // rather than an older status.
            UpdateSyncStatus(SyncStatusCode.Synchronising);
            Task = new Task<SyncResult>(p => DeleteCaptureTask(p as CaptureTaskParameters), Parameters);
            // A plain ContinueWith runs on any completion, faulted or not, so the setting is
            // unregistered even when the task fails. It is attached and registration is done
            // before the task starts, so unregistering cannot come before registering.
            Task.ContinueWith((r) => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));
            SynchroniserManager.Instance.RegisterRunning(this);
            if (wait)
            {
                // RunSynchronously runs the task on this thread. The continuation is scheduled
                // separately, so unregistering may still be pending when this method returns.
                Task.RunSynchronously();
            }
            else
            {
                Task.Start();
            }
            // _syncStatus is the field the task updates through UpdateSyncStatus, so its value
            // depends on how far the task has got.
            return _syncStatus;
        }

        /// <summary>
        /// Syncs the capture files of the settings container between the two folders, keeping maxHistoryItems
        /// history copies. Returns a Failed status without starting a task when either folder cannot be made
        /// available; otherwise the status current once the task has started, or once it has finished when
        /// wait is true.
        /// </summary>
        public SyncStatus SynchronizeForCapture(SettingContainer settingsContainer, string localFolder,
            string remoteFolder, int maxHistoryItems, bool wait)
        {
            if (!EnsureFolderExists(localFolder))
            {
                return new SyncStatus { Status = SyncStatusCode.Failed, Phase = SyncPhase.LocalFolderUnavailable };
            }
            if (!EnsureFolderExists(remoteFolder))
            {
                return new SyncStatus { Status = SyncStatusCode.Failed, Phase = SyncPhase.RemoteFolderUnavailable };
            }

            CaptureTaskParameters taskParameters = new CaptureTaskParameters();
            taskParameters.SettingsContainer = settingsContainer;
            taskParameters.LocalFolder = localFolder;
            taskParameters.RemoteFolder = remoteFolder;
            // The same history count goes to each of the four passes; Direction is not set here
            // and keeps its default.
            taskParameters.NumberOfHistoryItemsToKeep = maxHistoryItems;
            taskParameters.LocalManifestFile = Manifest.ConstructFileFullName(localFolder, settingsContainer, false);
            taskParameters.RemoteManifestFile = Manifest.ConstructFileFullName(remoteFolder, settingsContainer, false);
            this.Parameters = taskParameters;

            UpdateSyncStatus(SyncStatusCode.Synchronising);
            Task = new Task<SyncResult>(p => SynchroniseCaptureTask(p as CaptureTaskParameters), Parameters);
            Task.ContinueWith((r) => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));
            SynchroniserManager.Instance.RegisterRunning(this);
            if (wait)
            {
                Task.RunSynchronously();
            }
            else
            {
                Task.Start();
            }
            return _syncStatus;
        }

        /// <summary>
        /// Returns the Executed result of the fourth pass. Returns null when locking fails or an
        /// exception is thrown.
        /// </summary>
        private ManifestSyncResult SynchroniseCaptureTask(CaptureTaskParameters parameters)
        {
            UpdateSyncPhase(SyncPhase.Preparing);

            ManifestSyncResult syncResult = null;

            try
            {
                // Both manifest files are locked together; the using block disposes the locker
                // even when a pass throws.
                using (LockerHelper locker = new LockerHelper(parameters.LocalManifestFile,
                    parameters.RemoteManifestFile))
                {
                    bool locked = locker.Lock();
                    if (locked)
                    {
                        // The out flag from LoadOrCreate is not used.
                        bool dummy;
                        Manifest localManifest = Manifest.LoadOrCreate(parameters.LocalManifestFile, SyncLocation.Local,
                            parameters.SettingsContainer, out dummy);
                        Manifest remoteManifest = Manifest.LoadOrCreate(parameters.RemoteManifestFile, SyncLocation.Remote,
                            parameters.SettingsContainer, out dummy);

                        UpdateSyncPhase(SyncPhase.ManifestsLoaded);
                        // The local manifest is fixed on its own first, because the remote one is
                        // then checked against it.
                        localManifest.VerifyAndFix(null);

                        UpdateSyncPhase(SyncPhase.LocalManifestChecked);
                        remoteManifest.VerifyAndFix(localManifest);

                        UpdateSyncPhase(SyncPhase.RemoteManifestChecked);

                        // A failed file operation turns the outcome into Failed.
                        bool executed = true;

                        // First pass: file group 1
                        FileGroup targetGroup = FileGroup.Group1;
                        // Each pass runs the same steps: Prepare, PrepareFileOperations,
                        // ExecuteSync, then SaveManifests unless simulating.
                        ManifestSyncer syncer = new ManifestSyncer(targetGroup, parameters.NumberOfHistoryItemsToKeep);
                        ELROVANDiagnostics.TraceInfo("ManifestSync with FileGroup={0} HistoryItems={1} to Local '{2}' and Remote '{3}'", targetGroup, parameters.NumberOfHistoryItemsToKeep, localManifest.FilePath, remoteManifest.FilePath);
                        syncer.Prepare(localManifest, remoteManifest);
                        syncer.PrepareFileOperations();
                        executed &= syncer.ExecuteSync(SimulationMode);
                        if (!SimulationMode)
                        {
                            // Only save the manifests if we actually DID perform the sync - 
                            // simulating the sync must not impact the files on disk.
                            syncer.SaveManifests();
                        }
                        // The next pass starts from the manifests this pass produced, so its
                        // changes carry forward.
                        localManifest = syncer.Executed.NewLocalManifest;

                        // Second pass: file group 2
                        remoteManifest = syncer.Executed.NewRemoteManifest;
                        UpdateSyncPhase(SyncPhase.FileGroup1Synchronised);
                        targetGroup = FileGroup.Group2;
                        syncer = new ManifestSyncer(targetGroup, parameters.NumberOfHistoryItemsToKeep);
                        // The group 2 pass is given group 1 as its HistoryDateCutterGroup, and the
                        // group 4 pass is given group 3. The passes for groups 1 and 3 leave it
                        // unset.
                        syncer.HistoryDateCutterGroup = FileGroup.Group1;
                        ELROVANDiagnostics.TraceInfo("ManifestSync with FileGroup={0} HistoryItems={1} to Local '{2}' and Remote '{3}'", targetGroup, parameters.NumberOfHistoryItemsToKeep, localManifest.FilePath, remoteManifest.FilePath);
                        syncer.Prepare(localManifest, remoteManifest);
                        syncer.PrepareFileOperations();
                        executed &= syncer.ExecuteSync(SimulationMode);
                        if (!SimulationMode)
                        {
                            syncer.SaveManifests();
                        }
                        localManifest = syncer.Executed.NewLocalManifest;

                        // Third pass: file group 3
                        remoteManifest = syncer.Executed.NewRemoteManifest;
                        UpdateSyncPhase(SyncPhase.FileGroup2Synchronised);
                        targetGroup = FileGroup.Group3;
                        syncer = new ManifestSyncer(targetGroup, parameters.NumberOfHistoryItemsToKeep);
                        ELROVANDiagnostics.TraceInfo("ManifestSync with FileGroup={0} HistoryItems={1} to Local '{2}' and Remote '{3}'", targetGroup, parameters.NumberOfHistoryItemsToKeep, localManifest.FilePath, remoteManifest.FilePath);
                        syncer.Prepare(localManifest, remoteManifest);
                        syncer.PrepareFileOperations();
                        executed &= syncer.ExecuteSync(SimulationMode);
                        if (!SimulationMode)
                        {
                            syncer.SaveManifests();
                        }
                        localManifest = syncer.Executed.NewLocalManifest;

                        // Fourth pass: file group 4
                        remoteManifest = syncer.Executed.NewRemoteManifest;
                        UpdateSyncPhase(SyncPhase.FileGroup3Synchronised);
                        targetGroup = FileGroup.Group4;
                        syncer = new ManifestSyncer(targetGroup, parameters.NumberOfHistoryItemsToKeep);
                        syncer.HistoryDateCutterGroup = FileGroup.Group3;
                        ELROVANDiagnostics.TraceInfo("ManifestSync with FileGroup={0} HistoryItems={1} to Local '{2}' and Remote '{3}'", targetGroup, parameters.NumberOfHistoryItemsToKeep, localManifest.FilePath, remoteManifest.FilePath);
                        syncer.Prepare(localManifest, remoteManifest);
                        syncer.PrepareFileOperations();
                        executed &= syncer.ExecuteSync(SimulationMode);
                        if (!SimulationMode)
                        {
                            syncer.SaveManifests();
                        }
                        localManifest = syncer.Executed.NewLocalManifest;

                        remoteManifest = syncer.Executed.NewRemoteManifest;
                        UpdateSyncPhase(SyncPhase.FileGroup4Synchronised);

                        // Do a verification of the sync state
                        localManifest.Verify();
                        UpdateSyncPhase(SyncPhase.LocalManifestVerified);
                        remoteManifest.Verify();
                        UpdateSyncPhase(SyncPhase.RemoteManifestVerified);
                        // Saves again through the group 4 syncer after both manifests have been
                        // verified; this is skipped in simulation mode like the earlier saves.
                        if (!SimulationMode)
                        {
                            syncer.SaveManifests();
                        }

                        UpdateSyncPhase(SyncPhase.SynchronisedAndAligned);
                        // The lock is released before the final status is set, so observers see
                        // the outcome only after both manifests are free.
                        locker.Unlock();

                        UpdateSyncPhase(SyncPhase.ManifestsWritten);
                        UpdateSyncStatus(executed ? SyncStatusCode.Synchronised : SyncStatusCode.Failed);

                        // Only reached on success; every failure path leaves syncResult null.
                        syncResult = syncer.Executed;
                    }
                    else
                    {
                        // No manifest has been loaded or changed at this point, so the method
                        // returns null with a Failed status.
                        ELROVANDiagnostics.TraceError("Locking failed. Cannot synchronize Manifests", new object[0]);
                        UpdateSyncStatus(SyncStatusCode.Failed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading, checking or any pass ends the remaining passes. The
                // status becomes Failed and syncResult stays null.
                ExceptionHandler.HandleException(ex);
                UpdateSyncStatus(SyncStatusCode.Failed);
            }
            return syncResult;
        }

        /// <summary>
        /// Always returns a new, empty SyncResult; the outcome is reported only through the sync
        /// status and phases.
        /// </summary>
        private SyncResult DeleteCaptureTask(CaptureTaskParameters parameters)
        {
            SyncResult result = new SyncResult();

            try
            {
                UpdateSyncPhase(SyncPhase.Preparing);
                // The lock paths here are the folder joined with FilePattern plus ".xml", not the
                // paths stored in the parameters.
                string localManifestFile = System.IO.Path.Combine(parameters.LocalFolder, parameters.SettingsContainer.FilePattern + ".xml");
                string remoteManifestFile = System.IO.Path.Combine(parameters.RemoteFolder, parameters.SettingsContainer.FilePattern + ".xml");

                using (LockerHelper locker = new LockerHelper(localManifestFile, remoteManifestFile))
                {
                    bool locked = locker.Lock();
                    if (locked)
                    {
                        UpdateSyncPhase(SyncPhase.PreparingDelete);
                        CaptureFileDeleter deleter = new CaptureFileDeleter();
                        // SimulationMode is passed through, so the deleter itself decides whether
                        // files are really removed.
                        deleter.Delete(parameters.SettingsContainer, parameters.Direction, parameters.LocalFolder, parameters.RemoteFolder, SimulationMode);

                        UpdateSyncPhase(SyncPhase.SynchronisedAndAligned);
                        locker.Unlock();

                        UpdateSyncPhase(SyncPhase.ManifestsWritten);
                        // Synchronised is set whenever Delete returns without throwing.
                        UpdateSyncStatus(SyncStatusCode.Synchronised);
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceError("Locking failed. Cannot delete Capture Files", new object[0]);
                        UpdateSyncStatus(SyncStatusCode.Failed);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                UpdateSyncStatus(SyncStatusCode.Failed);
            }
            return result;
        }
    }
}
