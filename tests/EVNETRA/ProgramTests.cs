/*
 * Starts EVNETRA.exe under mono in a child process, passing it request files written to a
 * temporary directory created per test. The tests check the exit code, and for an unmatched
 * request they also check the trace appended to PFXA6Command.log next to the executable and that
 * the request file still loads.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.EVNETRA
{
    // Runs EVNETRA.exe on request files as a user does. Program's own node names are blank (""), so no
    // request file can name its type: every loaded request ends in the default branch.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The executable is expected beside the test assembly.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EVNETRA.exe");
        /// <summary>
        /// A new GUID per instance keeps each test's files apart.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evnetra-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive delete removes any request files the test wrote.
            Directory.Delete(_dir, true);
        }

        private static int Run(string args)
        {
            // The path is quoted so a directory containing spaces stays one argument.
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before waiting, so the child cannot block on
                // a full pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void ExitCodesFollowTheRequestFile()
        {
            string bad = Path.Combine(_dir, "bad.xml");
            File.WriteAllText(bad, "not xml");

            // No argument gives 1, a missing file 2, and a file that is not XML 0.
            Assert.Equal(1, Run(""));
            Assert.Equal(2, Run("\"" + Path.Combine(_dir, "missing.xml") + "\""));
            Assert.Equal(0, Run("\"" + bad + "\""));
        }

        [Fact]
        public void UnmatchedRequestIsSavedWithExit3AndTracedToTheLog()
        {
            string request = Path.Combine(_dir, "request.xml");
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PFXA6Command.log");
            // The text GetFarmInfo cannot select a handler, so the request ends in the default
            // branch.
            File.WriteAllText(request, "<Request>GetFarmInfo<s2062 /></Request>");
            // The log's current length is recorded so only this run's trace is read.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            Assert.Equal(3, Run("\"" + request + "\""));

            string trace;
            // FileShare.ReadWrite lets the log be opened even if it is still held open for
            // writing.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(before, SeekOrigin.Begin);
                trace = new StreamReader(stream).ReadToEnd();
            }
            Assert.Contains("Start", trace);
            // The request type is traced as empty.
            Assert.Contains("requestType = " + Environment.NewLine, trace);
            Assert.Contains("Result: 3", trace);
            var saved = new System.Xml.XmlDocument();
            // After the run, the request file still parses with a Request root.
            saved.Load(request);
            Assert.Equal("Request", saved.DocumentElement.Name);
        }
    }
}
