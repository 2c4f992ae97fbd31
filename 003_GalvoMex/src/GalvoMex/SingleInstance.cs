namespace GalvoMex
{
    public static class SingleInstance
    {
        /// <summary>
        /// Mutex object
        /// </summary>
        private static System.Threading.Mutex _singleInstanceMutex = null;

        /// <summary>
        /// Flag indicating if this application instance is the first instance
        /// </summary>
        private static bool _isFirstInstance = false;

        /// <summary>
        /// Checks if the instance of the application attempting to start is the first instance. 
        /// If an application instance is already up and running, returns false/unsuccessful, else returns true (success)
        /// </summary>
        /// <returns>True if this instance is the first instance of the application</returns>
        public static bool IsFirstInstance(string mutexName)
        {
            // Only the first call creates the mutex; later calls return the cached result, even
            // with a different name.
            if (_singleInstanceMutex == null)
            {
                // Initial ownership is requested, so the creating process holds the mutex; keeping
                // it in a static field stops it being collected while the process runs.
                _singleInstanceMutex = new System.Threading.Mutex(true, mutexName, out _isFirstInstance);
            }

            return _isFirstInstance;
        }
    }
}
