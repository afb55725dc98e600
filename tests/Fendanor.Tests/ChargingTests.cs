/*
 * Checks charge modes, special days and CalMoneyService's room fees against fees worked out by
 * hand. Each test builds modes with Day or DayNight and stores them through the RoomData helpers
 * Type, Slice and Charge. It then asserts the fee, minimum, night fee or use time. Weekday cases
 * first rewrite the Normal1 or Normal2 flags, so that a chosen day picks a chosen mode.
 */
using System;
using System.Linq;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;
using static Fendanor.Tests.RoomData;

namespace Fendanor.Tests
{
    /// <summary>
    /// 收费方案、节假日与房费计算
    /// </summary>
    public class ChargingTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so Db.Reset runs before each one.
        /// </summary>
        public ChargingTests()
        {
            Db.Reset();
        }

        /// <summary>
        /// 全天一个价
        /// </summary>
        private static ChargMode Day(float price, int hoursMode = 1)
        {
            return new ChargMode { Price1 = price, HoursMode = hoursMode, Minute1 = 10, Minute2 = 15, Minute3 = 10 };
        }

        /// <summary>
        /// 8-18 点 30/小时（保底 100），18-8 点 60/小时（保底 200）
        /// </summary>
        private static ChargMode DayNight(string modes = "0,0,0,0")
        {
            return new ChargMode { Modes = modes, TimeStart1 = 8, TimeEnd1 = 18, Price1 = 30, minimum1 = 100, TimeStart2 = 18, TimeEnd2 = 8, Price2 = 60, minimum2 = 200, HoursMode = 1 };
        }

        [Fact]
        public void ChargeModesAreAddedUpdatedListedAndDeleted()
        {
            ChargModeService cms = new ChargModeService();
            int id = Mode(new ChargMode { ModeName = "日夜", TimeStart1 = 8, TimeEnd1 = 18, Price1 = 30, TimeStart2 = 18, TimeEnd2 = 8, Price2 = 60, HoursMode = 1 });
            ChargMode cm = cms.GetChargModeById(id);
            cm.Price2 = 70;
            Assert.True(cms.UpdateChargMode(cm));
            // Single holds only while no charge mode other than the one added here exists at this
            // point.
            Assert.Equal(70f, cms.GetChargList().Single().Price2);
            // A mode counts as in use only once a house type refers to it; here it is set as both
            // ChargMode1 and ChargMode2.
            Assert.False(cms.IsUseChargMode(id));
            int type = new HouseService().InsertHouseType(new HouseType { TypeName = "VIP", ChargMode1 = id, ChargMode2 = id });
            Assert.True(cms.IsUseChargMode(id));
            Assert.Equal("日夜", cms.GetChargListByHouseTypeId(type.ToString()).Single().ModeName);
            Assert.True(cms.DeleteChargMode(id));
            Assert.Empty(cms.GetChargList());
        }

        [Fact]
        public void SpecialDaysAreAddedUpdatedListedAndDeleted()
        {
            ChargModeService cms = new ChargModeService();
            Assert.True(cms.InsertSpecialDay(new SpecialDay { spName = "国庆", spValue = "10.1-10.7", spType = 2 }));
            SpecialDay sd = cms.GetSpecialDayList().Single(s => s.spType == 2);
            sd.spValue = "10.1-10.3";
            Assert.True(cms.UpdateSpecialDay(sd));
            Assert.Equal("10.1-10.3", cms.GetSpecialDayList().Single(s => s.spId == sd.spId).spValue);
            Assert.True(cms.DeleteSpecialDay(sd.spId.ToString()));
            Assert.Equal(new[] { "Normal1", "Normal2" }, cms.GetSpecialDayList().Select(s => s.spName));
        }

