/*
 * Runs the XenApp6 request handlers against the aliased PowerShell type. Each test queues the
 * objects a named command returns and builds a request node. It then calls one or more handlers
 * and checks three things: the boolean result, the response or error nodes written under the
 * request, and the command lines recorded in PowerShell.Invoked. PowerShell's members are static
 * and shared by every test, so the class resets them on construction and in Dispose. Most tests
 * also check that PowerShell.Undisposed is zero, so every instance a handler opened was released.
 * Two tests create and remove HKLM keys to follow file-type registration.
 */
extern alias EVNETRA;

using System;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using PFUtility = EVNETRA::ELROVAN.TelneZo.EVNETRA.PFUtility;
using PowerShell = EVNETRA::System.Management.Automation.PowerShell;
using PSNoteProperty = EVNETRA::System.Management.Automation.PSNoteProperty;
using PSObject = EVNETRA::System.Management.Automation.PSObject;
using XenApp6 = EVNETRA::ELROVAN.TelneZo.EVNETRA.XenApp6;

namespace Tests.EVNETRA
{
    // Calls the handlers with the request node that Program hands them; the farm stand-in returns only what
    // each test queues. Names are the hidden-string placeholders: s2062 inputs, s2118 application name,
    // s1474 response, s1183 error, s3809 application list (property s2281 display name, s2157 browser name).
    public class HandlerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// handler object; anything carried between tests lives only in the static PowerShell
        /// members.
        /// </summary>
        private readonly XenApp6 _xa = new XenApp6();

        public HandlerTests()
        {
            // Clears results queued and lines recorded by an earlier test, so Invoked and
            // Undisposed reflect only this test's calls.
            PowerShell.Reset();
        }

        public void Dispose()
        {
            // Reset again so a result queued here but never consumed cannot be picked up by the
            // next test.
            PowerShell.Reset();
        }

