/*
 * Holds two process-wide performance counters for the trace queue: one counts the log items
 * waiting in the queue, the other tracks how many items are processed per second. The static
 * constructor runs once, before either property is first read. It calls CreateCategory and then
 * CreateCounters, so both counters already exist when a caller reads them. Both counters belong to
 * the same category and use an empty instance name, and the properties simply return the stored
 * fields.
 */
using GalvoMex.Diagnostics.Performance;

namespace GalvoMex.Diagnostics
{
    /// <summary>
    /// Maintains all <see cref="CounterType"/> type counters for trace queue.
    /// </summary>
    internal static partial class TraceQueueCounterManager
    {
        #region Constants and Fields

        private const string CATEGORY_NAME = @"ELROVAN Diagnostics";
        private const string COUNTER_NAME_NUMBER_OF_LOG_ITEMS = @"#log items in queue";
        private const string COUNTER_NAME_NUMBER_OF_LOG_ITEMS_PERSECOND =
            @"log items processed /sec";

        private static IRESPerformanceCounter _queuedLogItemsCounter;
        private static IRESPerformanceCounter _processedLogItemsCounter;
        #endregion Constants and Fields

        #region Constructors

        static TraceQueueCounterManager()
        {
            // CreateCategory runs before CreateCounters, so the category named by CATEGORY_NAME is
            // set up before the counters that refer to it are created.
            CreateCategory();
            CreateCounters();
        }

        private static void CreateCounters()
        {
            // no instance name is needed, there is only a single queue within a process.
            _queuedLogItemsCounter = PerformanceCounterFactory.Create(
                CATEGORY_NAME, 
                COUNTER_NAME_NUMBER_OF_LOG_ITEMS, 
                string.Empty);

            _processedLogItemsCounter =
                PerformanceCounterFactory.Create(
                    CATEGORY_NAME, COUNTER_NAME_NUMBER_OF_LOG_ITEMS_PERSECOND, string.Empty);
        }

        #endregion Constructors

        #region Properties

        public static IRESPerformanceCounter QueuedLogItemsCounter
        {
            get { return _queuedLogItemsCounter; }
        }

        public static IRESPerformanceCounter ProcessedLogItemsCounter
        {
            get { return _processedLogItemsCounter; }
        }

        #endregion
    } // class
} // namespace
