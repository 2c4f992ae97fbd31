/*
 * Drives other-files sync (type 4) through a live WMSync pipe, first down from the remote folder
 * and then back up, with a new container GUID in each request. The down run creates the local
 * folder and fills it; the up run must carry local edits and deletions to the remote. A file of
 * the same name in WMSync's working directory must stay untouched.
 */
using System;
using System.IO;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// Other-files sync (type 4) through the pipe of a running WMSync.
    /// </summary>
    public class OtherFilesPipeTests
    {
        /// <summary>
        /// The pattern "*.*" takes every file, and WaitForCompletion is always "Yes", so each reply
        /// already holds the final result.
        /// </summary>
        private static string Request(string local, string remote, int direction)
        {
            // Each request gets a new random container GUID.
            return "<ELROVAN.Request.4><SyncRequests><SyncRequest>"
                + "<LocalFolder>" + local + "</LocalFolder><RemoteFolder>" + remote + "</RemoteFolder>"
                + "<SettingsContainerGuid>{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}</SettingsContainerGuid>"
                + "<Direction>" + direction + "</Direction><WaitForCompletion>Yes</WaitForCompletion><FilePattern>*.*</FilePattern>"
                + "</SyncRequest></SyncRequests></ELROVAN.Request.4>";
        }

        [Fact]
        public void OtherFilesRequestsDownThenUpBringEachFileAcrossAndRemoveDeletedOnes()
        {
            using (var wmsync = new WMSyncProcess())
            {
                string local = Path.Combine(wmsync.WorkingDirectory, "local");
                // Only the remote folder is created here; the local folder is left for the down
                // run to create.
                string remote = Directory.CreateDirectory(Path.Combine(wmsync.WorkingDirectory, "remote")).FullName;
                File.WriteAllText(Path.Combine(remote, "a.xml"), "a");
                File.WriteAllText(Path.Combine(remote, "b.xml"), "b");
                File.WriteAllText(Path.Combine(remote, "c.xml"), "c");

                // Direction 1 copies remote to local, as the next assertion shows.
                Assert.Contains("OK", wmsync.SendWithHost(4, Request(local, remote, 1)));
                Assert.Equal("ab", File.ReadAllText(Path.Combine(local, "a.xml")) + File.ReadAllText(Path.Combine(local, "b.xml")));

                File.WriteAllText(Path.Combine(local, "a.xml"), "changed");
                File.Delete(Path.Combine(local, "b.xml"));
                // c.xml, known from the down, is gone on both sides; a file of that name in WMSync's
                // working directory is not the remote one and stays.
                File.Delete(Path.Combine(local, "c.xml"));
                File.Delete(Path.Combine(remote, "c.xml"));
                File.WriteAllText(Path.Combine(wmsync.WorkingDirectory, "c.xml"), "not synced");
                // Direction 2 sends local to remote: the edited a.xml replaces the remote copy and
                // the deleted b.xml is removed there.
                Assert.Contains("OK", wmsync.SendWithHost(4, Request(local, remote, 2)));
                Assert.Equal("changed", File.ReadAllText(Path.Combine(remote, "a.xml")));
                Assert.False(File.Exists(Path.Combine(remote, "b.xml")));
                // The up run removes the known c.xml only from the remote folder, never a
                // same-named file somewhere else.
                Assert.True(File.Exists(Path.Combine(wmsync.WorkingDirectory, "c.xml")));
            }
        }
    }
}
