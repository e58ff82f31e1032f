using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Tests in this process share the working folder and the environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UOFF.Tests
{
    /// <summary>
    /// A scratch folder of a test's own that stands for drive C: of a client, with the program
    /// folder laid and an account stand-in folder of its own.
    /// </summary>
    class Client
    {
        public static readonly string Root = DefaultRoot();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "uoff-" + Guid.NewGuid().ToString("N"));

        public Client()
        {
            Directory.CreateDirectory(this[@"\ProgramFiles"]);
        }

        private static string DefaultRoot()
        {
            Settings.SettingsDefault();
            return Settings.UOFFClientRootDirectoryFullPath;
        }

        /// <summary>The place in this folder of a Windows path under the client root.</summary>
        public string this[string pathUnderRoot]
        {
            get { return Path.Combine(Folder, Root + pathUnderRoot); }
        }

        public string Accounts
        {
            get { return Path.Combine(Folder, "LocalAccounts"); }
        }

        public void LaySettings(string elements)
        {
            File.WriteAllText(this[@"\ProgramFiles\Settings.xml"], "<uOFFSettings>" + elements + "</uOFFSettings>");
        }

        /// <summary>Makes this folder the working folder and account store of the test process.</summary>
        public void Enter()
        {
            Environment.CurrentDirectory = Folder;
            Environment.SetEnvironmentVariable("UOFF_LOCAL_ACCOUNTS", Accounts);
        }

        /// <summary>Runs UOFF.exe under Mono here, on a Windows of the given version and, when
        /// given, on a machine of that name.</summary>
        public void Run(string windowsVersion = "10.0.19045", string machineName = null)
        {
            string mono = "mono \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UOFF.exe") + "\"";
            ProcessStartInfo start = machineName == null
                ? new ProcessStartInfo("sh", "-c '" + mono + "'")
                : new ProcessStartInfo("unshare", "-u sh -c 'hostname " + machineName + " && " + mono + "'");
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            start.WorkingDirectory = Folder;
            start.EnvironmentVariables["UOFF_LOCAL_ACCOUNTS"] = Accounts;
            start.EnvironmentVariables["UOFF_WINDOWS_VERSION"] = windowsVersion;
            using (Process run = Process.Start(start))
            {
                Assert.Equal("", run.StandardError.ReadToEnd());
                Assert.True(run.WaitForExit(60000));
                Assert.Equal(0, run.ExitCode);
            }
        }

        public string Log(string logFolder)
        {
            return File.ReadAllText(Path.Combine(Folder, logFolder + @"\Logfile.txt"));
        }

        /// <summary>The log of the delete job, which it writes to a folder of its own.</summary>
        public string DeleteLog()
        {
            return Log(Directory.GetDirectories(Folder).Select(Path.GetFileName).Single(name => name.StartsWith(@"C:\tmp\LOGS_delete")));
        }

        public string[] Account(string name)
        {
            return File.ReadAllLines(Path.Combine(Accounts, name + ".user"));
        }
    }
}
