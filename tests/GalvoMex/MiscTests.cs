/*
 * Checks smaller helpers one by one, mostly by building a value and comparing what the helper
 * returns. The command-line test reaches the non-public FillFromCmdLine by reflection so it can
 * pass its own argument array, then calls the public overload, which reads the real process
 * arguments. The other tests cover singletons, type switches, times of day, assembly attributes,
 * performance counters and data-access results.
 */
using System;
using System.Reflection;
using GalvoMex;
using GalvoMex.CommandLine;
using GalvoMex.DataAccess;
using GalvoMex.Diagnostics.Performance;
using Xunit;

namespace Tests.GalvoMex
{
	[Collection("GalvoMex")]
	public class MiscTests
	{
		public MiscTests() { Lib.Init(); }

		class Options
		{
			/// <summary>
			/// KeyValue arguments are given as "name=value"; Key arguments are bare switches.
			/// </summary>
			[CmdLineArg("user", ArgType.KeyValue)] public string User { get; set; }
			[CmdLineArg("path", ArgType.KeyValue)] public string Path { get; set; }
			[CmdLineArg("/silent", ArgType.Key)] public bool Silent { get; set; }
			[CmdLineArg("/verbose", ArgType.Key)] public bool Verbose { get; set; }
		}

		[Fact]
		public void CommandLineFillsFlaggedProperties()
		{
			var options = new Options();
			// The public FillFromCmdLine(object) reads the process's own arguments; this is the same fill with given ones.
			typeof(CommandLineOperations).GetMethod("FillFromCmdLine", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, new object[] { options, new[] { "prog.exe", "user=bob", "path=\"a=b c\"", "/silent", "USER=eve" } });
			// The test fixes only that the later "USER=eve" leaves "bob" in place.
			Assert.Equal("bob", options.User);
			// Only the first '=' splits the argument and the surrounding quotes are removed, so
			// "path=\"a=b c\"" yields a=b c.
			Assert.Equal("a=b c", options.Path);
			Assert.True(options.Silent);
			Assert.False(options.Verbose);

			// The process's real arguments hold none of these names, so the public fill overwrites
			// earlier values: User becomes empty and Silent false.
			CommandLineOperations.FillFromCmdLine(options);
			Assert.Equal(string.Empty, options.User);
			Assert.False(options.Silent);
			Assert.False(CommandLineOperations.ArgumentSwitchAvailable(Lib.Unique("none")));
			Assert.Equal("dflt", CommandLineOperations.GetArgumentValue(Lib.Unique("none"), "dflt"));
		}

		class Manager : Singleton<Manager>
		{
			/// <summary>
			/// The only constructor is private, and Instance is still expected to yield one shared
			/// object.
			/// </summary>
			private Manager() { }
		}

		[Fact]
		public void SmallHelpersWork()
		{
			Assert.Same(Manager.Instance, Manager.Instance);

			string name = Lib.Unique("instance");
			// A unique name ensures no other process already holds it.
			Assert.True(SingleInstance.IsFirstInstance(name));

			string seen = null;
			// The int case receives the value itself, giving "int 42".
			TypeSwitch.Do(42, TypeSwitch.Case<string>(() => seen = "string"), TypeSwitch.Case<int>(i => seen = "int " + i));
			Assert.Equal("int 42", seen);
			// A double matches no typed case, so Default runs.
			TypeSwitch.Do(1.5, TypeSwitch.Case<string>(() => seen = "string"), TypeSwitch.Default(() => seen = "default"));
			Assert.Equal("default", seen);

			Assert.Equal("13:05:09", new TimeOfDay(13, 5, 9).ToString("HH:mm:ss"));
			// Hours run from 0 to 23.
			Assert.Throws<ArgumentOutOfRangeException>(() => new TimeOfDay(24, 0));

			Assert.Equal("GalvoMex", new AssemblyInfo(typeof(TimeOfDay).Assembly).Company);
			Assert.Equal("unknown", new AssemblyInfo(typeof(TimeOfDay).Assembly).Copyright);
			var mscorlib = typeof(object).Assembly;
			var info = new AssemblyInfo(mscorlib);
			Assert.Equal(mscorlib.GetCustomAttribute<AssemblyFileVersionAttribute>().Version, info.FileVersion);
			Assert.Equal(mscorlib.GetName().Version.ToString(), info.Version);

			// An unknown category gives a counter whose Increment returns 0 rather than throwing.
			Assert.Equal(0, PerformanceCounterFactory.Create("GalvoMex no such category", "none").Increment());
			Assert.IsType<NullPerformanceCounter>(PerformanceCounterFactory.Create("GalvoMex no such category", "none", string.Empty));
		}

		[Fact]
		public void ResultsTellOkFromFailed()
		{
			Result ok = new DataOKResult(3), failed = new FailedResult(new Exception("db down")), offline = new NotConnectedResult();
			Assert.True(ok.IsOk);
			Assert.Equal(3, ok.RecordsAffected);
			// Results with different record counts are not equal.
			Assert.NotEqual(new DataOKResult(4), ok);
			Assert.True(failed.IsFailed);
			Assert.Equal("db down", failed.Error);
			// Failed results with the same message compare equal.
			Assert.Equal(new FailedResult("db down"), failed);
			Assert.True(offline.IsFailed && offline.NotConnected);
		}
	}
}
