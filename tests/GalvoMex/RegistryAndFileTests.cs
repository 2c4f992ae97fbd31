/*
 * Runs the registry helpers under a unique key in HKEY_CURRENT_USER and the file and folder
 * helpers inside a unique temporary folder. xUnit creates a new class instance for each test, so
 * each test gets its own key or folder, and Dispose removes it afterwards. The volatile-key test
 * inspects Mono's on-disk registry store and the execute test starts /bin/sh, so these tests
 * expect Mono on a Unix-like system. The monitor tests start and stop a watcher on the test key
 * and check that no WaitAny failure reaches the collecting sink.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GalvoMex;
using Microsoft.Win32;
using Xunit;

namespace Tests.GalvoMex
{
	[Collection("GalvoMex")]
	public class RegistryTests : IDisposable
	{
		/// <summary>
		/// Unique per instance, so tests never share or inherit keys.
		/// </summary>
		readonly string _key = @"Software\GalvoMexTests\" + Lib.Unique("k");

		public RegistryTests() { Lib.Init(); }

		/// <summary>
		/// Removes the whole test tree, including any A, B, C, V and W subkeys a test left.
		/// </summary>
		public void Dispose() { RegistryOperations.DeleteKey(RegistryHive.CurrentUser, _key); }

		[Fact]
		public void ValuesRoundTripAndKeysEnumerateCopyRenameAndDelete()
		{
			var hive = RegistryHive.CurrentUser;
			string a = _key + @"\A";
			Assert.True(RegistryOperations.SetString(hive, a, "s", "text"));
			Assert.True(RegistryOperations.SetDWord(hive, a, "d", 5));
			Assert.True(RegistryOperations.SetMultiString(hive, a, "m", new[] { "x", "y" }));
			// Writing under A\Sub creates the missing Sub key along the way.
			Assert.True(RegistryOperations.SetBinary(hive, a + @"\Sub", "b", new byte[] { 1, 2 }));

			Assert.Equal("text", RegistryOperations.GetString(hive, a, "s", "?"));
			Assert.Equal(5, RegistryOperations.GetDWord(hive, a, "d", 0));
			Assert.Equal(new[] { "x", "y" }, RegistryOperations.GetMultiString(hive, a, "m", null));
			Assert.Equal(RegistryValueKind.DWord, RegistryOperations.GetValueKind(hive, a, "d"));
			// Missing values and missing keys both return the caller's default.
			Assert.Equal(9, RegistryOperations.GetDWord(hive, a, "missing", 9));
			Assert.Equal("?", RegistryOperations.GetString(hive, _key + @"\None", "s", "?"));
			// Names are lowercased and ordinally sorted, so the comparison depends on neither
			// registry casing nor enumeration order.
			Assert.Equal(new[] { "d", "m", "s" }, RegistryOperations.GetValueNames(hive, a).ConvertAll(n => n.ToLowerInvariant()).ToArraySorted());

			// The copy includes subkeys: B\Sub is read back next.
			Assert.True(RegistryOperations.CopySubKeyTree(hive, a, hive, _key + @"\B"));
			Assert.Equal(new byte[] { 1, 2 }, RegistryOperations.GetBinary(hive, _key + @"\B\Sub", "b", null));
			// After the rename B is gone and C holds its contents, as the subkey listing shows.
			Assert.True(RegistryOperations.RenameRegistrykey(hive, _key + @"\B", hive, _key + @"\C"));
			Assert.Equal(new[] { "a", "c" }, RegistryOperations.GetSubKeyNames(hive, _key).ConvertAll(n => n.ToLowerInvariant()).ToArraySorted());

			Assert.True(RegistryOperations.DeleteValue(hive, a, "s"));
			Assert.False(RegistryOperations.ValueExists(hive, a, "s"));
			// The key is deleted with its subkeys, A included.
			Assert.True(RegistryOperations.DeleteKey(hive, _key));
			Assert.False(RegistryOperations.KeyExists(hive, a));
		}

		[Fact]
		public void CopiesKeepValueKindsAndARenameThatCannotCopyKeepsTheSource()
		{
			var hive = RegistryHive.CurrentUser;
			string a = _key + @"\A";
			// The value stays unexpanded; the copy is expected to keep its ExpandString kind.
			Assert.True(RegistryOperations.SetExpandString(hive, a, "e", "%HOME%"));
			Assert.True(RegistryOperations.CopySubKeyTree(hive, a, hive, _key + @"\B"));
			Assert.Equal(RegistryValueKind.ExpandString, RegistryOperations.GetValueKind(hive, _key + @"\B", "e"));

			// A key cannot be copied onto itself, so renaming it onto itself leaves it in place.
			Assert.False(RegistryOperations.RenameRegistrykey(hive, a, hive, a));
			Assert.True(RegistryOperations.ValueExists(hive, a, "e"));
		}

		// Mono keeps volatile keys in a store of their own beside the file-backed registry.
		static bool IsVolatile(string key) => Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
			".mono", "registry", "volatile-keys", "CurrentUser", key.ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar)));

		[Fact]
		public void SettersAndCopiesAskedForVolatileKeysCreateThem()
		{
			var hive = RegistryHive.CurrentUser;
			// A plain setter creates an ordinary key, so Mono's volatile store holds nothing for
			// A.
			Assert.True(RegistryOperations.SetDWord(hive, _key + @"\A", "d", 1));
			Assert.False(IsVolatile(_key + @"\A"));
			Assert.True(RegistryOperations.SetDWord(hive, _key + @"\V", "d", 1, createVolatile: true));
			Assert.True(IsVolatile(_key + @"\V"));
			// The copied key is volatile even though its source A is not.
			Assert.True(RegistryOperations.CopySubKeyTree(hive, _key + @"\A", hive, _key + @"\W", createVolatile: true));
			Assert.True(IsVolatile(_key + @"\W"));
			// Mono keeps the volatile keys' parents in that store too, and drops them at a second delete (the one in Dispose).
			Assert.True(RegistryOperations.DeleteKey(hive, _key));
		}

		[Fact]
		public void FullKeyNamesSplitIntoHiveAndKey()
		{
			Assert.True(RegistryOperations.SplitFullRegKey(@"HKEY_CURRENT_USER\Software\X", out RegistryHive hive, out string key));
			Assert.Equal(RegistryHive.CurrentUser, hive);
			Assert.Equal(@"Software\X", key);
			// Short hive names such as HKLM are accepted.
			Assert.True(RegistryOperations.TryParseHive("HKLM", out hive));
			Assert.Equal(RegistryHive.LocalMachine, hive);
			Assert.False(RegistryOperations.TryParseHive("HKXX", out hive));
		}

		[Fact]
		public void MonitorRegistersAndStartsAKey()
		{
			// Disposing the monitor stops it when the block ends.
			using (var monitor = new RegistryMonitor())
			{
				monitor.RegisterKeyToMonitor(RegistryHive.CurrentUser, _key);
				monitor.Start();
				Assert.True(monitor.IsMonitoring);
				// Unregistering a key that was registered returns true.
				Assert.True(monitor.UnregisterKeyFromMonitor(RegistryHive.CurrentUser, _key));
			}
		}

		[Fact]
		public void MonitorUnregistersAFullKeyNameAndStartsAgainAfterStop()
		{
			using (var monitor = new RegistryMonitor())
			{
				// The full-name overload splits "HKEY_CURRENT_USER\..." into hive and key.
				monitor.RegisterKeyToMonitor(@"HKEY_CURRENT_USER\" + _key);
				Assert.True(monitor.UnregisterKeyFromMonitor(@"HKEY_CURRENT_USER\" + _key));
				monitor.Start();
				Thread.Sleep(200);
				monitor.Stop();
				Assert.False(monitor.IsMonitoring);
				// A stopped monitor can start again on a new thread.
				monitor.Start();
				Assert.True(monitor.IsMonitoring);
				// The new thread rebuilds its wait list instead of failing on an empty one.
				Assert.False(Lib.WaitFor(() => CollectSink.Has("WaitHandle.WaitAny"), 500));
			}
		}
	}

	static class SortExtensions
	{
		/// <summary>
		/// Sorts the list in place with ordinal comparison, so the order does not depend on
		/// culture.
		/// </summary>
		public static string[] ToArraySorted(this System.Collections.Generic.List<string> list) { list.Sort(StringComparer.Ordinal); return list.ToArray(); }
	}

	[Collection("GalvoMex")]
	public class FileTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), Lib.Unique("galvomex"));

		/// <summary>
		/// The folder is created for each test, and Dispose deletes it with whatever the test left.
		/// </summary>
		public FileTests() { Lib.Init(); FolderOperations.CreateFolder(_dir); }

		public void Dispose() { FolderOperations.DeleteFolder(_dir); }

		[Fact]
		public void FilesAndFoldersCopyMoveRenameAndKeepAttributes()
		{
			string a = Path.Combine(_dir, "a.txt");
			File.WriteAllText(a, "abc");
			Assert.True(FileOperations.CopyFile(a, Path.Combine(_dir, "b.txt")));
			Assert.True(FileOperations.MoveFile(Path.Combine(_dir, "b.txt"), Path.Combine(_dir, "c.txt")));
			Assert.True(FileOperations.RenameFile(Path.Combine(_dir, "c.txt"), Path.Combine(_dir, "d.txt")));
			Assert.False(FileOperations.FileExists(Path.Combine(_dir, "b.txt")));
			// The destination holds "abc", which is 3 bytes.
			Assert.Equal(3, FileOperations.FileLength(Path.Combine(_dir, "d.txt")));
			Assert.True(FileOperations.SetFileAttributes(a, FileAttributes.ReadOnly));
			Assert.True(FileOperations.GetFileAttributes(a).HasFlag(FileAttributes.ReadOnly));
			// ReadOnly is cleared again before the folder is copied and later deleted.
			FileOperations.SetFileAttributes(a, FileAttributes.Normal);

			// A sibling of the test folder, so the copy is not made inside its own source; Dispose
			// does not cover it, so the test deletes it.
			string copy = _dir + "-copy";
			Assert.True(FolderOperations.CopyFolder(_dir, copy));
			Assert.True(FileOperations.FileExists(Path.Combine(copy, "d.txt")));
			Assert.True(FolderOperations.DeleteFolder(copy));
			Assert.False(FolderOperations.FolderExists(copy));
			Assert.False(FileOperations.CopyFile(Path.Combine(_dir, "none.txt"), a));
		}

		[Fact]
		public void AMoveThatCannotHappenKeepsTheDestination()
		{
			string a = Path.Combine(_dir, "a.txt"), b = Path.Combine(_dir, "b.txt");
			File.WriteAllText(a, "new");
			File.WriteAllText(b, "old");
			// A failed move whose source is missing must not touch an existing destination.
			Assert.False(FileOperations.MoveFile(Path.Combine(_dir, "none.txt"), b));
			Assert.Equal("old", File.ReadAllText(b));
			// Moving a file onto itself succeeds and keeps its content.
			Assert.True(FileOperations.MoveFile(a, a));
			Assert.Equal("new", File.ReadAllText(a));
			// A move onto an existing file replaces it, leaving only b.txt in the folder.
			Assert.True(FileOperations.MoveFile(a, b));
			Assert.Equal("new", File.ReadAllText(b));
			Assert.Equal(new[] { b }, Directory.GetFiles(_dir));
		}

		[Fact]
		public void SpecialPathsExpandAndExecuteReturnsTheExitCode()
		{
			string sep = Path.DirectorySeparatorChar.ToString();
			// "$SPECIAL" followed by a SpecialFolder name expands to that folder's path.
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "x"),
				FileOperations.ExpandEnvironmentVariablesSpecial("$SPECIAL" + sep + "ApplicationData" + sep + "x"));
			Environment.SetEnvironmentVariable("GALVOMEX_TEST", "v");
			Assert.Equal("v" + sep + "x", FileOperations.ExpandEnvironmentVariablesSpecial("%GALVOMEX_TEST%" + sep + "x"));

			// sh exits with code 3; Execute returns true and passes the code through exitCode.
			Assert.True(FileOperations.Execute("/bin/sh", "-c \"exit 3\"", _dir, ProcessWindowStyle.Hidden, false, out int exitCode));
			Assert.Equal(3, exitCode);
			// A missing executable makes Execute return false.
			Assert.False(FileOperations.Execute(Path.Combine(_dir, "missing"), "", _dir, ProcessWindowStyle.Hidden, false, out exitCode));
		}
	}
}
