/*
 * Runs the AlraVan service in-process through Service and checks its background jobs by their
 * effects: log lines, database rows, CUPS print jobs in the spool folder, backup files, and data
 * received by a CloudServer. Because the jobs run on the service's own threads, tests poll with
 * Until instead of waiting a fixed time, and settings that fire at a clock time are set to the
 * current minute with SetToThisMinute. Some tests call private service methods directly through
 * reflection without starting the service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Fendanor.Data;
using Fendanor.WindowsService;
using log4net;
using log4net.Appender;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 服务 AlraVan：启动、停止与后台任务，经服务自己的线程（由 OnStart 启动）
    /// </summary>
    public class ServiceTests
    {
        public ServiceTests()
        {
            // Fresh database per test, since xUnit creates a new ServiceTests for each test.
            Db.Reset();
        }

        /// <summary>
        /// 日志文件（log4net 按 exe.config 指向的 log4net.config 写在程序旁）的全部内容
        /// </summary>
        public static string Log()
        {
            // Reads the first appender's file with FileShare.ReadWrite, because log4net keeps it
            // open for writing.
            string file = ((FileAppender)LogManager.GetRepository().GetAppenders()[0]).File;
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 等到条件成立，最多 seconds 秒
        /// </summary>
        public static bool Until(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before the timeout, so one that already holds returns at
            // once; otherwise it is retried every 200 ms until more than seconds have passed.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// 把设置 key 定为此刻的时:分（离下一分钟不足 15 秒时先等到下一分钟）
        /// </summary>
        private static void SetToThisMinute(string key)
        {
            // From second 46 on it sleeps until second 1 of the next minute, e.g. at second 50 it
            // sleeps 11 s, so the service has most of a minute in which HH:mm still matches.
            if (DateTime.Now.Second > 45)
            {
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            }
            ConfigService.SetValue(key, DateTime.Now.ToString("HH:mm"));
        }

        /// <summary>
        /// 报表打印机为替身的 CUPS 队列，自动打印的报表为 reports
        /// </summary>
        private static void PrintReportsTo(string reports)
        {
            Spool.SetupQueue();
            // Old report jobs for this queue are removed so counts of .ps files see only this
            // test's jobs.
            Spool.Clear(Spool.Queue + "-*.ps");
            ConfigService.SetValue("reportPrinter", Spool.Queue);
            ConfigService.SetValue("autoPrintReport", reports);
        }

        [Fact]
        public void StartsAndStopsLoggingBoth()
        {
            // Only text logged after this length is searched, as the log file grows across tests.
            int before = Log().Length;
            using (new Service())
            {
                Assert.Contains("雀友服务已启动！", Log().Substring(before));
            }
            Assert.Contains("雀友服务已停止！", Log().Substring(before));
        }

        [Fact]
        public void AutoCheckTimeStartsTheClockAndCancelsThePassedReserve()
        {
            // Both settings are 0 before the service starts; with them the service must start the
            // clock of the open record and cancel the reservation whose time is now.
            Db.Exec("update sysconfig set `value`='0' where `key` in ('autoCalMinute','autoCancelReserve')");
            Db.Exec("insert into houseinfo(houseId,houseName,houseType,state) values(101,'一号',1,1),(102,'二号',1,2)");
            Db.Exec("insert into houserecord(sno,houseId,state,calState,insertedTime) values('201612110001',101,1,0,now())");
            Db.Exec("insert into reserve(`name`,useTime,houseId) values('张三',now(),102)");
            using (new Service())
            {
                // Within 5 s the record's calState must reach 1 and the reservation must be gone.
                Assert.True(Until(() => Db.Scalar("select calState from houserecord") == "1" && Db.Scalar("select count(*) from reserve") == "0", 5));
            }
            // Starting the clock leaves one open time slice for room 101, and cancelling the
            // reservation returns room 102 from reserved (2) to idle (0).
            Assert.Equal("1", Db.Scalar("select count(*) from timeslice where houseId=101 and isEnd=0"));
            Assert.Equal("0", Db.Scalar("select state from houseinfo where houseId=102"));
        }

        [Fact]
        public void AutoPrintPrintsEachListedReportAtTheSetMinute()
        {
            PrintReportsTo("Revenue,BestSell");
            SetToThisMinute("autoPrintTime");
            using (new Service())
            {
                // One .ps job per listed report: Revenue and BestSell give 2 files.
                Assert.True(Until(() => Directory.GetFiles(Spool.Dir, Spool.Queue + "-*.ps").Length == 2, 30));
            }
            // The text of all jobs is extracted with Ghostscript so both report titles can be
            // found.
            string text = string.Join("\n", Array.ConvertAll(Directory.GetFiles(Spool.Dir, Spool.Queue + "-*.ps"), Spool.JobText));
            Assert.Contains("营业报表", text);
            Assert.Contains("畅销报表", text);
        }

        /// <summary>
        /// 只写了时的时间（没有“:分”）：服务未启动（isCheck 为 false），AutoPrint、CheckDateTime 各查看一次便返回。
        /// AutoPrint 在服务的线程上抛出异常会结束整个服务进程；CheckDateTime 出错时就查不到其后的备份时间
        /// </summary>
        [Fact]
        public void TimesWithoutMinutesEndNothing()
        {
            // Two hours ahead, wrapping past midnight by % 24, so neither printing nor backup is
            // due now.
            string hour = ((DateTime.Now.Hour + 2) % 24).ToString();
            ConfigService.SetValue("autoPrintTime", hour);
            ConfigService.SetValue("dataBackupEnabled", "1");
            ConfigService.SetValue("dataBackupTime", hour + "," + hour + ":30");
            AlraVan service = new AlraVan();
            int before = Log().Length;
            foreach (string method in new[] { "LoadConfig", "AutoPrint", "CheckDateTime" })
            {
                // Invokes the private methods directly, LoadConfig first, on a service that was
                // never started.
                typeof(AlraVan).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            }
            // The hour-only values must not lead to an index error in the log.
            Assert.DoesNotContain("Index was outside the bounds of the array", Log().Substring(before));
        }

        [Fact]
        public void PrintReportPrintsTheBusinessDayBeforeThePrintNotBeforeTheStart()
        {
            PrintReportsTo("Revenue");
            ConfigService.Init();
            // BusBeginTime is moved two days back; the printed range must still be yesterday 08:00
            // to today 08:00, the one business day before the print.
            ConfigService.BusBeginTime = ConfigService.BusBeginTime.AddDays(-2);
            typeof(AlraVan).GetMethod("PrintReport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AlraVan(), null);
            DateTime start = DateTime.Today.AddDays(-1).AddHours(8);
            Assert.Contains("日期：" + start + " ～ " + start.AddDays(1), Spool.JobText(Spool.WaitJob()));
        }

        [Fact]
        public void BackupDumpsTheDatabaseAtTheSetMinuteAndKeepsTheNewestFiles()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
            // Two older backups with prefix 0001 and 12-digit stamps; their names sort before any
            // backup made today.
            File.WriteAllText(Path.Combine(dir, "0001.200101120000.fendanor"), "");
            File.WriteAllText(Path.Combine(dir, "0001.200102120000.fendanor"), "");
            ConfigService.SetValue("dataBackupEnabled", "1");
            // Keep at most 2 backup files.
            ConfigService.SetValue("dataBackupSaveNum", "2");
            SetToThisMinute("dataBackupTime");
            // The greatest path is the newest backup, since the names differ only in their
            // timestamp digits.
            Func<string> newest = () => Directory.GetFiles(dir).Max();
            using (new Service())
            {
                // The dump is complete once the newest file holds mysqldump's closing line.
                Assert.True(Until(() => File.ReadAllText(newest()).Contains("-- Dump completed"), 30));
            }
            Assert.Matches(@"^0001\." + DateTime.Now.ToString("yyMMdd") + @"\d{6}\.fendanor$", Path.GetFileName(newest()));
            Assert.Contains("CREATE TABLE `houserecord`", File.ReadAllText(newest()));
            // Only the newer old file and the new dump remain; the oldest was removed to keep 2.
            Assert.Equal(new[] { "0001.200102120000.fendanor", Path.GetFileName(newest()) }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void MobileUploadSendsSettledBillsAndRoomStatesToTheMobileHost()
        {
            using (CloudServer cloud = new CloudServer())
            {
                ConfigService.SetValue("mobileViewEnabled", "1");
                Db.Exec("insert into houseinfo(houseId,houseName,houseType,state) values(0,'大厅',1,0),(101,'一号',1,0)"); // 0 号没有绑定行
                // Room 101 is locked; room 0 has no binding row and must still be uploaded with
                // isLock 0.
                Db.Exec("insert into housebind(houseId,isLock) values(101,1)");
                // A settled record (state 0, calState 3) with no member card and pay0 50.
                ShopData.Record(101, 0, 3, "");
                using (new Service())
                {
                    // Waits up to 20 s for the record to be marked isUpload and for both rooms to
                    // reach the cloud.
                    Assert.True(Until(() => Db.Scalar("select isUpload from houserecord") == "1" && cloud.Data["houses"].Count() == 2, 20));
                }
                JObject data = cloud.Data;
                // Bills are keyed by 0001/ plus the record's sno, rooms by 0001/ plus houseId.
                JToken bill = data["bills"]["0001/" + Db.Scalar("select sno from houserecord")];
                Assert.Equal("101", (string)bill["houseId"]);
                Assert.Equal("50.00", (string)bill["pay0"]);
                Assert.Equal("一号", (string)data["houses"]["0001/101"]["houseName"]);
                Assert.Equal("1", (string)data["houses"]["0001/101"]["isLock"]);
                Assert.Equal("0", (string)data["houses"]["0001/0"]["isLock"]);
            }
        }

        [Fact]
        public void MemberSyncSharesMemberBillsAndRecharges()
        {
            using (CloudServer cloud = new CloudServer())
            {
                ConfigService.SetValue("memberSyncEnabled", "1");
                // Member 0001 with score 0 and balance 0, a settled record charged to card 0001,
                // and a recharge of 100 with a resulting balance of 300.
                ShopData.Member(0, 0);
                int paid = ShopData.Record(101, 0, 3, "0001");
                Db.Exec("insert into rechargerecord(cardNo,`time`,rechMoney,money,userId) values('0001',now(),100,300,1)");
                using (new Service())
                {
                    // Within 20 s the service must set isShare on the record and isUpload on the
                    // recharge.
                    Assert.True(Until(() => Db.Scalar("select isShare from houserecord") == "1" && Db.Scalar("select isUpload from rechargerecord") == "1", 20));
                }
                JObject data = cloud.Data;
                // Consumes are keyed by record id and recharges by recharge row id, each prefixed
                // with 0001/; the expected userName for user 1 is 管理员.
                Assert.Equal("Zhang", (string)data["consumes"]["0001/" + paid]["name"]);
                Assert.Equal("管理员", (string)data["consumes"]["0001/" + paid]["userName"]);
                Assert.Equal("100.00", (string)data["recharges"]["0001/" + Db.Scalar("select id from rechargerecord")]["rechargeMoney"]);
            }
        }
    }
}
