namespace GalvoMex.Diagnostics.Performance
{
    /// <summary>
    /// The null perfromance counter is what will be returned if the 
    /// PerformanceCounterFactory is created incorrectly or if there is bad
    /// data or problems with security rights
    /// </summary>
    public class NullPerformanceCounter : IRESPerformanceCounter
    {
        public NullPerformanceCounter()
        { }

        public long Increment()
        {
            return 0;
        }

        public long IncrementBy(long value)
        {
            // Echoes the amount rather than a running total, so callers cannot rely on the
            // returned value.
            return value;
        }

        public long Decrement()
        {
            return 0;
        }
    }
}
