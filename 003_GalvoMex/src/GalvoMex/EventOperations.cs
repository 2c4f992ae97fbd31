/*
 * Helpers for raising and clearing EventHandler<T> events. InvokeOnCallerThread calls each
 * subscriber separately and runs it on the subscriber's own thread when its target implements
 * ISynchronizeInvoke and reports InvokeRequired. It swallows each subscriber's exception so the
 * rest still run. RemoveCallers strips the subscribers from a caller-owned event field passed by
 * ref.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex
{
    public static class EventOperations {
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "The subscribers are responsible for unsubscribing.")]
        public static void InvokeOnCallerThread<T>(EventHandler<T> handler, object sender, T e)
            where T: EventArgs {
            if (handler == null) {
                return;
            }

            // Walking the invocation list, rather than invoking the multicast delegate once, gives
            // each subscriber its own target check and its own try/catch.
            foreach (Delegate subscriber in handler.GetInvocationList()) {
                var ev = (EventHandler<T>)subscriber;
                var syncInvoke = ev.Target as ISynchronizeInvoke;

                try
                {
                    if (syncInvoke == null || !syncInvoke.InvokeRequired)
                    {
                        ev.Invoke(sender, e);
                    }
                    else
                    {
                        // Invoke blocks until the target's thread has run the handler.
                        syncInvoke.Invoke(ev, new object[] { sender, e });
                    }

                } catch { }
            }
        }

        public static void RemoveCallers<T>(ref EventHandler<T> handler)
            where T: EventArgs {
            if (handler == null) {
                return;
            }

            try {
                Delegate[] delegates = handler.GetInvocationList();

                for (int i = 0; i < delegates.Length; i++) {
                    EventHandler<T> subscriber = delegates[i] as EventHandler<T>;

                    if (subscriber != null) {
                        // The handler is passed by reference, so this removes the subscriber
                        // from the caller's event field.
                        handler -= subscriber;
                    }
                }
            } catch { }
        }
    }
}
