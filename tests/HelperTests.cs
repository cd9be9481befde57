/*
 * Checks that Clarify maps values to signed steps by rank (4, 2 become 1, 0.5; -1, -3 become -0.5,
 * -1; 0 stays 0) and that AverageCertanity scores how well two arrays agree.
 */
using SMTest;
using Xunit;

namespace Tests
{
    public class HelperTests
    {
        [Fact]
        public void ClarifyScalesByRankAndCertanityAveragesTheDifference()
        {
            double[] clarified = Helper.Clarify(new double[] { 4, 2, -1, -3, 0 });

            Assert.Equal(new double[] { 1, 0.5, -0.5, -1, 0 }, clarified);
            Assert.Equal(1, Helper.AverageCertanity(clarified, clarified));
            // Only the first entry differs, by 0.5; averaged over five entries that is 0.1, which
            // gives 0.9.
            Assert.Equal(0.9, Helper.AverageCertanity(new double[] { 0.5, 0.5, -0.5, -1, 0 }, clarified), 10);
        }
    }
}
