using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

using GalvoMex.ExceptionHandling;

namespace GalvoMex
{
	/// <summary>
	/// This is a static system for handling exceptions in a consistent manner
	/// It is a singleton that is available <b>only once per application domain</b>.
	/// It can be configured to trap exceptions and pipe the information out to
	/// a pluggable collection of sinks.
	/// </summary>
	public static partial class ExceptionHandler
	{
		#region Private Fields

		/// <summary>
		/// Global across all threads, not per thread; a SinkDisabler on any thread silences the
		/// sinks for every caller until it is disposed.
		/// </summary>
		private static bool _sinksEnabled = true;

		//To protect the Sink operations.
		private static readonly object _lockMe;

		//To Use SInkDisabler (using) in a Multithreaded scenario.
		private static readonly SemaphoreSlim _semaphore;

		private static readonly List<ExceptionSink> _exceptionSinks;
		private static readonly string _companyName;

		#region Constructors

		/// <summary>
		/// Static Constructor. Initialize onetime variables.
		/// </summary>
		static ExceptionHandler()
		{
			// Reads the company attribute only from this assembly, not the entry assembly, and
			// ignores inherited attributes.
			object[] companyAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(
				typeof(AssemblyCompanyAttribute),
				false);

			// Falls back to a fixed name when the attribute is missing, so _companyName is never
			// null after construction.
			if(companyAttributes.Length == 0 || !(companyAttributes[0] is AssemblyCompanyAttribute))
			{
				_companyName = "ELROVAN";
				ELROVANDiagnostics.TraceWarning("Unable to find AssemblyCompany. "
					+ "Defaulting to {0}.");
			}
			else
			{
				_companyName = ((AssemblyCompanyAttribute)companyAttributes[0]).Company.ToString();
			}

			// These must be created before AddExceptionSink below, which locks on _lockMe and adds
			// to _exceptionSinks.
			_lockMe = new object();
			_exceptionSinks = new List<ExceptionSink>();
			// Initial and maximum count of one, so only one SinkDisabler can hold it at a time; a
			// second one waits.
			_semaphore = new SemaphoreSlim(1, 1);
			ExceptionRethrowPolicy = ExceptionRethrowPolicy.Spitz;

			// Adding by default the MessageBoxSink to the ExceptionSink list.
			AddExceptionSink(new MessageBoxExceptionSink());
		}

		#endregion Constructors
		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// Gets or sets the exception rethrow policy.
		/// </summary>
		public static ExceptionRethrowPolicy ExceptionRethrowPolicy { get; set; }

		/// <summary>
		/// Gets or sets whether the full stack trace is included.
		/// </summary>
		public static bool IncludeFullStacktrace { get; set; }

		/// <summary>
		/// Property for disabling SINKS using IDisposable in multithreaded scenario.
		/// To reenable SINKS, dispose the using object.
		/// </summary>
		/// <example>
		/// using (SinkDisabler)
		/// {
		///  // Do something that exception sink would suppress.
		/// }
		/// // Exception sinks are enabled again.
		/// </example>
		public static IDisposable SinkDisabler
		{
			// Each read of this property creates a new helper that blocks for up to a minute, so
			// read it once, in a using statement.
			get { return new SinkDisableHelper(); }
		}

		#endregion

		#region Public Methods

		#region ExceptionSink Methods

		/// <summary>
		/// Adds an ExceptionSink to the list.
		/// </summary>
		/// <param name="sink">ExceptionSink that you want to add. Cannot be <c>null</c></param>
		[Obsolete("Please use the generic AddExceptionSink method instead.")]
		public static void AddExceptionSink(ExceptionSink sink)
		{
			lock(_lockMe)
			{
				// Contains uses ExceptionSink.Equals, which compares types, so a second sink of a
				// type already in the list is silently ignored.
				if(!_exceptionSinks.Contains(sink))
				{
					_exceptionSinks.Add(sink);
				}
			}
		}

		/// <summary>
		/// Adds an exception sink to the list.
		/// </summary>
		/// <typeparam name="T">The type of exception sink to add</typeparam>
		public static void AddExceptionSink<T>() where T : ExceptionSink, new()
		{
			lock(_lockMe)
			{
				// The instance exists only to compare types; it is dropped when a sink of type T
				// is already present.
				var sink = new T();

				if(!_exceptionSinks.Contains(sink))
				{
					_exceptionSinks.Add(sink);
				}
			}
		}

