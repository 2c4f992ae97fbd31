using System;
using System.IO;
using GalvoMex;
using VelviTro.UserSettings.Sync.Operations;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Handles synchronisation of files between two locations.
    /// </summary>
    public abstract class Synchroniser
    {
        #region Fields

        /// <summary>
        /// Used to report status information back from the sync phases.
        /// </summary>
        protected readonly SyncStatus _syncStatus = new SyncStatus();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="Synchroniser"/> class.
        /// </summary>
        public Synchroniser()
        {
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Ensure that a folder exists before syncing.
        /// </summary>
        /// <param name="folder">the folder to ensure exists.</param>
        /// <returns>true if the folder exists, false if something went wrong.</returns>
        protected bool EnsureFolderExists(string folder)
        {
            bool exists = false;
            try
            {
                // The directory is created only when it is missing. The result reflects the
                // created directory's state.
                exists = Directory.Exists(folder);
                if (!exists)
                {
                    DirectoryInfo dirInfo;
                    dirInfo = Directory.CreateDirectory(folder);
                    ELROVANDiagnostics.TraceWarning("Did not find device specific home directory {0}, Creating it", folder);
                    exists = dirInfo.Exists;
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and swallowed. Callers must check the false return instead of
                // catching.
                ELROVANDiagnostics.TraceFatal("Error during creation of device specific users folder: {0}", ex.ToString());
            }
            return exists;
        }

        #endregion

        #region SyncStatus

        /// <summary>
        /// Updates <see cref="_syncStatus"/> with the specific code and synchronises the status.
        /// </summary>
        /// <param name="status">The status code to set.</param>
        protected void UpdateSyncStatus(SyncStatusCode status)
        {
            // Keeps the current phase and changes only the status, while still raising the change
            // event.
            this.UpdateSyncStatusAndPhase(status, this._syncStatus.Phase);
        }

        /// <summary>
        /// Updates <see cref="_syncStatus"/> with the specific phase and synchronises the status.
        /// </summary>
        /// <param name="phase">The phase to set.</param>
        protected void UpdateSyncPhase(SyncPhase phase)
        {
            // Keeps the current status and changes only the phase.
            this.UpdateSyncStatusAndPhase(this._syncStatus.Status, phase);
        }

        /// <summary>
        /// Updates <see cref="_syncStatus"/> with the specific code and phase and synchronises the status.
        /// </summary>
        /// <param name="status">The status code to set.</param>
        /// <param name="phase">The phase to set.</param>
        protected void UpdateSyncStatusAndPhase(SyncStatusCode status, SyncPhase phase)
        {
            ELROVANDiagnostics.TraceDebug("Updating SyncStatus: {0}, {1}", status, phase);
            this._syncStatus.Status = status;
            this._syncStatus.Phase = phase;

            // The handler is copied to a local before the null check, so it cannot become null
            // between the check and the call.
            var eHandler = this._statusChanged;
            if (eHandler != null)
            {
                var sea = new SynchronisationEventArgs();
                // Listeners receive the shared status instance, not a snapshot, so later updates
                // change what they already hold.
                sea.Status = this._syncStatus;
                eHandler(this, sea);
            }
        }

        /// <summary>
        /// Returns the current status.
        /// </summary>
        public SyncStatus GetSyncStatus()
        {
            // Returns the live instance, which later updates keep changing.
            return this._syncStatus;
        }

        #endregion SyncStatus

        #region Properties

        /// <summary>
        /// Use <see cref="SyncTaskParameters"/> to specify the required synchronisation parameters.
        /// </summary>
        public SyncTaskParameters Parameters { get; protected set; }

        /// <summary>
        /// Set <see cref="SimulationMode"/> to true if you would like to simulate the synchronisation. 
        /// Operations are then written to the log, but you will see that no changes are actually made.
        /// </summary>
        public bool SimulationMode { get; set; }

        #endregion Properties

        #region Service Modifiers

        /// <summary>
        /// Used to coordinate local and global lock files.
        /// </summary>
        protected class LockerHelper : IDisposable
        {
            private readonly Locker _localLock;
            private readonly Locker _remoteLock;

            /// <summary>
            /// Names the local and remote lock files; Lock obtains them.
            /// </summary>
            public LockerHelper(string localLockFile, string remoteLockFile)
            {
                // The lockers only name their lock files here; Lock takes the local lock before
                // the remote one and releases the local one again when the remote one fails.
                _localLock = new Locker(localLockFile);
                
                _remoteLock = new Locker(remoteLockFile);
            }

            /// <summary>
            /// Wraps locks that are already held. Either one may be null, and Unlock skips it.
            /// </summary>
            public LockerHelper(Locker localLock, Locker remoteLock)
            {
                _localLock = localLock;
                _remoteLock = remoteLock;
            }

            /// <summary>
            /// Takes the local lock, then the remote one; if the remote one cannot be had, the local one is
            /// released again.
            /// </summary>
            public bool Lock()
            {
                if (_localLock != null && !_localLock.TryLock())
                    return false;
                if (_remoteLock == null || _remoteLock.TryLock())
                    return true;
                if (_localLock != null)
                    _localLock.Unlock();
                return false;
            }
            /// <summary>
            /// Unlocks local and global lock files.
            /// </summary>
            public void Unlock()
            {
                // Local is released before remote. Unlock may run both explicitly and through
                // Dispose, so repeat calls go to Locker.Unlock again.
                if (_localLock != null)
                    _localLock.Unlock();
                
                if (_remoteLock != null)
                    _remoteLock.Unlock();
            }

            /// <summary>
            /// Allows a using block to release both locks when a sync run ends, including on
            /// exceptions.
            /// </summary>
            public void Dispose()
            {
                Unlock();
            }
        }
        #endregion
		
		/// <summary>
        /// The event handler for status changed events.
        /// </summary>
        private EventHandler<SynchronisationEventArgs> _statusChanged;

        /// <summary>
        /// Raised on each status or phase update.
        /// </summary>
        public event EventHandler<SynchronisationEventArgs> StatusChanged
        {
            add { _statusChanged += value; }
            remove { _statusChanged -= value; }
        }
    

    } // Class Synchroniser

    /// <summary>
    /// Carries the synchroniser's status object itself, not a copy.
    /// </summary>
    public class SynchronisationEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SynchronisationEventArgs"/> class.
        /// </summary>
        public SynchronisationEventArgs()
        {
            
        }

        /// <summary>
        /// The status of the synchronisation process.
        /// </summary>
        public SyncStatus Status { get; set; }

    }

} // Namespace VelviTro.UserSettings.Sync
