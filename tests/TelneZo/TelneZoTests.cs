/*
 * Tests the TelneZo program end to end and, through the extern alias, its own copies of library
 * types. Each test gets fresh local and remote folders under a new temp directory. Run writes
 * job.xml with the session attributes, starts TelneZo.exe under mono, waits for it and reloads the
 * job file so that Items can read the log entries the program saved under /job/Result/log by type.
 * Files lists each side's relative paths, without names starting with "js", so tests compare only
 * user files. GalvoMexCopyTests calls the copied task, logger and crypto types directly inside the
 * test process.
 */
extern alias TelneZo;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;
using Crypto = TelneZo::GalvoMex.Obsolete.Crypto;
using ELROVANDiagnostics = TelneZo::GalvoMex.ELROVANDiagnostics;
using TaskOutcome = TelneZo::GalvoMex.TaskSystem.TaskOutcome;

namespace Tests.TelneZo
{
    // Runs TelneZo.exe on job files as a user does. The job file's names are the placeholders of the
    // hidden strings: s1413 local folder, s1425 remote folder, s1438 preview, s1450 mode, s1562 exclude
    // hidden files, s1606/s1615/s1624 folder excludes, file excludes, file includes.
    public class TelneZoTests : IDisposable
    {
        /// <summary>
        /// A new directory for each test instance; Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "telnezo-" + Guid.NewGuid().ToString("N"));
        private string Local => Path.Combine(_dir, "L");
        private string Remote => Path.Combine(_dir, "R");

