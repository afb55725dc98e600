/*
 * Runs as a Windows service that starts background polling threads chosen by configuration flags:
 * scheduled database dumps, uploads of order and room records to a mobile host, sharing of member
 * consumption and recharge records with a sync server, periodic settlement and reservation
 * cleanup, a daily report print, and a self-hosted HTTP API for the electronic menu. Each polling
 * loop repeats until OnStop clears isCheck, and it logs exceptions instead of letting them end its
 * thread. The upload threads share the static ApiConfig.ApiHost, so each one sets it and posts
 * inside apiLock. LoadConfig runs before any thread starts because the backup thread reads the
 * fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.IO;
using System.Net;
using System.Data;
using System.ServiceProcess;
using System.Threading;
using System.Web.Http;
using log4net;
using log4net.Config;
using Fendanor.Data;
using Fendanor.Utility;
using Fendanor.Web;
using Fendanor.Web.Models;
using System.Web.Http.SelfHost;
using Newtonsoft.Json.Linq;

namespace Fendanor.WindowsService
{
    /// <summary>
    /// Service class registered under the name AlraVan; one instance owns all thread handles, the
    /// shared service objects and the backup settings.
    /// </summary>
    public class AlraVan : ServiceBase
    {
        #region 全局变量
        /// <summary>
        /// Time of the very first backup or of the latest backup fired from slot 0. OnStart resets
        /// it to null, so a restarted service backs up at its next matching slot without checking
        /// the day interval.
        /// </summary>
        private DateTime? prevBackupTime = null;
        /// <summary>
        /// Thread handles are only stored here; OnStop never joins them and relies on IsBackground
        /// and the isCheck flag instead.
        /// </summary>
        private Thread taskThread;
        private Thread uploadThread;
        private Thread uploadThread2;
        private Thread checkTimeThread;
        private Thread shareMemberThread;
        private Thread shareRechargeThread;
        private Thread autoPrintThread;
        private Thread emenuThread;
        /// <summary>
        /// Assigned by EMenuService on its own thread and closed by OnStop; it stays null when the
        /// electronic menu is disabled.
        /// </summary>
        private HttpSelfHostServer httpServer;
        /// <summary>
        /// Created once in the constructor and used by several worker threads at the same time;
        /// some loops create it again if it is null.
        /// </summary>
        private AlraVanService tss;
        /// <summary>
        /// Used by UploadHouseInfo to choose the member type that prices a room's order total.
        /// </summary>
        private MemberRuleService mrs;
        private OrderService os;
        //mysql命令地址
        private string mysqlBin = string.Empty;
        //备份地址
        private string backupPath = string.Empty;
        //备份时间
        private string[] backupTimeList = new string[24];
        //备份间隔天数
        private int backupDays = 0;
        //每次备份份数
        private int backupNum = 0;
        //本地文件保存份数
        private int backupSaveNum = 0;
        //线程运行标志
        private bool isCheck = false;
        //上传地址 ApiConfig.ApiHost 为各上传线程共用：设定与请求同在此锁内
        private static readonly object apiLock = new object();
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region 构造函数       
        /// <summary>
        /// Creates the shared service objects once. The flags accept stop and shutdown but not
        /// pause/continue, and AutoLog has ServiceBase write start and stop entries to the event
        /// log.
        /// </summary>
        public AlraVan()
        {
            InitializeComponent();
            tss = new AlraVanService();
            mrs = new MemberRuleService();
            os = new OrderService();            
            AutoLog = true;
            CanShutdown = true;
            CanStop = true;
            CanPauseAndContinue = false;
        }
        #endregion

        #region 服务启动停止
        protected override void OnStart(string[] args)
        {
            // Must run first: it initializes ConfigService, whose flags decide which threads start
            // below, and it fills the backup fields that CheckDateTime reads.
            LoadConfig();
            //数据库备份线程
            prevBackupTime = null;
            // Set before any thread starts. The loops are do/while, so each runs at least one full
            // pass and then exits after OnStop clears this flag.
            isCheck = true;
            if (ConfigService.AutoBackupEnabled)
            {
                taskThread = new Thread(new ThreadStart(CheckDateTime));
                // Background threads do not keep the process alive, so the service can end without
                // waiting for a loop that is asleep.
                taskThread.IsBackground = true;
                taskThread.Start();
            }
            //开台订单上传线程
            if (ConfigService.MobileEnabled)
            {
                uploadThread = new Thread(new ThreadStart(CheckHouseRecord));
                uploadThread.IsBackground = true;
                uploadThread.Start();
                uploadThread2 = new Thread(new ThreadStart(CheckHouseInfo));
                uploadThread2.IsBackground = true;
                uploadThread2.Start();
            }
            //自动结算或删除预定
            if (ConfigService.AutoCalTime >= 0 || ConfigService.AutoCancelReserve >= 0)
            {
                // A negative value disables a feature, so this thread runs when either automatic
                // settlement or reservation cancellation is zero or more.
                checkTimeThread = new Thread(new ThreadStart(AutoCheckTime));
                checkTimeThread.IsBackground = true;
                checkTimeThread.Start();
            }
            //会员共享
            if (ConfigService.MemberSyncEnabled)
            {
                shareMemberThread = new Thread(new ThreadStart(ShareMemberRecord));
                shareMemberThread.IsBackground = true;
                shareMemberThread.Start();
                shareRechargeThread = new Thread(new ThreadStart(ShareRechargeRecord));
                shareRechargeThread.IsBackground = true;
                shareRechargeThread.Start();
            }
            // 自动打印报表
            if (ConfigService.AutoPrintTime != string.Empty)
            {
                // Starts only when a print time is configured; AutoPrint parses that time once, at
                // thread start.
                autoPrintThread = new Thread(new ThreadStart(AutoPrint));
                autoPrintThread.IsBackground = true;
                autoPrintThread.Start();
            }
            //打开电子菜单
            if (ConfigService.EMenuEnabled)
            {
                // This thread only opens the HTTP server and then ends. The server keeps listening
                // until OnStop closes it.
                emenuThread = new Thread(new ThreadStart(EMenuService));
                emenuThread.IsBackground = true;
                emenuThread.Start();
            }
            AppUtility.LogInfo(this.GetType(), "雀友服务已启动！");
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        protected override void OnStop()
        {
            // Worker loops see this only after their current sleep, which lasts up to 3 minutes in
            // CheckHouseInfo; OnStop returns without waiting for them.
            isCheck = false;
            //关闭电子菜单服务
            if (httpServer != null)
            {
                // Blocks until the self-hosted server has finished closing, then disposes it.
                httpServer.CloseAsync().Wait();
                httpServer.Dispose();
            }
            AppUtility.LogInfo(this.GetType(), "雀友服务已停止！");
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                // Raises the process-wide limit on concurrent outgoing connections per host.
                ServicePointManager.DefaultConnectionLimit = 200;
                //可执行文件路径
                mysqlBin = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "mysql\\bin\\";
                // Must come before every ConfigService read here and in OnStart.
                ConfigService.Init();
                if (ConfigService.AutoBackupEnabled)
                {
                    //数据库备份时间及间隔天数
                    string backupTime = ConfigService.GetValue("dataBackupTime").Trim();
                    if (!string.IsNullOrEmpty(backupTime))
                    {
                        // Replaces the 24-slot default with one entry per comma-separated time.
                        // For example, "02:00,14:00" gives two slots, each read as hour:minute.
                        backupTimeList = backupTime.Split(',');
                    }
                    // int.TryParse leaves 0 for a missing or non-numeric value, and the checks
                    // below turn 0 into a default.
                    int.TryParse(ConfigService.GetValue("dataBackupDays"), out backupDays);
                    //每次备份个数
                    int.TryParse(ConfigService.GetValue("dataBackupNum"), out backupNum);
                    //本地文件保存个数
                    int.TryParse(ConfigService.GetValue("dataBackupSaveNum"), out backupSaveNum);
                    //备份路径
                    backupPath = ConfigService.GetValue("dataBackupPath").Trim();
                    if (backupPath == string.Empty)
                    {
                        backupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "backup\\";
                    }
                    // With no configured time, slot 0 of the default array gets 12:00. The other
                    // 23 slots stay null, and CheckDateTime skips them.
                    if (backupTime == string.Empty)
                    {
                        backupTime = "12:00";
                        backupTimeList[0] = backupTime;
                    }
                    // Zero or negative values fall back to these defaults: back up every 1 day,
                    // write 1 dump per run, keep 7 files.
                    if (backupDays <= 0)
                    {
                        backupDays = 1;
                    }
                    if (backupNum <= 0)
                    {
                        backupNum = 1;
                    }
                    if (backupSaveNum <= 0)
                    {
                        backupSaveNum = 7;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves the fields that were not yet assigned at their earlier values,
                // and OnStart still goes on to start threads.
                AppUtility.LogError(this.GetType(), ex);
            }
        }
        #endregion       

        #region 数据库备份
        /// <summary>
        /// 检查数据库备份时间
        /// </summary>
        private void CheckDateTime()
        {
            // Time of the latest backup from any slot. It is used only for the 10-minute guard;
            // prevBackupTime drives the day-interval check.
            DateTime? prevBackupTime1 = null;
            TimeSpan ts;
            DateTime curTime;
            int hour = 0;
            int month = 0;
            int day = 0;
            string bt = string.Empty;
            // Polls every 3 seconds, so a matching minute is seen about 20 times; the guards below
            // let only one backup through per slot in that minute.
            do
            {
                try
                {
                    curTime = DateTime.Now;
                    //备份时间
                    hour = 0;
                    month = 0;
                    day = 0;
                    for (int i = 0; i < backupTimeList.Length; i++)
                    {
                        bt = backupTimeList[i];
                        if (string.IsNullOrEmpty(bt))
                        {
                            continue;
                        }
                        // The part before ':' is parsed into month and the part after it into day.
                        // A malformed entry parses to 0 and 0, which matches 00:00.
                        int.TryParse(bt.Split(':')[0], out month);
                        int.TryParse(bt.Split(':').Length > 1 ? bt.Split(':')[1] : string.Empty, out day);
                        if (curTime.Hour == month && curTime.Minute == day)
                        {
                            // No backup since start: back up at the first matching slot and start
                            // both timers.
                            if (!prevBackupTime.HasValue)
                            {
                                DoBackup();
                                prevBackupTime = curTime;
                                prevBackupTime1 = curTime;
                            }
                            else
                            {
                                ts = curTime - prevBackupTime.Value;
                                // Later backups need at least backupDays full days since
                                // prevBackupTime or a new calendar date. For example, with
                                // backupDays 3 and prevBackupTime at 02:00 yesterday, today's
                                // 02:00 slot still passes because the date changed.
                                if (ts.TotalDays >= backupDays || curTime.Date != prevBackupTime.Value.Date)
                                {
                                    // A slot other than 0 does not move prevBackupTime, so the
                                    // date test keeps passing for the rest of that minute. This
                                    // guard stops a dump on every later 3-second poll.
                                    if ((curTime - prevBackupTime1.Value).TotalMinutes >= 10)
                                    {
                                        DoBackup();
                                        prevBackupTime1 = curTime;
                                        // Only slot 0 advances prevBackupTime, so the day interval
                                        // is measured from the first listed time.
                                        if (i == 0)
                                        {
                                            prevBackupTime = curTime;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                // DoBackup catches its own errors, so a failed dump is still recorded as done in
                // the timers above.
                Thread.Sleep(3000);
            }
            while (isCheck);
        }

        /// <summary>
        /// 数据库备份
        /// </summary>
        private void DoBackup()
        {
            try
            {
                // sb2 builds the single-dump path from backupPath, ShopNum and the current time as
                // yyMMddHHmmss, so one shop's files sort by name in time order.
                StringBuilder sb1 = new StringBuilder();
                StringBuilder sb2 = new StringBuilder();
                sb2.Append(backupPath);
                sb2.AppendFormat("\\{0}.{1}.fendanor", ConfigService.ShopNum, DateTime.Now.ToString("yyMMddHHmmss"));
                string filePath = string.Empty;
                //删除过期文件                
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
                else
                {
                    string[] fileNames = Directory.GetFiles(backupPath);
                    // Counts every file in the folder, not only dumps.
                    if (fileNames.Length >= backupSaveNum)
                    {
                        string temp = string.Empty;
                        // Bubble sort in descending string order, which puts the newest
                        // timestamped names first.
                        for (int i = 0; i < fileNames.Length - 1; i++)
                        {
                            for (int j = 0; j < fileNames.Length - 1 - i; j++)
                            {
                                if (fileNames[j].CompareTo(fileNames[j + 1]) < 0)
                                {
                                    temp = fileNames[j + 1];
                                    fileNames[j + 1] = fileNames[j];
                                    fileNames[j] = temp;
                                }
                            }
                        }
                        // Keeps the first backupSaveNum - 1 names and deletes the rest, which
                        // leaves room for the dump about to be written. For example, with
                        // backupSaveNum 7 and 9 files, 6 are kept and 3 deleted.
                        for (int i = 0; i < fileNames.Length; i++)
                        {
                            if (i >= backupSaveNum - 1)
                                File.Delete(fileNames[i]);
                        }
                    }
                }

                // The argument list ends with -r, so the quoted file path appended to it becomes
                // the output file of the command passed to AppUtility.StartCmd along with
                // mysqlBin.
                sb1.Append("mysqldump --quick --host=127.0.0.1 --default-character-set=utf8 --lock-tables --verbose --force --port=3308 -R -u root -pYOUR_DB_PASSWORD queyou -r");
                // Several dumps per run each get a suffix after the timestamp; backupNum 2 yields
                // names ending _1 and _2. The timestamp is read again for each file.
                if (backupNum > 1)
                {
                    string filePath2 = string.Empty;
                    for (int i = 0; i < backupNum; i++)
                    {
                        filePath2 = string.Format("{0}\\{1}.{2}_{3}.fendanor", backupPath, ConfigService.ShopNum, DateTime.Now.ToString("yyMMddHHmmss"), i + 1);
                        AppUtility.StartCmd(mysqlBin, sb1.ToString() + string.Format("\"{0}\"", filePath2), false);
                    }
                }
                else
                {
                    AppUtility.StartCmd(mysqlBin, sb1.ToString() + string.Format("\"{0}\"", sb2.ToString()), false);
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
        }
        #endregion

        #region 上传开台订单
        /// <summary>
        /// Every 10 seconds, reads rows from tss.GetHouseRecord and uploads them one at a time. A
        /// failed upload pauses 3 seconds before the next row, and an exception, such as a response
        /// that is not JSON, ends the pass for the remaining rows.
        /// </summary>
        private void CheckHouseRecord()
        {
            DataTable dt = new DataTable();
            do
            {
                try
                {
                    if (tss == null)
                    {
                        tss = new AlraVanService();
                    }
                    dt = tss.GetHouseRecord();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        bool uploadOk = UploadOrder(dt.Rows[i]);
                        if (!uploadOk)
                        {
                            Thread.Sleep(3000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                Thread.Sleep(10000);
            }
            while (isCheck);
        }

        /// <summary>
        /// 上传开台订单
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private bool UploadOrder(DataRow dr)
        {
            bool uploadOk = false;
            string startDate = string.Empty;
            string endDate = string.Empty;
            string houseMoney = string.Empty;
            string productMoney = string.Empty;
            string totalMoney = string.Empty;
            string preferen = string.Empty;
            string pay0 = string.Empty;
            string pay1 = string.Empty;
            string pay2 = string.Empty;
            string pay3 = string.Empty;
            string pay4 = string.Empty;
            string pay5 = string.Empty;
            // Null columns become empty strings; dates are sent as yyyy-MM-dd HH:mm:ss.
            if (dr["startDate"] != DBNull.Value)
            {
                startDate = Convert.ToDateTime(dr["startDate"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (dr["endDate"] != DBNull.Value)
            {
                endDate = Convert.ToDateTime(dr["endDate"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (dr["houseMoney"] != DBNull.Value)
            {
                houseMoney = dr["houseMoney"].ToString();
            }
            if (dr["productMoney"] != DBNull.Value)
            {
                productMoney = dr["productMoney"].ToString();
            }
            if (dr["totalMoney"] != DBNull.Value)
            {
                totalMoney = dr["totalMoney"].ToString();
            }
            if (dr["preferen"] != DBNull.Value)
            {
                preferen = dr["preferen"].ToString();
            }
            if (dr["pay0"] != DBNull.Value)
            {
                pay0 = dr["pay0"].ToString();
            }
            if (dr["pay1"] != DBNull.Value)
            {
                pay1 = dr["pay1"].ToString();
            }
            if (dr["pay2"] != DBNull.Value)
            {
                pay2 = dr["pay2"].ToString();
            }
            if (dr["pay3"] != DBNull.Value)
            {
                pay3 = dr["pay3"].ToString();
            }
            if (dr["pay4"] != DBNull.Value)
            {
                pay4 = dr["pay4"].ToString();
            }
            if (dr["pay5"] != DBNull.Value)
            {
                pay5 = dr["pay5"].ToString();
            }

            //参数
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Form fields for forPhoneUpload.php with aim addBill. The row's sno is sent as
            // orderId, while its id is kept for marking the row after success.
            dict.Add("shopNum", ConfigService.ShopNum);
            dict.Add("aim", "addBill");
            dict.Add("orderId", dr["sno"].ToString());
            dict.Add("houseId", dr["houseId"].ToString());
            dict.Add("startDate", startDate);
            dict.Add("endDate", endDate);
            dict.Add("state", dr["state"].ToString());
            dict.Add("houseMoney", houseMoney);
            dict.Add("productMoney", productMoney);
            dict.Add("totalMoney", totalMoney);
            dict.Add("preferen", preferen);
            dict.Add("pay0", pay0);
            dict.Add("pay1", pay1);
            dict.Add("pay2", pay2);
            dict.Add("pay3", pay3);
            dict.Add("pay4", pay4);
            dict.Add("pay5", pay5);
            dict.Add("deviceId", AppUtility.GetMACAddress());
            string result;
            // Setting ApiHost and posting inside the same lock stops a member-sharing thread from
            // switching the host to the sync server between the two steps.
            lock (apiLock)
            {
                ApiConfig.ApiHost = ConfigService.MobileHost;
                result = ApiUtil.BuildPostRequest(dict, "forPhoneUpload.php");
            }
            string code = string.Empty;
            // An empty response leaves code empty. A non-empty body must be JSON with a Result
            // property; otherwise an exception propagates to the caller's loop.
            if (result != string.Empty)
            {
                JObject jo = JObject.Parse(result);
                code = jo["Result"].ToString();
            }
            // Only Result 1 marks the row through UpdateHouseRecord. Any other code leaves the row
            // unmarked and returns false.
            if (code == "1")
            {
                uploadOk = true;
                tss.UpdateHouseRecord(dr["id"].ToString());
            }
            return uploadOk;
        }
        #endregion

        #region 上传开台信息
        /// <summary>
        /// Every 3 minutes, sends the current state of each row from tss.GetHouseInfo and pauses 5
        /// seconds after a failed row.
        /// </summary>
        private void CheckHouseInfo()
        {
            DataTable dt = new DataTable();
            do
            {
                try
                {
                    dt = tss.GetHouseInfo();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        bool uploadOk = UploadHouseInfo(dt.Rows[i]);
                        if (!uploadOk)
                        {
                            Thread.Sleep(5000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                Thread.Sleep(180000);
            } 
            while (isCheck);
        }

        /// <summary>
        /// 上传开台信息
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private bool UploadHouseInfo(DataRow dr)
        {
            bool uploadOk = false;
            //参数
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("shopNum", ConfigService.ShopNum);
            dict.Add("aim", "update");
            dict.Add("houseNum", dr["houseId"].ToString());
            dict.Add("houseName", dr["houseName"].ToString());
            dict.Add("houseImage", dr["imageFolder"].ToString());
            dict.Add("houseState", dr["state"].ToString());
            // isLock is sent as 1 only for a non-null true value, otherwise as 0.
            dict.Add("isLock", dr["isLock"] != DBNull.Value && Convert.ToBoolean(dr["isLock"]) ? "1" : "0");
            dict.Add("deviceId", AppUtility.GetMACAddress());
            // Convert.ToInt32 throws on a non-numeric state, which ends the caller's pass.
            int state = Convert.ToInt32(dr["state"].ToString());
            int recordId = 0;
            bool hasFood = false;
            bool hasCurTime = false;
            bool hasMemberCard = false;
            if (dr["hasFood"] != DBNull.Value)
            {
                hasFood = Convert.ToBoolean(dr["hasFood"]);
            }
            hasCurTime = dr["startDate"] != null && dr["startDate"] != DBNull.Value;
            // Without a recordId, recordId stays 0 and hasMemberCard stays false; the order detail
            // and total are still queried with 0.
            if (dr["recordId"] != null && dr["recordId"] != DBNull.Value)
            {
                recordId = Convert.ToInt32(dr["recordId"].ToString());
                hasMemberCard = dr["cardId"] != null && dr["cardId"] != DBNull.Value && dr["cardId"].ToString() != string.Empty;
            }
            string openTime = string.Empty;
            // For state 1, openTime is the record's start time when the row has both a record and
            // a start date. For state 2, it is the time returned by tss.GetReserveTime. Otherwise
            // it stays empty.
            if (state == 1 && recordId > 0 && hasCurTime)
            {
                openTime = Convert.ToDateTime(dr["startDate"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if (state == 2)
            {
                object obj = tss.GetReserveTime(dr["houseId"].ToString());
                if (obj != null && obj != DBNull.Value)
                {
                    openTime = Convert.ToDateTime(obj).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            string productName = string.Empty;
            string productNum = string.Empty;
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            DataTable dtProduct = tss.GetOrderDetail(recordId);
            decimal totalMoney = 0;
            //会员类名
            int typeId = 0;
            // The total is priced with the card's member type when the row has a card, and
            // otherwise with the id from mrs.GetMemberRuleAll().
            if (hasMemberCard)
            {
                typeId = mrs.GetMemberTypeId(dr["cardId"].ToString());
            }
            else
            {
                typeId = mrs.GetMemberRuleAll().id;
            }
            totalMoney = os.GetTotalProMoney(recordId, typeId, false);
            // Product names and counts are joined in the same order with ':'. For example, rows A
            // with count 2 and B with count 1 give A:B and 2:1 once the trailing colon is cut.
            for (int j = 0; j < dtProduct.Rows.Count; j++)
            {
                sb.Append(dtProduct.Rows[j]["prodName"].ToString()).Append(":");
                sb2.Append(dtProduct.Rows[j]["count"].ToString()).Append(":");
            }
            if (sb.Length > 0)
            {
                productName = sb.ToString();
                productNum = sb2.ToString();
                productName = productName.Substring(0, productName.Length - 1);
                productNum = productNum.Substring(0, productNum.Length - 1);
            }
            dict.Add("openTime", openTime);
            dict.Add("productName", productName);
            dict.Add("productNum", productNum);
            dict.Add("hasFood", hasFood ? "1" : "0");
            dict.Add("productTotalMoney", totalMoney.ToString());
            int num = 0;
            // Result 2 repeats the same post at once, with at most 3 attempts in all. Result 1 is
            // success, and any other code stops with false. No local row is updated on success.
            do
            {
                //提交            
                string result;
                lock (apiLock)
                {
                    ApiConfig.ApiHost = ConfigService.MobileHost;
                    result = ApiUtil.BuildPostRequest(dict, "forPhoneUpload.php");
                }
                string code = string.Empty;
                if (result != string.Empty)
                {
                    JObject jo = JObject.Parse(result);
                    code = jo["Result"].ToString();
                }
                if (code == "2")
                {
                    num += 1;
                }
                else
                {
                    if (code == "1")
                    {
                        uploadOk = true;
                    }
                    break;
                }
            }
            while (num < 3);
            return uploadOk;
        }
        #endregion

        #region 检查预结余预定
        /// <summary>
        /// Every 10 seconds, runs automatic settlement and then reservation cleanup; if the first
        /// throws, the second is skipped for that pass.
        /// </summary>
        private void AutoCheckTime()
        {
            do
            {
                try
                {
                    if (tss == null)
                    {
                        tss = new AlraVanService();
                    }
                    tss.AutoCalTime();
                    tss.AutoDeleteReserve();
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                Thread.Sleep(10000);
            }
            while (isCheck);
        }
        #endregion

        #region 会员数据共享

        /// <summary>
        /// 上传消费记录
        /// </summary>
        private void ShareMemberRecord()
        {
            DataTable dt = new DataTable();
            do
            {
                try
                {
                    if (tss == null)
                    {
                        tss = new AlraVanService();
                    }
                    // Same pattern as CheckHouseRecord: a pass every 10 seconds, with a 3-second
                    // pause after each failed row.
                    dt = tss.GetMemberRecord();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        bool uploadOk = UploadMemberRecord(dt.Rows[i]);
                        if (!uploadOk)
                        {
                            Thread.Sleep(3000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                Thread.Sleep(10000);
            }
            while (isCheck);
        }

        /// <summary>
        /// 上传会员消费记录
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private bool UploadMemberRecord(DataRow dr)
        {
            bool uploadOk = false;
            string id = string.Empty;
            string cardId = string.Empty;
            string name = string.Empty;
            string cheTime = string.Empty;
            string userName = string.Empty;
            string pay0 = string.Empty;
            string pay1 = string.Empty;
            string pay2 = string.Empty;
            string pay3 = string.Empty;
            string pay4 = string.Empty;
            string pay5 = string.Empty;
            if (dr["id"] != DBNull.Value)
            {
                id = dr["id"].ToString();
            }
            if (dr["cardId"] != DBNull.Value)
            {
                cardId = dr["cardId"].ToString();
            }
            if (dr["name"] != DBNull.Value)
            {
                name = dr["name"].ToString();
            }
            if (dr["checkoutTime"] != DBNull.Value)
            {
                cheTime = dr["checkoutTime"].ToString();
            }
            if (dr["userName"] != DBNull.Value)
            {
                userName = dr["userName"].ToString();
            }
            if (dr["pay0"] != DBNull.Value)
            {
                pay0 = dr["pay0"].ToString();
            }
            if (dr["pay1"] != DBNull.Value)
            {
                pay1 = dr["pay1"].ToString();
            }
            if (dr["pay2"] != DBNull.Value)
            {
                pay2 = dr["pay2"].ToString();
            }
            if (dr["pay3"] != DBNull.Value)
            {
                pay3 = dr["pay3"].ToString();
            }
            if (dr["pay4"] != DBNull.Value)
            {
                pay4 = dr["pay4"].ToString();
            }
            if (dr["pay5"] != DBNull.Value)
            {
                pay5 = dr["pay5"].ToString();
            }
            //参数
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // checkoutTime is sent as consumeTime in its default ToString form, not in the fixed
            // format UploadOrder uses.
            dict.Add("id", id);
            dict.Add("shopNum", ConfigService.ShopNum);
            dict.Add("cardNo", cardId);
            dict.Add("name", name);
            dict.Add("consumeTime", cheTime);
            dict.Add("userName", userName);
            dict.Add("pay0", pay0);
            dict.Add("pay1", pay1);
            dict.Add("pay2", pay2);
            dict.Add("pay3", pay3);
            dict.Add("pay4", pay4);
            dict.Add("pay5", pay5);
            string result;
            lock (apiLock)
            {
                // Member records go to MemberSyncServer, so the host is switched inside the lock
                // just as for mobile uploads.
                ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                result = ApiUtil.BuildPostRequest(dict, "member/addConsume.php");
            }
            string code = string.Empty;
            if (result != string.Empty)
            {
                JObject jo = JObject.Parse(result);
                code = jo["Result"].ToString();
            }
            // On Result 1, the row is marked by its id through UpdateMemberRecord; a null id
            // column is sent and marked as an empty string.
            if (code == "1")
            {
                uploadOk = true;
                tss.UpdateMemberRecord(id);
            }
            return uploadOk;
        }

        /// <summary>
        /// 上传储值记录
        /// </summary>
        private void ShareRechargeRecord()
        {
            DataTable dt = new DataTable();
            do
            {
                try
                {
                    if (tss == null)
                    {
                        tss = new AlraVanService();
                    }
                    // Same pass as ShareMemberRecord, over tss.GetRechargeRecord rows.
                    dt = tss.GetRechargeRecord();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        bool uploadOk = UploadRechargeRecord(dt.Rows[i]);
                        if (!uploadOk)
                        {
                            Thread.Sleep(3000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                Thread.Sleep(10000);
            }
            while (isCheck);
        }

        /// <summary>
        /// 上传会员储值记录
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private bool UploadRechargeRecord(DataRow dr)
        {
            bool uploadOk = false;
            string id = string.Empty;
            string cardId = string.Empty;
            string name = string.Empty;
            string date = string.Empty;
            string userName = string.Empty;
            string income = string.Empty;
            string money = string.Empty;
            string expense = string.Empty;
            if (dr["id"] != DBNull.Value)
            {
                id = dr["id"].ToString();
            }
            if (dr["cardNo"] != DBNull.Value)
            {
                cardId = dr["cardNo"].ToString();
            }
            if (dr["name"] != DBNull.Value)
            {
                name = dr["name"].ToString();
            }
            if (dr["time"] != DBNull.Value)
            {
                date = dr["time"].ToString();
            }
            if (dr["userName"] != DBNull.Value)
            {
                userName = dr["userName"].ToString();
            }
            if (dr["rechMoney"] != DBNull.Value)
            {
                income = dr["rechMoney"].ToString();
            }
            if (dr["money"] != DBNull.Value)
            {
                money = dr["money"].ToString();
            }
            if (dr["returnMoney"] != DBNull.Value)
            {
                expense = dr["returnMoney"].ToString();
            }
            //参数
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("id", id);
            dict.Add("shopNum", ConfigService.ShopNum);
            // Column renames: time becomes rechargeTime, rechMoney becomes rechargeMoney and
            // returnMoney becomes rechargeReturn.
            dict.Add("cardNo", cardId);
            dict.Add("name", name);
            dict.Add("rechargeTime", date);
            dict.Add("rechargeMoney", income);
            dict.Add("rechargeReturn", expense);
            dict.Add("userName", userName);
            dict.Add("money", money);
            string result;
            lock (apiLock)
            {
                ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                result = ApiUtil.BuildPostRequest(dict, "member/addRecharge.php");
            }
            string code = string.Empty;
            if (result != string.Empty)
            {
                JObject jo = JObject.Parse(result);
                code = jo["Result"].ToString();
            }
            // Only Result 1 marks the recharge row through UpdateRechargeRecord.
            if (code == "1")
            {
                uploadOk = true;
                tss.UpdateRechargeRecord(id);
            }
            return uploadOk;
        }
        #endregion

        #region 自动打印报表
        /// <summary>
        /// 自动打印报表
        /// </summary>
        private void AutoPrint()
        {
            // The print time is read and parsed once, when the thread starts, so a later change to
            // ConfigService.AutoPrintTime takes effect only after a restart.
            DateTime? prevTime = null;
            int hour = 0;
            int month = 0;
            string[] autoPrintTime = ConfigService.AutoPrintTime.Split(':');
            // The hour goes into hour and the minute into month; a non-numeric part becomes 0.
            int.TryParse(autoPrintTime[0], out hour);
            int.TryParse(autoPrintTime.Length > 1 ? autoPrintTime[1] : string.Empty, out month);
            do
            {
                try
                {
                    DateTime curTime = DateTime.Now;
                    if (curTime.Hour == hour && curTime.Minute == month)
                    {
                        // The 10-minute guard lets only one print through during the matching
                        // minute, which the 3-second poll sees about 20 times.
                        if (!prevTime.HasValue || (curTime - prevTime.Value).TotalMinutes >= 10)
                        {
                            PrintReport();
                            prevTime = curTime;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.LogError(this.GetType(), ex);
                }
                Thread.Sleep(3000);
            }
            while (isCheck);
        }

        /// <summary>
        /// 打印报表
        /// </summary>
        private void PrintReport()
        {
            // Empty or repeated ids in the comma list are passed to Print as they are.
            string[] reportIds = ConfigService.AutoPrintReport.Split(',');
            ReportPrint rp = new ReportPrint();
            // The window covers one business day ending today. For example, a BusBeginTime of
            // 08:00 gives yesterday 08:00 to today 08:00.
            rp.StartTime = DateTime.Today.AddDays(-1).Add(ConfigService.BusBeginTime.TimeOfDay);
            rp.EndTime = rp.StartTime.Value.AddDays(1);
            // The same rp and window are used for every report, in list order.
            for (int i = 0; i < reportIds.Length; i++)
            {
                rp.Print(reportIds[i]);
            }
        }
        #endregion

        #region 电子菜单服务       
        /// <summary>
        /// 电子菜单
        /// </summary>
        private void EMenuService()
        {
            try
            {
                // Runs before the server opens, so requests never arrive before ResponseUtil is
                // set up.
                ResponseUtil.Init();
                string address = "http://localhost:" + ConfigService.EMenuPort + "/";
                HttpSelfHostConfiguration config = new HttpSelfHostConfiguration(address);
                httpServer = new HttpSelfHostServer(config);
                // With no supported media types, the XML formatter is never selected, so responses
                // are written as JSON.
                httpServer.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
                // Routes are tried in order. The first pattern fits only two segments after api,
                // so URLs with a proId or imgName fall through to the later routes.
                httpServer.Configuration.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
                httpServer.Configuration.Routes.MapHttpRoute("GetProductImageList", "api/{controller}/{action}/{proId}", new { proId = System.Web.Http.RouteParameter.Optional });
                httpServer.Configuration.Routes.MapHttpRoute("GetProductImage", "api/{controller}/{action}/{proId}/{imgName}", new { proId = System.Web.Http.RouteParameter.Optional });
                // Blocks this thread until the server is listening; a failure is logged, and the
                // other service threads keep running.
                httpServer.OpenAsync().Wait();
            }
            catch (Exception ex)
            {
                AppUtility.LogError("电子菜单服务启动失败", ex);
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer container when present, then lets ServiceBase release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the name by which the service control manager identifies this service.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // AlraVan
            // 
            ServiceName = "AlraVan";
        }
    }
}
