using System;
using System.Globalization;
using System.Threading;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Util
{
    public class PWFormattedLogDataListTests
    {
        // As PWGraph lines up a comparison list: two dates of one week across New Year compare equal,
        // a later week compares later.
        [Fact]
        public void WeeksCompareAcrossNewYear()
        {
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                var weeks = new PWFormattedLogDataList(PWEnum.LogPeriodType.Week, PWEnum.LogViewType.Usage, PWEnum.LogDataType.ElectricityUsage);
                Assert.Equal(0, weeks.CompareLogDate(new DateTime(2020, 12, 28), new DateTime(2021, 1, 2)));
                Assert.True(weeks.CompareLogDate(new DateTime(2020, 12, 28), new DateTime(2021, 1, 4)) < 0);
            }
            finally { Thread.CurrentThread.CurrentUICulture = ui; }
        }
    }
}
