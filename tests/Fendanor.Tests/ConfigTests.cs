/*
 * Exercises ConfigService and CalMoneyService against a freshly rebuilt database. The constructor
 * calls Db.Reset for every fact, which recreates the data and reruns ConfigService.Init, so each
 * test starts from the same config.xml and sysconfig rows.
 */
using System;
using Fendanor.Data;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 设置：config.xml 与 sysconfig
    /// </summary>
    public class ConfigTests
    {
        public ConfigTests()
        {
            Db.Reset();
        }

        [Fact]
        public void InitReadsConfigXmlAndSettings()
        {
            Assert.True(ConfigService.IsInit);
            Assert.Equal("8080", ConfigService.EMenuPort);
            Assert.True(ConfigService.EMenuEnabled);
            Assert.Equal("1.0.0", ConfigService.SoftVersion);
            // The expected value is computed from today's date, so the assertion holds on whatever
            // day the test runs.
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(8), ConfigService.BusBeginTime);
            // Removing the rows and calling Init again shows that a missing reserveTipMinute key
            // reads back as 0 rather than failing.
            Db.Exec("delete from sysconfig where `key` in ('reserveTipMinute','reportWordCount')");
            ConfigService.Init();
            Assert.Equal(0, ConfigService.ReserveTipMinute);
        }

        [Fact]
        public void BillNoCountsAndRestartsOnANewDay()
        {
            Assert.Equal(1, ConfigService.GetBillNo());
            Assert.Equal(2, ConfigService.GetBillNo());
            // billNo is stored as count:dayOfYear. Stamping the count 7 with yesterday's day of
            // year makes the next call restart at 1 instead of returning 8.
            Db.Exec("update sysconfig set `value`='7:" + DateTime.Now.AddDays(-1).DayOfYear + "' where `key`='billNo'");
            Assert.Equal(1, ConfigService.GetBillNo());
        }

        [Fact]
        public void SetValueThenGetValueRoundTrips()
        {
            Assert.True(ConfigService.SetValue("shopName", "新店名"));
            Assert.Equal("新店名", ConfigService.GetValue("shopName"));
            Assert.True(ConfigService.SetValue("newKey", "1"));
            Assert.Equal("1", ConfigService.GetValue("newKey"));
        }

        [Fact]
        public void SetChargModeParsesTheModeString()
        {
            int index;
            bool calHeader, giveUnCross, minimumByTime;
            // The comma-separated fields map in order to the out values: 1 gives index 1, then 1,
            // 0, 1 give true, false, true.
            new CalMoneyService().SetChargMode("1,1,0,1", out index, out calHeader, out giveUnCross, out minimumByTime);
            Assert.Equal(1, index);
            Assert.True(calHeader);
            Assert.False(giveUnCross);
            Assert.True(minimumByTime);
        }
    }
}
