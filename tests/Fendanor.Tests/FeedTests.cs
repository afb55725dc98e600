/*
 * Tests AlraVanService's upload queries and timed jobs against a rebuilt database. The constructor
 * resets the data, loads shop data, and adds room type 5 with rooms 1 and 3 in state 1 and room 2
 * in state 2. One test reads rooms, bills, member records and recharges, then marks them sent and
 * finds each list empty. The other two run AutoCalTime and AutoDeleteReserve before and after
 * setting the sysconfig minutes they depend on, showing that nothing happens until those are set.
 */
using System;
using System.Data;
using Fendanor.Data;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// AlraVan 服务的数据：上传用的包厢、账单、充值，自动计时与自动删除预约
    /// </summary>
    public class FeedTests
    {
        private readonly AlraVanService feeds = new AlraVanService();

        public FeedTests()
        {
            Db.Reset();
            ShopData.Load();
            Db.Exec("insert into housetype(typeId,typeName,imageFolder) values(5,'big','img')");
            Db.Exec("insert into houseinfo(houseId,houseName,houseType,state) values(1,'A1',5,1),(2,'A2',5,2),(3,'A3',5,1)");
        }

        [Fact]
        public void FeedsListRoomsBillsAndRechargesAndMarkThemSent()
        {
            ShopData.Member(0, 0);
            Db.Exec("insert into housebind(houseId,isLock) values(1,1)");
            int open = ShopData.Record(1, 1, 1, "0001");
            ShopData.OrderLine(open, "1001", 20, 3);
            int paid = ShopData.Record(2, 0, 3, "0001");
            Db.Exec("insert into rechargerecord(cardNo,time,rechMoney,userId) values('0001',now(),120,1)");
            Db.Exec("insert into reserve(houseId,name,useTime) values(2,'Li','2026-01-02 18:00:00')");

            // Select returns the matching rows; [0] takes room 1, whose record and lock flag come
            // from the bind and record inserted above.
            DataRow room = feeds.GetHouseInfo().Select("houseId=1")[0];
            Assert.Equal(open, Convert.ToInt32(room["recordId"]));
            Assert.Equal("img", room["imageFolder"]);
            Assert.Equal(1, Convert.ToInt32(room["isLock"]));
            Assert.Equal("beer", feeds.GetOrderDetail(open).Rows[0]["prodName"]);
            Assert.Equal(new DateTime(2026, 1, 2, 18, 0, 0), feeds.GetReserveTime("2"));

            Assert.Equal(paid, Convert.ToInt32(feeds.GetHouseRecord().Rows[0]["id"]));
            Assert.Equal("Zhang", feeds.GetMemberRecord().Rows[0]["name"]);
            DataRow recharge = feeds.GetRechargeRecord().Rows[0];
            Assert.Equal("管理员", recharge["userName"]);

            // Each Update call marks the given id as sent, so the Get calls that follow return no
            // rows.
            feeds.UpdateHouseRecord(paid.ToString());
            feeds.UpdateMemberRecord(paid.ToString());
            feeds.UpdateRechargeRecord(recharge["id"].ToString());
            Assert.Empty(feeds.GetHouseRecord().Rows);
            Assert.Empty(feeds.GetMemberRecord().Rows);
            Assert.Empty(feeds.GetRechargeRecord().Rows);
        }

        [Fact]
        public void AutoCalTimeStartsTheClockOfRoomsOpenLongEnough()
        {
            int late = ShopData.Record(1, 1, 0, "");
            int early = ShopData.Record(3, 1, 0, "");
            // Only the late record is backdated by 10 minutes; the early one keeps its insert time
            // of now.
            Db.Exec("update houserecord set insertedTime=now()-interval 10 minute where id=" + late);
            feeds.AutoCalTime();
            // Without autoCalMinute set, the job starts no clock at all.
            Assert.Equal("0", Db.Scalar("select count(1) from timeslice"));

            // With a 5-minute threshold only the late record qualifies. The second run shows that
            // an already-started record gets no second timeslice, since the list below holds one
            // entry.
            ConfigService.SetValue("autoCalMinute", "5");
            feeds.AutoCalTime();
            feeds.AutoCalTime();
            Assert.Equal("1", Db.Scalar("select calState from houserecord where id=" + late));
            Assert.Equal("0", Db.Scalar("select calState from houserecord where id=" + early));
            // startDate becomes insertedTime plus the threshold, not the moment the job ran: 10
            // minutes ago plus 5.
            Assert.Equal("1", Db.Scalar("select count(1) from houserecord where startDate=insertedTime+interval 5 minute and id=" + late));
            Assert.Equal("1:5:0", Db.Scalar("select group_concat(concat(houseId,':',typeId,':',isEnd)) from timeslice where recordId=" + late + " and beginTime is not null"));
        }

        [Fact]
        public void AutoDeleteReserveRemovesLapsedReservationsAndFreesTheirRooms()
        {
            // Rooms 2 and 3 have reservations 40 minutes old and room 1 one that is 10 minutes
            // old.
            Db.Exec("insert into reserve(houseId,name,useTime) values(2,'Li',now()-interval 40 minute),(3,'Wu',now()-interval 40 minute),(1,'Xu',now()-interval 10 minute)");
            feeds.AutoDeleteReserve();
            Assert.Equal("3", Db.Scalar("select count(1) from reserve"));

            ConfigService.SetValue("autoCancelReserve", "30");
            // With the limit at 30 minutes the two older reservations go. Room 2 drops from state
            // 2 to 0, while rooms 1 and 3 stay at 1.
            feeds.AutoDeleteReserve();
            Assert.Equal("Xu", Db.Scalar("select group_concat(name) from reserve"));
            Assert.Equal("1,0,1", Db.Scalar("select group_concat(state order by houseId) from houseinfo"));
        }
    }
}
