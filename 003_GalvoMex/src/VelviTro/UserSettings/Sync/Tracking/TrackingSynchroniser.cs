/*
 * Runs a tracking sync or a tracking delete for one settings container between a local and a
 * remote folder, as a Task that runs either on the calling thread or in the background. Both
 * public methods check the folders, store the parameters, register the instance with
 * SynchroniserManager, mark it IN_PROGRESS and start the task. A continuation unregisters the
 * instance afterwards. Each task takes a lock pair across both folders, then runs TrackFilesSync
 * and TrackRegistrySync, or TrackFileDeleter, updating the phase and status as it goes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using GalvoMex;
using VelviTro.UserSettings.Sync.Capturing;
using SyncTrackingTaskParameters = VelviTro.UserSettings.Sync.Files.FilesTaskParameters;

namespace VelviTro.UserSettings.Sync.Tracking
{
    public class TrackingSynchroniser : Synchroniser
    {
        #region Properties

        /// <summary>
        /// Holds the most recently created task; each call to either public method replaces it.
        /// </summary>
        internal Task<SyncResult> Task { get; private set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Delete a synchronization using the tracking strategy
        /// </summary>
        /// <param name="settingsContainer"></param>
        /// <param name="direction"></param>
        /// <param name="localFolder"></param>
        /// <param name="remoteFolder"></param>
        /// <param name="wait">True, it blocks until operations has completed. DOESNT RETURN THE ACTUAL SYNC STATUS JUST CHECK MAIN STATUS</param>
        /// <returns></returns>
        public SyncStatus DeleteTracking(SettingContainer settingsContainer, DirectionTypes direction, string localFolder, string remoteFolder, bool wait)
        {

            // When EnsureFolderExists returns false for the local folder, the call fails early
            // with phase UNKNOWN_EMPTY, before anything is registered.
            if (!EnsureFolderExists(localFolder))
            {
                return new SyncStatus() { Status = SyncStatusCode.Failed, Phase = SyncPhase.UNKNOWN_EMPTY };
            }

            if (!EnsureFolderExists(remoteFolder))
            {
                return new SyncStatus() { Status = SyncStatusCode.Failed, Phase = SyncPhase.OUT_FAILEDFOLDERREMOTE };
            }

            // The parameters are kept on the instance and also handed to the task as its state
            // object, which the lambda casts back.
            Parameters = new SyncTrackingTaskParameters() { SettingsContainer = settingsContainer, LocalFolder = localFolder, RemoteFolder = remoteFolder, Direction = direction };

            // The instance is registered before the task exists. The continuation below removes it
            // by the container's Setting once the task has finished, whether the task succeeded or
            // failed.
            SynchroniserManager.Instance.RegisterRunning(this);
            UpdateSyncStatus(SyncStatusCode.IN_PROGRESS);

            if (wait)
            {
                Task = new Task<SyncResult>(o => DeleteTrackingTask(o as SyncTrackingTaskParameters), Parameters);
                
                // ContinueWith schedules the continuation as a separate task, so even in wait mode
                // the unregistration may not have happened when this method returns.
                Task.ContinueWith(t => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));
                
                // The task body runs on this thread, so its phase and status updates are made
                // before the return below.
                Task.RunSynchronously();
            }
            else
            {
                Task = new Task<SyncResult>(o => DeleteTrackingTask(o as SyncTrackingTaskParameters), Parameters);
                
                Task.ContinueWith(t => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));

                // The task starts on the thread pool and this method returns at once, so the
                // status returned below may still be IN_PROGRESS.
                Task.Start();
                
            }
            return _syncStatus;
        }


        /// <summary>
        /// Synchronize 
        /// </summary>
        /// <param name="settingsContainer"></param>
        /// <param name="direction"></param>
        /// <param name="localFolder"></param>
        /// <param name="remoteFolder"></param>
        /// <param name="wait">True, it blocks until operations has completed. DOESNT RETURN THE ACTUAL SYNC STATUS JUST CHECK MAIN STATUS</param>
        /// <returns></returns>
        public SyncStatus SynchronizeForTracking(SettingContainer settingsContainer, DirectionTypes direction, string localFolder, string remoteFolder, bool wait)
        {
            // Uses the same folder checks and failure phases as DeleteTracking.
            if (!EnsureFolderExists(localFolder))
                return new SyncStatus() { Status = SyncStatusCode.Failed, Phase = SyncPhase.UNKNOWN_EMPTY };

            if (!EnsureFolderExists(remoteFolder))
            {
                return new SyncStatus() { Status = SyncStatusCode.Failed, Phase = SyncPhase.OUT_FAILEDFOLDERREMOTE };
            }

            Parameters = new SyncTrackingTaskParameters() { SettingsContainer = settingsContainer, LocalFolder = localFolder, RemoteFolder = remoteFolder, Direction = direction };

            SynchroniserManager.Instance.RegisterRunning(this);
            UpdateSyncStatus(SyncStatusCode.IN_PROGRESS);

            if (wait)
            {
                // Wait and non-wait handling match DeleteTracking; only the task body differs.
                Task = new Task<SyncResult>(o => SynchroniseTrackingTask(o as SyncTrackingTaskParameters), Parameters);
                Task.ContinueWith(t => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));
                Task.RunSynchronously();
            }
            else
            {
                Task = new Task<SyncResult>(o => SynchroniseTrackingTask(o as SyncTrackingTaskParameters), Parameters);
                Task.ContinueWith(t => SynchroniserManager.Instance.UnregisterRunning(settingsContainer.Setting));
                Task.Start();
                
            }
            return _syncStatus;
        }


        #endregion
        #region Private Methods

        private SyncResult SynchroniseTrackingTask(SyncTrackingTaskParameters parameters)
        {
            // The result is never filled in; callers learn the outcome through the sync status,
            // not through this value.
            SyncResult result = new SyncResult();
            try
            {
                UpdateSyncPhase(SyncPhase.UNKNOWN_LOCK);
                // Each folder gets one lock file per container, so a FilePattern of "Office" gives
                // "Office.lock" in both. The using block disposes the locker even when an
                // exception leaves it.
                string locallocker = Path.Combine(parameters.LocalFolder, parameters.SettingsContainer.FilePattern + ".lock");
                string remotelocker = Path.Combine(parameters.RemoteFolder, parameters.SettingsContainer.FilePattern + ".lock");

                using (var locker = new LockerHelper(locallocker, remotelocker))
                {
                    // If the lock cannot be taken, nothing is synced and the status becomes
                    // Failed.
                    if (!locker.Lock())
                    {
                        ELROVANDiagnostics.TraceError("Failed to lock in SynchroniseTrackingTask");
                        UpdateSyncStatus(SyncStatusCode.Failed);
                        return result;
                    }
                    // Initialize
                    
                    var syncFiles = new TrackFilesSync();

                    // Sync files
                    UpdateSyncPhase(SyncPhase.IN_SYNCHRONIZE_FILES);
                    // Files are synced before registry entries, and SimulationMode is passed
                    // through to each sync.
                    syncFiles.Sync(parameters.SettingsContainer, parameters.Direction, parameters.LocalFolder, parameters.RemoteFolder, SimulationMode);

                    // Sync registry
                    UpdateSyncPhase(SyncPhase.IN_SYNCHRONIZE_REGISTRY);
                    var syncRegistry = new TrackRegistrySync();
                    syncRegistry.Sync(parameters.SettingsContainer, parameters.Direction, parameters.LocalFolder, parameters.RemoteFolder, SimulationMode);
                    UpdateSyncPhase(SyncPhase.UNKNOWN_UNLOCK);
                    // The lock is released explicitly before the status becomes Success. On an
                    // exception this call is skipped and only the locker's disposal runs.
                    locker.Unlock();
                    UpdateSyncPhase(SyncPhase.IN_END);
                    UpdateSyncStatus(SyncStatusCode.Success);
                }
            }
            catch (Exception ex)
            {
                // An exception that reaches here, whether from locking or syncing, sets the status
                // to Failed.
                ExceptionHandler.HandleException(ex);
                UpdateSyncStatus(SyncStatusCode.Failed);
            }

            return result;
        }


        private SyncResult DeleteTrackingTask(SyncTrackingTaskParameters parameters)
        {
            SyncResult result = new SyncResult();
            try
            {
                UpdateSyncPhase(SyncPhase.UNKNOWN_LOCK);
                string locallocker = Path.Combine(parameters.LocalFolder, parameters.SettingsContainer.FilePattern + ".lock");
                string remotelocker = Path.Combine(parameters.RemoteFolder, parameters.SettingsContainer.FilePattern + ".lock");

                using (var locker = new LockerHelper(locallocker, remotelocker))
                {
                    if (!locker.Lock())
                    {
                        ELROVANDiagnostics.TraceError("Failed to lock in SynchroniseTrackingTask");
                        UpdateSyncStatus(SyncStatusCode.Failed);
                        return result;
                    }
                    // Initialize

                    var deleteFiles = new TrackFileDeleter();
                    
                    // Delete files matching the destination "zombie" tracks
                    // Zombie tracks are target folder tracks which doesnt match source folder tracks

                    UpdateSyncPhase(SyncPhase.IN_DELETE);
                    // TrackFileDeleter handles its own exceptions, so a failed deletion still
                    // reaches the Success status below.
                    deleteFiles.Delete(parameters.SettingsContainer, parameters.Direction, parameters.LocalFolder, parameters.RemoteFolder, SimulationMode);

                    UpdateSyncPhase(SyncPhase.UNKNOWN_UNLOCK);
                    locker.Unlock();
                    UpdateSyncPhase(SyncPhase.IN_END);
                    UpdateSyncStatus(SyncStatusCode.Success);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                UpdateSyncStatus(SyncStatusCode.Failed);
            }

            return result;
        }
        #endregion
    }
}