        [Fact]
        public void CalMoneyChargesTheStayAndGetUseTimeTellsItsLength()
        {
            // The fee of 75 is 2.5 hours at 30 an hour, from 14 to 16:30. The same stay's use time
            // is written as hours:minutes, and GetUseInfo also accepts a bare minute count.
            Assert.Equal(75m, Charge(Day(30), At(14), At(16, 30)));
            string useTime = CalMoneyService.GetUseTime(Stay(1, At(14)));
            Assert.Equal("2:30", useTime);
            Assert.Equal("2小时30分钟", CalMoneyService.GetUseInfo(useTime));
            Assert.Equal("45分钟", CalMoneyService.GetUseInfo("45"));
        }

        [Fact]
        public void UseTimeRunsToTheGivenEnd()
        {
            // The slice has no end set, so the use time here and the fee in the theory below both
            // come from the end passed as the last argument.
            Assert.True(new TimeSliceService().AddTimeSlice(new TimeSlice { recordId = 1, houseId = 8, beginTime = At(14), typeId = Type(Day(30)) }));
            Assert.Equal("2:30", CalMoneyService.GetUseTime(Stay(1, At(14)), At(16, 30)));
        }

        [Theory]
        [InlineData("0,0,0,0")] // 按分钟
        [InlineData("1,1,0,0")] // 固定分钟
        [InlineData("2,0,0,0")] // 半小时
        [InlineData("1,0,0,0")] // 包夜
        public void CalMoneyRunsToTheGivenEnd(string modes)
        {
            // Every mode string gives the same 75, so each pricing branch uses the passed end of
            // 16:30.
            ChargMode cm = Day(30);
            cm.Modes = modes;
            Assert.True(new TimeSliceService().AddTimeSlice(new TimeSlice { recordId = 1, houseId = 8, beginTime = At(14), typeId = Type(cm) }));
            Assert.Equal(75m, new CalMoneyService().CalMoney(Stay(1, At(14)), new MemberRule(), At(16, 30)));
        }

        [Fact]
        public void MinimumByTimeTakesTheModeAtTheGivenEnd()
        {
            // 昨天的星期用方案2：保底 100、50/小时，即 2 小时；今天用方案1：保底 90、30/小时
            DateTime day = DateTime.Today.AddDays(-1);
            ChargModeService cms = new ChargModeService();
            SpecialDay normal1 = cms.GetSpecialDayList().Single(s => s.spName == "Normal1");
            // ((int)DayOfWeek + 6) % 7 counts from Monday, so Monday gives 0 and Sunday 6. The
            // seven comma-separated flags mark the weekdays Normal1 covers; here only yesterday's
            // is set.
            normal1.spValue = string.Join(",", Enumerable.Range(0, 7).Select(i => i == ((int)day.DayOfWeek + 6) % 7 ? "1" : "0"));
            Assert.True(cms.UpdateSpecialDay(normal1));
            ChargMode today = Day(30), yesterday = Day(50);
            today.Modes = yesterday.Modes = "0,0,0,1";
            today.minimum1 = 90;
            yesterday.minimum1 = 100;
            Assert.True(new TimeSliceService().AddTimeSlice(new TimeSlice { recordId = 1, houseId = 8, beginTime = day.AddHours(14), typeId = Type(today, yesterday) }));
            ChargMode last = null;
            // The stay and the given end both fall yesterday, from 14 to 16, so yesterday's mode
            // gives 100: its minimum, which is also 2 hours at 50. Today's mode would give 90.
            Assert.Equal(100m, new CalMoneyService().Calminimum(Stay(1, day.AddHours(14)), ref last, day.AddHours(16)));
        }

        [Theory]
        [InlineData(1, 16, 30, 75)] // 按比例
        [InlineData(2, 15, 35, 60)] // 零头 ≥30 分：一小时
        [InlineData(2, 15, 20, 45)] // 零头 ≥Minute1：半小时
        [InlineData(2, 15, 5, 30)]  // 零头不足 Minute1：不计
        [InlineData(2, 14, 20, 15)] // 不足 30 分钟且 ≥Minute2：半价
        [InlineData(3, 15, 10, 60)] // 零头 ≥Minute3：一小时
        [InlineData(0, 15, 30, 30)] // 其他：零头不计
        public void HoursModePricesTheLeftoverMinutes(int hoursMode, int endHour, int endMinute, int expected)
        {
            // From 14:00 at 30 an hour: mode 1 charges 2.5 hours as 75. Mode 2 rounds 35 leftover
            // minutes up to an hour (60), 20 to a half hour (45), drops 5 (30), and charges a
            // 20-minute stay at half price (15). Mode 3 turns 10 minutes into an hour (60). Mode 0
            // drops the 30 (30).
            Assert.Equal(expected, Charge(Day(30, hoursMode), At(14), At(endHour, endMinute)));
        }

