/*
 * Calls the User account methods in this process against the file-based account folder, covering
 * an account that already exists and one that is missing.
 */
using System.IO;
using Xunit;

namespace UOFF.Tests
{
    public class UserTests
    {
        [Fact]
        public void CreatingAnExistingAccountResetsItsPasswordAndFlags()
        {
            Client client = new Client();
            client.LaySettings("<uOFFUserName>Gast</uOFFUserName><uOFFPassword>neu</uOFFPassword>");
            client.Enter();
            Settings.SetSettings();
            Directory.CreateDirectory(client.Accounts);
            // The old file holds other values for Password and userFlags; CommitChanges overwrites
            // the keys it changes, so the new values must replace these lines rather than sit
            // beside them.
            File.WriteAllLines(Path.Combine(client.Accounts, "Gast.user"), new[] { "Password=alt", "userFlags=2" });

            Assert.True(new User(Settings.UOFFUserName, Settings.UOFFPassword).CreateUserAccount());
            string[] account = client.Account("Gast");
            Assert.Contains("Password=neu", account);
            Assert.Contains("userFlags=" + (0x0200 | 0x10000 | 0x0040), account);
        }

        [Fact]
        public void DeletingAMissingAccountSucceedsWithAWarning()
        {
            Client client = new Client();
            client.Enter();
            Settings.SetSettings();

            // Deleting an account that does not exist still returns true and logs a warning.
            Assert.True(new User("Niemand", "Niemand").DeleteUserAccount());
            Assert.Contains("[WARNUNG]\t\tDer Benutzer Niemand existiert nicht!", client.Log(Logging.loggingPath));
        }
    }
}
