using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace GalvoMex
{
	public static partial class ExceptionHandler
	{
		/// <summary>
		/// Reports the exception, with the extra information in front of its message, to the sinks and the trace.
		/// Any failure while building the report is swallowed.
		/// </summary>
		public static void HandleException(Exception ex, string extraInfo)
		{
			try
			{
				string extra = string.IsNullOrEmpty(extraInfo) ? ex.Message : extraInfo + ": " + ex.Message;
				string procedure = ex.TargetSite != null ? ex.TargetSite.DeclaringType.Name + "." + ex.TargetSite.Name : ex.GetType().Name;
				StackFrame thrownAt = new StackTrace(ex, true).GetFrame(0);
				int lineNumber = thrownAt != null ? thrownAt.GetFileLineNumber() : 0;
				string caller = GetStackTrace(ex, true);

				string message = string.Format("{0} (Line: {1}): {2}", procedure, lineNumber, extra);
				// The first frame of our own code on the way to the handler, when it is not the thrower.
				if (caller != procedure && caller != string.Empty)
				{
					message = string.Format("{0} > {1}", caller, message);
				}

				if (IncludeFullStacktrace || Debugger.IsAttached)
				{
					message += Environment.NewLine + GetStackTrace(ex, false);
				}

				Exception(message, Process.GetCurrentProcess().ProcessName);
			}
			catch (Exception)
			{
				// no-op.
			}
		}

		/// <summary>
		/// As <see cref="HandleException(Exception, string)"/>; the extra information is a format string for args.
		/// </summary>
		public static void HandleException(Exception ex, string extraInfo, params object[] args)
		{
			HandleException(ex, (args != null && args.Length > 0) ? string.Format(extraInfo, args) : extraInfo);
		}

		/// <summary>
		/// Walks the current call stack below this class and lists the frames of modules from this company,
		/// or only the first of them.
		/// </summary>
		private static string GetStackTrace(Exception ex, bool firstOnly)
		{
			StringBuilder stackTrace = new StringBuilder();
			try
			{
				var st = new StackTrace(true);
				var companyNameCache = new Dictionary<string, bool>();
				string sTrace = string.Empty;
				string previousTrace = string.Empty;
				int repeatCount = 0;

				for (int i = 0; i < st.FrameCount; ++i)
				{
					StackFrame frame = st.GetFrame(i);
					MethodBase method = frame.GetMethod();
					if (method == null || method.DeclaringType == typeof(ExceptionHandler)) continue;

					bool companyMatch;
					string module = method.Module.FullyQualifiedName;
					if (!companyNameCache.TryGetValue(module, out companyMatch))
					{
						try
						{
							companyMatch = IncludeFullStacktrace || FileVersionInfo.GetVersionInfo(module).CompanyName == _companyName;
						}
						catch (Exception)
						{
							companyMatch = false;
						}
						companyNameCache[module] = companyMatch;
					}
					if (!companyMatch) continue;

					sTrace = method.DeclaringType.Name + "." + method.Name;
					if (firstOnly) return sTrace;

					int lineNumber = frame.GetFileLineNumber();
					if (lineNumber > 0) sTrace += "(Line: " + lineNumber + ")";
					// Consecutive identical frames are written once with their count.
					if (sTrace != previousTrace && previousTrace != string.Empty)
					{
						AddProcedureToStackTrace(stackTrace, previousTrace, repeatCount);
						repeatCount = 1;
					}
					else
					{
						repeatCount++;
					}
					previousTrace = sTrace;
				}
				if (repeatCount > 0)
				{
					AddProcedureToStackTrace(stackTrace, previousTrace, repeatCount);
				}
			}
			catch (Exception)
			{
				// no-op.
			}
			return stackTrace.ToString();
		}
	}
}
