/*
 * Tests how VersionManager reads the update server's answer and how it reports a failed background
 * check. The accepted case has the [NEW] marker followed by a three-part version. Empty, two-part,
 * misplaced-x and marker-only answers are rejected.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace BSA.Tests
{
    public class VersionTests
    {
        [Fact]
        public void UpdateAnswerGivesTheNewVersionAfterTheMarker()
        {
            VersionManager.VersionInfo version;
            // Text before the marker and after the version token is ignored, and so are the extra
            // spaces between them.
            Assert.True(VersionManager.VersionInfo.TryParseUpgradeResponse("ok [NEW]  3.1.x more", out version));
            Assert.Equal("3.1.x", version.ToString());
        }

        [Theory]
        [InlineData("")]
        [InlineData("[OK]")]
        [InlineData("[NEW]   ")]
        [InlineData("[NEW] 3.1")]
        [InlineData("[NEW] 3.x.1")]
        [InlineData("[NEW] 3..")]
        public void UpdateAnswerWithoutAVersionGivesNone(string response)
        {
            VersionManager.VersionInfo version;
            Assert.False(VersionManager.VersionInfo.TryParseUpgradeResponse(response, out version));
        }

        [Fact]
        public async Task FailedUpdateCheckEndsWithNoNewVersion()
        {
            // testhost.dll.config names a check URL; here the processor lookup or the post fails.
            var manager = new VersionManager();
            // The event result goes into a TaskCompletionSource so the test can await a callback
            // raised by the background check.
            var completed = new TaskCompletionSource<VersionManager.UpdateCheckCompletedEventArgs>();
            manager.UpdateCheckCompleted += (sender, e) => completed.SetResult(e);
            manager.CheckUpgradeBackground();
            // The timeout makes the test fail instead of hang if the event is never raised.
            VersionManager.UpdateCheckCompletedEventArgs result = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.False(result.NewVersionAvailable);
        }
    }
}
