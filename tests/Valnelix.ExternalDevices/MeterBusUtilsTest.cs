using System;
using Valnelix.ExternalDevices.Protocols.MeterBus;
using Xunit;

namespace Valnelix.Tests.ExternalDevices
{
    public class MeterBusUtilsTest
    {
        // A record without data (DIF 0x00) is followed by an 8-bit record: that record is read whole.
        [Fact]
        public void RecordAfterANoDataRecordIsReadWhole()
        {
            bool nextPage = false;
            byte[] data = new byte[12 + 5];
            new byte[] { 0x00, 0x13, 0x01, 0x13, 0x2A }.CopyTo(data, 12);
            var record = Assert.Single(MeterBusUtils.GetUserDataRecords(data, ref nextPage));
            Assert.Equal((short)42, record.Data);
        }

        // The two-byte date carries the two-digit year, 24 for 2024.
        [Fact]
        public void TwoByteDateCarriesTheYear()
        {
            Assert.Equal(new byte[] { 0x35, 0x0D }, MeterBusUtils.GetDataTypeG(new DateTime(2024, 5, 13)));
        }
    }
}