        [Fact]
        public void EachMinuteIsPricedInItsBandAndRoomType()
        {
            // From 17 to 19 the stay crosses 18:00, giving one hour at 30 and one at 60. The
            // second record prices 14–15 in a room type at 30 and 15–16 in one at 60, also 90.
            Assert.Equal(90m, Charge(DayNight(), At(17), At(19)));
            Slice(2, Type(Day(30)), At(14), At(15));
            Slice(2, Type(Day(60)), At(15), At(16));
            Assert.Equal(90m, new CalMoneyService().CalMoney(Stay(2, At(14)), new MemberRule()));
        }

        [Theory]
        [InlineData("0,0,0,0", 90)]  // 赠送 1 小时到 18:30
        [InlineData("0,0,1,0", 120)] // 赠送时间不跨出 8-18 点的时段
        public void FreeTimeIsTakenFromTheStart(string modes, int expected)
        {
            ChargMode cm = DayNight(modes);
            cm.FreeTime1 = 1;
            // With the free hour running from 17:30 to 18:30, 1.5 hours at 60 give 90. When free
            // time may not leave the 8–18 band, it covers only 17:30 to 18:00, leaving 2 hours at
            // 60, which is 120.
            Assert.Equal(expected, Charge(cm, At(17, 30), At(20)));
        }

        [Theory]
        [InlineData(0, 60)]  // 8 折
        [InlineData(20, 50)] // 会员价 20
        public void MemberPaysTheMemberPriceOrTheDiscount(float priceMember, int expected)
        {
            ChargMode cm = Day(30);
            cm.PriceMember1 = priceMember;
            // A time1 of 8 is the 8 折 of the case comment: 75 × 0.8 = 60. A member price of 20
            // instead gives 2.5 × 20 = 50.
            Assert.Equal(expected, Charge(cm, At(14), At(16, 30), new MemberRule { id = 1, time1 = 8 }));
        }

        [Theory]
        [InlineData("0,0,0,0", 2)]   // 2.5 取整到偶数
        [InlineData("0,0,0,1", 2.5)] // 按时保底：保留两位
        public void RoundingKeepsCentsOnlyForMinimumByTime(string modes, double expected)
        {
            ChargMode cm = Day(5);
            cm.Modes = modes;
            // Half an hour at 5 is 2.5. Normal rounding gives 2 (round half to even), while the
            // minimum-by-time mode keeps 2.5.
            Assert.Equal((decimal)expected, Charge(cm, At(14), At(14, 30)));
        }

        [Theory]
        [InlineData(17, 0, 25, 0, 330)] // 30 + 6×40 + 60
        [InlineData(10, 0, 12, 30, 75)] // 同一时段内
        public void FixedHeaderModeChargesWholeBands(int startHour, int startMinute, int endHour, int endMinute, int expected)
        {
            // There are three bands: 8–18 at 30, 18–0 at 40 and 0–8 at 60. The second case stays
            // inside the first band, 2.5 hours at 30.
            ChargMode cm = new ChargMode { Modes = "1,1,0,0", TimeStart1 = 8, TimeEnd1 = 18, Price1 = 30, TimeStart2 = 18, TimeEnd2 = 0, Price2 = 40, TimeStart3 = 0, TimeEnd3 = 8, Price3 = 60, HoursMode = 1 };
            Assert.Equal(expected, Charge(cm, At(startHour, startMinute), At(endHour, endMinute)));
        }

