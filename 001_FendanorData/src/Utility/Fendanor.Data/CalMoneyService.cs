/*
 * Prices a room stay from its stored time slices: elapsed usage, product spend, floor amounts,
 * night surcharges and the time fee itself. Each pricing entry point loads the record's slices
 * through TimeSliceService and picks a ChargMode for the last slice at its end time with
 * MatchChargModeByTime. It then uses MatchSliceByChargMode to find the hour band, price, member
 * price, free hours, floor and cap in force at a given moment. SetChargMode decodes the mode's
 * Modes string, and CalMoney uses it to choose per-minute billing or CalMoney2, CalMoney3 or
 * CalMoney4, which price spans through GetMoneyByHoursMode. Several methods write beginTime or
 * endTime back into the TimeSlice objects they loaded, and the instance methods rely on
 * special-day data the constructor caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;

namespace Fendanor.Data
{
    /// <summary>
    /// Instance methods read the special-day fields filled by the constructor, while the static
    /// helpers GetUseTime, GetUseInfo, GetProMoney and GetFactMoney work without an instance.
    /// </summary>
    public class CalMoneyService
    {
        /// <summary>
        /// Used only by the constructor, to load the special-day list.
        /// </summary>
        private ChargModeService cms;
        /// <summary>
        /// Special days of spType 2, read by IsSpecialDay when MatchChargModeByTime decides whether
        /// Mode4 applies.
        /// </summary>
        private List<SpecialDay> teShuJieRi;
        /// <summary>
        /// Entry whose spName equals ConfigService.NormalDay1; its comma-separated weekday flags
        /// decide whether Mode2 applies. List.Find leaves it null when no entry has that name.
        /// </summary>
        private SpecialDay normalJieRi1;
        /// <summary>
        /// Entry named by ConfigService.NormalDay2; its weekday flags decide Mode3, which is
        /// checked before the NormalDay1 entry.
        /// </summary>
        private SpecialDay normalJieRi2;
        /// <summary>
        /// Loads a record's TimeSlice list; each instance pricing method starts from it.
        /// </summary>
        private TimeSliceService tss;
        /// <summary>
        /// The special-day list is read once, so entries changed afterwards are not seen by this
        /// instance.
        /// </summary>
        public CalMoneyService()
        {
            cms = new ChargModeService();
            tss = new TimeSliceService();
            List<SpecialDay> sdList = cms.GetSpecialDayList();
            teShuJieRi = sdList.FindAll(s => s.spType == 2);
            normalJieRi1 = sdList.Find(s => s.spName == ConfigService.NormalDay1);
            normalJieRi2 = sdList.Find(s => s.spName == ConfigService.NormalDay2);
        }

        /// <summary>
        /// 获取使用时长
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <returns></returns>
        public static string GetUseTime(HouseInfo houseInfo)
        {
            string useTime = string.Empty;
            // A record id of 0 or a missing start date yields the empty string, which GetUseInfo
            // turns into an empty detail.
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return useTime;
            }

            // A new service is created here because a static method cannot reach the tss field.
            TimeSliceService tss = new TimeSliceService();
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            int minute = 0;
            int hour = 0;
            int day = 0; 
            DateTime endTime = DateTime.Now;
            if (tsList.Count > 0)
            {
                if (houseInfo.HouseRecord.endDate.HasValue)
                {
                    endTime = houseInfo.HouseRecord.endDate.Value;
                }
                else if (tsList[tsList.Count - 1].endTime.HasValue)
                {
                    endTime = tsList[tsList.Count - 1].endTime.Value;
                }
            }

            // Each slice becomes its whole-minute marks, so Count - 1 per list is that slice's
            // minutes, and a slice with no end is measured up to DateTime.Now. For 10:00:40 to
            // 10:03:20 the marks are 10:00, 10:01, 10:02 and 10:03, which counts 3 minutes.
            List<List<DateTime>> listTimeSlice = ConvertTimeSlice(tsList);
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                minute += listTimeSlice[i].Count - 1;
            }

            hour += day * 24;
            // Carries whole hours out of the minute total: 135 minutes become hour 2 and minute
            // 15.
            if (minute >= 60)
            {
                hour += minute / 60;
                minute = minute % 60;
            }
            useTime = hour.ToString();
            // Minutes are not zero-padded: 2 h 15 min gives "2:15", exactly 3 h gives "3:0", 45
            // minutes gives "0:45", and no time at all gives "0".
            if (useTime != "0" || minute != 0)
            {
                useTime += ":" + minute;
            }
            return useTime;
        }

        /// <summary>
        /// 获取使用时长
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="endDateTime"></param>
        /// <returns></returns>
        public static string GetUseTime(HouseInfo houseInfo, DateTime? endDateTime)
        {
            string useTime = string.Empty;
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return useTime;
            }

            TimeSliceService tss = new TimeSliceService();
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            int minute = 0;
            int hour = 0;
            int day = 0; 
            // Convert.ToDateTime on a null nullable gives DateTime.MinValue. The record's own end
            // date and the last slice's recorded end both take precedence over this value.
            DateTime endTime = Convert.ToDateTime(endDateTime);
            if (tsList.Count > 0)
            {
                if (houseInfo.HouseRecord.endDate.HasValue)
                {
                    endTime = houseInfo.HouseRecord.endDate.Value;
                }
                else if (tsList[tsList.Count - 1].endTime.HasValue)
                {
                    endTime = tsList[tsList.Count - 1].endTime.Value;
                }
                // Writes the chosen end into an open last slice so ConvertTimeSlice measures it to
                // that moment rather than to DateTime.Now. Earlier open slices still run to
                // DateTime.Now. The change lands on the object GetTimeSlice returned.
                tsList[tsList.Count - 1].endTime = tsList[tsList.Count - 1].endTime ?? endTime;
            }

            List<List<DateTime>> listTimeSlice = ConvertTimeSlice(tsList);
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                minute += listTimeSlice[i].Count - 1;
            }

            hour += day * 24;
            if (minute >= 60)
            {
                hour += minute / 60;
                minute = minute % 60;
            }
            useTime = hour.ToString();
            if (useTime != "0" || minute != 0)
            {
                useTime += ":" + minute;
            }
            return useTime;
        }

        /// <summary>
        /// 获取使用信息
        /// </summary>
        /// <param name="useInfo"></param>
        /// <returns></returns>
        public static string GetUseInfo(string useInfo)
        {
            string useDetail = string.Empty;
            // Null or empty input returns the empty string.
            if (!string.IsNullOrEmpty(useInfo))
            {
                // Expects GetUseTime's "hours:minutes" form: "2:15" becomes "2小时15分钟", while text
                // without a colon, such as "0", becomes "0分钟". Only the first two colon-separated
                // parts are read.
                if (useInfo.IndexOf(":") > -1)
                {
                    string[] arr = useInfo.Split(new char[] { ':' });
                    useDetail = string.Format("{0}小时{1}分钟", arr[0], arr[1]);
                }
                else
                    useDetail = useInfo + "分钟";
            }
            return useDetail;
        }

        /// <summary>
        /// 获取产品消费
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <returns></returns>
        public static string GetProMoney(HouseInfo houseInfo)
        {
            string proMoney = string.Empty;
            decimal tmpProdMoney = 0; int memberId = 0;
            // A card is considered only for an existing record whose cardId is not empty.
            bool IsMember = (houseInfo.HouseRecord.id > 0 && !string.IsNullOrEmpty(houseInfo.HouseRecord.cardId));
            MemberRuleService mrs = new MemberRuleService();
            if (IsMember)
            {
                // The member type found from the card sets the price level used for the product
                // total.
                memberId = mrs.GetMemberTypeId(houseInfo.HouseRecord.cardId);
            }
            else
            {
                // Without a card, the id of the rule returned by GetMemberRuleAll is used instead.
                MemberRule mrRule = mrs.GetMemberRuleAll();
                memberId = mrRule.id;
            }
            OrderService os = new OrderService();
            // Sums the record's product orders at that member level, passing the false flag as it
            // stands.
            tmpProdMoney = os.GetTotalProMoney(houseInfo.HouseRecord.id, memberId, false);
            // A total of zero or less returns an empty string rather than "0.00"; positive totals
            // keep two decimals, so 12.5 becomes "12.50".
            if (tmpProdMoney > 0)
            {
                proMoney = tmpProdMoney.ToString("f2");
            }
            return proMoney;
        }

        /// <summary>
        /// 获取实际消费
        /// </summary>
        /// <param name="prodMoney"></param>
        /// <param name="houseMoney"></param>
        /// <param name="minimumMoney"></param>
        /// <param name="cmLast"></param>
        /// <param name="minimumCha"></param>
        /// <returns></returns>
        public static decimal GetFactMoney(decimal prodMoney, decimal houseMoney, decimal minimumMoney, ChargMode cmLast, ref decimal minimumCha)
        {
            // Starts from products plus room money. minimumCha is written only when a floor
            // applies, so the caller's value survives otherwise, and a floor of zero or less
            // leaves the total untouched.
            decimal fact = prodMoney + houseMoney;
            if (minimumMoney > 0)
            {
                // The floor covers both amounts: products 30 and room 50 against a floor of 100
                // give minimumCha 20 and a total of 100. A total already at or above the floor is
                // kept.
                if (cmLast.IsIncludeHous == 1 && cmLast.IsIncludePro == 1)
                {
                    if (minimumMoney > fact)
                    {
                        minimumCha = minimumMoney - fact;
                        fact = minimumMoney;
                    }
                }
                else
                {
                    // The floor covers room money only: room 50 and products 30 against a floor of
                    // 80 give minimumCha 30 and a total of 80 + 30 = 110.
                    if (cmLast.IsIncludeHous == 1)
                    {
                        if (minimumMoney > houseMoney)
                        {
                            minimumCha = minimumMoney - houseMoney;
                            fact = minimumMoney + prodMoney;
                        }
                    }
                    else if (cmLast.IsIncludePro == 1)
                    {
                        // The floor covers products only, mirroring the room case with the two
                        // amounts swapped.
                        if (minimumMoney > prodMoney)
                        {
                            minimumCha = minimumMoney - prodMoney;
                            fact = minimumMoney + houseMoney;
                        }
                    }
                    else
                    {
                        // The floor covers neither amount, so it is added on top in full and
                        // reported whole as minimumCha.
                        fact = prodMoney + houseMoney + minimumMoney;
                        minimumCha = minimumMoney;
                    }
                }
            }
            // Rounded to two decimals with Math.Round's default MidpointRounding.ToEven.
            return Math.Round(fact, 2);
        }

        /// <summary>
        /// 将时间段数据转换为分钟段
        /// </summary>
        /// <param name="tsList"></param>
        /// <returns></returns>
        private static List<List<DateTime>> ConvertTimeSlice(List<TimeSlice> tsList)
        {
            // One list per slice, in input order; callers index result[i] together with tsList[i],
            // so the two lists must stay aligned.
            List<List<DateTime>> result = new List<List<DateTime>>();
            foreach (TimeSlice ts in tsList)
            {
                DateTime beginTime = ts.beginTime;
                // Seconds and ticks are dropped from both ends so every mark falls on a whole
                // minute.
                beginTime = new DateTime(beginTime.Year, beginTime.Month, beginTime.Day, beginTime.Hour, beginTime.Minute, 0);
                // An open slice is measured up to DateTime.Now.
                DateTime endTime = ts.endTime.HasValue ? ts.endTime.Value : DateTime.Now;
                endTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, endTime.Hour, endTime.Minute, 0);
                List<DateTime> dtList = new List<DateTime>();

                // Adds a mark for each minute start before the end. The end mark is appended after
                // the loop, so the last element is never a billable minute start.
                while (beginTime < endTime)
                {
                    dtList.Add(beginTime);
                    beginTime = beginTime.AddMinutes(1);
                }
                // When the end is not after the begin, the list holds only the end, giving Count -
                // 1 = 0 minutes rather than a negative count.
                dtList.Add(endTime);
                result.Add(dtList);
            }
            return result;
        }

        /// <summary>
        /// Checks whether dt falls on any spType-2 entry, whose spValue is either a single
        /// "month.day" or a "month.day-month.day" range. Both ends are placed in the current year
        /// from DateTime.Now, not in dt's year.
        /// </summary>
        private bool IsSpecialDay(DateTime dt, List<SpecialDay> sdList)
        {
            string startDate;
            string endDate;
            DateTime? dateStart;
            DateTime? dateEnd;
            foreach (SpecialDay sd in sdList)
            {
                // Entries of other types are skipped, so the list passed in may hold mixed types.
                if (sd.spType != 2)
                {
                    continue;
                }
                startDate = sd.spValue;
                endDate = string.Empty;
                dateEnd = null;
                // A dash splits the value into start and end; without one the entry is a single
                // day.
                if (sd.spValue.IndexOf('-') > -1)
                {
                    startDate = sd.spValue.Split('-')[0];
                    endDate = sd.spValue.Split('-')[1];
                }
                // int.Parse throws FormatException if the month or day text is not a number.
                dateStart = new DateTime(DateTime.Now.Year, int.Parse(startDate.Split('.')[0]), int.Parse(startDate.Split('.')[1]));
                if (endDate != string.Empty)
                {
                    dateEnd = new DateTime(DateTime.Now.Year, int.Parse(endDate.Split('.')[0]), int.Parse(endDate.Split('.')[1]));
                }
                if (dateEnd == null)
                {
                    // A single day matches by month and day alone, so it recurs every year.
                    if (dateStart.Value.Month == dt.Month && dateStart.Value.Day == dt.Day) return true;
                }
                else
                {
                    // The range includes its end day: "10.1-10.7" matches from October 1 00:00 up
                    // to, but not including, October 8 00:00 of the current year.
                    if (dateStart.Value <= dt && dt < dateEnd.Value.AddDays(1)) return true;
                    // For "12.30-1.2" the end is January 2 of the same year, earlier than the
                    // start, so this test accepts any dt from December 30 onward or before January
                    // 3.
                    if (dateEnd < dateStart && (dateStart.Value <= dt || dt < dateEnd.Value.AddDays(1))) return true; //跨年的区间
                }
            }
            return false;
        }

        /// <summary>
        /// spValue holds comma-separated weekday flags ordered Monday first, at indices 0 to 6, and
        /// the day matches only when its flag is exactly "1". With "0,0,0,0,1,1,1", Friday to
        /// Sunday match. A value with fewer fields throws IndexOutOfRangeException for the later
        /// days.
        /// </summary>
        private bool IsJieJiaRi(DateTime dt, SpecialDay sd)
        {
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Friday://星期五
                    return sd.spValue.Split(',')[4] == "1";
                case DayOfWeek.Monday://星期一
                    return sd.spValue.Split(',')[0] == "1";
                case DayOfWeek.Saturday://星期六
                    return sd.spValue.Split(',')[5] == "1";
                case DayOfWeek.Sunday://星期日
                    return sd.spValue.Split(',')[6] == "1";
                case DayOfWeek.Thursday://星期四
                    return sd.spValue.Split(',')[3] == "1";
                case DayOfWeek.Tuesday://星期二
                    return sd.spValue.Split(',')[1] == "1";
                case DayOfWeek.Wednesday://星期三
                    return sd.spValue.Split(',')[2] == "1";
            }
            // Only reached for a DayOfWeek value outside the seven named days.
            return false;
        }

        /// <summary>
        /// Chooses which of the slice's modes applies at dt. When any of Mode2 to Mode5 is set, the
        /// order is Mode5 for group records, Mode4 on a special day, Mode3 on a NormalDay2 weekday,
        /// Mode2 on a NormalDay1 weekday, and otherwise Mode1. A date that is both special and a
        /// flagged weekday therefore gets Mode4.
        /// </summary>
        private ChargMode MatchChargModeByTime(DateTime dt, TimeSlice ts, bool isGroup)
        {
            if (ts.Mode2 != null || ts.Mode3 != null || ts.Mode4 != null || ts.Mode5 != null)
            {
                if (isGroup && ts.Mode5 != null)
                {
                    return ts.Mode5;
                }
                else if (ts.Mode4 != null && IsSpecialDay(dt, teShuJieRi))
                {
                    return ts.Mode4;
                }
                else if (ts.Mode3 != null && IsJieJiaRi(dt, normalJieRi2))
                {
                    return ts.Mode3;
                }
                else if (ts.Mode2 != null && IsJieJiaRi(dt, normalJieRi1))
                {
                    return ts.Mode2;
                }
                else
                {
                    return ts.Mode1;
                }
            }
            else
            {
                // With none of Mode2 to Mode5 set, SpMode overrides Mode1 whenever present, and
                // the date plays no part.
                if (ts.SpMode != null)
                {
                    return ts.SpMode;
                }
                else
                {
                    return ts.Mode1;
                }
            }
        }

        /// <summary>
        /// Finds the hour band of cm that contains dt and returns its price, member price, free
        /// hours, floor, cap, and the concrete begin and end moments around dt. A null cm, or an
        /// hour in no band, returns the TowSlice exactly as constructed.
        /// </summary>
        private TowSlice MatchSliceByChargMode(DateTime dt, ChargMode cm, MemberRule memberRule)
        {
            TowSlice towSlice = new TowSlice();
            if (cm != null)
            {
                int chargMode = 0; bool isCalHeader = false, isGiveUnCross = false, isMinimumByTime = false;
                // Only the mode index is used here, to decide whether members also get a
                // discounted floor.
                SetChargMode(cm.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
                // Equal start and end for band 1, including 0 and 0, mean one all-day band. It
                // spans from dt's midnight to the next midnight, and bands 2 to 4 are ignored.
                if (cm.TimeStart1 == cm.TimeEnd1)//1/1
                {
                    towSlice.begin = cm.TimeStart1;
                    towSlice.end = cm.TimeEnd1;
                    towSlice.freeTime = cm.FreeTime1;
                    towSlice.price = (decimal)cm.Price1;
                    towSlice.memberPrice = towSlice.price;
                    towSlice.minimumMoney = (decimal)cm.minimum1;
                    towSlice.beginTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                    towSlice.endTime = towSlice.beginTime.AddDays(1);
                    towSlice.top = cm.Top1;
                    // A memberRule id above zero selects member pricing. A positive PriceMember1
                    // replaces the price outright; otherwise price and cap are scaled by time1 /
                    // 10, and discount records time1 unless it is 10.
                    if (memberRule.id > 0)
                    {
                        if (cm.PriceMember1 > 0)
                        {
                            towSlice.memberPrice = (decimal)cm.PriceMember1;
                        }
                        else
                        {
                            towSlice.memberPrice = towSlice.memberPrice * (memberRule.time1 / 10);
                            towSlice.top = towSlice.top * (memberRule.time1 / 10);
                            if (memberRule.time1 != 10)
                                towSlice.discount = (double)memberRule.time1;
                        }
                        // Only mode index 2 also scales the floor by the same factor.
                        if (chargMode == 2)
                        {
                            towSlice.minimumMoney = towSlice.minimumMoney * (memberRule.time1 / 10);
                        }
                    }
                    return towSlice;
                }

                // Only the hour of dt is tested, so 18:00 and 18:59 fall in the same band.
                int hour = dt.Hour;
                // A band with both ends at zero counts as unset and is skipped.
                if (cm.TimeStart1 > 0 || cm.TimeEnd1 > 0)
                {
                    // A plain band 9 to 18 matches hours 9 through 17. A band wrapping midnight,
                    // such as 22 to 6, matches hours 22, 23 and 0 through 5. The first matching
                    // band wins, so overlapping bands resolve to the lower number.
                    if ((hour >= cm.TimeStart1 && (hour < cm.TimeEnd1 || cm.TimeStart1 > cm.TimeEnd1))
                        || (cm.TimeStart1 > cm.TimeEnd1 && hour < cm.TimeEnd1))
                    {
                        towSlice.begin = cm.TimeStart1;
                        towSlice.end = cm.TimeEnd1;
                        towSlice.freeTime = cm.FreeTime1;
                        towSlice.price = (decimal)cm.Price1;
                        towSlice.memberPrice = towSlice.price;
                        towSlice.minimumMoney = (decimal)cm.minimum1;
                        towSlice.beginTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.begin, 0, 0);
                        towSlice.endTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.end, 0, 0);
                        towSlice.top = cm.Top1;
                        // Places the band around dt. At 02:30 in band 22 to 6, the 22:00 begin
                        // moves back to the previous day and the 06:00 end stays. At 23:00 the
                        // begin stays and the 06:00 end moves to the next day.
                        if (towSlice.beginTime > dt)
                        {
                            towSlice.beginTime = towSlice.beginTime.AddDays(-1);
                        }
                        if (towSlice.endTime < dt)
                        {
                            towSlice.endTime = towSlice.endTime.AddDays(1);
                        }
                        // Same member pricing as in the all-day case, using PriceMember1 and
                        // time1.
                        if (memberRule.id > 0)
                        {
                            if (cm.PriceMember1 > 0)
                            {
                                towSlice.memberPrice = (decimal)cm.PriceMember1;
                            }
                            else
                            {
                                towSlice.memberPrice = towSlice.memberPrice * (memberRule.time1 / 10);
                                towSlice.top = towSlice.top * (memberRule.time1 / 10);
                                if (memberRule.time1 != 10)
                                    towSlice.discount = (double)memberRule.time1;
                            }
                            if (chargMode == 2)
                            {
                                towSlice.minimumMoney = towSlice.minimumMoney * (memberRule.time1 / 10);
                            }
                        }
                        return towSlice;
                    }
                }

                // Band 2 repeats the band-1 test, placement and member pricing using its own
                // fields and time2.
                if (cm.TimeStart2 > 0 || cm.TimeEnd2 > 0)
                {
                    if ((hour >= cm.TimeStart2 && (hour < cm.TimeEnd2 || cm.TimeStart2 > cm.TimeEnd2))
                       || (cm.TimeStart2 > cm.TimeEnd2 && hour < cm.TimeEnd2))
                    {
                        towSlice.begin = cm.TimeStart2;
                        towSlice.end = cm.TimeEnd2;
                        towSlice.freeTime = cm.FreeTime2;
                        towSlice.price = (decimal)cm.Price2;
                        towSlice.minimumMoney = (decimal)cm.minimum2;
                        towSlice.memberPrice = towSlice.price;
                        towSlice.beginTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.begin, 0, 0);
                        towSlice.endTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.end, 0, 0);
                        towSlice.top = cm.Top2;
                        if (towSlice.beginTime > dt)
                        {
                            towSlice.beginTime = towSlice.beginTime.AddDays(-1);
                        }
                        if (towSlice.endTime < dt)
                        {
                            towSlice.endTime = towSlice.endTime.AddDays(1);
                        }
                        if (memberRule.id > 0)
                        {
                            if (cm.PriceMember2 > 0)
                            {
                                towSlice.memberPrice = (decimal)cm.PriceMember2;
                            }
                            else
                            {
                                towSlice.memberPrice = towSlice.memberPrice * (memberRule.time2 / 10);
                                towSlice.top = towSlice.top * (memberRule.time2 / 10);
                                if (memberRule.time2 != 10)
                                    towSlice.discount = (double)memberRule.time2;

                            }
                            if (chargMode == 2)
                            {
                                towSlice.minimumMoney = towSlice.minimumMoney * (memberRule.time2 / 10);
                            }
                        }
                        return towSlice;
                    }
                }

                // Band 3 repeats the same steps using its own fields and time3.
                if (cm.TimeStart3 > 0 || cm.TimeEnd3 > 0)
                {
                    if ((hour >= cm.TimeStart3 && (hour < cm.TimeEnd3 || cm.TimeStart3 > cm.TimeEnd3))
                       || (cm.TimeStart3 > cm.TimeEnd3 && hour < cm.TimeEnd3))
                    {
                        towSlice.begin = cm.TimeStart3;
                        towSlice.end = cm.TimeEnd3;
                        towSlice.freeTime = cm.FreeTime3;
                        towSlice.minimumMoney = (decimal)cm.minimum3;
                        towSlice.price = (decimal)cm.Price3;
                        towSlice.memberPrice = towSlice.price;
                        towSlice.beginTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.begin, 0, 0);
                        towSlice.endTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.end, 0, 0);
                        towSlice.top = cm.Top3;
                        if (towSlice.beginTime > dt)
                        {
                            towSlice.beginTime = towSlice.beginTime.AddDays(-1);
                        }
                        if (towSlice.endTime < dt)
                        {
                            towSlice.endTime = towSlice.endTime.AddDays(1);
                        }
                        if (memberRule.id > 0)
                        {
                            if (cm.PriceMember3 > 0)
                            {
                                towSlice.memberPrice = (decimal)cm.PriceMember3;
                            }
                            else
                            {
                                towSlice.memberPrice = towSlice.memberPrice * (memberRule.time3 / 10);
                                towSlice.top = towSlice.top * (memberRule.time3 / 10);
                                if (memberRule.time3 != 10)
                                    towSlice.discount = (double)memberRule.time3;
                            }
                            if (chargMode == 2)
                            {
                                towSlice.minimumMoney = towSlice.minimumMoney * (memberRule.time3 / 10);
                            }
                        }
                        return towSlice;
                    }
                }

                // Band 4 repeats the same steps using its own fields and time4.
                if (cm.TimeStart4 > 0 || cm.TimeEnd4 > 0)
                {
                    if ((hour >= cm.TimeStart4 && (hour < cm.TimeEnd4 || cm.TimeStart4 > cm.TimeEnd4))
                       || (cm.TimeStart4 > cm.TimeEnd4 && hour < cm.TimeEnd4))
                    {
                        towSlice.begin = cm.TimeStart4;
                        towSlice.end = cm.TimeEnd4;
                        towSlice.freeTime = cm.FreeTime4;
                        towSlice.minimumMoney = (decimal)cm.minimum4;
                        towSlice.price = (decimal)cm.Price4;
                        towSlice.memberPrice = towSlice.price;
                        towSlice.beginTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.begin, 0, 0);
                        towSlice.endTime = new DateTime(dt.Year, dt.Month, dt.Day, towSlice.end, 0, 0);
                        towSlice.top = cm.Top4;
                        if (towSlice.beginTime > dt)
                        {
                            towSlice.beginTime = towSlice.beginTime.AddDays(-1);
                        }
                        if (towSlice.endTime < dt)
                        {
                            towSlice.endTime = towSlice.endTime.AddDays(1);
                        }
                        if (memberRule.id > 0)
                        {
                            if (cm.PriceMember4 > 0)
                            {
                                towSlice.memberPrice = (decimal)cm.PriceMember4;
                            }
                            else
                            {
                                towSlice.memberPrice = towSlice.memberPrice * (memberRule.time4 / 10);
                                towSlice.top = towSlice.top * (memberRule.time4 / 10);
                                if (memberRule.time4 != 10)
                                    towSlice.discount = (double)memberRule.time4;
                            }
                            if (chargMode == 2)
                            {
                                towSlice.minimumMoney = towSlice.minimumMoney * (memberRule.time4 / 10);
                            }
                        }
                        return towSlice;
                    }
                }
            }
            // Reached when cm is null or no band contains the hour.
            return towSlice;
        }

        /// <summary>
        /// 计算夜宵费
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <returns></returns>
        public decimal GetNightMoney(HouseInfo houseInfo)
        {
            // Night surcharge for the span from the record's start to the end of its last slice.
            // It stays zero when there is no record, start date, slice or matched mode.
            decimal nightMoney = 0;
            int chargMode = 0; bool isCalHeader = false, isGiveUnCross = false, isMinimumByTime = false;
            int houseId = houseInfo.HouseRecord.id;

            if (houseId > 0 && houseInfo.HouseRecord.startDate.HasValue)
            { 
                List<TimeSlice> tsList = tss.GetTimeSlice(houseId);
                if (tsList.Count < 1)
                    return nightMoney;

                // Only the last slice sets the end and the mode. An open last slice is closed at
                // DateTime.Now on the loaded object.
                TimeSlice ts = tsList[tsList.Count - 1];
                if (!ts.endTime.HasValue)
                {
                    ts.endTime = DateTime.Now;
                }

                ChargMode cm = MatchChargModeByTime(ts.endTime.Value, ts, houseInfo.HouseRecord.isGroup);
                // The record's start, not the slice's begin, opens the span.
                DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
                DateTime dateEnd = ts.endTime.Value;

                if (cm != null)
                {
                    SetChargMode(cm.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
                    // With the floor-by-time flag set, every started hour stepped from the start
                    // whose clock hour lies in the night window adds one charge. With window 22 to
                    // 6, a stay from 21:30 to 00:10 steps through 21:30, 22:30 and 23:30 and is
                    // charged twice.
                    if (isMinimumByTime)
                    {
                        while (dateStart < dateEnd)
                        {
                            // A window whose first hour is larger wraps midnight, so the hour must
                            // be at least the first or below the second; otherwise it must lie
                            // from the first up to but not including the second.
                            if (cm.NightMoneyTime1 > cm.NightMoneyTime2 ? (dateStart.Hour >= cm.NightMoneyTime1 || dateStart.Hour < cm.NightMoneyTime2)
                                : (dateStart.Hour >= cm.NightMoneyTime1 && dateStart.Hour < cm.NightMoneyTime2))
                            {
                                nightMoney += (decimal)cm.NightMoney;
                            }
                            dateStart = dateStart.AddHours(1);
                        }
                    }
                    else
                    {
                        // Otherwise the charge applies at most once, and always when the window's
                        // two hours are equal or the stay lasts at least a full day.
                        if (cm.NightMoneyTime1 == cm.NightMoneyTime2 || (dateEnd - dateStart).Days >= 1)
                        {
                            nightMoney = (decimal)cm.NightMoney;
                        }
                        else
                        {
                            // The window is laid on the start's calendar day when start and end
                            // share a day of month, and otherwise on the end's day.
                            DateTime dt = dateStart.Day == dateEnd.Day ? dateStart : dateEnd;
                            // dt1 and dt2 are the window's start and end hours on that day. For a
                            // non-wrapping window 1 to 5, a stay wholly up to 01:00 or wholly from
                            // 05:00 is not charged, while 00:30 to 02:00 is.
                            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day, cm.NightMoneyTime1, 0, 0);
                            DateTime dt2 = new DateTime(dt.Year, dt.Month, dt.Day, cm.NightMoneyTime2, 0, 0);
                            //时段跨过零点（如 22-6 点）时，只有在 dt2 至 dt1 之间的停留不收
                            if (cm.NightMoneyTime1 > cm.NightMoneyTime2 ? !(dateStart >= dt2 && dateEnd <= dt1)
                                : !((dateStart <= dt1 && dateEnd <= dt1) || (dateStart >= dt2 && dateEnd >= dt2)))
                            {
                                nightMoney = (decimal)cm.NightMoney;
                            }
                        }
                    }
                }
            }
            return nightMoney;
        }

        /// <summary>
        /// 计算夜宵费
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <returns></returns>
        public decimal GetNightMoney(HouseInfo houseInfo, DateTime? endDateTime)
        {
            // Same calculation as the other overload, except that an open last slice is closed at
            // endDateTime.
            decimal nightMoney = 0;
            int chargMode = 0; bool isCalHeader = false, isGiveUnCross = false, isMinimumByTime = false;
            int houseId = houseInfo.HouseRecord.id;

            if (houseId > 0 && houseInfo.HouseRecord.startDate.HasValue)
            {
                List<TimeSlice> tsList = tss.GetTimeSlice(houseId);
                if (tsList.Count < 1)
                    return nightMoney;

                TimeSlice ts = tsList[tsList.Count - 1];
                if (!ts.endTime.HasValue)
                {
                    // endDateTime must not be null while the last slice is open, since the .Value
                    // read below throws InvalidOperationException on a null end.
                    ts.endTime = endDateTime;
                }

                ChargMode cm = MatchChargModeByTime(ts.endTime.Value, ts, houseInfo.HouseRecord.isGroup);
                DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
                DateTime dateEnd = ts.endTime.Value;

                if (cm != null)
                {
                    SetChargMode(cm.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
                    if (isMinimumByTime)
                    {
                        while (dateStart < dateEnd)
                        {
                            if (cm.NightMoneyTime1 > cm.NightMoneyTime2 ? (dateStart.Hour >= cm.NightMoneyTime1 || dateStart.Hour < cm.NightMoneyTime2)
                                : (dateStart.Hour >= cm.NightMoneyTime1 && dateStart.Hour < cm.NightMoneyTime2))
                            {
                                nightMoney += (decimal)cm.NightMoney;
                            }
                            dateStart = dateStart.AddHours(1);
                        }
                    }
                    else
                    {
                        if (cm.NightMoneyTime1 == cm.NightMoneyTime2 || (dateEnd - dateStart).Days >= 1)
                        {
                            nightMoney = (decimal)cm.NightMoney;
                        }
                        else
                        {
                            DateTime dt = dateStart.Day == dateEnd.Day ? dateStart : dateEnd;
                            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day, cm.NightMoneyTime1, 0, 0);
                            DateTime dt2 = new DateTime(dt.Year, dt.Month, dt.Day, cm.NightMoneyTime2, 0, 0);
                            //时段跨过零点（如 22-6 点）时，只有在 dt2 至 dt1 之间的停留不收
                            if (cm.NightMoneyTime1 > cm.NightMoneyTime2 ? !(dateStart >= dt2 && dateEnd <= dt1)
                                : !((dateStart <= dt1 && dateEnd <= dt1) || (dateStart >= dt2 && dateEnd >= dt2)))
                            {
                                nightMoney = (decimal)cm.NightMoney;
                            }
                        }
                    }
                }
            }
            return nightMoney;
        }

        /// <summary>
        /// 计算保底
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <returns></returns>
        public decimal Calminimum(HouseInfo houseInfo, ref ChargMode cmLast)
        {
            // Floor amount for the stay, read from the mode in force at the end of the last slice;
            // that mode is handed back through cmLast. With no record, start date or slice, the
            // result is 0 and cmLast keeps the caller's value.
            int chargMode = 0;
            bool isCalHeader = false, isGiveUnCross = false; bool isMinimumByTime = false;
            decimal minimumMoney = 0;
            int houseId = houseInfo.HouseRecord.id;

            // A freshly constructed MemberRule is passed instead of the guest's rule, so bands are
            // read with whatever pricing MatchSliceByChargMode gives that rule.
            MemberRule memberRule = new MemberRule();
            if (houseId > 0 && houseInfo.HouseRecord.startDate.HasValue)
            {
                List<TimeSlice> tsList = tss.GetTimeSlice(houseId);
                if (tsList.Count < 1)
                    return minimumMoney;
                TimeSlice ts = tsList[tsList.Count - 1];
                // An open last slice is closed at DateTime.Now on the loaded object.
                if (!ts.endTime.HasValue)
                {
                    ts.endTime = DateTime.Now;
                }
                cmLast = MatchChargModeByTime(ts.endTime.Value, ts, houseInfo.HouseRecord.isGroup);
                SetChargMode(cmLast.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
                // The floor-by-time flag hands the whole calculation to CalminimumByGuDao, which
                // prices a number of hours instead of reading a fixed amount.
                if (isMinimumByTime)
                {
                    return CalminimumByGuDao(houseInfo, ref cmLast);
                }
                
                // By default the floor is that of the band containing the record's start.
                TowSlice towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cmLast, memberRule);
                minimumMoney = towSlice.minimumMoney;

                // With IsMinimumEndTime set, the floor is raised to the largest floor of any band
                // the stay touches.
                if (cmLast.IsMinimumEndTime)
                {
                    DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
                    DateTime dateEnd = ts.endTime.Value;
                    // Equal starts for bands 1 and 2 are treated as a single band, whose floor is
                    // minimum1.
                    if (cmLast.TimeStart1 == cmLast.TimeStart2)
                    {
                        minimumMoney = (decimal)cmLast.minimum1;
                    }
                    else
                    {
                        // Probes each band at one minute and one second past its start hour on the
                        // start's date, to get its begin and end moments. The TimeStartN > 0
                        // checks below skip every band whose start hour is 0.
                        DateTime onD =  new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart1, 1, 1);

                        TowSlice ts1 = MatchSliceByChargMode(onD, cmLast, memberRule);
                        onD =  new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart2, 1, 1);
                        TowSlice ts2 = MatchSliceByChargMode(onD, cmLast, memberRule);
                        onD =  new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart3, 1, 1);
                        TowSlice ts3 = MatchSliceByChargMode(onD, cmLast, memberRule);
                        onD =  new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart4, 1, 1);
                        TowSlice ts4 = MatchSliceByChargMode(onD, cmLast, memberRule);

                        // A band counts as touched when the stay starts inside it, ends inside it,
                        // or covers it whole. With floors of 100 for 12 to 18 and 200 for 18 to 2,
                        // a stay from 17:00 to 19:30 touches both bands and gets 200.
                        if ((dateStart >= ts1.beginTime && dateStart <= ts1.endTime) || ((dateEnd >= ts1.beginTime && dateEnd <= ts1.endTime) || (dateStart <= ts1.beginTime && dateEnd >= ts1.endTime)))
                        {
                            if (cmLast.TimeStart1 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum1)
                                {
                                    minimumMoney = (decimal)cmLast.minimum1;
                                }
                            }
                        }
                        if ((dateStart >= ts2.beginTime && dateStart <= ts2.endTime) || ((dateEnd >= ts2.beginTime && dateEnd <= ts2.endTime) || (dateStart <= ts2.beginTime && dateEnd >= ts2.endTime)))
                        {
                            if (cmLast.TimeStart2 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum2)
                                {
                                    minimumMoney = (decimal)cmLast.minimum2;
                                }
                            }
                        }
                        if ((dateStart >= ts3.beginTime && dateStart <= ts3.endTime) || ((dateEnd >= ts3.beginTime && dateEnd <= ts3.endTime) || (dateStart <= ts3.beginTime && dateEnd >= ts3.endTime)))
                        {
                            if (cmLast.TimeStart3 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum3)
                                {
                                    minimumMoney = (decimal)cmLast.minimum3;
                                }
                            }
                        }
                        if ((dateStart >= ts4.beginTime && dateStart <= ts4.endTime) || ((dateEnd >= ts4.beginTime && dateEnd <= ts4.endTime) || (dateStart <= ts4.beginTime && dateEnd >= ts4.endTime)))
                        {
                            if (cmLast.TimeStart4 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum4)
                                {
                                    minimumMoney = (decimal)cmLast.minimum4;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // No record or start date returns 0 without touching cmLast.
                return minimumMoney; 
            }
            // The floor is rounded to whole units.
            return Math.Round(minimumMoney, 0);
        }

        /// <summary>
        /// 计算保底
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <returns></returns>
        public decimal Calminimum(HouseInfo houseInfo, ref ChargMode cmLast, DateTime? endDateTime)
        {
            // Same calculation as the other overload, except that an open last slice is closed at
            // endDateTime, which is also passed on to CalminimumByGuDao.
            int chargMode = 0;
            bool isCalHeader = false, isGiveUnCross = false; bool isMinimumByTime = false;
            decimal minimumMoney = 0;
            int houseId = houseInfo.HouseRecord.id;

            MemberRule memberRule = new MemberRule();
            if (houseId > 0 && houseInfo.HouseRecord.startDate.HasValue)
            {
                List<TimeSlice> tsList = tss.GetTimeSlice(houseId);
                if (tsList.Count < 1)
                    return minimumMoney;
                TimeSlice ts = tsList[tsList.Count - 1];
                if (!ts.endTime.HasValue)
                {
                    // endDateTime must not be null while the last slice is open, since the .Value
                    // read below would throw.
                    ts.endTime = endDateTime;
                }
                cmLast = MatchChargModeByTime(ts.endTime.Value, ts, houseInfo.HouseRecord.isGroup);
                SetChargMode(cmLast.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
                if (isMinimumByTime)
                {
                    return CalminimumByGuDao(houseInfo, ref cmLast, endDateTime);
                }

                TowSlice towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cmLast, memberRule);
                minimumMoney = towSlice.minimumMoney;

                if (cmLast.IsMinimumEndTime)
                {
                    DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
                    DateTime dateEnd = ts.endTime.Value;
                    if (cmLast.TimeStart1 == cmLast.TimeStart2)
                    {
                        minimumMoney = (decimal)cmLast.minimum1;
                    }
                    else
                    {
                        DateTime onD = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart1, 1, 1);

                        TowSlice ts1 = MatchSliceByChargMode(onD, cmLast, memberRule);
                        onD = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart2, 1, 1);
                        TowSlice ts2 = MatchSliceByChargMode(onD, cmLast, memberRule);
                        onD = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart3, 1, 1);
                        TowSlice ts3 = MatchSliceByChargMode(onD, cmLast, memberRule);
                        onD = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, cmLast.TimeStart4, 1, 1);
                        TowSlice ts4 = MatchSliceByChargMode(onD, cmLast, memberRule);

                        if ((dateStart >= ts1.beginTime && dateStart <= ts1.endTime) || ((dateEnd >= ts1.beginTime && dateEnd <= ts1.endTime) || (dateStart <= ts1.beginTime && dateEnd >= ts1.endTime)))
                        {
                            if (cmLast.TimeStart1 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum1)
                                {
                                    minimumMoney = (decimal)cmLast.minimum1;
                                }
                            }
                        }
                        if ((dateStart >= ts2.beginTime && dateStart <= ts2.endTime) || ((dateEnd >= ts2.beginTime && dateEnd <= ts2.endTime) || (dateStart <= ts2.beginTime && dateEnd >= ts2.endTime)))
                        {
                            if (cmLast.TimeStart2 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum2)
                                {
                                    minimumMoney = (decimal)cmLast.minimum2;
                                }
                            }
                        }
                        if ((dateStart >= ts3.beginTime && dateStart <= ts3.endTime) || ((dateEnd >= ts3.beginTime && dateEnd <= ts3.endTime) || (dateStart <= ts3.beginTime && dateEnd >= ts3.endTime)))
                        {
                            if (cmLast.TimeStart3 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum3)
                                {
                                    minimumMoney = (decimal)cmLast.minimum3;
                                }
                            }
                        }
                        if ((dateStart >= ts4.beginTime && dateStart <= ts4.endTime) || ((dateEnd >= ts4.beginTime && dateEnd <= ts4.endTime) || (dateStart <= ts4.beginTime && dateEnd >= ts4.endTime)))
                        {
                            if (cmLast.TimeStart4 > 0)
                            {
                                if (minimumMoney < (decimal)cmLast.minimum4)
                                {
                                    minimumMoney = (decimal)cmLast.minimum4;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                return minimumMoney;
            }
            return Math.Round(minimumMoney, 0);
        }

        /// <summary>
        /// Expresses the floor as paid hours: the band floor is divided by the band price,
        /// truncated, and those hours are priced minute by minute from the start. A floor of 250 at
        /// a price of 100 gives 2 hours, so the result is the cost of the first two hours at
        /// whatever bands they cross.
        /// </summary>
        public decimal CalminimumByGuDao(HouseInfo houseInfo, ref ChargMode cmLast, DateTime? endDateTime = null)
        {
            decimal minimumMoney = 0;
            int houseId = houseInfo.HouseRecord.id;
            // A placeholder; it is replaced by the record's start, and without a record or start
            // date the method returns 0.
            DateTime dateStart = DateTime.Now;
            // endDateTime, or DateTime.Now when null, ends an open last slice; a closed last slice
            // uses its recorded end instead.
            DateTime dateEnd = endDateTime ?? DateTime.Now;
            TowSlice towSlice = new TowSlice();
            MemberRule memberRule = new MemberRule();
            if (houseId > 0 && houseInfo.HouseRecord.startDate.HasValue)
            {
                dateStart = houseInfo.HouseRecord.startDate.Value;
                dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, dateStart.Hour, dateStart.Minute, 0);
                List<TimeSlice> tsList = tss.GetTimeSlice(houseId);
                if (tsList.Count > 0)
                {
                    TimeSlice ts = tsList[tsList.Count - 1];
                    if (!ts.endTime.HasValue)
                    {
                        // Writes the end into the loaded open slice.
                        ts.endTime = dateEnd;
                    }
                    else
                    {
                        dateEnd = ts.endTime.Value;
                    }
                    dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);
                    // cmLast is replaced by the mode at the end; with no slices, it keeps the mode
                    // the caller passed in.
                    cmLast = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);
                }
            }
            else
            {
                return minimumMoney;
            }
            // Band at the start, with seconds dropped, read with a freshly constructed MemberRule.
            towSlice = MatchSliceByChargMode(dateStart, cmLast, memberRule);
            minimumMoney = towSlice.minimumMoney;

            if (towSlice.price > 0)//每小时扣费
            {
                int hours = (int)(towSlice.minimumMoney / towSlice.price);//小时数
                // When the floor is below one hour's price, hours is 0 and the band floor is
                // returned as it is.
                if (hours > 0)
                {
                    minimumMoney = CalMinMoneyByTimeSliceAndMinute(dateStart, dateStart.AddHours(hours), cmLast, memberRule);//计算小时数内每分钟各时段价格
                }
            }
            // Rounded to two decimals.
            return Math.Round(minimumMoney, 2);
        }

        //计算固定打钱数时，同时统计过的分钟数和时间段信息
        private decimal CalMinMoneyByTimeSliceAndMinute(DateTime beginTime, DateTime endTime, ChargMode cm, MemberRule memberRule)
        {
            // Sums each minute's member price / 60 from beginTime to endTime, re-matching the band
            // every minute, and tracks whether every minute had the same member price.
            TowSlice towSlice = null;
            decimal memberPrice = 0;//会员价
            decimal minMoney = 0;
            decimal memberPricePerMinute = -1;
            bool isSame = true;

            DateTime tmpStart = beginTime;
            while (beginTime < endTime)
            {
                towSlice = MatchSliceByChargMode(beginTime, cm, memberRule);//匹配时间段
                memberPrice = towSlice.memberPrice;//会员价
                // Each share is rounded to six decimals: at 100 per hour a minute costs 1.666667,
                // and 60 of them add up to 100.00002.
                minMoney = minMoney + Math.Round(memberPrice / 60, 6);//累加打钱数
                beginTime = beginTime.AddMinutes(1);
                // The first minute's price becomes the reference that later minutes are compared
                // with.
                if (memberPricePerMinute == -1) memberPricePerMinute = memberPrice;
                else isSame = isSame && memberPricePerMinute == memberPrice;
            }

            // When the price never changed, the total is recomputed hour by hour, so the 60-minute
            // example above gives exactly 100.
            if (isSame)//如果每小时都是统一的价钱, 重新计算
            {
                minMoney = CalMinMoneyByTimeSliceAndHour(tmpStart, endTime, cm, memberRule);
            }
            return minMoney;
        }

        /// <summary>
        /// Adds the full member price of the band at the start of each hour step; a trailing part
        /// hour would be charged as a whole hour. The only caller passes a whole number of hours.
        /// </summary>
        private decimal CalMinMoneyByTimeSliceAndHour(DateTime beginTime, DateTime endTime, ChargMode cm, MemberRule memberRule)
        {
            TowSlice towSlice = null;
            decimal memberPrice = 0;//会员价
            decimal minMoney = 0;

            while (beginTime < endTime)
            {
                towSlice = MatchSliceByChargMode(beginTime, cm, memberRule);//匹配时间段
                memberPrice = towSlice.memberPrice;//会员价
                minMoney = minMoney + memberPrice;//累加打钱数
                beginTime = beginTime.AddHours(1);
            }

            return minMoney;
        }

        /// <summary>
        /// 计价方案配置
        /// </summary>
        /// <param name="str"></param>
        public void SetChargMode(string str, out int modeIndex, out bool isCalHeader, out bool isGiveUnCross, out bool isMinimumByTime)
        {
            // Modes is read as four comma-separated integers: mode index, isCalHeader,
            // isGiveUnCross and isMinimumByTime, each flag true only for 1. "1,1,0,0" gives mode 1
            // with isCalHeader set. A null or empty string gives mode 0 with every flag false.
            string[] arr = new string[] { "0", "0", "0", "0" };
            if (!string.IsNullOrEmpty(str))
            {
                // Fewer than four fields throws IndexOutOfRangeException below, and non-numeric
                // fields make Convert.ToInt32 throw FormatException.
                arr = str.Split(',');
            }
            modeIndex = Convert.ToInt32(arr[0]);
            isCalHeader = Convert.ToInt32(arr[1]) == 1;
            isGiveUnCross = Convert.ToInt32(arr[2]) == 1;
            isMinimumByTime = Convert.ToInt32(arr[3]) == 1;
        }
        /// <summary>
        /// 取得计价模式
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public ChargMode GetChargMode(HouseRecord record)
        {
            // An empty ChargMode is returned when there is no record, start date or slice.
            ChargMode cmLast = new ChargMode();
            if (record.id == 0 || !record.startDate.HasValue)
            {
                return cmLast;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(record.id);
            if (tsList.Count == 0)
                return cmLast;

            // The end is DateTime.Now while the last slice is open, and its recorded end
            // otherwise.
            DateTime dateEnd = DateTime.Now;

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            // Seconds are dropped before matching, as CalMoney does with its end time.
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);
            cmLast = MatchChargModeByTime(dateEnd, ts, record.isGroup);
            return cmLast;
        }
        /// <summary>
        /// 取得计价模式
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public ChargMode GetChargMode(HouseRecord record, DateTime? endDateTime)
        {
            ChargMode cmLast = new ChargMode();
            if (record.id == 0 || !record.startDate.HasValue)
            {
                return cmLast;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(record.id);
            if (tsList.Count == 0)
                return cmLast;

            // A null endDateTime converts to DateTime.MinValue; the value is used only while the
            // last slice is open.
            DateTime dateEnd = Convert.ToDateTime(endDateTime);

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);
            cmLast = MatchChargModeByTime(dateEnd, ts, record.isGroup);
            return cmLast;
        }
        /// <summary>
        /// 计算房费
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        /// <returns></returns>
        public decimal CalMoney(HouseInfo houseInfo, MemberRule memberRule)
        {
            // Room fee for the stay. Mode index 1 or 2 hands off to CalMoney2, CalMoney3 or
            // CalMoney4. Any other index bills the clipped slices minute by minute at each
            // minute's band member price, and prices the minutes past the last whole hour
            // separately.
            decimal money = 0;
            decimal money1 = 0;
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return money;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return money;
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, dateStart.Hour, dateStart.Minute, 0);
            TowSlice towSlice = new TowSlice();
            // The fee runs to DateTime.Now unless the last slice has a recorded end.
            DateTime dateEnd = DateTime.Now;
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            // Seconds are dropped so the end lines up with the minute marks from ConvertTimeSlice.
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);

            //获取结束时间段的计价模式
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);
            int chargMode = 0;
            bool isCalHeader = false, isGiveUnCross = false, isMinimumByTime = false;
            SetChargMode(cm.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
            // Mode 1 splits on isCalHeader, going to CalMoney2 when it is set and CalMoney4 when
            // it is not; mode 2 goes to CalMoney3. These calls pass no end, so an open stay is
            // priced to DateTime.Now.
            if (chargMode == 1 && isCalHeader)
            {
                return CalMoney2(houseInfo, memberRule);
            }
            else if (chargMode == 2)
            {
                return CalMoney3(houseInfo, memberRule);
            }
            else if (chargMode == 1 && !isCalHeader)
            {
                return CalMoney4(houseInfo, memberRule);
            }

            // The start band supplies the free hours and, with isGiveUnCross, the moment the free
            // time may not pass. The end band supplies the price for the leftover minutes.
            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);
            // Free time is stored in hours, so 2 free hours push the billing start 120 minutes
            // later.
            int freeTime = towSlice.freeTime * 60;
            dateStart = dateStart.AddMinutes(freeTime);
            // With isGiveUnCross, the free period stops at the start band's end: a 17:30 start in
            // a band ending at 18:00 with one free hour is billed from 18:00 rather than 18:30.
            if (isGiveUnCross)
            {
                if (dateStart > towSlice.endTime)
                {
                    dateStart = towSlice.endTime;
                }
            }

            // Keeps only slice time after the billing start: an open slice is closed at dateEnd,
            // slices ending before the start are dropped, and one straddling it is trimmed. These
            // changes are written into the loaded TimeSlice objects.
            List<TimeSlice> newtsList = new List<TimeSlice>();
            foreach (TimeSlice ts1 in tsList)
            {
                if (ts1.endTime == null)
                {
                    ts1.endTime = dateEnd;
                }
                if (ts1.endTime < dateStart)
                {
                    continue;
                }
                if (ts1.beginTime < dateStart)
                {
                    ts1.beginTime = dateStart;
                }
                newtsList.Add(ts1);
            }
            tsList = newtsList;

            List<List<DateTime>> listTimeSlice = ConvertTimeSlice(tsList);
            int minu = 0;
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                minu += listTimeSlice[i].Count - 1;
            }

            // Minutes beyond the last whole hour: 135 minutes leave 15, priced below as one unit.
            int tMinu = minu % 60; //超时
            decimal newMoney = 0; //超时价格
            // Under HoursMode 2, a whole stay of under 30 billable minutes that reaches Minute2
            // costs half the end band's member price.
            if (cm.HoursMode == 2 && minu < 30 && tMinu >= cm.Minute2)
            {
                decimal price = towSliceNow.memberPrice;
                newMoney = price / 2;
            }
            else
            {
                // Otherwise the leftover minutes go through GetMoneyByHoursMode at the end band.
                newMoney = GetMoneyByHoursMode(cm, tMinu, dateEnd, memberRule);
            }
            // Only whole-hour minutes remain for the per-minute loop, which stops once they are
            // used up, so the leftover at the tail is not charged twice.
            minu = minu - tMinu;

            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                money1 = 0;
                ChargMode j = null;
                DateTime preDt = new DateTime();
                for (int k = 0; k < listTimeSlice[i].Count - 1; k++)
                {
                    if (minu <= 0)
                        break;
                    DateTime curDt = listTimeSlice[i][k];
                    // The mode is re-matched at each slice's first minute and whenever the date
                    // changes, so a stay crossing midnight onto a special day or flagged weekday
                    // switches mode there.
                    if (k == 0 || (preDt.Month != curDt.Month || preDt.Day != curDt.Day))
                        j = MatchChargModeByTime(curDt, tsList[i], houseInfo.HouseRecord.isGroup);

                    towSlice = MatchSliceByChargMode(curDt, j, memberRule);
                    // Each minute costs the band member price / 60, rounded to six decimals.
                    money1 = Math.Round(towSlice.memberPrice / 60, 6);
                    money += money1;
                    preDt = curDt;
                    minu -= 1;
                }
            }
            money += newMoney;

            // With the floor-by-time flag set, the fee keeps two decimals; otherwise it is rounded
            // to whole units with MidpointRounding.ToEven.
            if (isMinimumByTime)
            {
                return Math.Round(money, 2);
            }
            return Math.Round(money, 0);

        }

        /// <summary>
        /// 计算房费
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        /// <param name="endDateTime"></param>
        /// <returns></returns>
        public decimal CalMoney(HouseInfo houseInfo, MemberRule memberRule, DateTime? endDateTime)
        {
            // Same calculation as the other overload, with endDateTime ending an open stay. The
            // value is also passed on to CalMoney2, CalMoney3 and CalMoney4.
            decimal money = 0;
            decimal money1 = 0;
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return money;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return money;
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, dateStart.Hour, dateStart.Minute, 0);
            TowSlice towSlice = new TowSlice();
            // A null endDateTime converts to DateTime.MinValue; the value matters only while the
            // last slice is open.
            DateTime dateEnd = Convert.ToDateTime(endDateTime);
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);

            //获取结束时间段的计价模式
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);
            int chargMode = 0;
            bool isCalHeader = false, isGiveUnCross = false, isMinimumByTime = false;
            SetChargMode(cm.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);
            if (chargMode == 1 && isCalHeader)
            {
                return CalMoney2(houseInfo, memberRule, endDateTime);
            }
            else if (chargMode == 2)
            {
                return CalMoney3(houseInfo, memberRule, endDateTime);
            }
            else if (chargMode == 1 && !isCalHeader)
            {
                return CalMoney4(houseInfo, memberRule, endDateTime);
            }

            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);
            int freeTime = towSlice.freeTime * 60;
            dateStart = dateStart.AddMinutes(freeTime);
            if (isGiveUnCross)
            {
                if (dateStart > towSlice.endTime)
                {
                    dateStart = towSlice.endTime;
                }
            }

            List<TimeSlice> newtsList = new List<TimeSlice>();
            foreach (TimeSlice ts1 in tsList)
            {
                if (ts1.endTime == null)
                {
                    ts1.endTime = dateEnd;
                }
                if (ts1.endTime < dateStart)
                {
                    continue;
                }
                if (ts1.beginTime < dateStart)
                {
                    ts1.beginTime = dateStart;
                }
                newtsList.Add(ts1);
            }
            tsList = newtsList;

            List<List<DateTime>> listTimeSlice = ConvertTimeSlice(tsList);
            int minu = 0;
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                minu += listTimeSlice[i].Count - 1;
            }

            int tMinu = minu % 60; //超时
            decimal newMoney = 0; //超时价格
            if (cm.HoursMode == 2 && minu < 30 && tMinu >= cm.Minute2)
            {
                decimal price = towSliceNow.memberPrice;
                newMoney = price / 2;
            }
            else
            {
                newMoney = GetMoneyByHoursMode(cm, tMinu, dateEnd, memberRule);
            }
            minu = minu - tMinu;

            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                money1 = 0;
                ChargMode j = null;
                DateTime preDt = new DateTime();
                for (int k = 0; k < listTimeSlice[i].Count - 1; k++)
                {
                    if (minu <= 0)
                        break;
                    DateTime curDt = listTimeSlice[i][k];
                    if (k == 0 || (preDt.Month != curDt.Month || preDt.Day != curDt.Day))
                        j = MatchChargModeByTime(curDt, tsList[i], houseInfo.HouseRecord.isGroup);

                    towSlice = MatchSliceByChargMode(curDt, j, memberRule);
                    money1 = Math.Round(towSlice.memberPrice / 60, 6);
                    money += money1;

                    preDt = curDt;
                    minu -= 1;
                }
            }
            money += newMoney;

            if (isMinimumByTime)
            {
                return Math.Round(money, 2);
            }
            return Math.Round(money, 0);

        }

        /// <summary>
        /// 获取按分钟计费的明细(时段和金额需要处理)
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        public void GetHouseMoneyDetail(HouseInfo houseInfo, MemberRule memberRule, out Dictionary<string, decimal> dicMoney, out Dictionary<string, int> dicMinute, out Dictionary<string, TowSlice> dicPrice)
        {
            // Breaks the minutes covered by the floor hours into per-band entries keyed
            // "HH:mm-HH:mm", giving the money, minute count and band TowSlice for each key. The
            // span runs from the start plus free time to the start plus floor / price whole hours.
            decimal money = 0, money1 = 0;
            dicMoney = new Dictionary<string, decimal>();
            dicMinute = new Dictionary<string, int>();
            dicPrice = new Dictionary<string, TowSlice>();
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return;
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            List<List<DateTime>> listTime = new List<List<DateTime>>();
            dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, dateStart.Hour, dateStart.Minute, 0);
            TowSlice towSlice = new TowSlice();
            DateTime dateEnd = DateTime.Now;
            // The current time only chooses the mode and the end band here; dateEnd is replaced
            // below by the end of the floor hours.
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);

            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);
            int hours = 0;
            // A zero band price gives 0 hours, so the span is empty and the dictionaries stay
            // empty.
            if (towSlice.price > 0)//每小时扣费
            {
                hours = (int)(towSlice.minimumMoney / towSlice.price);//小时数
            }
            // A floor of 300 at a price of 100 from a 20:00 start gives an end of 23:00.
            dateEnd = dateStart.AddHours(hours);
            int freeTime = towSlice.freeTime * 60;
            // Free time moves only the start, so it eats into the floor hours.
            dateStart = dateStart.AddMinutes(freeTime);

            List<TimeSlice> newtsList = new List<TimeSlice>();
            foreach (TimeSlice ts1 in tsList)
            {
                if (ts1.endTime == null)
                {
                    ts1.endTime = dateEnd;
                }
                if (ts1.endTime < dateStart)
                {
                    continue;
                }
                if (ts1.beginTime < dateStart)
                {
                    ts1.beginTime = dateStart;
                }
                newtsList.Add(ts1);
            }
            // The last kept slice is forced to end at the floor end, whatever its recorded end.
            if (newtsList.Count > 0)
            {
                newtsList[newtsList.Count - 1].endTime = dateEnd;
            }
            tsList = newtsList;

            List<List<DateTime>> listTimeSlice = ConvertTimeSlice(tsList);
            int minu = 0;
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                minu += listTimeSlice[i].Count - 1;
            }
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                money1 = 0;
                ChargMode j = null;
                DateTime preDt = new DateTime();
                for (int k = 0; k < listTimeSlice[i].Count - 1; k++)
                {
                    if (minu <= 0)
                        break;
                    DateTime curDt = listTimeSlice[i][k];
                    if (k == 0 || (preDt.Month != curDt.Month || preDt.Day != curDt.Day))
                        j = MatchChargModeByTime(curDt, tsList[i], houseInfo.HouseRecord.isGroup);
                    towSlice = MatchSliceByChargMode(curDt, j, memberRule);
                    money1 = Math.Round(towSlice.memberPrice / 60, 6);

                    if (curDt <= dateEnd)
                    {
                        string item = string.Empty, z1 = string.Empty, z2 = string.Empty;
                        // A label begins at the later of the billing start and the band begin, and
                        // ends at the earlier of the floor end and the band end. With a 17:00
                        // start, a 20:00 end and bands 12 to 18 and 18 to 2, minutes from 17:00 go
                        // under "17:00-18:00" and minutes from 18:00 under "18:00-20:00".
                        if (dateStart >= towSlice.beginTime)
                        {
                            z1 = dateStart.Hour.ToString().PadLeft(2, '0') + ":" + dateStart.Minute.ToString().PadLeft(2, '0');
                        }
                        else
                        {
                            z1 = towSlice.begin.ToString().PadLeft(2, '0') + ":00";
                        }

                        if (dateEnd <= towSlice.endTime)
                        {
                            z2 = dateEnd.Hour.ToString().PadLeft(2, '0') + ":" + dateEnd.Minute.ToString().PadLeft(2, '0');
                        }
                        else
                        {
                            z2 = towSlice.end.ToString().PadLeft(2, '0') + ":00";
                        }

                        item = z1 + "-" + z2;

                        if (!string.IsNullOrEmpty(item))
                        {
                            // Repeat labels accumulate money and minutes, while dicPrice keeps the
                            // band from the label's first minute. Labels carry clock times only,
                            // so identical labels on different days merge.
                            if (dicMoney.ContainsKey(item))
                            {
                                dicMoney[item] = dicMoney[item] + money1;
                                dicMinute[item] = dicMinute[item] + 1;
                            }
                            else
                            {
                                dicMoney.Add(item, money1);
                                dicMinute.Add(item, 1);
                                dicPrice.Add(item, towSlice);
                            }
                        }
                    }
                    money += money1;
                    preDt = curDt;
                    minu -= 1;
                }
            }
        }

        /// <summary>
        /// 获取超时费明细(时段和金额需要处理)
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        public void GetChaoMoneyDetail(HouseInfo houseInfo, MemberRule memberRule, out Dictionary<string, decimal> dicMoney, out Dictionary<string, int> dicMinute, out Dictionary<string, TowSlice> dicPrice)
        {
            // Breaks the time past the floor hours into "HH:mm-HH:mm" entries, plus one entry for
            // the minutes after the last whole hour, priced as in CalMoney.
            decimal money = 0, money1 = 0;
            dicMoney = new Dictionary<string, decimal>();
            dicMinute = new Dictionary<string, int>();
            dicPrice = new Dictionary<string, TowSlice>();
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return;
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            List<List<DateTime>> listTime = new List<List<DateTime>>();
            dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, dateStart.Hour, dateStart.Minute, 0);
            TowSlice towSlice = new TowSlice();
            DateTime dateEnd = DateTime.Now;
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            // The end is DateTime.Now unless the last slice has a recorded end.
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, dateEnd.Hour, dateEnd.Minute, 0);
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);

            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);
            int hours = 0;
            if (towSlice.price > 0)
            {
                hours = (int)(towSlice.minimumMoney / towSlice.price);//小时数
            }
            // cDate, the end of the floor hours, is counted from the start before free time is
            // added.
            DateTime cDate = dateStart.AddHours(hours);
            int freeTime = towSlice.freeTime * 60;
            dateStart = dateStart.AddMinutes(freeTime);

            List<TimeSlice> newtsList = new List<TimeSlice>();
            foreach (TimeSlice ts1 in tsList)
            {
                if (ts1.endTime == null)
                {
                    ts1.endTime = dateEnd;
                }
                if (ts1.endTime < dateStart)
                {
                    continue;
                }
                if (ts1.beginTime < dateStart)
                {
                    ts1.beginTime = dateStart;
                }
                newtsList.Add(ts1);
            }
            tsList = newtsList;

            List<List<DateTime>> listTimeSlice = ConvertTimeSlice(tsList);
            int minu = 0;
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                minu += listTimeSlice[i].Count - 1;
            }

            int tMinu = minu % 60; //超时
            int tMinu1 = 0; //半小时折分钟数
            decimal newMoney = 0; //半小时价格
            // A short stay under HoursMode 2 costs half the end band price and is reported as 30
            // minutes.
            if (cm.HoursMode == 2 && minu < 30 && tMinu >= cm.Minute2)
            {
                decimal price = towSliceNow.memberPrice;
                newMoney = price / 2;
                tMinu1 = 30;
            }
            else
            {
                // Otherwise the reported minutes follow the price: a result equal to half the end
                // price shows as 30 minutes, any other positive result as 60, and zero as 0.
                newMoney = GetMoneyByHoursMode(cm, tMinu, dateEnd, memberRule);
                if (newMoney > 0)
                {
                    if (newMoney == towSliceNow.memberPrice / 2)
                    {
                        tMinu1 = 30;
                    }
                    else
                    {
                        tMinu1 = 60;
                    }
                }
            }
            minu = minu - tMinu;
            // 200 billable minutes ending at 21:20 leave 20 leftover minutes. The per-minute
            // labels then end at 21:00, and the leftover becomes "21:00-21:20".
            dateEnd = dateEnd.AddMinutes(-tMinu); //需回退超时时间值
            for (int i = 0; i < listTimeSlice.Count; i++)
            {
                money1 = 0;
                ChargMode j = null;
                DateTime preDt = new DateTime();
                for (int k = 0; k < listTimeSlice[i].Count - 1; k++)
                {
                    if (minu <= 0)
                        break;
                    DateTime curDt = listTimeSlice[i][k];
                    if (k == 0 || (preDt.Month != curDt.Month || preDt.Day != curDt.Day))
                        j = MatchChargModeByTime(curDt, tsList[i], houseInfo.HouseRecord.isGroup);
                    towSlice = MatchSliceByChargMode(curDt, j, memberRule);
                    money1 = Math.Round(towSlice.memberPrice / 60, 6);

                    string item = string.Empty, z1 = string.Empty, z2 = string.Empty;
                    // Minutes before cDate fall inside the floor hours; they still use up the
                    // count but get no label.
                    if (curDt >= cDate)
                    {
                        // A label runs from the later of cDate and the band begin to the earlier
                        // of the moved end and the band end.
                        if (cDate >= towSlice.beginTime)
                        {
                            z1 = cDate.Hour.ToString().PadLeft(2, '0') + ":" + cDate.Minute.ToString().PadLeft(2, '0');
                        }
                        else
                        {
                            z1 = towSlice.begin.ToString().PadLeft(2, '0') + ":00";
                        }

                        if (dateEnd <= towSlice.endTime)
                        {
                            z2 = dateEnd.Hour.ToString().PadLeft(2, '0') + ":" + dateEnd.Minute.ToString().PadLeft(2, '0');
                        }
                        else
                        {
                            z2 = towSlice.end.ToString().PadLeft(2, '0') + ":00";
                        }

                        item = z1 + "-" + z2;
                    }
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (dicMoney.ContainsKey(item))
                        {
                            dicMoney[item] = dicMoney[item] + money1;
                            dicMinute[item] = dicMinute[item] + 1;
                        }
                        else
                        {
                            dicMoney.Add(item, money1);
                            dicMinute.Add(item, 1);
                            dicPrice.Add(item, towSlice);
                        }
                    }
                    money += money1;
                    preDt = curDt;
                    minu -= 1;
                }
            }

            // The leftover forms its own entry, with the price and minute figure chosen above and
            // the end band's TowSlice.
            if (tMinu > 0)
            {
                string item = string.Empty, z1 = string.Empty, z2 = string.Empty;
                z1 = dateEnd.Hour.ToString().PadLeft(2, '0') + ":" + dateEnd.Minute.ToString().PadLeft(2, '0');
                dateEnd = dateEnd.AddMinutes(tMinu);
                z2 = dateEnd.Hour.ToString().PadLeft(2, '0') + ":" + dateEnd.Minute.ToString().PadLeft(2, '0');
                item = z1 + "-" + z2;
                dicMinute.Add(item, tMinu1);
                dicMoney.Add(item, newMoney);
                dicPrice.Add(item, towSliceNow);
            }
            money += newMoney;
        }


        /// <summary>
        /// 固定分钟数计算方法
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        /// <param name="endDateTime"></param>
        /// <returns></returns>
        public decimal CalMoney2(HouseInfo houseInfo, MemberRule memberRule, DateTime? endDateTime = null)
        {
            // Bills a stay in parts. A stay within one band is priced once by its minutes.
            // Otherwise the start band's remainder and the end band's part are priced separately,
            // and each band in between is charged for its full length.
            decimal money = 0;
            decimal money1 = 0;
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return money;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return money;

            // Unlike CalMoney, start and end keep their seconds, and the minute counts below round
            // half away from zero, so 90.5 minutes count as 91.
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            TowSlice towSlice = new TowSlice();
            // endDateTime, or DateTime.Now when null, applies only while the last slice is open.
            DateTime dateEnd = endDateTime ?? DateTime.Now;
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);

            int chargMode = 0;
            bool isCalHeader = false, isGiveUnCross = false, isMinimumByTime = false;
            SetChargMode(cm.Modes, out chargMode, out isCalHeader, out isGiveUnCross, out isMinimumByTime);

            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);
            int freeTime = towSlice.freeTime * 60;

            // Single-band case: start and end lie in the same occurrence of the same band.
            if (towSlice.begin == towSliceNow.begin && towSlice.end == towSliceNow.end
                && dateStart >= towSlice.beginTime && dateEnd <= towSlice.endTime)
            {
                dateStart = dateStart.AddMinutes(freeTime);
                if (dateEnd > dateStart)
                {
                    TimeSpan ts2 = dateEnd - dateStart;

                    int minute = (int)Math.Round(ts2.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                    // Under HoursMode 2, a stay of under 30 minutes that reaches Minute2 costs
                    // half the end band price; other lengths go through GetMoneyByHoursMode,
                    // priced at the end.
                    if (cm.HoursMode == 2 && minute < 30 && minute >= cm.Minute2) 
                    {
                        decimal price = towSliceNow.memberPrice;
                        money += price / 2;
                    }
                    else
                    {
                        money += GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                    }
                }
                // Makes the middle loop below do nothing.
                dateEnd = dateStart;
            }
            else
            {
                //免费时长
                dateStart = dateStart.AddMinutes(freeTime);

                //第一个时段扣费
                if (dateStart < towSlice.endTime)
                {
                    // Free time ends inside the start band, so its remainder up to the band end is
                    // priced at the band of the billing start.
                    TimeSpan ts1 = towSlice.endTime - dateStart;
                    int minute1 = (int)Math.Round(ts1.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                    decimal money1a = GetMoneyByHoursMode(cm, minute1, dateStart, memberRule);

                    money += money1a;
                    dateStart = towSlice.endTime;
                }
                else
                {
                    // Free time outlasts the start band. With isGiveUnCross, billing resumes from
                    // the start band's end, so free time past that end is billed by the loop.
                    if (isGiveUnCross)
                    {
                        dateStart = towSlice.endTime;
                    }
                    else
                    {
                        //免费时长结束所在时段扣费
                        TowSlice towSliceFree = MatchSliceByChargMode(dateStart, cm, memberRule);
                        // Otherwise the band where free time ends is priced from that moment. If
                        // that band runs past the stay end, it is cut there, and setting dateEnd
                        // to the end band's begin disables the end-band step.
                        if (towSliceFree.endTime > dateEnd)
                        {
                            towSliceFree.endTime = dateEnd;
                            dateEnd = towSliceNow.beginTime;
                        }
                        if (towSliceFree.endTime > dateStart)
                        {
                            TimeSpan ts3 = towSliceFree.endTime - dateStart;
                            int minute3 = (int)Math.Round(ts3.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                            decimal money1b = GetMoneyByHoursMode(cm, minute3, dateStart, memberRule);
                            money += money1b;
                        }
                        dateStart = towSliceFree.endTime;
                    }
                }

                //最后一个时段扣费
                if (towSliceNow.beginTime < dateEnd)
                {
                    // The end band is priced from its begin to the stay end, using the band at the
                    // end.
                    TimeSpan ts2 = dateEnd - towSliceNow.beginTime;
                    int minute = (int)Math.Round(ts2.TotalMinutes, 0, MidpointRounding.AwayFromZero);

                    money1 = GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                    money += money1;
                }
                // The loop below covers only whole bands between the two priced parts.
                dateEnd = towSliceNow.beginTime;

            }

            // Each step re-matches the mode at dateStart and charges a whole band through
            // GetMoneyByTimeSlice. That call also advances dateStart by the band's hours and may
            // carry it past dateEnd. A band starting at this hour is charged in full: band 18 to 2
            // counts 8 hours.
            while (dateStart < dateEnd)
            {
                money1 = 0;
                cm = MatchChargModeByTime(dateStart, ts, houseInfo.HouseRecord.isGroup);
                if (cm.TimeStart1 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart1, cm.TimeEnd1, ref dateStart, cm, memberRule);
                }
                else if (cm.TimeStart2 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart2, cm.TimeEnd2, ref dateStart, cm, memberRule);
                }
                else if (cm.TimeStart3 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart3, cm.TimeEnd3, ref dateStart, cm, memberRule);
                }
                else if (cm.TimeStart4 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart4, cm.TimeEnd4, ref dateStart, cm, memberRule);
                }
                else
                {
                    //没有时段从此钟点开始：计到所在时段结束，不在任何时段内则走一小时
                    towSlice = MatchSliceByChargMode(dateStart, cm, memberRule);
                    // From 19:00 inside band 18 to 2, the step runs to the band's end, 7 hours;
                    // outside every band it covers one hour.
                    money1 = GetMoneyByTimeSlice(dateStart.Hour, towSlice.endTime > dateStart ? towSlice.end : dateStart.Hour + 1, ref dateStart, cm, memberRule);
                }
                money += money1;
            }

            // Rounded to whole units.
            return Math.Round(money, 0);
        }

        /// <summary>
        /// 半小时计费方法
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        /// <param name="endDateTime"></param>
        /// <returns></returns>
        public decimal CalMoney3(HouseInfo houseInfo, MemberRule memberRule, DateTime? endDateTime = null)
        {
            // Splits the stay like CalMoney2. A band with free hours is charged its floor as a
            // flat amount instead of by time.
            decimal money = 0;
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return money;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return money;
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            TowSlice towSlice = new TowSlice();
            DateTime dateEnd = endDateTime ?? DateTime.Now;
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);

            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);

            if (towSlice.begin == towSliceNow.begin && towSlice.end == towSliceNow.end
                && dateStart >= towSlice.beginTime && dateEnd <= towSlice.endTime)
            {
                TimeSpan ts2 = dateEnd - dateStart;
                int minute = (int)Math.Round(ts2.TotalMinutes, 0, MidpointRounding.AwayFromZero);

                decimal price = towSlice.memberPrice;
                // In a single band, with no free hours, the minutes are priced by hours mode or by
                // the half-price short-stay rule; with free hours, the flat floor is charged
                // instead.
                if (towSlice.freeTime == 0)
                {
                    if (cm.HoursMode == 2 && minute < 30 && minute >= cm.Minute2)
                    {
                        money += price / 2;
                    }
                    else
                    {
                        money += GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                    }
                }
                else
                {
                    money = towSlice.minimumMoney;
                }
                dateEnd = dateStart;
            }
            else
            {
                // Once set, flag lets a short end-band stay of under 150 minutes be priced by time
                // instead of at its flat floor.
                bool flag = false;
                if (dateStart < towSlice.endTime)
                {
                    // A start band with free hours charges its floor in full and sets flag.
                    if (towSlice.freeTime > 0)
                    {
                        money += towSlice.minimumMoney;
                        flag = true;
                    }
                    else
                    {
                        TimeSpan ts1 = towSlice.endTime - dateStart;
                        int minute1 = (int)Math.Round(ts1.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                        decimal money1a = GetMoneyByHoursMode(cm, minute1, dateStart, memberRule);
                        money += money1a;
                    }
                }

                // Billing moves to the start band's end whether or not that band was charged.
                dateStart = towSlice.endTime;

                // flag is also set when the end band does not begin where the start band ends, or
                // when the start band's end and the stay end fall on different days of the year.
                if (towSlice.end != towSliceNow.begin || dateStart.DayOfYear != dateEnd.DayOfYear)
                {
                    flag = true;
                }

                if (towSliceNow.beginTime < dateEnd)
                {
                    TimeSpan ts2 = dateEnd - towSliceNow.beginTime;
                    int minute = (int)Math.Round(ts2.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                    decimal price = towSliceNow.memberPrice;

                    // An end band with free hours is charged by time when flag is set and the stay
                    // in it is under 150 minutes, and at its flat floor otherwise. 100 minutes
                    // with flag set are priced by time; 200 minutes cost the floor.
                    if (towSliceNow.freeTime > 0)
                    {
                        if (flag && minute < 150)
                        {
                            money += GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                        }
                        else
                        {
                            money += towSliceNow.minimumMoney;
                        }
                    }
                    else
                    {
                        money += GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                    }
                }
                dateEnd = towSliceNow.beginTime;
            }

            // Whole bands in between are charged one at a time: the flat floor for bands with free
            // hours, otherwise the band's full hours by time.
            while (dateStart < dateEnd)
            {
                cm = MatchChargModeByTime(dateStart, ts, houseInfo.HouseRecord.isGroup);
                towSlice = MatchSliceByChargMode(dateStart, cm, memberRule);
                int minute = towSlice.end - towSlice.begin;
                // A wrapping band 22 to 6 counts 24 - 22 + 6 = 8 hours, and equal begin and end
                // count as 24 hours.
                if (minute <= 0)
                {
                    minute = 24 - towSlice.begin + towSlice.end;
                }
                if (towSlice.freeTime > 0)
                {
                    money += towSlice.minimumMoney;
                }
                else
                {
                    money += GetMoneyByHoursMode(cm, minute * 60, dateStart, memberRule);
                }
                dateStart = dateStart.AddHours(minute);
            }

            return Math.Round(money, 0);
        }

        /// <summary>
        /// 包夜计费方法
        /// </summary>
        /// <param name="houseInfo"></param>
        /// <param name="memberRule"></param>
        /// <param name="endDateTime"></param>
        /// <returns></returns>
        public decimal CalMoney4(HouseInfo houseInfo, MemberRule memberRule, DateTime? endDateTime = null)
        {
            // Splits the stay like CalMoney2, but each priced part is capped at its band's top.
            // Under HoursMode 3, the start and end parts are rounded to whole hours with their
            // leftover minutes pooled.
            decimal money = 0;
            decimal money1 = 0;
            if (houseInfo.HouseRecord.id == 0 || !houseInfo.HouseRecord.startDate.HasValue)
            {
                return money;
            }
            List<TimeSlice> tsList = tss.GetTimeSlice(houseInfo.HouseRecord.id);
            if (tsList.Count == 0)
                return money;
            DateTime dateStart = houseInfo.HouseRecord.startDate.Value;
            TowSlice towSlice = new TowSlice();
            DateTime dateEnd = endDateTime ?? DateTime.Now;
            TowSlice towSliceNow = new TowSlice();

            TimeSlice ts = tsList[tsList.Count - 1];
            if (ts.endTime != null)
            {
                dateEnd = ts.endTime.Value;
            }
            ChargMode cm = MatchChargModeByTime(dateEnd, ts, houseInfo.HouseRecord.isGroup);

            towSlice = MatchSliceByChargMode(houseInfo.HouseRecord.startDate.Value, cm, memberRule);
            towSliceNow = MatchSliceByChargMode(dateEnd, cm, memberRule);
            int freeTime = towSlice.freeTime * 60;

            if (towSlice.begin == towSliceNow.begin && towSlice.end == towSliceNow.end
                && dateStart >= towSlice.beginTime && dateEnd <= towSlice.endTime)
            {
                dateStart = dateStart.AddMinutes(freeTime);
                if (dateEnd > dateStart)
                {
                    TimeSpan ts2 = dateEnd - dateStart;
                    int minute = (int)Math.Round(ts2.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                    if (cm.HoursMode == 2 && minute < 30 && minute >= cm.Minute2)
                    {
                        decimal price = towSliceNow.memberPrice;
                        money += price / 2;
                    }
                    else
                    {
                        money += GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                    }

                    // In the single-band case, money above the end band's top is cut to the top; a
                    // top of 0 means no cap.
                    if (towSliceNow.top > 0 && money > towSliceNow.top)
                    {
                        money = towSliceNow.top;
                    }
                }
                dateEnd = dateStart;
            }
            else
            {
                //免费时长
                dateStart = dateStart.AddMinutes(freeTime);
                // tmpShi holds the start part's leftover minutes and isShang whether they were
                // rounded up; the end part reads both.
                int tmpShi = 0;
                bool isShang = false;

                //第一个时段扣费
                if (dateStart < towSlice.endTime)
                {
                    TimeSpan ts1 = towSlice.endTime - dateStart;
                    int minute1 = (int)Math.Round(ts1.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                    // Under HoursMode 3 with Minute3 at 20, a start part of 95 minutes rounds up
                    // to 120 and sets isShang, while 75 minutes rounds down to 60.
                    if (cm.HoursMode == 3)
                    {
                        tmpShi = minute1 % 60;
                        if (cm.Minute3 <= tmpShi)
                        {
                            minute1 += 60 - tmpShi;
                            isShang = true;
                        }
                        else
                        {
                            minute1 -= tmpShi;
                        }
                    }
                    money1 = GetMoneyByHoursMode(cm, minute1, dateStart, memberRule);

                    // A capped start part is charged its top and clears isShang, but tmpShi keeps
                    // its minutes.
                    if (towSlice.top > 0 && money1 > towSlice.top)
                    {
                        money1 = towSlice.top;
                        isShang = false;
                        minute1 = 0;
                    }
                    money += money1;
                }
                dateStart = towSlice.endTime;
              
                //最后一个时段扣费
                if (towSliceNow.beginTime < dateEnd)
                {
                    TimeSpan ts2 = dateEnd - towSliceNow.beginTime;
                    int minute = (int)Math.Round(ts2.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                    if (cm.HoursMode == 3)
                    {
                        // The end part's leftover is pooled with the start part's. Without
                        // isShang, 15 and 10 give 25, which meets a Minute3 of 20 and rounds the
                        // end part up. After a rounded-up start, only pooled minutes past 60
                        // count: 35 and 10 give 45, so 0, and the end part rounds down.
                        int tmpFen1 = minute % 60;
                        int tmpFen2 = tmpShi + tmpFen1;
                        if (isShang)
                        {
                            if (tmpFen2 >= 60)
                            {
                                tmpFen2 = tmpFen2 % 60;
                            }
                            else
                            {
                                tmpFen2 = 0;
                            }
                        }
                        if (cm.Minute3 <= tmpFen2)
                        {
                            minute += 60 - tmpFen1;
                        }
                        else
                        {
                            minute -= tmpFen1;
                        }
                    }
                    money1 = GetMoneyByHoursMode(cm, minute, dateEnd, memberRule);
                    // The end part is capped at the end band's top.
                    if (towSliceNow.top > 0 && money1 > towSliceNow.top)
                    {
                        money1 = towSliceNow.top;
                    }
                    money += money1;
                }
                dateEnd = towSliceNow.beginTime;
            }

            while (dateStart < dateEnd)
            {
                money1 = 0;
                cm = MatchChargModeByTime(dateStart, ts, houseInfo.HouseRecord.isGroup);
                // The band at the step's start supplies the cap for the whole step.
                towSlice = MatchSliceByChargMode(dateStart, cm, memberRule);

                if (cm.TimeStart1 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart1, cm.TimeEnd1, ref dateStart, cm, memberRule);
                }
                else if (cm.TimeStart2 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart2, cm.TimeEnd2, ref dateStart, cm, memberRule);
                }
                else if (cm.TimeStart3 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart3, cm.TimeEnd3, ref dateStart, cm, memberRule);
                }
                else if (cm.TimeStart4 == dateStart.Hour)
                {
                    money1 = GetMoneyByTimeSlice(cm.TimeStart4, cm.TimeEnd4, ref dateStart, cm, memberRule);
                }
                else
                {
                    //没有时段从此钟点开始：计到所在时段结束，不在任何时段内则走一小时
                    money1 = GetMoneyByTimeSlice(dateStart.Hour, towSlice.endTime > dateStart ? towSlice.end : dateStart.Hour + 1, ref dateStart, cm, memberRule);
                }
                // Each band step is capped separately.
                if (towSlice.top > 0 && money1 > towSlice.top)
                {
                    money1 = towSlice.top;
                }
                money += money1;
            }

            return Math.Round(money, 0);
        }

        /// <summary>
        /// Charges the hours from time1 to time2, wrapping past midnight when time2 is not later,
        /// so equal hours count as 24. The price comes from the band at calTime, and calTime
        /// advances by the hours charged: 18 to 2 charges 480 minutes and moves calTime 8 hours.
        /// </summary>
        private decimal GetMoneyByTimeSlice(int time1, int time2, ref DateTime calTime, ChargMode chargMode, MemberRule memberRule)
        {
            decimal money = 0;
            int minute = time2 - time1;
            if (minute <= 0)
            {
                minute = 24 - time1 + time2;
            }
            money = GetMoneyByHoursMode(chargMode, minute * 60, calTime, memberRule);
            calTime = calTime.AddHours(minute);
            return money;
        }

        /// <summary>
        /// 计算计时中的钱
        /// </summary>
        /// <param name="cm"></param>
        /// <param name="minutes"></param>
        /// <returns></returns>
        private decimal GetMoneyByHoursMode(ChargMode cm, int minutes, DateTime time, MemberRule memberRule)
        {
            // The member price of the band containing time prices all the minutes, even when they
            // extend into other bands.
            TowSlice towSlice = MatchSliceByChargMode(time, cm, memberRule);
            decimal price = towSlice.memberPrice;
            decimal result = 0;
            int fen = minutes % 60;
            // HoursMode 1 is proportional: 90 minutes at 60 per hour cost 90.
            if (cm.HoursMode == 1)
            {
                result = minutes * price / 60;
            }
            else if (cm.HoursMode == 2)
            {
                // HoursMode 2 charges whole hours, a full extra hour for a remainder of 30 or
                // more, and half an hour for a remainder from Minute1 up to 29. 135 minutes at 60
                // with Minute1 at 10 give 120 + 30 = 150.
                int shi = minutes / 60;
                result = shi * price;

                if (fen >= 30)
                {
                    result += price;
                }
                else if (fen >= cm.Minute1)
                {
                    result += price / 2;
                }
            }
            else if (cm.HoursMode == 3)
            {
                // HoursMode 3 charges whole hours and rounds a remainder of at least Minute3 up to
                // one more hour.
                int shi = minutes / 60;
                result = shi * price;

                if (fen >= cm.Minute3)
                {
                    result += price;
                }
            }

            // Any other HoursMode yields 0; the result keeps two decimals.
            return Math.Round(result, 2);
        }
    }
}
