/*
 * Checks that ReportPrint sends each report as a PostScript job to a CUPS queue. Each test resets
 * the database, sets up and empties the queue, seeds a settled day from PrintSample and points the
 * reportPrinter setting at the queue. PrintDay prints one report for the business day and waits
 * for the job file. It then checks the PostScript header, extracts the page text and deletes the
 * file, so the next wait finds only new jobs.
 */
using System;
using System.IO;
using Fendanor.Data;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 报表：ReportPrint 经 Mono 的 PrintDocument 打印到 CUPS 队列（替身 stubs/cups），读回队列收到的 PostScript
    /// </summary>
    public class ReportPrintTests
    {
        public ReportPrintTests()
        {
            Db.Reset();
            Spool.SetupQueue();
            Spool.Clear(Spool.Queue + "-*.ps");
            PrintSample.Day();
            ConfigService.SetValue("reportPrinter", Spool.Queue);
            // Init after SetValue, so ReportPrint picks up the queue name.
            ConfigService.Init();
        }

        /// <summary>
        /// 一天（营业日）的报表打印，条件留空
        /// </summary>
        private static ReportPrint Day()
        {
            return new ReportPrint { StartTime = ConfigService.BusBeginTime, EndTime = ConfigService.BusBeginTime.AddDays(1), Keyword = "", UserName1 = "", UserName2 = "", MacAddress = "", SNO = "", HouseId = "" };
        }

        /// <summary>
        /// 打印一天的报表（rp 为空时新建），等队列收到任务后返回页面文字，并删掉该任务
        /// </summary>
        private static string PrintDay(string reportName, ReportPrint rp = null)
        {
            (rp ?? Day()).Print(reportName);
            // Null when no job arrives, which the next assert turns into a failure.
            string job = Spool.WaitJob();
            Assert.NotNull(job);
            Assert.StartsWith("%!PS-Adobe-3.0", File.ReadAllText(job));
            string text = Spool.JobText(job);
            File.Delete(job);
            return text;
        }

        /// <summary>
        /// 再加 n 个商品（商品报表每个商品一行，样本已有 2 个）
        /// </summary>
        private static void AddProducts(int n)
        {
            for (int i = 0; i < n; i++)
            {
                // Ids from 3000 stay clear of the sample products 1001 and 2001.
                Db.Exec("insert into productinfo(productId,prodName,prodType) values('" + (3000 + i) + "','货" + i + "',1)");
            }
        }

        [Theory]
        [InlineData("Revenue", "营业报表")]
        [InlineData("RevenueDetail", "营业明细")]
        [InlineData("Product", "商品报表")]
        [InlineData("ProductType", "商品类别报表")]
        [InlineData("Member", "会员消费报表")]
        [InlineData("House", "包厢报表")]
        [InlineData("HouseTime", "包厢时段报表")]
        [InlineData("MoneyShift", "交班报表")]
        [InlineData("StockRecord", "入库记录")]
        [InlineData("SaleRecord", "销售记录")]
        [InlineData("DepositRecord", "押金记录")]
        [InlineData("BestSell", "畅销报表")]
        public void PrintSendsTheReportWithItsRowsToTheQueue(string reportName, string title)
        {
            string text = PrintDay(reportName);
            Assert.Contains(title, text);
            // Every report prints a total line.
            Assert.Contains("合计：", text);
        }

        [Fact]
        public void RevenuePagePrintsTheDayAndItsTotals()
        {
            string text = PrintDay("Revenue");
            // One stay, room 60, goods 34, a zero column, total 94, and 100.00 matching the day's
            // recharge. The total line repeats these figures.
            Assert.Matches(PrintSample.Start.ToString("yyyy-MM-dd") + @"\s+1\s+60.00\s+34.00\s+0.00\s+94.00\s+100.00", text);
            Assert.Matches(@"合计：\s+1\s+60.00\s+34.00\s+0.00\s+94.00\s+100.00", text);
            Assert.Contains("Page 1", text);
        }

        /// <summary>
        /// 每页 50 行：52 行或正好 50 行时，合计行都印在第二页
        /// </summary>
        [Theory]
        [InlineData(50)]
        [InlineData(48)]
        public void FiftyRowsOrMoreGoOnASecondPage(int added)
        {
            // Together with the sample's 2 products, this gives 52 or exactly 50 rows.
            AddProducts(added);
            string text = PrintDay("Product");
            Assert.Contains("Page 2", text);
            // The total comes after the last page title, so it fell on the page after the rows.
            Assert.True(text.IndexOf("合计：") > text.LastIndexOf("商品报表"));
        }

        [Fact]
        public void HouseTimeAfterALongReportPrintsOnePage()
        {
            AddProducts(60);
            ReportPrint rp = Day();
            Assert.Contains("Page 2", PrintDay("Product", rp));
            // The same ReportPrint is reused. The page count from the long product report must not
            // carry into the next print.
            Assert.DoesNotContain("Page 2", PrintDay("HouseTime", rp));
        }
    }
}
