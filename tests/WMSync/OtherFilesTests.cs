/*
 * Tests OtherFilesSynchroniser directly on fresh temporary local and remote folders. Each helper
 * runs one synchronous pass in the given direction. The tests show that a down pass makes the
 * local folder match the remote one, and an up pass mirrors local changes and deletions but leaves
 * files it does not know. An up pass before any down pass copies nothing, and Bidirectional
 * applies both.
 */
using System;
using System.IO;
using VelviTro.UserSettings.Sync;
using VelviTro.UserSettings.Sync.Files;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// Other-files sync, run through OtherFilesSynchroniser on temporary folders.
    /// </summary>
    public class OtherFilesTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "wmsync-other-" + Guid.NewGuid().ToString("N"));
        private readonly string _local;
        private readonly string _remote;

        public OtherFilesTests()
        {
            _local = Directory.CreateDirectory(Path.Combine(_root, "local")).FullName;
            _remote = Directory.CreateDirectory(Path.Combine(_root, "remote")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Every file holds "x" unless a test gives other text.
        /// </summary>
        private void Write(string folder, string name, string text = "x")
        {
            File.WriteAllText(Path.Combine(folder, name), text);
        }

        private string Read(string folder, string name)
        {
            var path = Path.Combine(folder, name);
            // Returns null for a missing file, so tests can assert absence and content the same
            // way.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private SyncStatusCode Other(DirectionTypes direction)
        {
            // The final true asks for a synchronous run, so files can be checked as soon as the
            // call returns.
            return new OtherFilesSynchroniser().SynchronizeForFiles(direction, _local, _remote, true).Status;
        }

        [Fact]
        public void DownThenUpCarriesEachFileAndRemovesFilesGoneFromTheSource()
        {
            Write(_remote, "a.xml");
            Write(_remote, "b.xml");
            Write(_remote, "c.dat");
            Write(_local, "stale.xml");

            Assert.Equal(SyncStatusCode.OK, Other(DirectionTypes.RemoteToLocal));
            Assert.Equal("x x x", string.Join(" ", Read(_local, "a.xml"), Read(_local, "b.xml"), Read(_local, "c.dat")));
            // The down pass deleted a local file that does not exist on the remote.
            Assert.Null(Read(_local, "stale.xml"));

            Write(_local, "a.xml", "changed");
            File.Delete(Path.Combine(_local, "b.xml"));
            Write(_local, "n.xml");
            // This file appears on the remote after the down pass, so the up pass does not know it
            // and must keep it.
            Write(_remote, "foreign.xml");                         // added by another client since

            Assert.Equal(SyncStatusCode.OK, Other(DirectionTypes.LocalToRemote));
            Assert.Equal("changed", Read(_remote, "a.xml"));
            Assert.Null(Read(_remote, "b.xml"));
            // Concatenating the two files gives "x x" only if both exist; a missing file reads as
            // null and would yield " x" or "x ".
            Assert.Equal("x x", Read(_remote, "n.xml") + " " + Read(_remote, "foreign.xml"));
        }

        [Fact]
        public void UpLooksForAFileKnownFromTheLastDownInTheRemoteFolderOnly()
        {
            string name = "gone-" + Guid.NewGuid().ToString("N") + ".xml";
            Write(_remote, name);
            Other(DirectionTypes.RemoteToLocal);
            File.Delete(Path.Combine(_local, name));
            File.Delete(Path.Combine(_remote, name));

            // A file with the synced file's name in the process's current directory; the up pass
            // must not delete it even though the same name vanished from both sync folders.
            string stray = Path.Combine(Environment.CurrentDirectory, name);
            Write(Environment.CurrentDirectory, name, "not synced");
            try
            {
                Assert.Equal(SyncStatusCode.OK, Other(DirectionTypes.LocalToRemote));
                Assert.Equal("not synced", File.ReadAllText(stray));
            }
            finally
            {
                // Removed in finally because it lies outside the temporary root that Dispose
                // deletes.
                File.Delete(stray);
            }
        }

        [Fact]
        public void UpNeedsAnEarlierDownAndBidirectionalRunsUpThenDown()
        {
            Write(_local, "a.xml");
            Other(DirectionTypes.LocalToRemote);
            // With no earlier down pass, the up pass leaves the remote folder empty.
            Assert.Empty(Directory.GetFiles(_remote));

            Other(DirectionTypes.RemoteToLocal);
            Write(_local, "a.xml", "local change");
            Write(_remote, "r.xml", "remote change");

            // After a down pass, Bidirectional carries the local edit up and brings the new remote
            // file down in the same call.
            Assert.Equal(SyncStatusCode.OK, Other(DirectionTypes.Bidirectional));
            Assert.Equal("local change", Read(_remote, "a.xml"));
            Assert.Equal("remote change", Read(_local, "r.xml"));
        }
    }
}
