/*
 * Runs UOFF.exe end to end in a fresh Client folder for each job that uOFFToDo selects, then
 * checks the settings file, folders, account folder and logs it leaves behind. The xml job
 * rewrites Settings.xml, delete removes the account and its folders, and a file without uOFFToDo
 * takes the create path. Account creation is also tested in process, and a machine named SP01 is
 * refused before any folder is laid.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace UOFF.Tests
{
    public class JobTests
    {
        [Fact]
        public void XmlRewritesSettingsFromTheValuesInForce()
        {
            Client client = new Client();
            client.LaySettings("<uOFFToDo>xml</uOFFToDo><uOFFServerName>PS07</uOFFServerName>"
                               + "<uOFFUserName>Gast</uOFFUserName><uOFFUserIsLocalAdmin>true</uOFFUserIsLocalAdmin>");
            client.Run();

            // The rewritten file nests user values under uOFFUserSettings and writes the boolean
            // as True, not as the true that was laid.
            XElement userSettings = XDocument.Parse(File.ReadAllText(client[@"\ProgramFiles\Settings.xml"])).Root.Element("uOFFUserSettings");
            Assert.Equal("Gast", (string)userSettings.Element("uOFFUserName"));
            Assert.Equal("True", (string)userSettings.Element("uOFFUserIsLocalAdmin"));
            foreach (string folder in new[] { @"\ProgramFiles", @"\UserHomeDirectory", @"\UserProfile" })
            {
                Assert.True(Directory.Exists(client[folder]), folder);
            }

            // Settings is read again in this process, after Enter makes this the working folder,
            // to show that the server name survives the rewrite done by the child run.
            client.Enter();
            Settings.SetSettings();
            Assert.Equal("PS07", Settings.UOFFProfileSourceServerName);
        }

        [Fact]
        public void DeleteRemovesAccountAndFolders()
        {
            Client client = new Client();
            client.LaySettings("<uOFFToDo>delete</uOFFToDo><uOFFUserName>Gast</uOFFUserName>");
            Directory.CreateDirectory(client.Accounts);
            File.WriteAllText(Path.Combine(client.Accounts, "Gast.user"), "Password=Gast");
            // UOFF.v6 is the profile folder for 10.0.19045, the version Run passes by default; the
            // home and profile roots must be gone after the run as well.
            string[] folders = { @"\UserHomeDirectory\Gast", @"\UserProfile\UOFF", @"\UserProfile\UOFF.v6", @"\UserHomeDirectory", @"\UserProfile" };
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(client[folder]);
            }
            client.Run();

            Assert.False(File.Exists(Path.Combine(client.Accounts, "Gast.user")));
            foreach (string folder in folders)
            {
                Assert.False(Directory.Exists(client[folder]), folder);
            }
            Assert.Contains("Schritt 7: Es wird der UserAcount geloescht", client.DeleteLog());
        }

        // File permissions can't be set here, so the create job's grant on the home root fails.
        [Fact]
        public void CreateRollsBackAndReportsAFailedGrant()
        {
            Client client = new Client();
            client.LaySettings("<uOFFUserName>Gast</uOFFUserName>");
            client.Run();

            Assert.False(File.Exists(Path.Combine(client.Accounts, "Gast.user")));
            // On a non-Windows host the Windows log path becomes a single folder name in the
            // working folder, which DeleteLog finds by its prefix.
            string log = client.DeleteLog();
            Assert.Contains("schwerwiegende Fehler gehabt: Die Berechtigung fuer ", log);
            Assert.DoesNotContain("erfolgreich installiert", log);
        }

        [Theory]
        [InlineData("false", "Benutzer")]
        [InlineData("true", "Administratoren")]
        public void CreateMakesTheAccount(string isLocalAdmin, string group)
        {
            Client client = new Client();
            client.LaySettings("<uOFFUserName>Gast</uOFFUserName><uOFFPassword>geheim</uOFFPassword>"
                               + "<uOFFUserIsLocalAdmin>" + isLocalAdmin + "</uOFFUserIsLocalAdmin>");
            client.Enter();
            Settings.SetSettings();

            Assert.True(new User(Settings.UOFFUserName, Settings.UOFFPassword).CreateUserAccount());
            string[] account = client.Account("Gast");
            Assert.Contains("Password=geheim", account);
            // The three ADS_USER_FLAG bits give 0x200 | 0x10000 | 0x40 = 0x10240, which is
            // compared as the decimal 66112.
            Assert.Contains("userFlags=" + (0x0200 | 0x10000 | 0x0040), account);
            Assert.Contains(@"Profile=" + Client.Root + @"\UserProfile\UOFF", account);
            // Each member line ends in /Gast because DirectoryEntries.Add joins the parent path,
            // with ,computer removed, and the name with a slash.
            Assert.Contains(File.ReadAllLines(Path.Combine(client.Accounts, group + ".group")), member => member.EndsWith("/Gast"));
        }

        [Fact]
        public void ListedMachinesAreRefused()
        {
            Client client = new Client();
            // unshare -u gives the run its own host name, SP01, without changing the host name of
            // the test machine.
            client.Run(machineName: "SP01");

            Assert.False(Directory.Exists(client[string.Empty]));
            Assert.False(Directory.Exists(client.Accounts));
            // This log sits under \LogFiles in the working folder, not under the client root.
            Assert.Contains("Sie fuehren das Programm auf einem nicht geeigneten Rechner aus!", client.Log(@"\LogFiles"));
        }
    }
}
