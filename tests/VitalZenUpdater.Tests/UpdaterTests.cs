/*
 * xUnit tests that run Updater.Start inside a fresh temp folder, which is made the current
 * directory. They assume the test config names the relative folders Update and Install. Each test
 * opens the in-process stub error service at the config's first client endpoint address. Console
 * output is captured, so the lines the stub prints for each received call can be asserted. xUnit
 * builds a new instance per test and disposes it afterwards, so folder, current directory and
 * console are reset each time.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using GallefenUpdate.ErrorService;
using Xunit;

namespace VitalZenUpdater.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A random name gives each test its own empty folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string m_PreviousFolder = Environment.CurrentDirectory;
        private readonly StringWriter m_ServiceOutput = new StringWriter();
        private readonly TextWriter m_PreviousOutput = Console.Out;

        public UpdaterTests()
        {
            Directory.CreateDirectory(m_Folder);
            Environment.CurrentDirectory = m_Folder;
            // The stub service runs in this process and writes to Console, so its lines land in
            // m_ServiceOutput.
            Console.SetOut(m_ServiceOutput);
        }

        public void Dispose()
        {
            // Restore the console and leave the folder before deleting it, because it is still the
            // current directory until the next line.
            Console.SetOut(m_PreviousOutput);
            Environment.CurrentDirectory = m_PreviousFolder;
            Directory.Delete(m_Folder, true);
        }

        private static ServiceHost OpenErrorService()
        {
            // Reading the updater's own client endpoint makes the stub listen exactly where the
            // client will call.
            ClientSection client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            return ErrorManagerService.Open(client.Endpoints[0].Address.ToString());
        }

        [Fact]
        public void StartCopiesNewAndNewerFilesIntoInstallAndReportsEach()
        {
            Directory.CreateDirectory(Path.Combine("Update", "sub"));
            Directory.CreateDirectory("Install");
            File.WriteAllText(Path.Combine("Update", "new.txt"), "new");
            File.WriteAllText(Path.Combine("Update", "sub", "deep.txt"), "deep");
            File.WriteAllText(Path.Combine("Update", "kept.txt"), "older update");
            // Back-dating the update copy by a day makes the installed kept.txt newer, so it must
            // not be overwritten.
            File.SetLastWriteTimeUtc(Path.Combine("Update", "kept.txt"), DateTime.UtcNow.AddDays(-1));
            File.WriteAllText(Path.Combine("Install", "kept.txt"), "installed");

            // Calls are request-reply, so every message has been printed before Start returns and
            // the host is closed.
            using (OpenErrorService())
            {
                new Updater().Start();
            }

            Assert.Equal("new", File.ReadAllText(Path.Combine("Install", "new.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine("Install", "sub", "deep.txt")));
            Assert.Equal("installed", File.ReadAllText(Path.Combine("Install", "kept.txt")));
            // SetInformation lines are sorted before comparing because Directory.GetFiles gives no
            // order guarantee; Path.Combine makes the expected separator match the platform.
            string[] received = m_ServiceOutput.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("StartingMessage appId=6 sourceId=0 : GallefenUpdate", received.First());
            Assert.Equal("StartedMessage appId=6 sourceId=0 : GallefenUpdate", received.Last());
            Assert.Equal(new[] { "SetInformation appId=6 sourceId=0 : Updated : new.txt", "SetInformation appId=6 sourceId=0 : Updated : " + Path.Combine("sub", "deep.txt") },
                received.Where(line => line.StartsWith("SetInformation")).OrderBy(line => line).ToArray());
        }

        [Fact]
        public void StartKeepsRelativePathsWhenUpdateFolderEndsWithASeparator()
        {
            Directory.CreateDirectory(Path.Combine("Update", "sub"));
            File.WriteAllText(Path.Combine("Update", "sub", "deep.txt"), "deep");
            string configFile = Path.Combine(m_Folder, "Update.config");
            // ConfigurationManager caches settings per AppDomain, so the changed UpdateFolder
            // value "Update/" is only seen in a new domain that loads this rewritten copy of the
            // config.
            File.WriteAllText(configFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"Update\"", "\"Update/\""));
            AppDomain domain = AppDomain.CreateDomain("Update", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });

            using (OpenErrorService())
            {
                // The current directory is process-wide, so the other domain sees the same Update
                // folder.
                domain.DoCallBack(() => new Updater().Start());
            }

            AppDomain.Unload(domain);
            // With the trailing separator trimmed, the relative path stays "sub/deep.txt" rather
            // than losing its first character; the Install folder is created by the copy.
            Assert.Equal("deep", File.ReadAllText(Path.Combine("Install", "sub", "deep.txt")));
        }

        [Fact]
        public void StartReportsAFailingUpdateToTheErrorService()
        {
            // No Update folder exists here, so Directory.GetFiles throws
            // DirectoryNotFoundException, which the test expects to be reported through
            // SetExeption.
            using (OpenErrorService())
            {
                new Updater().Start();
            }

            string received = m_ServiceOutput.ToString();
            Assert.Contains("SetExeption appId=6 sourceId=0 : Error from station VZFSE", received);
            Assert.Contains("Exception type : System.IO.DirectoryNotFoundException", received);
        }

        [Fact]
        public void StartWritesToTheGallefenEventLogWhenNoErrorServiceListens()
        {
            // Under Mono this variable backs EventLog with a file store in the given folder, so
            // entries can be read back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(m_Folder, "EventLog"));

            // No service is opened, so the error service calls fail and the updater is expected to
            // fall back to the Gallefen event log.
            new Updater().Start();

            EventLogEntry[] entries = new EventLog("Gallefen").Entries.Cast<EventLogEntry>().ToArray();
            // Cleared before asserting, so a failing assertion does not leave the variable set for
            // other tests.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Assert.Equal(2, entries.Length);
            Assert.All(entries, entry => Assert.Equal(EventLogEntryType.Error, entry.EntryType));
            Assert.All(entries, entry => Assert.StartsWith("Error from station VZFSE", entry.Message));
        }
    }
}
