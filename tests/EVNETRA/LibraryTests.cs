/*
 * Calls EVNETRA's internal copy of the GalvoMex helpers through the extern alias. The tests cover
 * several areas: task manager runs over EVNETRA's assembly and over this test assembly with
 * FailingTask, XML readers falling back to defaults and reading back what the writers stored,
 * clearing an event's handlers, writing a registry multi-string, and Crypto round trips.
 */
extern alias EVNETRA;

using System;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using Crypto = EVNETRA::GalvoMex.Obsolete.Crypto;
using EventOperations = EVNETRA::GalvoMex.EventOperations;
using RegistryOperations = EVNETRA::GalvoMex.RegistryOperations;
using StringExtensionMethods = EVNETRA::GalvoMex.StringExtensionMethods;
using Task = EVNETRA::GalvoMex.TaskSystem.Task;
using TaskManager = EVNETRA::GalvoMex.TaskSystem.TaskManager;
using TaskOutcome = EVNETRA::GalvoMex.TaskSystem.TaskOutcome;
using XmlOperations = EVNETRA::GalvoMex.XmlOperations;

namespace Tests.EVNETRA
{
    // EVNETRA's own copy of the GalvoMex helper library (internal to EVNETRA.exe), called directly.
    internal class FailingTask : Task
    {
        /// <summary>
        /// Name under which the manager knows this task.
        /// </summary>
        public override string Name { get { return "fails"; } }

        /// <summary>
        /// Always throws, so the manager must record the failure and still signal completion.
        /// </summary>
        protected override bool Execute(object taskRunParameters)
        {
            throw new InvalidOperationException("task broke");
        }
    }

    public class LibraryTests
    {
        /// <summary>
        /// Waits at most ten seconds, so a manager that never signals fails the test instead of
        /// hanging it.
        /// </summary>
        private static bool Wait(ManualResetEvent done)
        {
            return done.WaitOne(10000);
        }

        [Fact]
        public void TaskManagerOverItsOwnModuleRunsAndWaitsAgain()
        {
            // EVNETRA's module holds no task of its own, only the manager's private waiter.
            var manager = TaskManager.CreateManager(typeof(Task).Assembly);
            var done = new ManualResetEvent(false);
            int completed = 0;
            // Interlocked is used because the event may be raised on another thread.
            manager.AllTasksCompleted += (s, e) => { Interlocked.Increment(ref completed); done.Set(); };

            Assert.Empty(manager.GetDependencies());
            Assert.True(manager.Run(null, true));
            Assert.True(Wait(done));
            Assert.Empty(manager.GetDependencies());

            done.Reset();
            // The same manager must run and signal completion a second time.
            Assert.True(manager.Run(null, true));
            Assert.True(Wait(done));
            // Gives a late extra AllTasksCompleted time to arrive, so the count of 2 would catch a
            // duplicate raise.
            Thread.Sleep(200);
            Assert.Equal(2, completed);
        }

        [Fact]
        public void ATaskThatThrowsFailsAndReleasesTheWaiter()
        {
            var manager = TaskManager.CreateManager(typeof(FailingTask).Assembly);
            var done = new ManualResetEvent(false);
            manager.AllTasksCompleted += (s, e) => done.Set();

            Assert.True(manager.Run(null, true));
            Assert.True(Wait(done));
            // The exception inside Execute shows up as a Failed outcome, not as an exception from
            // Run.
            Assert.Equal(TaskOutcome.Failed, manager.GetTask<FailingTask>().Outcome);
        }

        [Fact]
        public void XmlReadersKeepDefaultsAndReadWhatTheWritersWrite()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root><mode>Nonsense</mode></root>");
            XmlNode root = doc.DocumentElement;

            // "Nonsense" is no DayOfWeek name, so the supplied default comes back; missing nodes
            // and attributes do the same.
            Assert.Equal(DayOfWeek.Friday, XmlOperations.GetEnumNodeValueFromStringNode(root, "mode", DayOfWeek.Friday));
            Assert.Equal(DayOfWeek.Friday, XmlOperations.GetEnumNodeValue(root, "missing", DayOfWeek.Friday));
            Assert.Equal(DayOfWeek.Friday, XmlOperations.GetEnumAttributeValue(root, "missing", DayOfWeek.Friday));

            XmlOperations.SetDoubleNodeValue(root, "small", 0.00001);
            XmlOperations.SetDoubleAttributeValue(root, "large", 1e20);
            // A very small and a very large double are written as a node and as an attribute, then
            // read back unchanged.
            Assert.Equal(0.00001, XmlOperations.GetDoubleNodeValue(root, "small", -1));
            Assert.Equal(1e20, XmlOperations.GetDoubleAttributeValue(root, "large", -1));

            // A null string gives the supplied default date.
            Assert.Equal(DateTime.MaxValue, StringExtensionMethods.ToDate(null, DateTime.MaxValue));
        }

        [Fact]
        public void RemoveCallersClearsTheCallersEvent()
        {
            EventHandler<EventArgs> handlers = null;
            handlers += (s, e) => { };
            handlers += (s, e) => { };

            // The delegate is passed by ref so the method can set the caller's variable itself.
            EventOperations.RemoveCallers(ref handlers);

            Assert.Null(handlers);
        }

        [Fact]
        public void MultiStringIsWritten()
        {
            const string key = @"Software\EVNETRATests";
            try
            {
                // Written under a test-only HKCU key, which the finally block deletes.
                Assert.True(RegistryOperations.SetMultiString(RegistryHive.CurrentUser, key, "m", new[] { "x", "y" }));
                Assert.Equal(new[] { "x", "y" }, (string[])RegistryOperations.GetRegistryObject(RegistryHive.CurrentUser, key, "m", null));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void CryptoDecryptsWhatItEncrypted()
        {
            // Short form with a Latin letter; a sum past 65535 in the long form; scrambled bytes as chars.
            Assert.Equal("\u00e9t\u00e9", Crypto.Decrypt(Crypto.Encrypt("\u00e9t\u00e9", "ab", true), "ab", true));
            // A one-character string under key "bb".
            Assert.Equal("\uff9d", Crypto.Decrypt(Crypto.Encrypt("\uff9d", "bb"), "bb"));
            Assert.Equal("Geheimnis 42", Crypto.DecryptEx(Crypto.EncryptEx("Geheimnis 42", 1, false, false), 1, false, false));
        }
    }
}
