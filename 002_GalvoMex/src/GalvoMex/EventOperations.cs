namespace GalvoMex
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Helper methods for marshalling event calls back to the consumers thread.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is mostly useful for windows forms since winforms consumers may rely on the
    /// OnClick events running on the same thread as they reside in controls
    /// which were only constructed in the UI thread.
    /// </para>
    /// <para>These methods are safe to be called from any weakly typed event system:</para>
    /// <code> void OnSomethingThatCausesEvent(SomethingThatCausesEventArgs args)
    /// {
    ///     if(SomeEvent != null)
    ///     {
    ///         EventOperations.InvokeOnCallerThread(SomeEvent, this, new SomeEventArgs());
    ///     }
    /// }</code>
    /// </remarks>
    internal static class EventOperations
    {
        #region Public Methods

        /// <summary>
        /// Invoke all handlers to an event handler on the thread of the handler callee.
        /// </summary>
        /// <typeparam name="T">
        /// The type of EventArgs being fired by the event handler being called on the
        /// caller's thread.
        /// </typeparam>
        /// <param name="handler">
        /// The actual strongly-typed event-handler chain to be called on the caller thread.
        /// </param>
        /// <param name="sender">The raising source object.</param>
        /// <param name="e">The calling arguments to the event handler.</param>
        /// <remarks>
        /// This will invoke the event-handler across all callers and provide a consistent
        /// thread-safe way for UI control consumers to respond to notifications.
        /// </remarks>
        public static void InvokeOnCallerThread<T>(
            EventHandler<T> handler,
            Object sender,
            T e)
            where T : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            // Each subscriber is handled on its own so that each can be marshalled to its own
            // thread and a throwing subscriber does not stop the rest.
            var invokes = handler.GetInvocationList();
            foreach (var invoke in invokes)
            {
                var eh = (EventHandler<T>)invoke;
                try
                {
                    // run each handler invocation separately to detect the caller context
                    var synchronizeInvoke = eh.Target as ISynchronizeInvoke;
                    // Only targets that implement ISynchronizeInvoke, such as controls, are
                    // marshalled. Static handlers have a null Target and always run on the raising
                    // thread.
                    if (synchronizeInvoke != null && synchronizeInvoke.InvokeRequired)
                    {
                        // Pass exceptions through to caller
                        synchronizeInvoke.Invoke(eh, new[] { sender, e });
                    }
                    else
                    {
                        // Just call this directly.
                        eh(sender, e);
                    }
                }
                catch
                {
                    // Ignore all exceptions on purpose.
                }
            }
        }

        /// <summary>
        /// Remove all invokable caller references to an event from a handler.
        /// </summary>
        /// <typeparam name="T">
        /// The strongly-typed parameter-type passed to callers raising
        /// the event.
        /// </typeparam>
        /// <param name="handler">The handler to be cleaned-up.</param>
        public static void RemoveCallers<T>(ref EventHandler<T> handler)
            where T : EventArgs
        {
            // A null chain means there are no subscribers, so there is nothing to do.
            if (handler == null)
            {
                return;
            }

            try
            {
                var invokes = handler.GetInvocationList();
                foreach (var invoke in invokes)
                {
                    var eventInvoke = invoke as EventHandler<T>;
                    if (eventInvoke != null)
                    {
                        // handler is passed by reference, so the caller's event field loses its
                        // subscribers.
                        handler -= eventInvoke;
                    }
                }
            }
            catch
            {
                // Ignore exceptions.
            }
        }
        #endregion
    }
}
