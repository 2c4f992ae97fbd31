using System;
using GalvoMex;
using System.IO;
using System.Diagnostics;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Locker ensures that protected file systems can only be edited by one process at a time.
    /// When one process takes a lock, other processes fail to get it until the lock is freed.
    /// If the process that took the lock dies, the next process to request a lock will eventually acquire it.
    /// </summary>
    /// <remarks>
    /// Here's how it works:
    ///     When a process tries to get a lock, it checks for the existence of a file.  
    ///     If the file exists and is still being refreshed, the lock attempt fails
    ///     
    ///     If the file does not exist, it takes a lock by writing the file.  It also starts a background timer.
    ///     The timer's job is to push the file's last-write-time into the future periodically.
    /// 
    ///     If the lock-holding process dies, this means 2 things:
    ///         1. The lock-file updates stop coming in and the file's "last-update" falls further into the past
    ///         2. The background timer is gone, too.
    /// 
    ///     When a lock file is found, it checks that the last-update time of the file is still in the future.  If it
    ///     is NOT, it means the lock holder died, so we delete the lock file
    ///     and take the lock ourselves
    /// </remarks>
    public class Locker : IDisposable
    {
        public const string LOCKFILE_EXTENSION = ".lck";
        //=============================================

        private bool _hasLock;
        public bool HasLock
        {
            get { return _hasLock; }
        }

        //------------
        private string _lockFile;
        protected string LockedFileName
        {
            get { return _lockFile; }
        }

        //==============================================
        /// <summary>
        /// Timer used to refresh the lock file's last-write time
        /// </summary>
        private System.Timers.Timer _refreshTimer;

        /// <summary>
        /// Creates a locker for the given path; the lock file is the path with the lock file extension, so a
        /// locked manifest is never taken for its own lock.
        /// </summary>
        public Locker(string path)
        {
            _lockFile = path + LOCKFILE_EXTENSION;
            _refreshTimer = new System.Timers.Timer(1000);
            _refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(_refreshTimer_Elapsed);
        }

        //============================================
        /// <summary>
        /// Internal method to check for the lock file.
        /// </summary>
        protected bool TryLockInternal()
        {
            // Repeat calls from the holder succeed without touching the file.
            if (_hasLock)
                return _hasLock;

            FileInfo localFileInfo = new FileInfo(_lockFile);

            if (localFileInfo.Exists)
            {
                // The contents only feed the trace message, so a failed read leaves this
                // placeholder instead of failing the lock attempt.
                string contents = "<unkonwn>";

                try
                {
                    contents = File.ReadAllText(_lockFile);
                }
                catch { }

                //file exists, check the date
                if (localFileInfo.LastWriteTimeUtc < DateTime.UtcNow)
                {
                    ELROVANDiagnostics.TraceWarning("Killing lock {0} held by {1} (last write at {2})", LockedFileName, contents, localFileInfo.LastWriteTimeUtc.ToSortableString());

                    //We declare ourselves the "owner" of the lock.
                    //Need to continue and try to write our owning state
                    //Only the stale file seen above is deleted, not a lock another process has just written.
                    if (File.GetLastWriteTimeUtc(_lockFile) == localFileInfo.LastWriteTimeUtc)
                        FileOperations.DeleteFile(_lockFile);
                    // Recurses so the take-over goes through the normal write path. If another
                    // process recreates the file in between, the call sees a fresh future
                    // timestamp, or the exclusive create below throws, and it fails instead of
                    // stealing it.
                    return TryLockInternal();
                }
                else
                {
                    //Lock file was already updated recently. Consider a process to be active and running, return as failed.
                    ELROVANDiagnostics.TraceWarning("{0} lock is already in place, held by {1} (last write at {2})", LockedFileName, contents, localFileInfo.LastWriteTimeUtc.ToSortableString());
                }
                return _hasLock;
            }

            //tell the lock who owns it so whoever finds it later knows who holds it.
            Process currentProcess = Process.GetCurrentProcess();
            // The "STALE IN 10 HOURS" text is for readers only; staleness is decided purely by the
            // file's last-write time, which is kept at most about 4 seconds ahead of now.
            string lockContents = string.Format("{3} Locked at {0} by {1}:{2}. STALE IN 10 HOURS", DateTime.UtcNow.ToSortableString(), Environment.MachineName, currentProcess.SessionId, currentProcess.Id);
            // Created exclusively, so of two processes that both found no lock file only one writes it.
            using (StreamWriter writer = new StreamWriter(new FileStream(_lockFile, FileMode.CreateNew)))
                writer.Write(lockContents);
            // The last-write time is set into the future on purpose. Other processes treat the
            // lock as live only while this time is still ahead of their clock, so a holder that
            // stops refreshing goes stale about 4 seconds later.
            File.SetLastWriteTimeUtc(_lockFile, DateTime.UtcNow.AddSeconds(4));

            _hasLock = true;

            return _hasLock;
        }

        //=======================================
        private void _refreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Same 4 second lead as the initial write. The timer interval has to stay well under 4
            // seconds, or the lock looks stale between refreshes.
            DateTime newDateTime = DateTime.UtcNow.AddSeconds(4);

            try
            {
                FileInfo localFileInfo = new FileInfo(_lockFile);

                //file exists, push the date forward
                if (localFileInfo.Exists)
                {
                    localFileInfo.LastWriteTimeUtc = newDateTime;

                    ELROVANDiagnostics.Trace("Lock file {0} last updated to be {1} UTC", LockedFileName, newDateTime.ToSortableString());
                }
                else
                {
                    ELROVANDiagnostics.TraceWarning("Unable to refresh lock. Lock file not found {0}", LockedFileName);
                    // With the file gone the lock can't be kept alive, so refreshing stops.
                    // HasLock stays true until Unlock is called.
                    _refreshTimer.Stop();
                }
            }
            catch (Exception x)
            {
                ELROVANDiagnostics.TraceError("Unable to refresh {0} ({1}) : {2}", LockedFileName, newDateTime.ToSortableString(), x);
            }
        }

        //====================================

        protected void UnlockInternal()
        {
            if (_hasLock)
            {
                // The flag is cleared before the delete, so a delete that throws still leaves this
                // instance unlocked; the file then goes stale and is taken over by the next
                // caller.
                _hasLock = false;
                //Delete the target file
                File.Delete(_lockFile);
            }
        }

        //===================================
        /// <summary>
        /// Attempt to get a lock on the file system
        /// </summary>
        public bool TryLock()
        {
            // Serializes TryLock and Unlock on this instance so the timer is never started and
            // stopped out of order.
            lock (this)
            {
                bool success = false;

                try
                {
                    success = TryLockInternal();

                    //if we got success, kick off the timer!
                    if (success)
                        _refreshTimer.Start();
                }
                catch (Exception)
                {
                    ELROVANDiagnostics.TraceWarning("Locking ERROR.  Threw while locking: {0}", LockedFileName);
                }
                
                return success;
            }
        }

        //=====================================
        public void Unlock()
        {
            lock (this)
            {
                try
                {
                    // The timer is stopped before the file is deleted so a late tick does not try
                    // to refresh the removed file.
                    _refreshTimer.Stop();

                    UnlockInternal();
                }
                catch (Exception)
                {
                    ELROVANDiagnostics.TraceWarning("Unlocking ERROR.  Threw while unlocking: {0}", LockedFileName);
                }
            }
        }
        //===============================================================

        ~Locker()
        {
            // Runs Unlock from the finalizer so a lock still held when the object is collected is
            // released rather than waiting to go stale.
            Dispose(false);
            return;
        }

        private void Dispose(bool isDisposing)
        {
            Unlock();

            //De-extablish the event consumption
            _refreshTimer.Elapsed -= new System.Timers.ElapsedEventHandler(_refreshTimer_Elapsed);
        }
        public void Dispose()
        {
            Dispose(true);
        }

        //===================================

    }
}
