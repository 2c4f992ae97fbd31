using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GalvoMex;
using GalvoMex.ExceptionHandling;
using Xunit;

namespace Tests.GalvoMex
{
	/// <summary>The library keeps its sinks, loggers and logging switch per process, so its tests run one at a time.</summary>
	[CollectionDefinition("GalvoMex", DisableParallelization = true)]
	public class GalvoMexCollection { }

	public class CollectSink : ExceptionSink
	{
		public static readonly List<string> Messages = new List<string>();

		public override void LogException(string message, string source)
		{
			lock (Messages) Messages.Add(message);
		}

		public static bool Has(string text)
		{
			lock (Messages) return Messages.Exists(m => m.Contains(text));
		}
	}

	static class Lib
	{
		static Lib()
		{
			// The default MessageBox sink would block a test; the tests collect what the handler reports.
			ExceptionHandler.ClearExceptionSinks();
			ExceptionHandler.AddExceptionSink<CollectSink>();
			ELROVANDiagnostics.EnableLogging = true;
		}

		public static void Init() { }

		public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds) return false;
				Thread.Sleep(20);
			}
			return true;
		}

		public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
	}
}
