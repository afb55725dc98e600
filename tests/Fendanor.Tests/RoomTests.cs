/*
 * Exercises the room side of the business layer against a real database: room and room-type
 * upkeep, opening a room with its clock, deposit and default goods, pausing and stopping the
 * clock, changing and merging rooms, checkout with member payment and its revocation, and
 * reservations. Each test reads results back both through the services and through raw SQL on Db,
 * so a change in either the services or the table layout shows up. RoomData supplies the shared
 * setup helpers such as House, Open, DayType and At, and the database is reset before every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;
using static Fendanor.Tests.RoomData;

namespace Fendanor.Tests
{
    /// <summary>
    /// 包厢、开台、计时、换房并台、结账与预定
    /// </summary>
    public class RoomTests
    {
        /// <summary>
        /// xUnit creates a new RoomTests instance for every test, so these services and the reset
        /// in the constructor are per test.
        /// </summary>
        private readonly HouseService hs = new HouseService();
        private readonly HouseRecordService hrs = new HouseRecordService();
        private readonly TimeSliceService tss = new TimeSliceService();

        public RoomTests()
        {
            // Wipes the database before each test so that record numbers, ids and the users.houses
            // list start from known values, e.g. the first record's sno ends in 0001.
            Db.Reset();
        }

        [Fact]
        public void RoomsAndRoomTypesAreAddedCheckedUpdatedAndDeleted()
        {
            int type = hs.InsertHouseType(new HouseType { TypeName = "VIP", ChargMode1 = Mode(new ChargMode { Price1 = 30 }) });
            House(8, type);
            House(9, type);
            // Adding a room appends its id to the comma-separated houses column of users; deleting
            // room 8 later leaves "9".
            Assert.Equal("8,9", Db.Scalar("select houses from users"));
            HouseInfo info = hs.GetHouseInfoById(8);
            Assert.Equal("VIP", info.HouseType.TypeName);
            // The second argument is an id to leave out of the check: with 0 the room's own id and
            // name count as taken, and with the room's own id its name does not, as the next
            // assertion expects.
            Assert.True(hs.HouseIdExists(8, 0) && hs.HouseNameExists("A8", 0));
            Assert.False(hs.HouseNameExists("A8", info.id));
            info.houseName = "B8";
            Assert.True(hs.UpdateHouseInfo(info));
            Assert.Equal("B8", hs.GetHouseList("B8", type).Single().houseName);
            HouseType ht = hs.GetHouseTypeById(type);
            ht.TypeName = "豪华";
            Assert.True(hs.UpdateHouseType(ht));
            Assert.Equal("豪华", hs.GetHouseTypeList().Single().TypeName);
            // State 3 is only written and read back here as a plain value.
            Assert.True(hs.UpdateHouseState(8, 3));
            Assert.Equal(3, hs.GetHouseState("8"));
            Assert.True(hs.ExistsHouseInHouseType(type));
            Assert.True(hs.DeleteHouseInfo("8"));
            Assert.Equal("9", Db.Scalar("select houses from users"));
            Assert.True(hs.DeleteHouseType(type.ToString()));
            Assert.Empty(hs.GetHouseTypeList());
        }

        [Fact]
        public void OpenHouseStartsTheClockTakesDepositAndBuysTheDefaultGoods()
        {
            Goods();
            int type = DayType();
            House(8, type, "P1,2|P2,1");
            // Opening sets the room state to 1 and numbers the record with today's yyyyMMdd plus a
            // four-digit sequence.
            int rec = Open(8);
            Assert.Equal(1, hs.GetHouseState("8"));
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "0001", Db.Scalar("select sno from houserecord"));
            // Starting at 14:00 and then moving the start to 13:00 must update both the record's
            // startDate and the begin time of its only time slice; calState 1 marks the clock as
            // running.
            Assert.True(hs.StartCalTime(rec, 8, At(14), 0, type));
            Assert.True(hs.UpdateStartTime(rec, At(13)));
            HouseRecord record = hs.GetHouseInfoById(8).HouseRecord;
            Assert.Equal(At(13), record.startDate);
            Assert.Equal(1, record.calState);
            Assert.Equal(At(13), tss.GetTimeSlice(rec).Single().beginTime);
            // UpdateCalMode writes the charge mode id onto the record's time slice.
            Assert.True(hs.UpdateCalMode(rec, 5));
            Assert.Equal("5", Db.Scalar("select modeId from timeslice"));
            Assert.True(hs.AddDeposit(new Deposit { recordId = rec, houseId = 8, money = 50, time = DateTime.Now, userId = 1 }));
            Assert.Equal(50m, hs.GetHouseInfoById(8).HouseRecord.deposit);
            // The room's default goods string holds product,count pairs split by '|'; buying them
            // against the test goods must give an order total of 30.
            hs.BuyDefaultProduct(hs.GetHouseInfoById(8), "admin", "管理员");
            Assert.Equal(30m, new OrderService().GetOrder(rec).totalMoney);
        }

        [Fact]
        public void TheClockPausesResumesAndStops()
        {
            int type = DayType();
            House(8, type);
            int rec = Open(8);
            // Starting an hour in the past gives the first slice a non-zero length before it is
            // paused.
            Assert.True(hs.StartCalTime(rec, 8, DateTime.Now.AddHours(-1), 0, type));
            // calState goes 1 to 2 on pause, back to 1 when a new slice is added, and to 3 once
            // ClosureTime ends the timing.
            Assert.True(tss.PauseTime(rec));
            Assert.Equal(2, hrs.GetHouseRecordByHouseId("8").calState);
            Assert.True(tss.AddTimeSlice(new TimeSlice { recordId = rec, houseId = 8, beginTime = DateTime.Now, typeId = type }));
            Assert.Equal(1, hrs.GetHouseRecordByHouseId("8").calState);
            Assert.True(tss.ClosureTime(rec));
            Assert.Equal(3, hrs.GetHouseRecordByHouseId("8").calState);
            // After closure both slices carry an end time, the last one is flagged isEnd, and each
            // slice loads its charge mode, here with the 30 price of the day type.
            List<TimeSlice> slices = tss.GetTimeSlice(rec);
            Assert.True(slices[0].endTime.HasValue);
            Assert.True(slices[1].endTime.HasValue && slices[1].isEnd);
            Assert.Equal(30f, slices[1].Mode1.Price1);
        }

        [Fact]
        public void RoomsAreChangedAndMerged()
        {
            int type = DayType();
            House(0, type); // 0 号包厢没有绑定行
            House(8, type);
            House(9, type);
            int rec = Open(8);
            Assert.True(hs.StartCalTime(rec, 8, DateTime.Now.AddHours(-1), 0, type));
            // Moves the running record from room 8 to room 9: 8 is freed (state 0), 9 becomes
            // occupied, the slice in 8 is closed and a new one starts in 9.
            Assert.True(hs.ChangeHouse(rec, 9, 8, 1, type, false));
            Assert.Equal(0, hs.GetHouseState("8"));
            Assert.Equal(1, hs.GetHouseState("9"));
            // Rooms that can be changed into are the idle ones, including room 0 that has no
            // binding row.
            Assert.Equal(new[] { 0, 8 }, hs.GetCanChangeHouse().Select(h => h.houseId).OrderBy(h => h));
            Open(0);
            // After room 0 is opened, the rooms that can be merged are the occupied ones, 0 and 9;
            // room 8 is idle at this point.
            Assert.Equal(new[] { 0, 9 }, hs.GetCanUnionHouse().Select(h => h.houseId).OrderBy(h => h));
            List<TimeSlice> slices = tss.GetTimeSlice(rec);
            Assert.True(slices[0].endTime.HasValue);
            Assert.Equal(9, slices[1].houseId);
            // Merging links other to rec: the union row for other points back to rec, and room 9
            // can no longer be merged.
            int other = Open(8);
            Assert.True(hs.UnionHouse(rec, other, "并台"));
            Assert.False(hrs.CheckCanUnion(9));
            Assert.Equal(rec, (int)hrs.GetUnionRecord(other).Rows[0]["recordId"]);
            // DeleteUnion removes that link, so room 9 is mergeable again.
            Assert.True(hs.DeleteUnion(rec, other));
            Assert.True(hrs.CheckCanUnion(9));
            // A merge with an empty remark is still accepted and UnionHouseCheck reports other as
            // merged, while CheckCanUnion(9) stays true in this case.
            Assert.True(hs.UnionHouse(rec, other, ""));
            Assert.True(hrs.UnionHouseCheck(other));
            Assert.True(hrs.CheckCanUnion(9));
        }

        /// <summary>
        /// 会员 M1（2 级，酒水 8 折；余额 200，积分 10，计次卡剩 5 次）14:00-16:30 用 8 号包厢、点 P1×2，结账：
        /// 房费 75 + 商品 25 = 100，现金 87.5，会员卡 12.5，得 10 分，扣 killNum 次
        /// </summary>
        private HouseRecord CheckOut(int killNum = 0)
        {
            Goods();
            // Member M1: level 2, balance 200, score 10, and a count card (isNum 1) with 5 uses
            // left.
            Db.Exec("insert into member(cardNo,name,level,money,score,isNum,num,regTime) values('M1','张三',2,200,10,1,5,now())");
            // Level 2 gets 8 on product type 1, which turns the 25 of goods into 20 in the order
            // once checked out.
            Db.Exec("insert into producttypemember(ptId,mtId,discount) values(1,2,8)");
            int type = DayType();
            House(8, type);
            int rec = Open(8);
            Assert.True(hs.StartCalTime(rec, 8, At(14), 0, type));
            Order order = Buy(rec, "P1", 2);
            // The 100 total is paid as 87.5 cash in pay0 and 12.5 from the member card in pay2;
            // endDate 16:30 becomes the end of the time slice.
            HouseRecord record = new HouseRecord { id = rec, houseId = 8, cardId = "M1", userId = "1", orderId = order.orderId.ToString(), startDate = At(14), endDate = At(16, 30), checkoutTime = DateTime.Now.AddMinutes(-1), houseMoney = 75, productMoney = 25, totalMoney = 100, pay0 = 87.5m, pay2 = 12.5m, getScore = 10, killNum = killNum };
            Assert.True(hrs.CheckOrder(record));
            return record;
        }

        [Fact]
        public void CheckOrderSettlesTheStayAndRevokeCheckUndoesIt()
        {
            HouseRecord record = CheckOut();
            // After checkout the room is idle, the record is closed with calState 3, and the
            // member shows consumeMoney 100, score 10 + 10 = 20 and balance 200 - 12.5 = 187.5;
            // the order total drops from 25 to 20 by the discount.
            Assert.Equal(0, hs.GetHouseState("8"));
            Assert.Equal("0,3", Db.Scalar("select concat(state,',',calState) from houserecord"));
            Assert.Equal(At(16, 30), tss.GetTimeSlice(record.id).Single().endTime);
            Assert.Equal("100.00,20,187.50", Db.Scalar("select concat(consumeMoney,',',score,',',money) from member"));
            Assert.Equal("20.00", Db.Scalar("select totalMoney from `order`"));
            Assert.True(hrs.CheckCanRevoke(8));
            // RevokeCheck must put every one of these back: room and record occupied and timing,
            // the slice end cleared, the member at 0, 10 and 200, and the order at 25.
            Assert.True(hrs.RevokeCheck(record));
            Assert.Equal(1, hs.GetHouseState("8"));
            Assert.Equal("1,1", Db.Scalar("select concat(state,',',calState) from houserecord"));
            Assert.Null(tss.GetTimeSlice(record.id).Single().endTime);
            Assert.Equal("0.00,10,200.00", Db.Scalar("select concat(consumeMoney,',',score,',',money) from member"));
            Assert.Equal("25.00", Db.Scalar("select totalMoney from `order`"));
            // CloseHouse discards the stay: its record, time slices and order rows are all deleted
            // and the room is idle.
            Assert.True(hs.CloseHouse(record.id, 8, Convert.ToInt32(record.orderId)));
            Assert.Equal("0,0,0", Db.Scalar("select concat((select count(1) from houserecord),',',(select count(1) from timeslice),',',(select count(1) from `order`))"));
            Assert.Equal(0, hs.GetHouseState("8"));
            // ClearHouse sets isClear on the room.
            Assert.True(hs.ClearHouse(8));
            Assert.True(hs.GetHouseInfoById(8).isClear);
        }

        [Fact]
        public void RevokeCheckGivesBackTheUsesOfACountCard()
        {
            HouseRecord record = CheckOut(2);
            // With killNum 2 the checkout takes 2 of the 5 card uses, leaving 3; revoking gives
            // them back, giving 5.
            Assert.Equal("3", Db.Scalar("select num from member"));
            Assert.True(hrs.RevokeCheck(record));
            Assert.Equal("5", Db.Scalar("select num from member"));
        }

        [Fact]
        public void GetHouseRecordKeepsThePaymentCents()
        {
            HouseRecord record = hrs.GetHouseRecord(CheckOut().id);
            // pay0 and pay2 must come back as 87.5 and 12.5, not rounded to whole units.
            Assert.Equal(87.5m, record.pay0);
            Assert.Equal(12.5m, record.pay2);
        }

        [Fact]
        public void ReserveHoldsTheRoomUntilDeletedOrTheGuestArrives()
        {
            ReserveService rs = new ReserveService();
            House(9, DayType());
            Reserve reserve = new Reserve { houseId = 9, name = "Li", mobile = "138", useTime = At(20), modifyTime = DateTime.Now, isValid = true, remark = "" };
            // Adding a reservation marks the room reserved (state 2).
            Assert.True(rs.AddReserve(reserve));
            Assert.Equal(2, hs.GetHouseState("9"));
            // The new reservation's id is read back by room and name so the update hits that row.
            reserve.id = Convert.ToInt32(rs.GetReserveList("9", "Li").Rows[0]["id"]);
            reserve.name = "Wang";
            Assert.True(rs.UpdateReserve(reserve));
            Assert.Equal("Wang", rs.GetReserve(9).name);
            // Deleting the reservation returns the room to idle.
            Assert.True(rs.DeleteReserve("9", true));
            Assert.Equal(0, hs.GetHouseState("9"));
            Assert.True(rs.AddReserve(reserve));
            // Opening with true uses up the room's reservation: GetReserve then returns null and
            // the room is occupied.
            Assert.True(hs.OpenHouse(new HouseRecord { houseId = 9, state = 1, userId = "1", insertedTime = DateTime.Now }, true));
            Assert.Null(rs.GetReserve(9));
            Assert.Equal(1, hs.GetHouseState("9"));
        }
    }
}
