namespace GalvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// This class help keep track of disposable instances throughout the application.
    /// </summary>
    /// <remarks>
    /// It is used to leverage tracking disposable instances which are not properly disposed
    /// of when the application exits. The code calls to Register and Unregister for disposable
    /// objects will be included in the DEBUG configuration but removed from RELEASE.
    /// </remarks>
    internal static class DisposableHelper
    {
        /// <summary>
        /// The sub-routines in this class are only active in this configuration of the application.
        /// </summary>
        private const string CONDITIONAL_SYMBOL = "DEBUG";

        /// <summary>
        /// List of all the disposable object registered by other classes.
        /// </summary>
        private static readonly Dictionary<IDisposable, Object> _disposables = new Dictionary<IDisposable, Object>(new ObjectReferenceEqualityComparer<IDisposable>());

        /// <summary>
        /// Hooks the exit report once per AppDomain, the first time the type is touched, on the
        /// ProcessExit event of the current AppDomain, default or not.
        /// </summary>
        static DisposableHelper()
        {
            // On application exit, check all *alive* disposable objects for undisposed owner
            if (!AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                AppDomain.CurrentDomain.ProcessExit += OnExit;
            }
            else
            {
                AppDomain.CurrentDomain.ProcessExit += OnExit;
            }
        }

        /// <summary>
        /// Anything still in the dictionary at exit was registered and never unregistered, so it is
        /// reported as undisposed.
        /// </summary>
        private static void OnExit(Object sender, EventArgs e)
        {
            // With every tracked object unregistered there is nothing to report, and no break or
            // output happens.
            if (_disposables.Count == 0)
            {
                return;
            }

            // Stops in the debugger first so the leftover instances can be inspected while they
            // are still alive.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            Debug.WriteLine("\r\n[Allocated Disposables]\r\n\r\n");
            // Only the type name of each object is written, so two leaked instances of one type
            // produce two identical lines.
            foreach (IDisposable disposable in _disposables.Keys)
            {
                Debug.WriteLine("[{0}]\r\n\r\n", disposable.GetType().FullName);
            }
            Debug.Flush();
        }

        /// <summary>
        /// Add a disposable object to the currently tracked in use list.
        /// </summary>
        /// <param name="disposable"></param>
        [Conditional(CONDITIONAL_SYMBOL)]
        public static void Register(IDisposable disposable)
        {
            // The indexer rather than Add, so registering the same instance twice does not throw.
            // One Unregister then removes it.
            _disposables[disposable] = null;
        }

        /// <summary>
        /// Remove a disposable object from the currently tracked in use list.
        /// </summary>
        /// <param name="disposable"></param>
        [Conditional(CONDITIONAL_SYMBOL)]
        public static void Unregister(IDisposable disposable)
        {
            _disposables.Remove(disposable);
        }

        #region IEqualityComparer
        /// <summary>
        /// Compares keys by reference so that two distinct objects whose Equals override says they
        /// match are still tracked separately.
        /// </summary>
        private sealed class ObjectReferenceEqualityComparer<T> : IEqualityComparer<T>
        {
            #region Methods

            public bool Equals(T x, T y)
            {
                return Object.ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                if (obj == null)
                {
                    throw new ArgumentNullException("obj");
                }
                // The hash comes from the reference too, so an object whose own hash changes
                // while registered is still found by Unregister.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }

            #endregion Methods 
        }
        #endregion
    }
}
