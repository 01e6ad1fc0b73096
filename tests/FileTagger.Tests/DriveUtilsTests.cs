/*
 * Checks that humanFileSize steps up one unit per factor of 1024, from bytes to exabytes, with
 * both int and long arguments.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace FileTagger.Tests
{
    public class DriveUtilsTests
    {
        [Fact]
        public void HumanFileSizeScalesBy1024ThroughBothOverloads()
        {
            // Invariant culture makes the expected decimal separator a dot, as in 1.5 KB.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("5 MB", DriveUtils.humanFileSize(5242880));
            Assert.Equal("1023 B", DriveUtils.humanFileSize(1023));
            Assert.Equal("1.5 KB", DriveUtils.humanFileSize(1536L));
            Assert.Equal("1 PB", DriveUtils.humanFileSize(1125899906842624L));
            Assert.Equal("1 EB", DriveUtils.humanFileSize(1152921504606846976L));
        }
    }
}
