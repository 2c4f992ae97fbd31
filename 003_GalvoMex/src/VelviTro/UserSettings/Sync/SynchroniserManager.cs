using System;
using System.Collections.Generic;
using GalvoMex;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Holds the running synchroniser of each settings container, and the last status of those that ended,
    /// so that a status request can answer for both.
    /// </summary>
    public class SynchroniserManager : Singleton<SynchroniserManager>
    {
        private readonly Dictionary<Guid, Synchroniser> _running = new Dictionary<Guid, Synchroniser>();
        private readonly Dictionary<Guid, SyncStatus> _lastStatus = new Dictionary<Guid, SyncStatus>();

        private SynchroniserManager()
        {
        }

        public void RegisterRunning(Synchroniser synchroniser)
        {
            lock (_running)
            {
                _running[synchroniser.Parameters.SettingsContainer.Setting] = synchroniser;
            }
        }

        public void UnregisterRunning(Guid settingsContainer)
        {
            lock (_running)
            {
                Synchroniser synchroniser;
                if (_running.TryGetValue(settingsContainer, out synchroniser))
                {
                    _running.Remove(settingsContainer);
                    _lastStatus[settingsContainer] = synchroniser.GetSyncStatus();
                }
            }
        }

        /// <summary>
        /// Returns the live status of the running synchroniser, else the last status kept, else null.
        /// </summary>
        public SyncStatus GetStatus(Guid settingsContainer)
        {
            lock (_running)
            {
                Synchroniser synchroniser;
                SyncStatus status;
                if (_running.TryGetValue(settingsContainer, out synchroniser))
                    return synchroniser.GetSyncStatus();
                return _lastStatus.TryGetValue(settingsContainer, out status) ? status : null;
            }
        }
    }
}
