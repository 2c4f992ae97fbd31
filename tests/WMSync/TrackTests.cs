using System;
using System.IO;
using System.Linq;
using VelviTro.UserSettings.Sync;
using VelviTro.UserSettings.Sync.Tracking;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// Tracking sync and track delete, run through TrackingSynchroniser on temporary folders.
    /// </summary>
    public class TrackTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance keeps tests that run in parallel from seeing each
        /// other's files. Dispose removes it recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "wmsync-track-" + Guid.NewGuid().ToString("N"));
        private readonly string _local;
        private readonly string _remote;
        private readonly SettingContainer _container = new SettingContainer(Guid.NewGuid());

        public TrackTests()
        {
            _local = Directory.CreateDirectory(Path.Combine(_root, "local")).FullName;
            _remote = Directory.CreateDirectory(Path.Combine(_root, "remote")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string PathOf(string folder, string entry)
        {
            return Path.Combine(folder, _container.FilePattern + "-" + entry);
        }

        private void Write(string folder, string entry, string text = "x", int minutesAgo = 10)
        {
            File.WriteAllText(PathOf(folder, entry), text);
            // Back-dating by ten minutes by default lets a later write with a smaller minutesAgo
            // count as the newer copy.
            File.SetLastWriteTimeUtc(PathOf(folder, entry), DateTime.UtcNow.AddMinutes(-minutesAgo));
        }

        /// <summary>The entries (names after "pattern-") of the container's files in a folder.</summary>
        private string Entries(string folder)
        {
            var prefix = _container.FilePattern + "-";
            // Sorting gives a stable space-separated string, so asserts do not depend on directory
            // enumeration order.
            return string.Join(" ", Directory.GetFiles(folder, prefix + "*").Select(f => Path.GetFileName(f).Substring(prefix.Length)).OrderBy(n => n));
        }

        private SyncStatusCode Track(DirectionTypes direction)
        {
            return new TrackingSynchroniser().SynchronizeForTracking(_container, direction, _local, _remote, true).Status;
        }

        [Fact]
        public void DownFillsTheLocalFolderWritesTheUpm2AndCarriesRenamesAndDeletes()
        {
            Write(_remote, "main.file.xml");
            Write(_remote, "a_1.file.xml");
            Write(_remote, "b_1.file.xml");
            Write(_remote, "hkcu.reg.xml");
            // This file belongs to another container's pattern. It must not be copied down or
            // counted in the manifest.
            File.WriteAllText(Path.Combine(_remote, new SettingContainer(Guid.NewGuid()).FilePattern + "-x.file.xml"), "other container");

            Assert.Equal(SyncStatusCode.OK, Track(DirectionTypes.RemoteToLocal));
            Assert.Equal("a_1.file.xml b_1.file.xml hkcu.reg.xml main.file.xml", Entries(_local));
            Assert.Empty(Directory.GetFiles(_local, "*-x.file.xml"));
            bool signatureOk;
            // The manifest written after the first pull lists exactly the four files of this
            // container.
            var known = Manifest.Load(Manifest.ConstructFileFullName(_local, _container, true), SyncLocation.Remote, out signatureOk).Files;
            Assert.Equal(4, known.Count);

            File.Move(PathOf(_remote, "a_1.file.xml"), PathOf(_remote, "a_2.file.xml"));
            File.Delete(PathOf(_remote, "b_1.file.xml"));
            File.Delete(PathOf(_remote, "hkcu.reg.xml"));
            // The rename and deletes reach the local side only because the manifest already knew
            // those files.
            Track(DirectionTypes.RemoteToLocal);
            Assert.Equal("a_2.file.xml main.file.xml", Entries(_local));
        }

        [Fact]
        public void UpCarriesLocalChangesAndKeepsRemoteFilesItNeverKnew()
        {
            Write(_remote, "main.file.xml");
            Write(_remote, "a_1.file.xml");
            Write(_remote, "b_1.file.xml");
            Track(DirectionTypes.RemoteToLocal);

            // This file is unknown to the manifest, so the upload must keep it rather than treat
            // it as deleted.
            Write(_remote, "c_1.file.xml");                       // added by another client since
            File.Move(PathOf(_local, "a_1.file.xml"), PathOf(_local, "a_2.file.xml"));
            File.Delete(PathOf(_local, "b_1.file.xml"));
            Write(_local, "d_1.reg.xml");

            Assert.Equal(SyncStatusCode.OK, Track(DirectionTypes.LocalToRemote));
            Assert.Equal("a_2.file.xml c_1.file.xml d_1.reg.xml main.file.xml", Entries(_remote));
        }

        [Fact]
        public void BothBringsRemoteRenamesDownAndANewerLocalMainFileUp()
        {
            Write(_remote, "main.file.xml", "old");
            Write(_remote, "a_1.file.xml");
            Track(DirectionTypes.RemoteToLocal);

            File.Move(PathOf(_remote, "a_1.file.xml"), PathOf(_remote, "a_2.file.xml"));
            // One minute ago is newer than the remote copy's ten, so BothWays pushes this main
            // file up.
            Write(_local, "main.file.xml", "changed locally", 1);

            Assert.Equal(SyncStatusCode.OK, Track(DirectionTypes.BothWays));
            Assert.Equal("a_2.file.xml main.file.xml", Entries(_local));
            Assert.Equal("changed locally", File.ReadAllText(PathOf(_remote, "main.file.xml")));

            // A main file that is newer on the target is kept, although the sizes differ.
            Write(_local, "main.file.xml", "new", 0);
            Track(DirectionTypes.RemoteToLocal);
            Assert.Equal("new", File.ReadAllText(PathOf(_local, "main.file.xml")));
        }

        [Fact]
        public void AMainFileRenamedFromItsMarkedNameIsStillUpdatedFromANewerSource()
        {
            // A marked local name still pairs with the unmarked remote main file, so the newer
            // remote content replaces it under the unmarked name.
            Write(_local, "main_1.file.xml", "old", 10);
            Write(_remote, "main.file.xml", "newer and longer", 1);

            Assert.Equal(SyncStatusCode.OK, Track(DirectionTypes.RemoteToLocal));
            Assert.Equal("main.file.xml", Entries(_local));
            Assert.Equal("newer and longer", File.ReadAllText(PathOf(_local, "main.file.xml")));
        }

        [Fact]
        public void DeleteRemovesTheTrackFilesOnTheSidesTheDirectionNames()
        {
            foreach (var folder in new[] { _local, _remote })
            {
                Write(folder, "t_1.track.xml");
                Write(folder, "main.file.xml");
            }

            // LocalToRemote deletes track files only on the remote side. The local track file
            // survives.
            var status = new TrackingSynchroniser().DeleteTracking(_container, DirectionTypes.LocalToRemote, _local, _remote, true);
            Assert.Equal(SyncStatusCode.OK, status.Status);
            Assert.Equal("main.file.xml", Entries(_remote));
            Assert.Equal("main.file.xml t_1.track.xml", Entries(_local));

            // A new remote track file shows that BothWays clears both sides.
            Write(_remote, "t_2.track.xml");
            new TrackingSynchroniser().DeleteTracking(_container, DirectionTypes.BothWays, _local, _remote, true);
            Assert.Equal("main.file.xml", Entries(_local));
            Assert.Equal("main.file.xml", Entries(_remote));
        }

        [Fact]
        public void FilesPairWithoutTheirMarkAndTheUnmarkedOneIsTheMainFile()
        {
            var perDevice = new SettingContainer(Guid.NewGuid(), "PC01").FilePattern;
            var app3 = new ExtendedFileInfo(perDevice + "-app_3.file.xml");

            // Pairing ignores the mark and the letter case of the name.
            Assert.True(app3.EqualsWithoutMark(new ExtendedFileInfo(perDevice + "-APP_7.file.xml")));
            Assert.False(app3.EqualsWithoutMark(new ExtendedFileInfo(perDevice + "-apq_3.file.xml")));
            Assert.Equal("3", app3.Mark);
            Assert.Equal("", new ExtendedFileInfo(perDevice + "-main.file.xml").Mark);

            var list = new ExtendedFileInfoList { Filter = perDevice + "-*.file.xml" };
            list.Add(app3);
            list.Add(new ExtendedFileInfo(perDevice + "-main.file.xml"));
            Assert.EndsWith("-main.file.xml", list.MainFile.FileInfo.Name);
            // The filter match ignores case in both the pattern part and the extension.
            Assert.True(list.MatchesFilter(perDevice.ToLowerInvariant() + "-x.FILE.xml"));
            Assert.False(list.MatchesFilter(perDevice + "-x.reg.xml"));
        }
    }
}
