using System;
using Prism.Setup.UX.ViewModel;
using Xunit;

namespace WixUX.Tests.ViewModel
{
    public class SummaryViewModelTests
    {
        [Theory]
        [InlineData(-60, true, false)]
        [InlineData(60, false, true)]
        [InlineData(7 * 24 * 60 - 1, false, true)]
        [InlineData(7 * 24 * 60 + 1, false, false)]
        public void ExpiryRulesAtTheirEdges(int minutesLeft, bool expired, bool lastWeek)
        {
            var summary = new SummaryViewModel { Expiration = DateTime.Now.AddMinutes(minutesLeft) };

            Assert.Equal(expired, summary.IsExpired);
            Assert.Equal(lastWeek, summary.IsLastWeek);
        }
    }
}
