using System;

namespace GalvoMex
{
    /// <summary>
    /// Runs one block chosen by the runtime type of an object, as a switch on type with an optional
    /// default.
    /// </summary>
    public static class TypeSwitch
    {
        #region " Public Static Methods "
        /// <summary>
        /// Activate switch mode and run matching block or default.
        /// Write test expressions as input parameters for Case and Default class methods,
        /// and the associated code blocks as their parameters.
        /// </summary>
        /// <param name="source">Source object</param>
        /// <param name="cases">Sequence of case blocks and (optionally) Default block.</param>
        public static void Do(object source, params CaseInfo[] cases)
        {
            Do(source, false, cases);
        }

        /// <summary>
        /// Activate switch mode and run matching block or default.
        /// Write test expressions as input parameters for Case and Default class methods,
        /// and the associated code blocks as their parameters.
        /// </summary>
        /// <param name="source">Source object</param>
        /// <param name="defaultIfSourceNull">
        /// Activate default action if source is null.
        /// <c>True</c>: Activate.
        /// <c>False</c>: No activation.
        /// </param>
        /// <param name="cases">Sequence of case blocks and (optionally) Default block.</param>
        public static void Do(object source, bool defaultIfSourceNull, params CaseInfo[] cases)
        {
            // Check cases
            if (cases == null)
            {
                // A null array does nothing beyond a trace warning; an empty array reaches the
                // loops and also runs nothing.
                ELROVANDiagnostics.TraceWarning("There is no case.");
                return;
            }

            // Check source object
            if (source == null)
            {
                // With the flag set, only the first Default runs and it receives null; with no
                // Default nothing happens and nothing is traced.
                if (defaultIfSourceNull)
                {
                    // Activate default action if exists
                    foreach (CaseInfo c in cases)
                    {
                        if (c.IsDefault)
                        {
                            c.Action.Invoke(null);
                            return;
                        }
                    }
                    return;
                }

                ELROVANDiagnostics.TraceWarning("Source object is null.");
                return;
            }

            // Start to switch
            Type sourceType = source.GetType();

            bool caseFound = false;
            foreach (CaseInfo c in cases)
            {
                // IsAssignableFrom makes a case match the exact type, any base class or any
                // implemented interface, so list the more specific cases first.
                if (!c.IsDefault && c.Target.IsAssignableFrom(sourceType))
                {
                    c.Action.Invoke(source);
                    caseFound = true;
                    // Only the first matching case runs, even if later cases also match.
                    break;
                }
            }

            // Run the default block only if no case matched.
            if (caseFound == false)
            {
                // If there are several Default entries, only the first one in the array runs; its
                // place in the list does not matter.
                foreach (CaseInfo c in cases)
                {
                    if (c.IsDefault)
                    {
                        c.Action.Invoke(source);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Test expression
        /// </summary>
        /// <typeparam name="T">Target type</typeparam>
        /// <param name="action">Block to execute if expression test success</param>
        /// <returns>Expression wrapper incapsulated in CaseInfo class</returns>
        public static CaseInfo Case<T>(Action action)
        {
            // The object is ignored, so this form only signals that the type matched.
            return new CaseInfo()
            {
                Target = typeof(T),
                Action = ((x) => action())
            };
        }

        /// <summary>
        /// Test expression
        /// </summary>
        /// <typeparam name="T">Target type</typeparam>
        /// <param name="action">Block to execute if expression test success</param>
        /// <returns>Expression wrapper incapsulated in CaseInfo class</returns>
        public static CaseInfo Case<T>(Action<T> action)
        {
            // The cast cannot fail in Do, since a case runs only when T is assignable from the
            // object's type.
            return new CaseInfo()
            {
                Target = typeof(T),
                Action = ((x) => action((T)x))
            };
        }

        /// <summary>
        /// Default function implementation
        /// </summary>
        /// <param name="action">Method equivalent</param>
        /// <returns>Expression wrapper incapsulated in CaseInfo class</returns>
        public static CaseInfo Default(Action action)
        {
            return new CaseInfo()
            {
                IsDefault = true,
                Action = ((x) => action())
            };
        }

        /// <summary>
        /// Default function implementation
        /// </summary>
        /// <typeparam name="T">Same type as source type</typeparam>
        /// <param name="action">Method equivalent</param>
        /// <returns>Expression wrapper incapsulated in CaseInfo class</returns>
        public static CaseInfo Default<T>(Action<T> action)
        {
            // Unlike Case, nothing checks T before the call; an object that is not a T throws
            // InvalidCastException here.
            return new CaseInfo()
            {
                IsDefault = true,
                Action = ((x) => action((T)x))
            };
        }
        #endregion


        #region " Public Classes "
        /// <summary>
        /// Case info class
        /// </summary>
        public class CaseInfo
        {
            /// <summary>
            /// Is default case
            /// </summary>
            public bool IsDefault { get; set; }

            /// <summary>
            /// Target type
            /// </summary>
            public Type Target { get; set; }

            /// <summary>
            /// Delegate to execute in success case
            /// </summary>
            public Action<object> Action { get; set; }
        }
        #endregion
    }
}
