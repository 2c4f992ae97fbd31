using System;
using System.Diagnostics;

namespace GalvoMex.Diagnostics
{
    internal static partial class TraceQueueCounterManager
    {
        /// <summary>
        /// Registers the trace queue category with its two counters when it does not exist yet. Without the right
        /// to do so the counters stay unavailable and the factory hands out null counters.
        /// </summary>
        private static void CreateCategory()
        {
            try
            {
                if (PerformanceCounterCategory.Exists(CATEGORY_NAME)) return;

                var counters = new CounterCreationDataCollection
                {
                    new CounterCreationData(COUNTER_NAME_NUMBER_OF_LOG_ITEMS, string.Empty, PerformanceCounterType.NumberOfItems32),
                    new CounterCreationData(COUNTER_NAME_NUMBER_OF_LOG_ITEMS_PERSECOND, string.Empty, PerformanceCounterType.RateOfCountsPerSecond32)
                };
                PerformanceCounterCategory.Create(CATEGORY_NAME, string.Empty, PerformanceCounterCategoryType.SingleInstance, counters);
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Unable to create performance counter category {0} ({1})", CATEGORY_NAME, ex.Message);
            }
        }
    }
}
