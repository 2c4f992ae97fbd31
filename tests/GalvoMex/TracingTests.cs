/*
 * Sends traces through ELROVANDiagnostics to a file, console, Trace-listener and shared-memory
 * logger and checks the formatted text each one writes. Each test traces uniquely marked text and
 * polls with Lib.WaitFor, because entries can appear after the trace call returns. The last test
 * checks how the registry value and the master switch together decide EnableLogging, and restores
 * both afterwards.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using GalvoMex;
using GalvoMex.Diagnostics.Tracing;
using Microsoft.Win32;
using Xunit;

namespace Tests.GalvoMex
{
	[Collection("GalvoMex")]
	public class TracingTests
	{
		/// <summary>
		/// Logging is turned on for every test, whatever an earlier test left.
		/// </summary>
		public TracingTests() { Lib.Init(); ELROVANDiagnostics.EnableLogging = true; }

		[Fact]
		public void FileLoggerWritesFormattedEntriesFromItsThresholdUp()
		{
			string path = Path.GetTempFileName();
			string key = Lib.Unique("file");
			// The Warning threshold keeps the Info entry out of the file.
			var logger = new FileLogger(path, true) { SeverityThreshhold = ELROVANDiagnostics.LogSeverity.Warning };
			ELROVANDiagnostics.AddLogger(key, logger);
			try
			{
				string info = Lib.Unique("info"), error = Lib.Unique("error");
				ELROVANDiagnostics.TraceInfo(info);
				ELROVANDiagnostics.TraceErrorWithCategory("Sync", "{0} of {1}", error, 2);
				Assert.True(Lib.WaitFor(() => File.Exists(path) && File.ReadAllText(path).Contains(error)));
				string line = Array.Find(File.ReadAllLines(path), l => l.Contains(error));
				// A line ends with severity, category, the calling type's full name and the
				// formatted message, separated by " | ".
				Assert.EndsWith(" | Error | Sync | " + typeof(TracingTests).FullName + " | " + error + " of 2", line);
				Assert.DoesNotContain(info, File.ReadAllText(path));
			}
			finally
			{
				// The logger is removed before its file is deleted.
				ELROVANDiagnostics.RemoveLogger(key);
				File.Delete(path);
			}
		}

		[Fact]
		public void ConsoleLoggerShowsInformationButNotDebug()
		{
			var output = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut(output);
			try
			{
				ELROVANDiagnostics.AddConsoleLogger();
				string debug = Lib.Unique("debug"), info = Lib.Unique("info");
				ELROVANDiagnostics.TraceDebug(debug);
				ELROVANDiagnostics.TraceInfo(info);
				Assert.True(Lib.WaitFor(() => output.ToString().Contains(info)));
				// With no category given, the console line carries "<LOOKUP>" in that field.
				Assert.Contains(" | Information | <LOOKUP> | " + info, output.ToString());
				Assert.DoesNotContain(debug, output.ToString());
			}
			finally
			{
				// The console logger is registered under the key "<console>".
				ELROVANDiagnostics.RemoveLogger("<console>");
				Console.SetOut(old);
			}
		}

		[Fact]
		public void DebugTraceLoggerWritesTheSeparatedFormToTraceListeners()
		{
			var output = new StringWriter();
			var listener = new System.Diagnostics.TextWriterTraceListener(output);
			// No logger is added here; a logger already writing to the Trace listeners is
			// expected.
			System.Diagnostics.Trace.Listeners.Add(listener);
			try
			{
				string message = Lib.Unique("debug");
				ELROVANDiagnostics.TraceWarningWithCategory("Pipe", message);
				Assert.True(Lib.WaitFor(() => { lock (output) return output.ToString().Contains(message); }));
				// Category, severity and calling type follow one another, each ended by that
				// separator character.
				lock (output) Assert.Contains("ᐸPipeᐸWarningᐸ" + typeof(TracingTests).FullName + "ᐸ", output.ToString());
				lock (output) Assert.Contains(message + "ᐸ", output.ToString());
			}
			finally
			{
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}
		}

		[Fact]
		public void TraceLoggerWritesEntriesIntoSharedMemory()
		{
			ELROVANDiagnostics.AddELROVANTraceLogger();
			string message = Lib.Unique("mmf");
			ELROVANDiagnostics.TraceWarning(message);
			// Each field is written as its name and value joined by 'ጸ'.
			Assert.True(Lib.WaitFor(() => ReadSharedTrace().Contains("Messageጸ" + message)));
			Assert.Contains("SeverityጸWarning", ReadSharedTrace());
		}

		static string ReadSharedTrace()
		{
			// The view starts with an Int32 byte count, followed by that many bytes of UTF-16 text
			// from offset 4; a count of 10 reads bytes 4 to 13, giving five characters.
			using (var map = MemoryMappedFile.OpenExisting("ELROVANTraceX"))
			using (var view = map.CreateViewAccessor())
			{
				var bytes = new byte[view.ReadInt32(0)];
				view.ReadArray(4, bytes, 0, bytes.Length);
				return Encoding.Unicode.GetString(bytes);
			}
		}

		[Fact]
		public void LoggingFollowsTheRegistrySwitch()
		{
			try
			{
				// With the master switch off, EnableLogging follows the registry value (1 on, 0
				// off), read after each switch assignment; with the switch on it is true even
				// though the value is 0.
				RegistryOperations.SetDWord(RegistryHive.CurrentUser, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY, ELROVANDiagnostics.ENABLE_LOGGING, 1);
				ELROVANDiagnostics.EnableLoggingMasterSwitch = false;
				Assert.True(ELROVANDiagnostics.EnableLogging);
				RegistryOperations.SetDWord(RegistryHive.CurrentUser, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY, ELROVANDiagnostics.ENABLE_LOGGING, 0);
				ELROVANDiagnostics.EnableLoggingMasterSwitch = false;
				Assert.False(ELROVANDiagnostics.EnableLogging);
				ELROVANDiagnostics.EnableLoggingMasterSwitch = true;
				Assert.True(ELROVANDiagnostics.EnableLogging);
			}
			finally
			{
				// Removes the value and restores the switches so later tests log as before.
				RegistryOperations.DeleteValue(RegistryHive.CurrentUser, ELROVANDiagnostics.ADVANCED_DIAGNOSTICS_SUBKEY, ELROVANDiagnostics.ENABLE_LOGGING);
				ELROVANDiagnostics.EnableLoggingMasterSwitch = false;
				ELROVANDiagnostics.EnableLogging = true;
			}
		}
	}
}
