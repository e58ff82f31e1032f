/*
 * Checks that Helper.UseAnyExe returns false when a tool exits with code 2, and true for a tool
 * printing 200,000 lines.
 */
using Xunit;

namespace UOFF.Tests
{
    public class HelperTests
    {
        [Fact]
        public void AnyExeSucceedsOnlyWithExitCodeZeroAndRunsToolsWithLongOutput()
        {
            new Client().Enter();

            Assert.False(Helper.UseAnyExe("sh", "-c \"exit 2\"", "Test", "Test: "));
            Assert.True(Helper.UseAnyExe("sh", "-c \"seq 200000\"", "Test", "Test: "));
        }
    }
}