        [Theory]
        [InlineData(12, 100)] // 套餐时段收保底
        [InlineData(20, 220)] // 再加 18-20 点按时计
        public void PackageModeChargesTheSliceMinimum(int endHour, int expected)
        {
            ChargMode cm = DayNight("2,0,0,0");
            // A FreeTime1 of 4 hours is the package length. Ending at 12 charges only the 100
            // minimum; ending at 20 adds 18–20 at 60 an hour.
            cm.FreeTime1 = 4;
            Assert.Equal(expected, Charge(cm, At(10), At(endHour)));
        }

        [Theory]
        [InlineData(1, 100, 21, 0, 31, 0, 130)] // 22-8 点封顶 100
        [InlineData(3, 0, 21, 20, 22, 50, 50)]  // 第一段的零头 40 分带到最后一段
        public void OvernightModeCapsEachBandAtItsTop(int hoursMode, int top2, int startHour, int startMinute, int endHour, int endMinute, int expected)
        {
            ChargMode cm = new ChargMode { Modes = "1,0,0,0", TimeStart1 = 8, TimeEnd1 = 22, Price1 = 30, TimeStart2 = 22, TimeEnd2 = 8, Price2 = 20, Top2 = top2, HoursMode = hoursMode, Minute3 = 15 };
            // In the first case, 21–22 costs 30. The nine hours from 22 to 7 at 20 would be 180,
            // but Top2 caps them at 100.
            Assert.Equal(expected, Charge(cm, At(startHour, startMinute), At(endHour, endMinute)));
        }

        [Theory]
        [InlineData("1,1,0,0", false, 70)]  // 17-18 点 30，18-20 点不在时段内，20-21 点 40
        [InlineData("1,0,0,0", false, 70)]
        [InlineData("1,1,0,0", true, 1110)] // 次日 10-22 点 50、22-10 点 80：17-22 点 250，当日 22-8 点 600，次日 8-10 点 160、10-12 点 100
        [InlineData("1,0,0,0", true, 1110)]
        public void WholeBandModesGoOnWhereNoBandStarts(string modes, bool nextDayBands, int expected)
        {
            if (!nextDayBands)
            {
                Assert.Equal(expected, Charge(new ChargMode { Modes = modes, TimeStart1 = 8, TimeEnd1 = 18, Price1 = 30, TimeStart2 = 20, TimeEnd2 = 2, Price2 = 40, HoursMode = 1 }, At(17), At(21)));
                return;
            }
            ChargModeService cms = new ChargModeService();
            SpecialDay normal1 = cms.GetSpecialDayList().Single(s => s.spName == "Normal1");
            // Normal1 is set to the weekday after D, so the stay's second day uses nextDay, the
            // second mode given to Type.
            normal1.spValue = string.Join(",", Enumerable.Range(0, 7).Select(i => i == ((int)D.AddDays(1).DayOfWeek + 6) % 7 ? "1" : "0"));
            Assert.True(cms.UpdateSpecialDay(normal1));
            ChargMode nextDay = new ChargMode { Modes = modes, TimeStart1 = 10, TimeEnd1 = 22, Price1 = 50, TimeStart2 = 22, TimeEnd2 = 10, Price2 = 80, HoursMode = 1 };
            Slice(1, Type(DayNight(modes), nextDay), At(17), At(36));
            Assert.Equal(expected, new CalMoneyService().CalMoney(Stay(1, At(17)), new MemberRule()));
        }

