/*
 * Reads Settings.xml in this process through Settings.SetSettings and checks how each value is
 * trimmed, parsed or left at its default. Settings keeps its values in static members, so every
 * read must start again from the defaults, which the last test checks.
 */
using Xunit;

namespace UOFF.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Lays the elements, enters the folder and requires SetSettings to report success, then
        /// returns the client so the test can read its log.
        /// </summary>
        private static Client Read(string elements)
        {
            Client client = new Client();
            client.LaySettings(elements);
            client.Enter();
            Assert.True(Settings.SetSettings());
            return client;
        }

        [Fact]
        public void ToDoIsTrimmedAndLowerCased()
        {
            Read("<uOFFToDo> Delete </uOFFToDo>");
            Assert.Equal("delete", Settings.UOFFToDo);
        }

        [Fact]
        public void LocalAdminAndLocalProfileAreTrueOnlyForTrue()
        {
            Read("<uOFFUserIsLocalAdmin> TRUE </uOFFUserIsLocalAdmin><uOFFUseLocalProfile> TRUE </uOFFUseLocalProfile>");
            Assert.True(Settings.UOFFUserIsLocalAdmin);
            // uOFFUseLocalProfile sets UOFFUseDefaultProfile. Only the trimmed text true, in any
            // letter case, counts, so ja and an empty value both give false.
            Assert.True(Settings.UOFFUseDefaultProfile);
            Read("<uOFFUserIsLocalAdmin>ja</uOFFUserIsLocalAdmin><uOFFUseLocalProfile></uOFFUseLocalProfile>");
            Assert.False(Settings.UOFFUserIsLocalAdmin);
            Assert.False(Settings.UOFFUseDefaultProfile);
        }

        [Fact]
        public void DaysThatAreNoWholeNumberKeep3650AndLogAnError()
        {
            Client client = Read("<uOFFUserFilesRemainingInDays>30.5</uOFFUserFilesRemainingInDays>");
            // 30.5 is not a whole number, so the day count stays at 3650 and an error line naming
            // the value is written to the log at Logging.loggingPath.
            Assert.Equal(3650, Settings.UOFFUserFilesRemainingInDays);
            Assert.Contains("[FEHLER]\t\tUOFFUserFilesRemainingInDays", client.Log(Logging.loggingPath));
        }

        [Fact]
        public void MissingFileKeepsTheDefaultsAndIsAMinorError()
        {
            Read("<uOFFUserName>Gast</uOFFUserName>");
            // A second fresh client has no Settings.xml, so SetSettings returns false and the user
            // name falls back to Offline instead of keeping Gast. minorError is cleared first so
            // that the message found comes from this call.
            new Client().Enter();
            Logging.minorError = string.Empty;

            Assert.False(Settings.SetSettings());
            Assert.Equal("Offline", Settings.UOFFUserName);
            Assert.Contains("Die Settings.xml-Datei ist nicht erreichbar", Logging.minorError);
        }

        [Fact]
        public void SecondReadStartsFromTheDefaults()
        {
            Read("<uOFFToDo>delete</uOFFToDo><uOFFUserIsLocalAdmin>true</uOFFUserIsLocalAdmin><uOFFUserFilesRemainingInDays>30</uOFFUserFilesRemainingInDays>");
            Read("<uOFFUserName>Gast</uOFFUserName>");

            Assert.Equal("create", Settings.UOFFToDo);
            Assert.False(Settings.UOFFUserIsLocalAdmin);
            Assert.Equal(3650, Settings.UOFFUserFilesRemainingInDays);
        }
    }
}
