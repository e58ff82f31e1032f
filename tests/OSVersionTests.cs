/*
 * Runs UOFF.exe with several reported Windows versions and reads the log under the client root to
 * see which profile suffix each version gets, or that an unlisted version is stopped.
 */
using System;
using System.IO;
using Xunit;

namespace UOFF.Tests
{
    // OSVersion keeps what it read, so each version is run in a process of its own.
    public class OSVersionTests
    {
        [Theory]
        [InlineData("6.1.7601", "v2")]
        [InlineData("6.3.9600", "v4")]
        [InlineData("10.0.19045", "v6")]
        public void SupportedVersionsGiveTheProfileSuffix(string version, string suffix)
        {
            Client client = new Client();
            client.LaySettings("<uOFFToDo>xml</uOFFToDo>");
            client.Run(version);

            // Environment.NewLine ends the expected text, so nothing may follow the suffix on that
            // line.
            Assert.Contains("Der Zielpfad fuer das Profil ist " + Client.Root + @"\UserProfile\UOFF." + suffix + Environment.NewLine, client.Log(Client.Root + @"\LogFiles"));
        }

        [Fact]
        public void OtherVersionsStopBeforeTheBaseStructure()
        {
            Client client = new Client();
            // The run still exits with code zero, as Run asserts, yet it logs the unsupported
            // version and lays no home folder.
            client.Run("6.2.9200");

            string log = client.Log(Client.Root + @"\LogFiles");
            Assert.Contains("Das Betriebssystem des Clients wird nicht unterstuetzt! (6.2.9200)", log);
            Assert.DoesNotContain("Es wird ein Benutzerobjekt angelegt", log);
            Assert.False(Directory.Exists(client[@"\UserHomeDirectory"]));
        }
    }
}
