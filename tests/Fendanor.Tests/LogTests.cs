/*
 * Exercises the logging and housekeeping services against a freshly reset database. Operation,
 * login, print and call logs are written and read back. Per-room seat counters and the order-check
 * setting are stored and read again. The data-clearing calls are checked by counting rows
 * afterwards. Room and goods fixtures come from the statically imported room helpers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;
using static Fendanor.Tests.RoomData;

namespace Fendanor.Tests
{
    /// <summary>
    /// 日志、呼叫记录、人数、订单审核设置与清除数据
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// Receives the row total that the paged list calls return through out; these tests never
        /// read it.
        /// </summary>
        private int n;

        /// <summary>
        /// xUnit creates a new instance for each test, so this reset gives every test an empty
        /// database.
        /// </summary>
        public LogTests()
        {
            Db.Reset();
        }

        [Fact]
        public void OperationsLoginsPrintsAndCallsAreLogged()
        {
            HouseRecordService hrs = new HouseRecordService();
            hrs.LogOperation(new OpeLog { time = DateTime.Now, userId = "admin", houseId = "8", sno = "S1", logType = 1, mac = "m", remark = "r" });
            OpeLog log = hrs.GetOpLogList("admin", 1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 1, 20, out n).Single();
            // The stored logType 1 and userId "admin" come back as a type name and a user name, so
            // the list joins lookup tables rather than returning the raw row.
            Assert.Equal("反结账 管理员", log.logTypeName + " " + log.userName);
            Assert.True(new UserService().UpdateLoginTime(1, "m"));
            Assert.Equal("admin", hrs.GetLoginLogList("admin", DateTime.Now.AddHours(-1), null, 1, 20, out n).Rows[0]["loginName"]);
            Assert.True(LogService.PrintLog(new DateTime(2026, 12, 10, 13, 55, 45), "1", "8", "check"));
            // The database formats the stored time to the second, so any shift in how the time was
            // written would show up in this string.
            Assert.Equal("2026-12-10 13:55:45", Db.Scalar("select date_format(time,'%Y-%m-%d %T') from printlog"));
            HouseService hs = new HouseService();
            Assert.True(hs.AddCallRecord(new CallRecord { houseId = "9", tmCode = "T", Time = DateTime.Now, userId = 1 }));
            Assert.Equal("T", hs.GetCallRecordList("9", DateTime.Now.AddHours(-1), null, 1, 20, out n).Single().tmCode);
        }

        [Fact]
        public void PrintLogKeepsItsTimeUnderAUsCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Switching to a US culture checks that the time is sent in a form that does not
            // depend on the thread culture. The finally block restores the culture so later tests
            // on the same thread are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.True(LogService.PrintLog(new DateTime(2026, 12, 10, 13, 55, 45), "1", "8", "check"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("2026-12-10 13:55:45", Db.Scalar("select date_format(time,'%Y-%m-%d %T') from printlog"));
        }

        [Fact]
        public void SeatCountersAreKeptPerRoom()
        {
            PlayHostService ps = new PlayHostService();
            House(9, DayType());
            Assert.True(ps.AddPlayHost(new PlayHost { houseId = "9", east = 1, west = 2, south = 3, north = 4, host = 2, num = 5, limitNum = 6 }));
            // Adding seats for room 9 also copies host = 2 into that room's playHostNum.
            Assert.Equal(2, new HouseService().GetHouseInfoById(9).playHostNum);
            PlayHost ph = ps.GetPlayHost("9");
            ph.num = 4;
            Assert.True(ps.UpdatePlayHost(ph));
            Assert.Equal(4, ps.GetPlayHost("9").num);
            Assert.True(ps.DeletePlayHost("9"));
            // After deletion the lookup returns an empty object rather than null, so its houseId
            // is null.
            Assert.Null(ps.GetPlayHost("9").houseId);
        }

        [Fact]
        public void OrderCheckSettingIsSetAndRead()
        {
            CheckSettingService cs = new CheckSettingService();
            bool isUse = false;
            string overMinute = null;
            // A value of "1" is read back as isUse true, and the minutes come back as the string
            // "15".
            Assert.True(cs.SetValue("1", "15"));
            Assert.True(cs.GetConfigTable(ref isUse, ref overMinute));
            Assert.True(isUse);
            Assert.Equal("15", overMinute);
        }

        [Fact]
        public void DataIsWipedThroughTheStoredProcedures()
        {
            Goods();
            House(8, DayType());
            int rec = Open(8);
            Buy(rec, "P1", 2);
            HouseService hs = new HouseService();
            Assert.True(hs.UpdateRecordState(rec, 0));
            DataService ds = new DataService();
            // The closed record and its order, both inside the range, are removed, leaving counts
            // of 0 and 0.
            Assert.True(ds.ClearBusinessData(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)));
            Assert.Equal("0 0", Db.Scalar("select concat((select count(1) from houserecord),' ',(select count(1) from `order`))"));
            House(9, DayType());
            Assert.True(hs.UpdateRecordState(Open(9), 0));
            // A null end leaves the range open, so room 9's record from just now is wiped too.
            Assert.True(ds.ClearBusinessData(DateTime.Now.AddHours(-1), null));
            Assert.Equal("0", Db.Scalar("select count(1) from houserecord"));
            Assert.True(ds.ResetProductStor());
            Assert.Equal("0", Db.Scalar("select stor from productinfo where productId='P1'"));
            Assert.True(ds.ClearBusinessData(null, null));
            // With no range at all, room 8 is set back to state 0.
            Assert.Equal(0, hs.GetHouseState("8"));
            Assert.True(ds.ClearAllData());
            // Rooms are gone after a full wipe, yet the two special-day rows remain.
            Assert.Equal("0 2", Db.Scalar("select concat((select count(1) from houseinfo),' ',(select count(1) from specialday))"));
            Db.Exec("drop procedure resetProductStor");
            // Once its stored procedure is dropped, the call reports false instead of throwing.
            Assert.False(ds.ResetProductStor());
        }
    }
}
