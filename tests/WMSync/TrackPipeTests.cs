using System;
using System.IO;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// Tracking sync (type 3) and track delete (type 8) through the pipe of a running WMSync.
    /// </summary>
    public class TrackPipeTests
    {
        /// <summary>
        /// Upper case in braces, the form that prefixes every track file name.
        /// </summary>
        private readonly string _container = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";

        private string Fields(string local, string remote, int direction)
        {
            return "<LocalFolder>" + local + "</LocalFolder><RemoteFolder>" + remote + "</RemoteFolder>"
                + "<SettingsContainerGuid>" + _container + "</SettingsContainerGuid><Direction>" + direction + "</Direction>"
                + "<WaitForCompletion>Yes</WaitForCompletion>";
        }

        private string Track(WMSyncProcess wmsync, string local, string remote, int direction)
        {
            return wmsync.SendWithHost(3, "<ELROVAN.Request.3><SyncGuids><SyncGuid>" + Fields(local, remote, direction)
                + "</SyncGuid></SyncGuids></ELROVAN.Request.3>");
        }

        /// <summary>
        /// Track entries are named "{guid}-entry", e.g. "{guid}-main.file.xml".
        /// </summary>
        private string PathOf(string folder, string entry) => Path.Combine(folder, _container + "-" + entry);

        [Fact]
        public void TrackingRequestsFillTheLocalFolderCarryRemoteRenamesAndDeletesThenGoUp()
        {
            using (var wmsync = new WMSyncProcess())
            {
                string local = Path.Combine(wmsync.WorkingDirectory, "local");
                string remote = Directory.CreateDirectory(Path.Combine(wmsync.WorkingDirectory, "remote")).FullName;
                File.WriteAllText(PathOf(remote, "main.file.xml"), "m");
                File.WriteAllText(PathOf(remote, "a_1.file.xml"), "a");
                File.WriteAllText(PathOf(remote, "hkcu.reg.xml"), "r");

                // The down copies all three entries into the new local folder and writes
                // "{guid}.upm2" there.
                Assert.Contains("<StatusCode>2</StatusCode>", Track(wmsync, local, remote, 1));
                Assert.Equal("mar", File.ReadAllText(PathOf(local, "main.file.xml")) + File.ReadAllText(PathOf(local, "a_1.file.xml"))
                    + File.ReadAllText(PathOf(local, "hkcu.reg.xml")));
                Assert.True(File.Exists(Path.Combine(local, _container + ".upm2")));

                // After a remote rename and delete, the next down brings the new name and removes
                // the old and the deleted entry from local.
                File.Move(PathOf(remote, "a_1.file.xml"), PathOf(remote, "a_2.file.xml"));
                File.Delete(PathOf(remote, "hkcu.reg.xml"));
                Track(wmsync, local, remote, 1);
                Assert.True(File.Exists(PathOf(local, "a_2.file.xml")));
                Assert.False(File.Exists(PathOf(local, "a_1.file.xml")) || File.Exists(PathOf(local, "hkcu.reg.xml")));

                File.WriteAllText(PathOf(local, "new_1.reg.xml"), "n");
                File.Delete(PathOf(local, "a_2.file.xml"));
                // The up (direction 2) sends the new local entry and removes from remote the one
                // deleted locally.
                Assert.Contains("<StatusCode>2</StatusCode>", Track(wmsync, local, remote, 2));
                Assert.True(File.Exists(PathOf(remote, "new_1.reg.xml")));
                Assert.False(File.Exists(PathOf(remote, "a_2.file.xml")));
            }
        }

        [Fact]
        public void TrackDeleteRemovesTheTrackFilesOnTheSideItsDirectionNames()
        {
            using (var wmsync = new WMSyncProcess())
            {
                string local = Directory.CreateDirectory(Path.Combine(wmsync.WorkingDirectory, "local")).FullName;
                string remote = Directory.CreateDirectory(Path.Combine(wmsync.WorkingDirectory, "remote")).FullName;
                File.WriteAllText(PathOf(local, "t_1.track.xml"), "t");
                File.WriteAllText(PathOf(remote, "t_1.track.xml"), "t");

                // Type 8 with direction 2 removes the track files in remote only; the local one
                // stays.
                Assert.Contains("OK", wmsync.SendWithHost(8, "<ELROVAN.Request.8><SyncRequests><SyncRequest>" + Fields(local, remote, 2)
                    + "</SyncRequest></SyncRequests></ELROVAN.Request.8>"));
                Assert.False(File.Exists(PathOf(remote, "t_1.track.xml")));
                Assert.True(File.Exists(PathOf(local, "t_1.track.xml")));
            }
        }
    }
}
