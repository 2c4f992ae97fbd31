/*
 * Runs the capture job end to end against a live WMSync process over its pipe, with every call
 * made in order on one folder pair and one container GUID. A synchronous type 2 request copies the
 * data file and writes a manifest on both sides. A second, asynchronous request is polled with
 * type 5 status requests until it finishes, and leaves the previous version as a history file. A
 * type 7 request then deletes capture files on one side, and a last type 2 request with an
 * impossible remote folder must report status -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.WMSync
{
    /// <summary>
    /// The capture job through the pipe of a running WMSync: sync, history, status by id, delete, failure.
    /// </summary>
    public class CapturePipeTests
    {
        /// <summary>
        /// Builds one request in which the type number names both the root element and, through the
        /// caller, the pipe message type; MaxHistoryItems is always 3 and the bool becomes "Yes" or
        /// "No".
        /// </summary>
        private static string Request(int type, string local, string remote, string container, int direction, bool wait)
        {
            return "<ELROVAN.Request." + type + "><SyncRequests><SyncRequest>"
                + "<LocalFolder>" + local + "</LocalFolder><RemoteFolder>" + remote + "</RemoteFolder>"
                + "<SettingsContainerGuid>" + container + "</SettingsContainerGuid><Direction>" + direction + "</Direction>"
                + "<WaitForCompletion>" + (wait ? "Yes" : "No") + "</WaitForCompletion><MaxHistoryItems>3</MaxHistoryItems>"
                + "</SyncRequest></SyncRequests></ELROVAN.Request." + type + ">";
        }

        private static string Status(string code) => "<StatusCode>" + code + "</StatusCode>";

        [Fact]
        public void CaptureRequests_CopyKeepHistoryAnswerStatusDeleteAndFail()
        {
            using (var wmsync = new WMSyncProcess())
            {
                string local = Path.Combine(wmsync.WorkingDirectory, "local");
                string remote = Path.Combine(wmsync.WorkingDirectory, "remote");
                // Braced upper-case GUID text, the same form WMSync uses in the file names checked
                // below, such as "Word.{GUID}.upm" and the manifest "{GUID}.upm".
                string container = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
                string data = Path.Combine(local, "Word." + container + ".upm");
                Directory.CreateDirectory(local);
                File.WriteAllText(data, "v1");
                // A capture file beside the data file; the type 7 step later checks how the delete
                // treats files with this name.
                File.WriteAllText(Path.Combine(local, "RCAPTURE.A.REG"), "r");

                // With WaitForCompletion "Yes" the reply carries the final status, 2 here, and the
                // files can be checked right away.
                Assert.Contains(Status("2"), wmsync.Send(2, Request(2, local, remote, container, 3, true)));
                Assert.Equal("v1", File.ReadAllText(Path.Combine(remote, "Word." + container + ".upm")));
                Assert.True(File.Exists(Path.Combine(local, container + ".upm")));
                Assert.True(File.Exists(Path.Combine(remote, container + ".upm")));

                File.WriteAllText(data, "v2");
                // Pushes the write time a minute ahead so the file counts as newer than the last
                // sync even if both writes fall within the same clock tick.
                File.SetLastWriteTimeUtc(data, DateTime.UtcNow.AddMinutes(1));
                // With WaitForCompletion "No" the reply only reports status 1, and the copy goes
                // on in the background.
                Assert.Contains(Status("1"), wmsync.Send(2, Request(2, local, remote, container, 3, false)));
                string statusRequest = "<ELROVAN.Request.5><SyncGuids><SyncGuid><SyncGuid>" + container
                    + "</SyncGuid></SyncGuid></SyncGuids></ELROVAN.Request.5>";
                // Polls every 200 ms; status 1 is the only other answer allowed, and the loop
                // fails after 60 seconds, with the last reply as the message.
                for (var waited = Stopwatch.StartNew(); ; Thread.Sleep(200))
                {
                    string status = wmsync.Send(5, statusRequest);
                    if (status.Contains(Status("2")))
                        break;
                    Assert.Contains(Status("1"), status);
                    Assert.True(waited.Elapsed < TimeSpan.FromSeconds(60), status);
                }
                Assert.Equal("v2", File.ReadAllText(Path.Combine(remote, "Word." + container + ".upm")));
                // The copy that was replaced survives under the "_lastsync2" suffix, so history
                // numbering starts at two.
                Assert.Equal("v1", File.ReadAllText(Path.Combine(remote, "Word." + container + ".upm_lastsync2")));

                File.WriteAllText(Path.Combine(remote, "RCAPTURE.A.REG"), "r");
                // Type 7 with direction 2 deletes capture files only in the remote folder; the
                // asserts below check that the local copy stays.
                Assert.Contains("OK", wmsync.Send(7, Request(7, local, remote, container, 2, true)));
                Assert.False(File.Exists(Path.Combine(remote, "RCAPTURE.A.REG")));
                Assert.True(File.Exists(Path.Combine(local, "RCAPTURE.A.REG")));

                // The remote path lies under a file, so the folder cannot be created and the job
                // must fail with status -1.
                Assert.Contains(Status("-1"), wmsync.Send(2, Request(2, local, Path.Combine(data, "remote"), container, 3, true)));
            }
        }
    }
}