		/// <summary>
		/// Removes an existing exception sink from the list
		/// </summary>
		/// <typeparam name="T">The type of exception sink to remove</typeparam>
		public static void RemoveExceptionSink<T>() where T : ExceptionSink
		{
			lock(_lockMe)
			{
				// Matches the exact runtime type, so a sink derived from T is not removed.
				var match = _exceptionSinks.Find(sink => sink.GetType() == typeof(T));

				if(match != null)
				{
					_exceptionSinks.Remove(match);
				}
			}
		}

		/// <summary>
		/// Clears the list of ExceptionSinks. Useful for testing.
		/// </summary>
		public static void ClearExceptionSinks()
		{
			lock(_lockMe)
			{
				_exceptionSinks.Clear();
			}
		}
		#endregion

		#region Error Methods
		/// <summary>
		/// Handles logging and rethrowing of an Exception
		/// passed as an argument from outside the exception handling framework.
		/// If there is a message, source and category they will be
		/// Logged with corresponding values as well.
		/// </summary>
		/// <param name="ex">The exception that should be thrown</param>
		public static void HandleException(Exception ex)
		{
			HandleException(ex, string.Empty);
		}

		/// <summary>
		/// Sends the message to all the configured sinks, if sinks are enabled,
		/// and traces it as an error with the given source as category.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="source">Point of origin of the exception.</param>
		public static void Exception(string message, string source)
		{
			// Adds it to all the ExceptionSinks if sinks are enabled.
			if(_sinksEnabled)
			{
				// A copy taken under _lockMe is enumerated, so adding or removing a sink on another
				// thread at the same time cannot make this loop throw.
				ExceptionSink[] exceptionSinks;
				lock(_lockMe)
				{
					exceptionSinks = _exceptionSinks.ToArray();
				}
				foreach(ExceptionSink exSink in exceptionSinks)
				{
					exSink.LogException(message, source);
				}
			}

			// Traced even when sinks are disabled, so the trace log always receives every message.
			ELROVANDiagnostics.TraceErrorWithCategory(source, message);
		}
		#endregion Error Methods

		#endregion Public Methods

		#region Private Methods
		private static void AddProcedureToStackTrace(StringBuilder stackTrace, string procedure, int count)
		{
			try
			{
				// Exceptions are swallowed, so this helper never throws to its caller.
				if(string.IsNullOrEmpty(procedure)) return;
				if(stackTrace.Length > 0)
					stackTrace.Append("\b");
				stackTrace.Append(String.Format("Procedure: {0}", procedure));
				if(count > 1)
					stackTrace.Append(String.Format("Repeated: {0}", count.ToString()));
			}
			catch(Exception)
			{
			}
		}
		#endregion Private Methods

		#region SinkDisableHelper Class
		/// <summary>
		/// Class for Disabling SINKS using IDisposable in a multithreaded scenario
		/// Constructor waits until it has exclusive access to SINKS then disables it.
		/// While dispose, SINKS are enabled again.
		/// </summary>
		private class SinkDisableHelper : IDisposable
		{
			public SinkDisableHelper()
			{
				ELROVANDiagnostics.TraceWarning(
					"Exception sinks disabled in thread: {0}",
					Thread.CurrentThread.ManagedThreadId);

				// The wait gives up after one minute; in that case the sinks stay enabled.
				bool gotLock = ExceptionHandler._semaphore.Wait(TimeSpan.FromMinutes(1));

				if(gotLock)
				{
					ExceptionHandler._sinksEnabled = false;
				}
			}

			public void Dispose()
			{
				ELROVANDiagnostics.TraceWarning(
					"Exception sinks enabled in thread: {0}",
					Thread.CurrentThread.ManagedThreadId);

				// Release runs even when the wait timed out; with a maximum count of one, that
				// release throws SemaphoreFullException and the re-enable below is skipped.
				ExceptionHandler._semaphore.Release(1);

				// Set after Release, so a waiting thread may disable sinks before this line turns
				// them back on.
				ExceptionHandler._sinksEnabled = true;
			}
		} //SinkDisableHelper
		#endregion
	}
}
