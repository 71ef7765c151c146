/*
 * Checks DupMessageFilter's repeat suppression and the three figures RatioOfSums keeps from
 * cumulative numerator and denominator sums.
 */
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class StatsTests
    {
        [Fact]
        public void DupMessageFilterDropsOnlyImmediateRepeats()
        {
            var filter = new DupMessageFilter();
            // Only a repeat of the immediately previous message is dropped; after "refused",
            // "timeout" passes again.
            Assert.True(filter.Include("timeout"));
            Assert.False(filter.Include("timeout"));
            Assert.True(filter.Include("refused"));
            Assert.True(filter.Include("timeout"));
        }

        [Fact]
        public void RatioOfSumsGivesTheLatestIntervalTheOverallRatioAndThePeak()
        {
            var loss = new RatioOfSums();
            loss.UpdateSums(1, 100);
            // Current uses the increments since the last update: (11-1)/(200-100) = 0.1, while
            // Total is 11/200 = 0.055.
            loss.UpdateSums(11, 200);
            Assert.Equal(0.1, loss.Current, 9);
            Assert.Equal(0.055, loss.Total, 9);
            // An update with no change gives 0/0, so Current is NaN, and Peak keeps 0.1 along with
            // its time.
            loss.UpdateSums(11, 200);
            Assert.True(double.IsNaN(loss.Current));
            Assert.Equal(0.1, loss.Peak, 9);
            Assert.NotNull(loss.PeakTime);
        }
    }
}
