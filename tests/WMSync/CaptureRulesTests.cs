/*
 * Checks the capture rules in-process, with no pipe, on a fresh temporary local and remote folder
 * and a new container for each test. The rules covered are history numbering and trimming,
 * splitting main and restore file groups, manifest signatures, copy operations, the manifest lock,
 * deleting capture files by side, and failure when the remote folder cannot be made. Files get
 * fixed write times so that age ordering does not depend on the clock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VelviTro.UserSettings.Sync;
using VelviTro.UserSettings.Sync.Capturing;
using VelviTro.UserSettings.Sync.Operations;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// The rules the capture job rests on, run through CaptureSynchroniser and the manifest and lock classes.
    /// </summary>
    public class CaptureRulesTests : IDisposable
    {
        /// <summary>
        /// A unique root per test instance; xUnit builds a new instance for each test, so tests
        /// never share folders.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N"));
        private readonly SettingContainer _container = new SettingContainer(Guid.NewGuid());

        private string Local => Path.Combine(_root, "local");
        private string Remote => Path.Combine(_root, "remote");

        public void Dispose()
        {
            // Cleanup errors are swallowed so a file left open cannot turn a passing test into a
            // failure.
            try { Directory.Delete(_root, true); } catch { }
        }

        /// <summary>
        /// Data file name for this container; the suffix picks a history or restore variant, such
        /// as "_lastsync2" or "_restore1".
        /// </summary>
        private string Name(string suffix) => "Word." + _container.SettingString + ".upm" + suffix;

        private void Write(string folder, string name, string text, int minute)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            // The minute argument alone sets the write time, so a larger minute always means a
            // newer file.
            File.SetLastWriteTimeUtc(path, new DateTime(2026, 1, 1, 0, minute, 0, DateTimeKind.Utc));
        }

        private string Read(string folder, string name) => File.ReadAllText(Path.Combine(folder, name));

        private static string[] Names(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Runs one synchronous capture and returns only its status code.
        /// </summary>
        private SyncStatusCode Sync(int maxHistoryItems) =>
            new CaptureSynchroniser().SynchronizeForCapture(_container, Local, Remote, maxHistoryItems, true).Status;

        [Fact]
        public void History_IsNumberedFromTwo_AndTrimmedToMaxHistoryItems()
        {
            Write(Local, Name(""), "v1", 1);
            Assert.Equal(SyncStatusCode.OK, Sync(2));
            string manifest = _container.SettingString + ".upm";
            // After the first sync the remote holds only the data file and the manifest, which is
            // named after the container with no "Word." prefix.
            Assert.Equal(new[] { Name(""), manifest }, Names(Remote));

            Write(Local, Name(""), "v2", 2);
            Assert.Equal(SyncStatusCode.OK, Sync(2));
            Write(Local, Name(""), "v3", 3);
            // Three syncs with maxHistoryItems 2 give v3 as the current file and v2 as
            // "_lastsync2"; v1 has been trimmed away.
            Assert.Equal(SyncStatusCode.OK, Sync(2));

            foreach (string folder in new[] { Local, Remote })
            {
                Assert.Equal(new[] { Name(""), Name("_lastsync2"), manifest }, Names(folder));
                Assert.Equal("v3", Read(folder, Name("")));
                Assert.Equal("v2", Read(folder, Name("_lastsync2")));
            }
            bool signatureOk;
            // The remote manifest must load with a valid signature and list both data files but
            // not itself.
            Manifest remote = Manifest.Load(Path.Combine(Remote, manifest), SyncLocation.Remote, out signatureOk);
            Assert.True(signatureOk);
            Assert.Equal(new[] { Name(""), Name("_lastsync2") }, remote.Files.Select(f => f.Filename).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void GroupPasses_KeepRestoreFilesApart_AndCutThemAtTheOldestMainFile()
        {
            // Main and restore file share a timestamp: each pass must still take only its own group.
            Write(Local, Name(""), "main", 5);
            Write(Local, Name("_restore"), "restore", 5);
            // A restore file in the remote folder that is older (minute 1) than every main file
            // (minute 5); the expected file names below leave it out on both sides.
            Write(Remote, "Word.old" + _container.SettingString + ".upm_restore9", "older than any main file", 1);
            Assert.Equal(SyncStatusCode.OK, Sync(3));

            foreach (string folder in new[] { Local, Remote })
            {
                // The local "_restore" file is stored as "_restore1" on both sides, next to the
                // unchanged main file and the manifest.
                Assert.Equal(new[] { Name(""), Name("_restore1"), _container.SettingString + ".upm" }, Names(folder));
                Assert.Equal("main", Read(folder, Name("")));
                Assert.Equal("restore", Read(folder, Name("_restore1")));
            }
        }

        [Fact]
        public void Manifest_SaveAndLoad_KeepsFiles_AndRejectsAChangedSignedFile()
        {
            Write(Local, Name(""), "data", 1);
            // Creates an empty manifest for the local folder; AddFile reads the file's details
            // from disk, so the file must already exist.
            Manifest manifest = Manifest.Create(SyncLocation.Local, Local, _container, false);
            Assert.True(manifest.AddFile(Name("")));
            Assert.True(manifest.Save());

            bool signatureOk;
            Manifest loaded = Manifest.Load(manifest.FilePath, SyncLocation.Local, out signatureOk);
            Assert.True(signatureOk);
            Assert.Equal(Name(""), loaded.Files.Single().Filename);
            // A plain "Word." data file is put in the Application group.
            Assert.Equal(FileGroup.Application, loaded.Files.Single().Group);

            // Changes only the recorded length from 4 to 5, so the content no longer matches its
            // signature.
            File.WriteAllText(manifest.FilePath, File.ReadAllText(manifest.FilePath).Replace("<length>4</length>", "<length>5</length>"), Encoding.Unicode);
            loaded = Manifest.Load(manifest.FilePath, SyncLocation.Local, out signatureOk);
            Assert.False(signatureOk);
            // A failed signature check does not block loading; the caller gets the edited values
            // and must decide using signatureOk.
            Assert.Equal(5, loaded.Files.Single().Length);
        }

        [Fact]
        public void CopyWithoutATargetDigest_KeepsTheSourceName_AndCopyAndHashStoresTheHash()
        {
            Tests.GalvoMex.Lib.Init();
            Write(Local, Name(""), "data", 1);
            // With a null target digest the copy keeps the source file name; the digest length of
            // 4 matches the four characters of "data".
            Assert.True(new CopyOperation(SyncLocation.Local, Local, new FileDigest(Name(""), 4, DateTime.UtcNow), SyncLocation.Remote, Remote, null).Execute(false));
            Assert.Equal("data", Read(Remote, Name("")));

            FileDigest source = new FileDigest(Name(""), 4, DateTime.UtcNow);
            // Clears any stored hash so the assertion below can only pass if CopyAndHashOperation
            // computes one.
            source.InvalidateHash();
            string copy = Path.Combine(_root, "copy");
            Assert.True(new CopyAndHashOperation(SyncLocation.Remote, Remote, source, SyncLocation.Local, copy, null).Execute(false));
            // The hash stored on the source digest must equal the hash of the copied file.
            Assert.Equal(Utils.ComputeHash(Path.Combine(copy, Name(""))), source.Hash);
        }

        [Fact]
        public void Lock_ExcludesASecondHolder_LeavesTheLockedFile_AndTakesOverAStaleLock()
        {
            Write(Local, "m.upm", "manifest", 1);
            string path = Path.Combine(Local, "m.upm");
            // Two lockers on one path, which stand for two processes, compete for the same
            // manifest.
            using (Locker first = new Locker(path))
            using (Locker second = new Locker(path))
            {
                Assert.True(first.TryLock());
                // While the first locker holds the lock the second is refused; after Unlock it
                // succeeds.
                Assert.False(second.TryLock());
                first.Unlock();
                Assert.True(second.TryLock());
                second.Unlock();
            }
            // Locking and unlocking leave the locked file's content untouched.
            Assert.Equal("manifest", Read(Local, "m.upm"));

            // A lock file left behind with no live Locker counts as stale, and a new locker must
            // take it over.
            Write(Local, "m.upm" + Locker.LOCKFILE_EXTENSION, "dead holder", 1);
            using (Locker late = new Locker(path))
                Assert.True(late.TryLock());
        }

        [Fact]
        public void Delete_RemovesCaptureFilesOnTheNamedSideOnly()
        {
            foreach (string folder in new[] { Local, Remote })
            {
                Write(folder, "RCAPTURE.A.REG", "r", 1);
                Write(folder, "Meta.A.tmp", "t", 1);
                // The ".regss" extension differs from ".REG", so this file is expected to survive
                // the delete.
                Write(folder, "RCAPTURE.A.regss", "keep", 1);
            }
            // LocalToRemote deletes capture files in the remote folder only.
            SyncStatus status = new CaptureSynchroniser().DeleteCaptureFiles(_container, DirectionTypes.LocalToRemote, Local, Remote, true);

            Assert.Equal(SyncStatusCode.OK, status.Status);
            Assert.Equal(new[] { "RCAPTURE.A.regss" }, Names(Remote));
            // All three local files stay.
            Assert.Equal(3, Names(Local).Length);
        }

        [Fact]
        public void Sync_FailsWhenTheRemoteFolderCannotBeCreated()
        {
            // A file stands where a folder is needed, so the remote folder below it cannot be
            // created.
            Write(Local, "not-a-folder", "x", 1);
            SyncStatus status = new CaptureSynchroniser().SynchronizeForCapture(_container, Local, Path.Combine(Local, "not-a-folder", "remote"), 5, true);
            Assert.Equal(SyncStatusCode.Failed, status.Status);
            // A failed sync leaves no status entry for the container in the shared manager.
            Assert.Null(SynchroniserManager.Instance.GetStatus(_container.Setting));
        }
    }
}
