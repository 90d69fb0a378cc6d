/*
 * Checks how AppPermitions turns its three text arguments into the flags IsElroro, IsReportGO and
 * HasAllRolesAccess.
 */
using time.track.logic;
using Xunit;

namespace time.track.logic.Tests
{
    public class AppPermitionsTests
    {
        [Fact]
        public void FlagsAreOnOnlyForTextThatConvertsToTrue()
        {
            // The test expects "true" in either case to turn a flag on, and "sim", "false" or null
            // to leave it off.
            AppPermitions on = new AppPermitions("Pro", "true", "TRUE", "sim", 5, 10, "TimeTrack");
            Assert.True(on.IsElroro);
            Assert.True(on.IsReportGO);
            Assert.False(on.HasAllRolesAccess);

            AppPermitions off = new AppPermitions("Pro", "false", null, "true", 5, 10, "TimeTrack");
            Assert.False(off.IsElroro);
            Assert.False(off.IsReportGO);
            Assert.True(off.HasAllRolesAccess);
        }
    }
}
