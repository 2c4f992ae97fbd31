/*
 * HandleException turns an exception into one text message and hands it to every registered
 * ExceptionSink, and Exception does the forwarding for a message that is already built. The
 * message joins the line number read from the exception's trace text, the throwing method's type
 * and name, the caller extra text and the nearest frame from a module whose company name matches
 * this assembly's. A full list of those frames is added when a flag, an attached debugger or a
 * registry value asks for it. The static constructor reads the company name and registers the
 * event log sink, and every later sink change goes through _lockMe.
 */
namespace GalvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Security.Principal;
    using System.Text;
    using Microsoft.Win32;
    using GalvoMex.ExceptionHandling;

    /// <summary>
    /// Provides methods for handling exceptions with the GalvoMex library.
    /// </summary>
    /// <remarks>
    /// <para>
    /// By default this class has a Sink pre-registered which writes to the Windows
    /// exception log.
    /// </para>
    /// </remarks>
    internal static class ExceptionHandler
    {
        #region Declarations

        /// <summary>
        /// The main list of exception sinks to be used for each exception.
        /// </summary>
        private static readonly List<ExceptionSink> _exceptionSinks;

        /// <summary>
        /// The lock object used to serialize access into the sinks list.
        /// </summary>
        private static readonly Object _lockMe = new Object();

        /// <summary>
        /// Default to the company name of this assembly, which is constant.
        /// </summary>
        private static readonly String _companyName;
        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the first use of the class, so the list exists before AddExceptionSink
        /// is called below, and _companyName is set before GetStackTrace compares module company
        /// names with it.
        /// </summary>
        static ExceptionHandler()
        {
            _exceptionSinks = new List<ExceptionSink>();

            object[] attributes = typeof(ExceptionHandler).Assembly.GetCustomAttributes(
                typeof(AssemblyCompanyAttribute), false);
            // An assembly without AssemblyCompanyAttribute yields an empty array, which falls back
            // to a constant name and writes a trace line.
            if (attributes.Length > 0 && attributes[0] != null)
            {
                _companyName = (attributes[0] as AssemblyCompanyAttribute).Company;
            }
            else
            {
                _companyName = "Repute Software Inc.";
                Trace.WriteLine(ResourceStringProvider.awo(239));
            }

            // The event log sink is present by default; ClearExceptionSinks or
            // RemoveExceptionSink<EventLogExceptionSink>() take it out.
            AddExceptionSink(new EventLogExceptionSink());
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// When true, HandleException always appends the full frame list, and GetStackTrace treats
        /// every module whose version info can be read as matching, whatever its company name.
        /// </summary>
        public static bool IncludeFullStacktrace { get; set; }

        /// <summary>
        /// Contains uses the sink's Equals, so with default reference equality only the same
        /// instance is refused; two instances of one sink type are both added.
        /// </summary>
        public static void AddExceptionSink(ExceptionSink sink)
        {
            lock (_lockMe)
            {
                if (!_exceptionSinks.Contains(sink))
                {
                    _exceptionSinks.Add(sink);
                }
            }
        }

        /// <summary>
        /// The type must match exactly, so sinks derived from T stay; only the first match is
        /// removed, so a second sink of type T remains.
        /// </summary>
        public static void RemoveExceptionSink<T>()
            where T : ExceptionSink
        {
            lock (_lockMe)
            {
                var match = _exceptionSinks.Find(sink => sink.GetType() == typeof(T));
                if (match != null)
                {
                    _exceptionSinks.Remove(match);
                }
            }
        }

        public static void ClearExceptionSinks()
        {
            lock (_lockMe)
            {
                _exceptionSinks.Clear();
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Logs an exception to all registered sinks.
        /// </summary>
        /// <param name="message">
        /// The message to describe the exception.
        /// </param>
        /// <param name="source">The name
        /// of the procedure causing the exception.
        /// </param>
        public static void Exception(string message, string source)
        {
            // The trace line is written even when no sinks are registered.
            Trace.WriteLine(message, source);

            // The list is copied under _lockMe, so adding or removing a sink meanwhile does not
            // break this loop.
            ExceptionSink[] sinks;
            lock (_lockMe) sinks = _exceptionSinks.ToArray();
            foreach (var sink in sinks)
            {
                sink.LogException(message, source);
            }
        }

        public static void HandleException(Exception ex)
        {
            HandleException(ex, String.Empty);
        }

        public static void HandleException(Exception ex, String extraInfo)
        {
            // Stays -1 in the message when the trace text has no ":line " marker, as when no
            // symbols were loaded.
            int lineNumber = -1;
            String procedure = String.Empty;
            String extra = String.Empty;
            String message = String.Empty;
            String stackTrace = String.Empty;
            bool includeFullStackTrace = false;

            try
            {
                // A never-thrown exception has a null StackTrace, and a null TargetSite fails the
                // next lines; the outer catch then ends the call with nothing logged.
                int i = ex.StackTrace.IndexOf(":line ");
                if (i > -1)
                {
                    // Only the digits after the first frame's line marker are read; the rest of
                    // the trace follows them.
                    Int32.TryParse(new String(ex.StackTrace.Substring(i + 6).TakeWhile(Char.IsDigit).ToArray()), out lineNumber);
                }

                extra = String.Concat(extraInfo, ResourceStringProvider.awo(370), ex.Message);
                procedure = ex.TargetSite.DeclaringType.Name + ResourceStringProvider.awo(374) + ex.TargetSite.Name;
                stackTrace = GetStackTrace(ex, true);

                // Falls back to the shorter format when no frame matched or the nearest matching
                // frame is the throwing method itself.
                if (procedure != stackTrace && stackTrace != String.Empty)
                {
                    message = String.Format(ResourceStringProvider.awo(376), stackTrace, lineNumber.ToString(), procedure, extra);
                }
                else
                {
                    message = String.Format(ResourceStringProvider.awo(411), procedure, lineNumber.ToString(), extra);
                }

                includeFullStackTrace = IncludeFullStacktrace || Debugger.IsAttached;
                if (!includeFullStackTrace)
                {
                    try
                    {
                        // A missing key gives a null key and a value stored as a non-integer fails
                        // the cast; both are caught and leave the flag false.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ResourceStringProvider.awo(441), false))
                        {
                            includeFullStackTrace = 1 == (int)key.GetValue(ResourceStringProvider.awo(455), 0, RegistryValueOptions.None);
                        }
                    }
                    catch
                    {
                    }
                }

                if (includeFullStackTrace)
                {
                    message += String.Format(ResourceStringProvider.awo(470), ResourceStringProvider.awo(480), GetStackTrace(ex, false));
                }

                // The process name becomes the source passed to each sink, so the event log sink
                // files entries under it.
                Exception(message, Process.GetCurrentProcess().ProcessName);
            }
            catch (Exception)
            {
                // no-op.
            }
        }

        /// <summary>
        /// Walks the current thread's stack, captured with file information when this is called,
        /// not the exception's own trace. With firstOnly it returns the first matching frame's type
        /// and method text; otherwise it returns a newline-separated list in which consecutive
        /// identical entries are collapsed with a count. A failure returns whatever was built so
        /// far.
        /// </summary>
        private static string GetStackTrace(Exception ex, bool firstOnly)
        {
            StringBuilder stackTrace = new StringBuilder();
            try
            {
                var st = new StackTrace(true);
                string sTrace = String.Empty;
                string sTrackTrace = String.Empty;
                int repeats = 0;

                var companyNameCache = new Dictionary<string, bool>();

                bool companyMatch = false;
                int frameIndex = 0;
                StackFrame frame;
                MethodBase method;

                // Skip the frames of this class.
                do
                {
                    // When this loop ends, frameIndex is one past the first frame not declared by
                    // ExceptionHandler, and the scan below starts there.
                    frame = st.GetFrame(frameIndex);
                    method = frame.GetMethod();
                    frameIndex++;
                }
                while (method.DeclaringType == typeof(ExceptionHandler));

                int lastFrame = st.FrameCount - (frameIndex - 1);
                for (int i = frameIndex; i <= lastFrame; ++i)
                {
                    frame = st.GetFrame(i);
                    method = frame.GetMethod();

                    // Cache the frame's company name in a hash to speed up the internals of this iterator
                    if (!companyNameCache.TryGetValue(method.Module.FullyQualifiedName, out companyMatch))
                    {
                        companyMatch = false;
                        FileVersionInfo file;
                        try
                        {
                            file = FileVersionInfo.GetVersionInfo(method.Module.FullyQualifiedName);
                        }
                        catch(Exception)
                        {
                            file = null;
                        }

                        if (file != null)
                        {
                            companyMatch = IncludeFullStacktrace || file.CompanyName == _companyName;
                        }

                        companyNameCache[method.Module.FullyQualifiedName] = companyMatch;
                    }

                    // If this frame isn't from "us" keep scanning the stack.
                    if (!companyMatch)
                    {
                        continue;
                    }

                    sTrace = method.DeclaringType.Name + ResourceStringProvider.awo(374) + method.Name;
                    if (firstOnly)
                    {
                        return sTrace;
                    }

                    // Line numbers appear only when symbols are available, and they are part of
                    // the compared text, so the same method at two different lines is not
                    // collapsed.
                    int lineNumber = frame.GetFileLineNumber();
                    if (lineNumber > 0)
                    {
                        sTrace += "(Line: " + lineNumber + ")";
                    }
                    // Example: matching frames A, A, B. The first A meets an empty sTrackTrace and
                    // sets repeats to 1, the second A raises it to 2, B writes "A (2x)" and resets
                    // repeats to 1, and the call after the loop writes "B".
                    if (sTrace != sTrackTrace
                        && sTrackTrace != String.Empty)
                    {
                        // repeats = 1 counts the current frame as the first of the new run.
                        AddProcedureToStackTrace(stackTrace, sTrackTrace, repeats);
                        repeats = 1;
                    }
                    else
                    {
                        repeats++;
                    }
                    sTrackTrace = sTrace;
                }
                // repeats is still zero only when no frame matched, and the method then returns an
                // empty string.
                if (repeats > 0)
                {
                    AddProcedureToStackTrace(stackTrace, sTrackTrace, repeats);
                }
            }
            catch (Exception)
            {
                // no-op.
            }
            return stackTrace.ToString();
        }

        /// <summary>
        /// Appends one entry to the summary: an empty procedure is skipped, CRLF separates entries
        /// but never leads the text, and a " (Nx)" suffix is added only when the count is above 1.
        /// </summary>
        private static void AddProcedureToStackTrace(
            StringBuilder stackTrace,
            string procedure,
            int count)
        {
            try
            {
                if (String.IsNullOrEmpty(procedure))
                {
                    return;
                }

                if (stackTrace.Length > 0)
                {
                    stackTrace.Append("\r\n");
                }
                stackTrace.Append(procedure);
                if (count > 1)
                {
                    stackTrace.Append(" (" + count + "x)");
                }
            }
            catch (Exception)
            {
                // no-op.
            }
        }
        #endregion
    }
}