        [Theory]
        [InlineData(true, true, true, true, 10)]     // 团体：方案5
        [InlineData(false, true, true, true, 80)]    // 特殊日：方案4
        [InlineData(false, false, true, true, 40)]   // Normal2 的星期：方案3
        [InlineData(false, false, false, true, 50)]  // Normal1 的星期：方案2
        [InlineData(false, false, false, false, 30)] // 平日：方案1
        public void ModeFollowsGroupHolidayAndWeekdays(bool isGroup, bool holiday, bool normal2, bool normal1, int expected)
        {
            ChargModeService cms = new ChargModeService();
            int day = ((int)D.DayOfWeek + 6) % 7;
            foreach (SpecialDay sd in cms.GetSpecialDayList())
            {
                bool on = sd.spName == "Normal1" ? normal1 : normal2;
                sd.spValue = string.Join(",", Enumerable.Range(0, 7).Select(i => on && i == day ? "1" : "0"));
                Assert.True(cms.UpdateSpecialDay(sd));
            }
            if (holiday)
            {
                Assert.True(cms.InsertSpecialDay(new SpecialDay { spName = "节日", spValue = "5.4", spType = 2 }));
            }
            // Type receives five modes in order, and the expected fee for one hour shows which is
            // picked. Group (10) wins over holiday (80), which wins over Normal2 (40), then
            // Normal1 (50), then the plain mode (30).
            Slice(1, Type(Day(30), Day(50), Day(40), Day(80), Day(10)), At(14), At(15));
            Assert.Equal(expected, new CalMoneyService().CalMoney(Stay(1, At(14), isGroup), new MemberRule()));
        }

        [Theory]
        [InlineData("1.1|5.4", 80)] // 第二行节日
        [InlineData("5.1-5.4", 80)] // 区间的最后一天
        [InlineData("5.5-5.7", 30)]
        public void EveryHolidayRowAndTheRangesLastDayCount(string holidays, int expected)
        {
            foreach (string h in holidays.Split('|'))
            {
                Assert.True(new ChargModeService().InsertSpecialDay(new SpecialDay { spName = "节日", spValue = h, spType = 2 }));
            }
            // Only the first and fourth modes are set: 80 means the holiday mode was chosen, and
            // 30 means the plain one.
            Slice(1, Type(Day(30), null, null, Day(80)), At(14), At(15));
            Assert.Equal(expected, new CalMoneyService().CalMoney(Stay(1, At(14)), new MemberRule()));
        }

        [Theory]
        [InlineData(false, "0,0,0,0", 17, 100)] // 开始时段的保底
        [InlineData(true, "0,0,0,0", 17, 200)]  // 经过的时段中最大的保底
        [InlineData(false, "0,0,0,1", 16, 120)] // 按时保底：100/30 取 3 小时，16-19 点的房费
        public void MinimumComesFromTheStartBandOrTheBandsCrossed(bool minimumEndTime, string modes, int startHour, int expected)
        {
            ChargMode cm = DayNight(modes);
            cm.IsMinimumEndTime = minimumEndTime;
            Slice(1, Type(cm), At(startHour), At(19));
            ChargMode last = null;
            // From 17 to 19, without IsMinimumEndTime the minimum is the 100 of the starting 8–18
            // band; with it, the minimum is the largest band crossed, 200. From 16, the minimum by
            // time turns 100 at 30 an hour into 3 hours, priced 16–19 as 30 + 2 × 60 = 120.
            Assert.Equal(expected, new CalMoneyService().Calminimum(Stay(1, At(startHour)), ref last));
        }

        [Theory]
        [InlineData("0,0,0,0", 22, 0, 26, 0, 20)]  // 经过 0-6 点：收一次
        [InlineData("0,0,0,0", 14, 0, 18, 0, 0)]
        [InlineData("0,0,0,1", 23, 30, 27, 0, 60)] // 按时：0-6 点内的每个钟头
        public void NightFeeIsChargedOnceOrPerHour(string modes, int startHour, int startMinute, int endHour, int endMinute, int expected)
        {
            ChargMode cm = Day(30);
            cm.Modes = modes;
            cm.NightMoney = 20;
            cm.NightMoneyTime2 = 6;
            Slice(1, Type(cm), At(startHour, startMinute), At(endHour, endMinute));
            // From 22 to 26 the stay crosses the 0–6 night window, giving one fee of 20, and 14 to
            // 18 touches none. Charged by the hour, 23:30 to 27:00 has three hours inside 0–6: 3 ×
            // 20 = 60.
            Assert.Equal(expected, new CalMoneyService().GetNightMoney(Stay(1, At(startHour, startMinute))));
        }
    }
}
