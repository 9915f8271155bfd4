/*
 * Checks VersionComparer.Compare by the sign of its result. Dot-separated parts compare as
 * numbers, so 1.2.10 is newer than 1.2.9, and when the leading parts are equal the version with
 * more parts is newer.
 */
using Sydenor.Backend.Updater;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class VersionComparerTests
    {
        [Theory]
        [InlineData("1.2.10", "1.2.9", 1)]
        [InlineData("0.9", "1.0", -1)]
        [InlineData("1.4.0", "1.4.0", 0)]
        [InlineData("1.4", "1.4.1", -1)]
        public void ComparesPartsAsNumbersAndLongerVersionIsNewer(string a, string b, int expected)
        {
            Assert.Equal(expected, System.Math.Sign(VersionComparer.Compare(a, b)));
        }

        [Fact]
        public void NonNumericPartsCompareAsText()
        {
            // The last parts "2b" and "2a" differ only in text, and b sorts after a.
            Assert.True(VersionComparer.Compare("1.2b", "1.2a") > 0);
        }
    }
}
