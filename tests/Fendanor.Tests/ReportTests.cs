/*
 * Checks ReportService queries against one settled stay, date filtering by business day and under
 * a US culture, the stay and order lists, and the report column settings behind a ListView. Settle
 * builds the stay through the program's own services via RoomData, so the figures come from real
 * opening, ordering, returning, deposit and checkout. Each test resets the database in the
 * constructor. from and to span the day before D to two days after it. Values joins chosen columns
 * of a row with spaces, so one string assert covers several columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;
using static Fendanor.Tests.RoomData;

namespace Fendanor.Tests
{
    /// <summary>
    /// 报表、报表设置与使用记录
    /// </summary>
    public class ReportTests
    {
        private readonly ReportService rs = new ReportService();
        private readonly DateTime from = D.AddDays(-1);
        private readonly DateTime to = D.AddDays(2);
        /// <summary>
        /// Read after Reset. It is the start of the business day passed to the date-grouped
        /// reports.
        /// </summary>
        private readonly DateTime busBegin;
        /// <summary>
        /// Receives the total row count from the paged queries; the asserts ignore it.
        /// </summary>
        private int n;

        public ReportTests()
        {
            Db.Reset();
            busBegin = ConfigService.BusBeginTime;
        }

        /// <summary>
        /// 会员 M1 在 8 号包厢 14:00-16:30，点 P1×3 退 1，押金 50，checkout 时结账：房费 75 + 商品 25 = 100，现金 100
        /// </summary>
        private static void Settle(DateTime checkout)
        {
            Goods();
            Db.Exec("insert into member(cardNo,name,score,regTime) values('M1','张三',100,now())");
            // A stock-in of 10 at cost 8, dated 10:00 on D, gives the inNum of 10 in the product
            // report.
            Db.Exec("insert into productstock(productId,proTypeId,num,inPrice,time) values('P1',1,10,8,'" + At(10).ToString("yyyy-MM-dd HH:mm") + "')");
            int type = DayType();
            House(8, type);
            int rec = Open(8);
            HouseService hs = new HouseService();
            Assert.True(hs.StartCalTime(rec, 8, At(14), 0, type));
            Order order = Buy(rec, "P1", 3);
            OrderService os = new OrderService();
            // Returning 1 of 3 leaves 2 sold: 2 × 12.5 = 25 goods money.
            Assert.True(os.ReturnOrder(os.GetReturnOrderDetail(order.orderId.ToString(), "P1", 1), "8", rec, 1, "mac"));
            Assert.True(hs.AddDeposit(new Deposit { recordId = rec, houseId = 8, money = 50, time = DateTime.Now, userId = 1 }));
            // The figures are passed in. Room 75 is 2.5 hours at 30 an hour, and 75 + 25 = 100,
            // all cash in pay0.
            Assert.True(new HouseRecordService().CheckOrder(new HouseRecord { id = rec, houseId = 8, cardId = "M1", userId = "1", orderId = order.orderId.ToString(), startDate = At(14), endDate = At(16, 30), checkoutTime = checkout, houseMoney = 75, productMoney = 25, totalMoney = 100, pay0 = 100 }));
        }

        /// <summary>
        /// 一行中几列的值
        /// </summary>
        private static string Values(DataRow row, params string[] columns)
        {
            // Convert.ToString uses the current culture and keeps a decimal's scale, so money
            // columns read like 100.00.
            return string.Join(" ", columns.Select(c => Convert.ToString(row[c])));
        }

        [Fact]
        public void ReportServiceSumsTheSettledStay()
        {
            Settle(At(18));
            List<FieldCheck> fields = rs.GetFieldByReportName("Revenue");
            // Adds a column keyed by product type 1. After saving, the revenue row gains column
            // '1' holding that type's sales, 25.00.
            fields.Add(new FieldCheck { field = "1", title = "酒水", proType = 1, isShow = true });
            Assert.True(rs.SaveReprotSetting("Revenue", fields));
            Assert.Equal(D.ToString("yyyy-MM-dd") + " 100.00 75.00 25.00 25.00", Values(rs.GetReportByDate(0, from, to, busBegin, 1, 20, out n).Rows[0], "checkDate", "totalMoney", "houseMoney", "productMoney", "1"));
            Assert.Equal("100.00", Values(rs.GetBestSellReport(from, to, busBegin, 1, 20, out n).Rows[0], "totalMoney"));
            Assert.Equal("A8 100.00", Values(rs.GetBusinessCensus(from, to, null, null, null, 0, 1, 20, out n).Rows[0], "houseName", "totalMoneyFact"));
            Assert.Equal("2 10", Values(rs.GetProductReport(0, "P1", from, to, 1, 20, out n).Rows[0], "saleNum", "inNum"));
            Assert.Equal("啤酒 2 25.00", Values(rs.GetProductTypeReport(from, to, busBegin, 0, 0, 1, 20, out n).Rows[0], "prodName", "saleCount", "saleMoney"));
            Assert.Equal("啤酒 10", Values(rs.GetStockRecordList(null, null, "P1", 0, 1, 20, out n).Rows[0], "prodName", "num"));
            Assert.Equal("100.00 1", Values(rs.GetMemberConsumeReport(from, to, "M1", 0, 1, 20, out n).Rows[0], "totalMoney", "consumeNum"));
            // One stay, shown as 2 hours for the 14:00-16:30 stay, with room fee 75.
            Assert.Equal("1 2 75.00", Values(rs.GetHouseReport(from, to, "8", 0, 1, 20, out n).Rows[0], "num", "hours", "houseMoney"));
            DataTable hours = rs.GetHouseTimeReport(from, to, null);
            // One row per hour of the day. The opening counts at 14:00 and the checkout at 18:00.
            Assert.Equal(24, hours.Rows.Count);
            Assert.Equal("1 1", Values(hours.Select("tm='14:00 - 15:00'")[0], "openNum") + " " + Values(hours.Select("tm='18:00 - 19:00'")[0], "checkNum"));
            Assert.Equal("50.00", Values(rs.GetDepositRecordReport(null, null, "8", 1, 20, out n).Rows[0], "money"));
        }

        [Fact]
        public void DateRangesFilterAlikeUnderAUsCulture()
        {
            Settle(At(18));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A US culture changes date order and uses a 12-hour clock. The same queries must
            // still return the same rows.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal("2 10", Values(rs.GetProductReport(0, "P1", from, to, 1, 20, out n).Rows[0], "saleNum", "inNum"));
                Assert.Equal("啤酒 2 25.00", Values(rs.GetProductTypeReport(from, to, busBegin, 0, 0, 1, 20, out n).Rows[0], "prodName", "saleCount", "saleMoney"));
                Assert.Equal("100.00 1", Values(rs.GetMemberConsumeReport(from, to, "M1", 0, 1, 20, out n).Rows[0], "totalMoney", "consumeNum"));
                Assert.Equal("1 2 75.00", Values(rs.GetHouseReport(from, to, "8", 0, 1, 20, out n).Rows[0], "num", "hours", "houseMoney"));
                Assert.Equal("1", Values(rs.GetHouseTimeReport(from, to, null).Select("tm='14:00 - 15:00'")[0], "openNum"));
                Assert.Equal("50.00", Values(rs.GetDepositRecordReport(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), "8", 1, 20, out n).Rows[0], "money"));
                Assert.Equal("啤酒 25.00", Values(new OrderService().GetOrderDetailList(from, to, 0, "P1", "admin", false, false, 1, 20, out n).Rows[0], "prodName", "miniTotal"));
                Assert.Equal("啤酒 1", Values(new OrderService().GetReturnDetailList(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 0, "admin", "P1", 1, 20, out n).Rows[0], "prodName", "count"));
            }
            finally
            {
                // Restored even when an assert fails, so later tests on this thread keep the old
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RecordAndOrderListsShowTheSettledStay()
        {
            Settle(At(18));
            HouseRecordService hrs = new HouseRecordService();
            Assert.Equal("张三", hrs.GetRecordList("M1", from, to, 1, 20, out n).Single().membName);
            // 9000 seconds is 2.5 hours, 14:00 to 16:30.
            Assert.Equal(9000m, hrs.GetRecordReport(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), 1).Single().seconds);
            Assert.Equal("100.00", Values(hrs.GetMoneyCensus(from, to, 1).Rows[0], "pay0"));
            OrderService os = new OrderService();
            Assert.Equal("啤酒 25.00", Values(os.GetOrderDetailList(from, to, 0, "P1", "admin", false, false, 1, 20, out n).Rows[0], "prodName", "miniTotal"));
            Assert.Equal("啤酒 1", Values(os.GetReturnDetailList(null, null, 0, "admin", "P1", 1, 20, out n).Rows[0], "prodName", "count"));
        }

        [Theory]
        [InlineData(0, 18, "yyyy-MM-dd")]
        [InlineData(0, 29, "yyyy-MM-dd")] // 次日 05:00 结账：营业日从 shopStartTime 08:00 开始，算前一天
        [InlineData(2, 18, "yyyy-MM")]
        public void TakingsGroupByBusinessDayOrMonth(int dateType, int checkoutHour, string format)
        {
            Settle(At(checkoutHour));
            // checkDate is the business day formatted per dateType, 0 by day and 2 by month. Hour
            // 29 is 05:00 on the next day, yet it still groups under D.
            Assert.Equal(D.ToString(format), rs.GetReportByDate(dateType, from, to, busBegin, 1, 20, out n).Rows[0]["checkDate"]);
        }

        [Fact]
        public void MemberReportShowsTheScoreWithoutExchanges()
        {
            Db.Exec("insert into member(cardNo,name,score,regTime) values('M1','张三',100,now())");
            // With no stays and no exchanges, getScore equals the member's stored score.
            Assert.Equal(100m, Convert.ToDecimal(rs.GetMemberConsumeReport(null, null, "M1", 0, 1, 20, out n).Rows[0]["getScore"]));
        }

        [Fact]
        public void ListViewFollowsTheReportSetting()
        {
            Assert.Equal("营业报表", rs.GetReportTitle("Revenue"));
            // The saved Revenue setting has 7 fields, matched by the 7 ListView columns below.
            Assert.Equal(7, rs.GetReportSetting()["Revenue|营业报表"].Count);
            Assert.Single(rs.GetReportSetting("Revenue").Rows.Cast<DataRow>());
            // WinForms controls need an X display on this platform; Ensure provides one before the
            // ListView is built.
            Xvfb.Ensure();
            ListView listView = new ListView();
            rs.InitListView(listView, "Revenue");
            Assert.Equal(7, listView.Columns.Count);
            Assert.Equal("单数 Right", listView.Columns[1].Text + " " + listView.Columns[1].TextAlign);
            listView.Columns[0].Width = 150;
            rs.SaveListViewConfig(listView, "Revenue");
            // Saving writes the column widths back into the report setting, read here as the first
            // field's width.
            Assert.Equal(150, rs.GetFieldByReportName("Revenue")[0].width);
        }
    }
}