        public TelneZoTests()
        {
            Directory.CreateDirectory(Local);
            Directory.CreateDirectory(Remote);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // Identity files holding a GUID: two-way modes keep both in the local folder, one-way modes one in each.
        private void Identities(bool oneWay)
        {
            if (oneWay)
            {
                // Each side gets its own fresh GUID.
                File.WriteAllText(Path.Combine(Local, "js1896"), Guid.NewGuid().ToString());
                File.WriteAllText(Path.Combine(Remote, "js1896"), Guid.NewGuid().ToString());
            }
            else
            {
                File.WriteAllText(Path.Combine(Local, "js1900s1694s1896"), Guid.NewGuid().ToString());
                File.WriteAllText(Path.Combine(Local, "js1900s1700s1896"), Guid.NewGuid().ToString());
            }
        }

        private void Write(string folder, string name, string text = "x")
        {
            // Creates parent folders first, so names like sub\a.txt can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
            File.WriteAllText(Path.Combine(folder, name), text);
        }

        /// <summary>
        /// The executable is expected next to the test assembly.
        /// </summary>
        private static string Exe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelneZo.exe");

        private int Start(string arguments)
        {
            // The working directory is the test folder, so relative names such as job.xml resolve
            // there.
            var info = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, WorkingDirectory = _dir };
            using (var process = Process.Start(info))
            {
                // Waits without a time limit for the program to exit.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // Writes job.xml with the given session attributes and children, runs it and returns the exit code and the saved file.
        private (int Exit, XmlDocument Job) Run(string attributes = "", string children = "")
        {
            string job = Path.Combine(_dir, "job.xml");
            // Attributes go inside the session tag and children inside its body; the local and
            // remote paths are always set.
            File.WriteAllText(job, $"<job><session pfguid=\"j\" s1413=\"{Local}\" s1425=\"{Remote}\" {attributes}>{children}</session></job>");
            int exit = Start($"\"{Exe}\" job.xml");
            var document = new XmlDocument();
            // The job file is loaded after the run, because the program writes its results back
            // into it.
            document.Load(job);
            return (exit, document);
        }

        private static string[] Items(XmlDocument job, string type)
        {
            // Returns the item texts in document order.
            return job.SelectNodes($"/job/Result/log/item[@type='{type}']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private string[] Files(string folder)
        {
            // Substring removes the folder path and its separator, leaving relative names.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1))
                .Where(f => !f.StartsWith("js")).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void JobCopiesEachSidesFilesAcrossAndLogsTheOutcome()
        {
            Identities(false);
            Write(Remote, Path.Combine("sub", "a.txt"), "remote");
            Write(Local, "b.txt", "local");

            var (exit, job) = Run();

            // The tests expect 255 from a run that completes.
            Assert.Equal(255, exit);
            Assert.Equal("remote", File.ReadAllText(Path.Combine(Local, "sub", "a.txt")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(Remote, "b.txt")));
            // These items list the destination paths of the copies.
            Assert.Equal(new[] { Path.Combine(Local, "sub", "a.txt"), Path.Combine(Remote, "b.txt") }, Items(job, "s1998"));
            // A complete run logs exactly one item of this type; the missing-remote test expects
            // none.
            Assert.Single(Items(job, "s1845"));
            Assert.Equal(new[] { "b.txt", Path.Combine("sub", "a.txt") }, Files(Remote));
        }

        /// <summary>
        /// Each row gives a mode value and whether a local file reaches the remote side (up) and a
        /// remote file the local side (down); "other" moves files both ways.
        /// </summary>
        [Theory]
        [InlineData("s1460", true, true)]
        [InlineData("s1474", true, true)]
        [InlineData("S1469", false, true)]
        [InlineData("s1481", false, true)]
        [InlineData("s1499", true, false)]
        [InlineData("other", true, true)]
        public void ModeSetsWhichWayFilesGo(string mode, bool up, bool down)
        {
            // "S1469", "s1481" and "s1499" get the one-way identity layout; the rest get the
            // two-way one.
            Identities(mode == "S1469" || mode == "s1481" || mode == "s1499");
            Write(Local, "up.txt");
            Write(Remote, "down.txt");

            Assert.Equal(255, Run($"s1450=\"{mode}\"").Exit);

            Assert.Equal(up, File.Exists(Path.Combine(Remote, "up.txt")));
            Assert.Equal(down, File.Exists(Path.Combine(Local, "down.txt")));
        }

        [Fact]
        public void FiltersKeepExcludedFilesOut()
        {
            Identities(false);
            foreach (string name in new[] { "a.txt", "xa.txt", "b.doc", ".hidden.txt", Path.Combine("skip", "c.txt"), Path.Combine("keep", "d.txt") })
                Write(Local, name);

            // Hidden .hidden.txt, everything under skip and the x*.txt match xa.txt are excluded,
            // and the *.TXT include drops b.doc, leaving a.txt and keep\d.txt; the include matches
            // lowercase .txt, so the match ignores case.
            var (exit, _) = Run("s1562=\"True\"", "<s1606><f>skip</f></s1606><s1615><f>x*.txt</f></s1615><s1624><f>*.TXT</f></s1624>");

            Assert.Equal(255, exit);
            Assert.Equal(new[] { "a.txt", Path.Combine("keep", "d.txt") }, Files(Remote));
        }

        [Fact]
        public void PreviewReportsChangesAndChangesNoFile()
        {
            Identities(false);
            Write(Remote, "a.txt");

            // In preview nothing is copied, but the log still lists the copy that would be made.
            var (exit, job) = Run("s1438=\"True\"");

            Assert.Equal(255, exit);
            Assert.Empty(Files(Local));
            Assert.Equal(new[] { Path.Combine(Local, "a.txt") }, Items(job, "s1998"));
        }

        [Fact]
        public void LaterRunCarriesDeletesRenamesAndUpdatesAcross()
        {
            Identities(false);
            Write(Local, "gone.txt");
            Write(Local, "old.txt", "renamed");
            Write(Local, "changed.txt", "v1");
            // The first run copies all three files to the remote side.
            Assert.Equal(255, Run().Exit);

            // Between runs, a deletion, a rename and an update on one side and an addition on the
            // other.
            File.Delete(Path.Combine(Remote, "gone.txt"));
            File.Move(Path.Combine(Local, "old.txt"), Path.Combine(Local, "new.txt"));
            Write(Remote, "changed.txt", "version 2");
            Write(Local, "added.txt");
            var (exit, job) = Run();

            Assert.Equal(255, exit);
            Assert.Equal(new[] { "added.txt", "changed.txt", "new.txt" }, Files(Local));
            Assert.Equal(Files(Local), Files(Remote));
            Assert.Equal("version 2", File.ReadAllText(Path.Combine(Local, "changed.txt")));
            // The remote deletion is carried to the local side and logged with the local path; one
            // rename item and one update item follow.
            Assert.Equal(new[] { Path.Combine(Local, "gone.txt") }, Items(job, "s2006"));
            Assert.Single(Items(job, "s2014"));
            Assert.Equal(new[] { Path.Combine(Local, "changed.txt") }, Items(job, "s2033"));
        }

        [Fact]
        public void MissingRemoteFolderStopsDeletesAndTheRealPass()
        {
            Identities(false);
            Write(Local, "a.txt");
            Assert.Equal(255, Run().Exit);
            // The remote folder disappears after a successful first sync.
            Directory.Delete(Remote, true);

            var (exit, job) = Run();

            Assert.Equal(255, exit);
            // The local file is kept rather than deleted to match the empty remote side.
            Assert.Equal(new[] { "a.txt" }, Files(Local));
            Assert.False(Directory.Exists(Remote));
            // An exception item holding "s2047" is logged, and no completed-pass item.
            Assert.Contains("s2047", Items(job, "Exception"));
            Assert.Empty(Items(job, "s1845"));
        }

        [Fact]
        public void UploadThenDownloadMakesAMissingLocalFolder()
        {
            Directory.Delete(Local);
            Write(Remote, "a.txt");

            // The new folder holds no identity file with a GUID yet, so the run stops at them (exit 9).
            Assert.Equal(9, Run("s1450=\"s1474\"").Exit);

            // The program created the local folder and its identity file before stopping.
            Assert.True(File.Exists(Path.Combine(Local, "js1900s1694s1896")));
        }

        [Fact]
        public void JobWithoutSessionExits2WithTheErrorInTheFile()
        {
            File.WriteAllText(Path.Combine(_dir, "job.xml"), "<job><other/></job>");

            Assert.Equal(2, Start($"\"{Exe}\" job.xml"));

            var job = new XmlDocument();
            job.Load(Path.Combine(_dir, "job.xml"));
            // Exit code 2, and the error is saved into the same job file.
            Assert.Equal(new[] { "Session not found" }, Items(job, "Exception"));
        }

        [Fact]
        public void FailuresExitWithTheirStagesCode()
        {
            // No job file gives 1; a missing or malformed one gives 5.
            Assert.Equal(1, Start($"\"{Exe}\""));
            Assert.Equal(5, Start($"\"{Exe}\" missing.xml"));
            File.WriteAllText(Path.Combine(_dir, "bad.xml"), "<job>");
            Assert.Equal(5, Start($"\"{Exe}\" bad.xml"));

            // No identity file yet: the new GUID is written with a hidden format string.
            var (exit, job) = Run();
            Assert.Equal(9, exit);
            Assert.Single(Items(job, "Exception"));
        }
    }

    // TelneZo's own copies of GalvoMex classes, called directly.
    public class GalvoMexCopyTests
    {
        private class FailingTask : TelneZo::GalvoMex.TaskSystem.Task
        {
            public override string Name => "failing";

            protected override bool Execute(object taskRunParameters)
            {
                throw new InvalidOperationException("failed");
            }
        }

        /// <summary>
        /// Collects formatted lines in memory; the lock matters because entries may be logged off
        /// the test thread.
        /// </summary>
        private class ListLogger : ELROVANDiagnostics
        {
            public readonly List<string> Lines = new List<string>();

            protected override void PerformLog(string formattedLogMessage)
            {
                lock (Lines) Lines.Add(formattedLogMessage);
            }
        }

        [Fact]
        public void TaskWhoseExecuteThrowsEndsFailedAndSetsItsWaiter()
        {
            var task = new FailingTask();

            task.Run(null);

            // The waiter is set even though Execute threw.
            Assert.True(task.Waiter.WaitOne(10000));
            Assert.Equal(TaskOutcome.Failed, task.Outcome);
        }

        [Fact]
        public void DisposedLoggersGetNoMoreEntries()
        {
            var disposed = new ListLogger();
            var added = new ListLogger();
            ELROVANDiagnostics.EnableLogging = true;
            try
            {
                ELROVANDiagnostics.AddLogger("disposed", disposed);
                // Loggers added before DisposeAllLoggers get nothing afterwards, while a logger
                // added later still gets entries.
                ELROVANDiagnostics.DisposeAllLoggers();
                ELROVANDiagnostics.AddLogger("added", added);
                ELROVANDiagnostics.Trace("after");
                // Polls for up to 200 × 50 ms, ten seconds in all.
                for (int i = 0; i < 200 && added.Lines.Count == 0; i++)
                    Thread.Sleep(50);

                // Exactly one line reaches the new logger.
                Assert.Single(added.Lines);
                Assert.Empty(disposed.Lines);
            }
            finally
            {
                ELROVANDiagnostics.EnableLogging = false;
                ELROVANDiagnostics.RemoveLogger("added");
                ELROVANDiagnostics.RemoveLogger("disposed");
            }
        }

        [Fact]
        public void ObsoleteCryptoDecryptsWhatItEncrypted()
        {
            // A password letter beyond ASCII takes the short form's sum past one byte.
            Assert.Equal("abc", Crypto.Decrypt(Crypto.Encrypt("abc", "\u00e9\u00e9", true), "\u00e9\u00e9", true));

            // Without the ANSI conversion the cipher bytes must come back from the string unchanged.
            string text = "Gr\u00fc\u00dfe \u015c \u20ac";
            // Ü and ß lie in Latin-1, Ŝ and € beyond it, so the round trip covers characters above
            // 0xFF.
            Assert.Equal(text, Crypto.DecryptEx(Crypto.EncryptEx(text, 12345, false, false), 12345, false, false));
        }
    }
}
