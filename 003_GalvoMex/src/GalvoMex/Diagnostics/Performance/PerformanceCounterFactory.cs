using System;
using System.Diagnostics;

namespace GalvoMex.Diagnostics.Performance
{
    /// <summary>
    /// Always returns a counter and never null, so callers need no null checks.
    /// </summary>
    public static class PerformanceCounterFactory
    {
        public static IRESPerformanceCounter Create(string categoryName, string counterName)
        {
            // "." selects the local machine, and the counter is writable.
            return Create(categoryName, counterName, ".", false);
        }

        /// <summary>
        /// A writable counter on the local machine for the given instance of a multi-instance category; an empty
        /// instance name is for a single-instance category.
        /// </summary>
        public static IRESPerformanceCounter Create(string categoryName, string counterName, string instanceName)
        {
            IRESPerformanceCounter pc = Create(categoryName, counterName, ".", false);
            if (pc is ELROVANPerformanceCounter counter)
            {
                counter.InstanceName = instanceName;
            }
            return pc;
        }

        /// <summary>
        /// Performance counter factory that accepts the category and counter and the machine description
        /// and readability
        /// </summary>
        /// <param name="categoryName">The name of the category from Performance Monitoring</param>
        /// <param name="counterName">The name of the counter from Performance Monitoring</param>
        /// <param name="machine">The name of the machine to use -- in general this can be sent as '.' because it uses the current
        /// machine</param>
        /// <param name="readOnly"></param>
        /// <returns></returns>
        public static IRESPerformanceCounter Create(string categoryName, string counterName, string machine, bool readOnly)
        {

            IRESPerformanceCounter pc = null;
            try
            {
                // Category and counter are both looked up on the given machine.
                if (PerformanceCounterCategory.Exists(categoryName, machine))
                {
                    if (PerformanceCounterCategory.CounterExists(counterName, categoryName, machine))
                    {
                        pc = new ELROVANPerformanceCounter(categoryName, counterName, machine, readOnly);
                    }
                }
                // Covers a missing category or a missing counter.
                if (pc == null)
                {
                    pc = new NullPerformanceCounter();
                }
            }
            catch (Exception ex)
            {
                // Errors such as missing access rights are traced as a warning, not rethrown, and
                // counting silently becomes a no-op.
                ELROVANDiagnostics.TraceWarning(string.Format("An exception occurred while trying to create a performance counter for category = {0}, counter = {1}, and exception is {2}",
                  categoryName, counterName, ex.ToString()));
                pc = new NullPerformanceCounter();
            }
            return pc;
        }
    }
}
