/*
 * Tracks registered IDisposable instances that have not yet been unregistered, and breaks into an
 * attached debugger at app-domain unload or process exit if any remain. Register and Unregister
 * edit one shared static set keyed by object identity. Because of [Conditional("DEBUG")], calls to
 * them and to Install are dropped wherever DEBUG is not defined at compile time, so the set stays
 * empty and no exit handler is hooked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace GalvoMex {
    public static class DisposableHelper {
        private sealed class ObjectReferenceEqualityComparer<T> : IEqualityComparer<T> {
            public ObjectReferenceEqualityComparer() {
            }

            public bool Equals(T x, T y) {
                return object.ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj) {
                if (obj == null) {
                    throw new ArgumentNullException("obj");
                }

                // The identity hash keeps instances that override Equals or GetHashCode as
                // separate entries.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        private const string CONDITIONAL_SYMBOL = "DEBUG";

        private static readonly Dictionary<IDisposable, object> _disposables;

        static DisposableHelper() {
            _disposables = new Dictionary<IDisposable, object>(new ObjectReferenceEqualityComparer<IDisposable>());
            Install();
        }

        [Conditional(CONDITIONAL_SYMBOL)]
        private static void Install() {
            AppDomain.CurrentDomain.DomainUnload += OnExit;
            AppDomain.CurrentDomain.ProcessExit += OnExit;
        }

        private static void OnExit(object sender, EventArgs e) {
            if (_disposables.Count == 0) {
                return;
            }

            if (Debugger.IsAttached) {
                Debugger.Break();
            }

            foreach (var disposable in _disposables.Keys) {
            }
        }

        [Conditional(CONDITIONAL_SYMBOL)]
        public static void Register(IDisposable disposable) {
            // Assigning through the indexer makes a repeat registration of the same instance
            // harmless, and one Unregister then removes it.
            _disposables[disposable] = null;
        }

        [Conditional(CONDITIONAL_SYMBOL)]
        public static void Unregister(IDisposable disposable) {
            _disposables.Remove(disposable);
        }
    }
}