        /// <summary>
        /// The handler gets the node PFUtility.GetRequestTypeNode selects, not the document.
        /// Handlers write their response and error children under that node, which is why the
        /// assertions query it with relative paths such as s1474/... and s1183.
        /// </summary>
        private static XmlNode Request(string inputs)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Request>" + inputs + "</Request>");
            return PFUtility.GetRequestTypeNode(doc);
        }

        /// <summary>
        /// Takes alternating names and values, so Obj("s1530", "LE1") gives one note property s1530
        /// with value "LE1"; an odd count throws when reading the value after the last name.
        /// </summary>
        private static PSObject Obj(params object[] nameValues)
        {
            var pso = new PSObject();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                pso.Properties.Add(new PSNoteProperty((string)nameValues[i], nameValues[i + 1]));
            }
            return pso;
        }

        /// <summary>
        /// An application entry with the given s2281 and s2157 values, plus s1848 set to "1".
        /// </summary>
        private static PSObject App(string display, string browser)
        {
            return Obj("s2281", display, "s2157", browser, "s1848", "1");
        }

        /// <summary>
        /// Prefers a recorded line that starts with the command and a space, i.e. the command with
        /// arguments, and falls back to a line equal to the bare command; returns null when neither
        /// was run. For example, Invoked("s1565") finds "s1565 -s1578 s1589 -s1602".
        /// </summary>
        private static string Invoked(string command)
        {
            return PowerShell.Invoked.FirstOrDefault(line => line.StartsWith(command + " ")) ?? PowerShell.Invoked.FirstOrDefault(line => line == command);
        }

        /// <summary>
        /// Returns null rather than throwing when the path matches nothing, so tests can assert
        /// that a node was or was not written.
        /// </summary>
        private static string Text(XmlNode node, string path)
        {
            XmlNode found = node.SelectSingleNode(path);
            return found == null ? null : found.InnerText;
        }

        [Fact]
        public void FarmQueriesWriteWhatTheFarmReturns()
        {
            // One result set is queued per command name; each of the four handlers below consumes
            // its own.
            PowerShell.Queue("s1496", Obj("s1530", "LE1"), Obj("s1530", "LE2"));
            PowerShell.Queue("s1565", new PSObject("s1589/Apps"));
            PowerShell.Queue("s1699", Obj("s1732", "cat", "s1741", "key"));
            PowerShell.Queue("s3809", App("Word", "Word_b"));
            XmlNode evaluators = Request(""), folders = Request(""), farm = Request(""), apps = Request("");

            Assert.True(_xa.GetLoadEvaluators(evaluators));
            Assert.True(_xa.GetAppFolders(folders));
            Assert.True(_xa.GetFarmInfo(farm));
            Assert.True(_xa.LoadAppList(apps));
            // The single s1565 result was taken by the call above, so this call gets nothing and
            // the handler reports failure.
            Assert.False(_xa.GetAppFolders(Request("")));

            // Each evaluator object becomes one s1481 element whose s1516 holds its s1530 value,
            // in the order the farm returned them.
            Assert.Equal(new[] { "LE1", "LE2" }, evaluators.SelectNodes("s1474/s1481/s1516").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("s1565 -s1578 s1589 -s1602", Invoked("s1565"));
            // The PSObject wraps a plain string, and that string is what lands in s1672.
            Assert.Equal("s1589/Apps", Text(folders, "s1474/s1557/s1672"));
            Assert.Equal("key", Text(farm, "s1474/s1741"));
            Assert.Equal("Word_b", Text(apps, "s1474/s2741/s2157"));
            // Every PowerShell instance the four handlers created was disposed.
            Assert.Equal(0, PowerShell.Undisposed);
        }

        [Fact]
        public void PublishingActsOnTheApplicationItFinds()
        {
            PowerShell.Queue("s3809", App("Word", "Word_b"));
            // The s2118 path is split into folder s1589/Apps and name Word. The folder is passed
            // to s3809, and the entry whose display name matches is found. The removal command
            // uses that entry's browser name Word_b, not the requested name.
            XmlNode unpublish = Request("<s2062><s2118>s1589/Apps/Word</s2118></s2062>");
            Assert.True(_xa.Unpublish(unpublish));
            Assert.Equal("s3809 -s1578 s1589/Apps", Invoked("s3809"));
            Assert.Equal("s2136 -s2157 Word_b", Invoked("s2136"));

            XmlNode missing = Request("<s2062><s2118>s1589/Apps/Word</s2118></s2062>");
            // The only s3809 result was consumed by Unpublish, so the application is not found and
            // the handler writes error s4335 and returns false.
            Assert.False(_xa.SetClientFolder(missing));
            Assert.Equal("s4335", Text(missing, "s1183"));

            XmlNode content = Request("<s2062><s2118>s1589/Docs/Guide</s2118><s1578>s1589/Docs</s1578><s2281>Guide</s2281></s2062>");
            // Content publishing queries s1835 for the s1578 folder, then sends s2301 whose first
            // parameter is -s1848 3.
            Assert.True(_xa.PublishContent(content));
            Assert.Equal("s1835 -s1578 s1589/Docs", Invoked("s1835"));
            Assert.StartsWith("s2301 -s1848 3 ", Invoked("s2301"));

            // A request with no s2062 inputs fails.
            Assert.False(_xa.Publish(Request("")));
            Assert.Equal(0, PowerShell.Undisposed);
        }

        [Fact]
        public void AccountsAreValidatedAgainstTheFarm()
        {
            // The application has "old"; the request asks for "new" and "old", and the farm knows both.
            PowerShell.Queue("s3809", App("Word", "Word_b"));
            // The first s4021 result carries the account the application already has; the next two
            // answer for the requested new and old.
            PowerShell.Queue("s4021", Obj("s4035", "old", "s4054", "old"));
            PowerShell.Queue("s4021", Obj("s4035", "new"));
            PowerShell.Queue("s4021", Obj("s4035", "old"));
            XmlNode update = Request("<s2062><s2118>s1589/Apps/Word</s2118><s1952><a>new</a><a>old</a></s1952></s2062>");

            Assert.True(_xa.UpdateUsers(update));
            // Only the account the application lacks is sent to s4079. Since old is both requested
            // and present, s4104 is never run.
            Assert.Equal("s4079 -s2157 Word_b -s1952 new", Invoked("s4079"));
            Assert.Null(Invoked("s4104"));

            // Only "ok" is known; the blank entry is dropped, "bad" is declined, the missing application is reported.
            PowerShell.Reset();
            PowerShell.Queue("s4021", Obj("s4035", "ok"));
            PowerShell.Queue("s3809", App("Word", "Word_b"));
            XmlNode ram = Request("<s2062><s4144>s4151</s4144><s4157><a>ok</a><a> </a><a>bad</a></s4157>"
                + "<s4200><i><s4213>s1589/Apps/Word</s4213></i><i><s4213>s1589/Apps/Gone</s4213><s4231>Gone</s4231></i></s4200></s2062>");

            // Returns true although one account is declined and one application is missing; both
            // are reported in the response instead of failing the call.
            Assert.True(_xa.AddRemoveRAM(ram));
            Assert.Equal("s4079 -s2157 Word_b -s1952 ok", Invoked("s4079"));
            Assert.Equal("bad", Text(ram, "s1474/s2724/s4296"));
            Assert.Equal("Gone", Text(ram, "s1474/s4304/s4323"));
            Assert.Equal(0, PowerShell.Undisposed);
        }

        [Fact]
        public void AccountListParameterKeepsOnlyKnownAccounts()
        {
            PowerShell.Queue("s4021", Obj("s4035", "ok"));
            XmlNode publish = Request("<s2062><s2118>s1589/Apps/Calc</s2118><s2281>Calc</s2281><s1578>s1589/Apps</s1578>"
                + "<s1952 s1189=\"s1907\"><a>ok</a><a>bad</a></s1952></s2062>");

            // An s1952 list typed s1907 is checked against the farm before publishing.
            Assert.True(_xa.Publish(publish));
            // The whole list is checked in one s4021 call, its entries joined with commas.
            Assert.Equal("s4021 -s4035 ok,bad", Invoked("s4021"));
            // Only accounts the farm returned are passed on to s2301.
            Assert.Contains(" -s1952 ok", Invoked("s2301"));
            Assert.DoesNotContain("bad", Invoked("s2301"));
            // The declined account is reported under s2724 and the publish still succeeds.
            Assert.Equal("bad", Text(publish, "s1474/s2724/s2741"));
        }

        [Fact]
        public void ParametersAreBuiltFromTheTypedInputs()
        {
            // Expected result: Session passes its text unchanged, the s1899-typed Yes holding s845
            // becomes True and No holding true becomes False, and the s1907 list A, B is joined as
            // A,B. Of the s1919-typed values, only s2003 with 5 appears; the empty s2013, Other,
            // and Skipped (marked s1864="True") are all left out of the command line.
            XmlNode logoff = Request("<s2062><Session>7</Session><Yes s1189=\"s1899\">s845</Yes><No s1189=\"s1899\">true</No>"
                + "<Servers s1189=\"s1907\"><a>A</a><a>B</a></Servers><s2003 s1189=\"s1919\">5</s2003><s2013 s1189=\"s1919\"></s2013>"
                + "<Other s1189=\"s1919\">9</Other><Skipped s1864=\"True\">x</Skipped></s2062>");

            Assert.True(_xa.Logoff(logoff));
            Assert.Equal("Stop-Session -Session 7 -Yes True -No False -Servers A,B -s2003 5", Invoked("Stop-Session"));

            // A non-numeric s1919 value makes Logoff fail before anything runs, so Invoked still
            // holds only the first Stop-Session line.
            Assert.False(_xa.Logoff(Request("<s2062><s2003 s1189=\"s1919\">five</s2003></s2062>")));
            Assert.Single(PowerShell.Invoked);

            // A publish whose parameters cannot be built is not sent and fails with its error.
            XmlNode publish = Request("<s2062><s2118>s1589/Apps/Calc</s2118><s2281>Calc</s2281><s1578>s1589/Apps</s1578>"
                + "<s2003 s1189=\"s1919\">five</s2003></s2062>");
            // Same rule for Publish: s2301 is never run and an s1183 error is written.
            Assert.False(_xa.Publish(publish));
            Assert.Null(Invoked("s2301"));
            Assert.NotNull(Text(publish, "s1183"));
            Assert.Equal(0, PowerShell.Undisposed);
        }

        [Fact]
        public void SessionRequestsActOnTheFarmsSessions()
        {
            const string inputs = "<s2062><User>u1</User></s2062>";
            PowerShell.Queue("Get-Session", Obj("User", "u1", "State", "Active"));
            XmlNode search = Request(inputs);
            Assert.True(_xa.Search(search));
            // Each property of the returned session becomes a child of s2741 named after the
            // property.
            Assert.Equal("Active", Text(search, "s1474/s2741/State"));

            // The one queued Get-Session result was consumed by Search, so Status and IsActive
            // find no session and fail.
            Assert.False(_xa.Status(Request(inputs)));
            Assert.False(_xa.IsActive(Request(inputs)));
            PowerShell.Queue("Get-Session", Obj("User", "u1"), Obj("User", "u1"));
            XmlNode count = Request(inputs);
            // NStatus writes the number of matching sessions, 2 here, as the text of s1474.
            Assert.True(_xa.NStatus(count));
            Assert.Equal("2", Text(count, "s1474"));

            // Logon with a Server input runs Enable-ServerLogOn for that server.
            Assert.True(_xa.Logon(Request("<s2062><Server>S1</Server></s2062>")));
            Assert.True(_xa.Disconnect(Request(inputs)));
            Assert.True(_xa.Reset(Request(inputs)));
            Assert.True(_xa.SendMessage(Request("<s2062><User>u1</User><Text>hi</Text></s2062>")));
            Assert.Equal("Send-SessionMessage -User u1 -Text hi", Invoked("Send-SessionMessage"));
            Assert.Equal("Enable-ServerLogOn -Server S1", Invoked("Enable-ServerLogOn"));

            XmlNode noInputs = Request("");
            // With no s2062 inputs the handler fails and writes error s2073.
            Assert.False(_xa.Disconnect(noInputs));
            Assert.Equal("s2073", Text(noInputs, "s1183"));
            Assert.Equal(0, PowerShell.Undisposed);
        }

        [Fact]
        public void FileTypesFollowTheRequest()
        {
            // The existing application has doc and txt; the request wants pdf and doc.
            PowerShell.Queue("s3809", App("Word", "Word_b"));
            // The current file types come back as an array in the s3060 property of the s2975
            // result.
            PowerShell.Queue("s2975", Obj("s3060", new[] { "doc", "txt" }));
            XmlNode publish = Request("<s2062><s2118>s1589/Apps/Word</s2118><s2281>Word</s2281><s1578>s1589/Apps</s1578>"
                + "<s2710><t>pdf</t><t>doc</t></s2710></s2062>");

            try
            {
                Assert.True(_xa.Publish(publish));
                // pdf, wanted but missing, goes to s3489, upper-cased with s3245 appended; doc,
                // present on both sides, appears in neither command.
                Assert.Equal("s3489 -s2157 Word_b -s2710 PDFs3245", Invoked("s3489"));
                // txt, present but no longer wanted, goes to s3565 in the same form.
                Assert.Equal("s3565 -s2157 Word_b -s2710 TXTs3245", Invoked("s3565"));
            }
            finally
            {
                // With placeholder key names the temporary keys are not all undone.
                Registry.LocalMachine.DeleteSubKeyTree("s3296pdf", false);
                // Keys the run may have created, removed without throwing if absent.
                Registry.LocalMachine.DeleteSubKeyTree("s3315PDFs3245", false);
                Registry.LocalMachine.DeleteSubKeyTree("s3315PDFs3245s3376", false);
            }
        }

        [Fact]
        public void FileTypeKeysAreRestoredWhenTheFarmFails()
        {
            // rtf is registered on the server already; the association command fails.
            Registry.LocalMachine.CreateSubKey("s3249rtf").Close();
            // A default value of "old" is set so the test can check it survives the failed
            // association.
            Registry.LocalMachine.CreateSubKey("s3296rtf").SetValue("", "old");
            PowerShell.Queue("s3809", App("Word", "Word_b"));
            // A null result is queued for s3489, the command that fails here.
            PowerShell.Queue("s3489", null);
            XmlNode publish = Request("<s2062><s2118>s1589/Apps/Word</s2118><s2281>Word</s2281><s1578>s1589/Apps</s1578>"
                + "<s2710><t>rtf</t></s2710></s2062>");

            try
            {
                // Publish still returns true when the file-type association fails.
                Assert.True(_xa.Publish(publish));
                Assert.Equal("s3489 -s2157 Word_b -s2710 RTFs3245", Invoked("s3489"));
                // The pre-existing key gets its default value back after the failure.
                Assert.Equal("old", Registry.LocalMachine.OpenSubKey("s3296rtf").GetValue(""));
                // The key created during the attempt is removed again.
                Assert.Null(Registry.LocalMachine.OpenSubKey("s3315RTFs3245"));
                Assert.Equal(0, PowerShell.Undisposed);
            }
            finally
            {
                // Removes both the keys the test made and any the handler left.
                foreach (string key in new[] { "s3249rtf", "s3296rtf", "s3315RTFs3245", "s3315RTFs3245s3376" })
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }
    }
}
