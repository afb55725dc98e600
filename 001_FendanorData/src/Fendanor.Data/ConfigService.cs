/*
 * Holds the application's settings as static properties and gives read and write access to the
 * sysconfig key/value table. Init must run first: it sets the MySqlHelper connection string that
 * every query here relies on. It then loads the whole table once and fills each property through
 * GetValueByKey, and leaves IsInit true only if no read or parse throws. SetValue writes one key,
 * GetValue reads one key straight from the database, and GetBillNo keeps a daily receipt counter
 * in the row billNo. CheckUpdate uses the ApiHost and SoftVersion values that Init loaded to ask
 * the API server for a newer version.
 */
using System;
using System.Collections.Generic;
using Fendanor.Model;
using System.Data;
using System.Xml;
using Fendanor.Utility;
using System.Threading;
using System.Net;
using MySql.Data.MySqlClient;

namespace Fendanor.Data
{
    /// <summary>
    /// Every member is static, so each setting is a single value shared by the whole process, and
    /// nothing here locks around it.
    /// </summary>
    public class ConfigService
    {
        #region 变量属性
        /**
         * 注册操作名称
         * 
         * */
        public static string RegActionName = "fendanor_register.php";

        /**
         * 升级操作名称
         * 
         * */
        public static string UpdateActionName = "talvatro.php";
        /**
         * 自动检测更新
         * 
         * */
        private static bool autoCheckUpdate;
        /// <summary>
        /// Init sets this from sysconfig key autoCheckUpdate being exactly "1". CheckUpdate does
        /// not consult it, so a caller must check it before calling.
        /// </summary>
        public static bool AutoCheckUpdate {
            get { return ConfigService.autoCheckUpdate; }
            set { ConfigService.autoCheckUpdate = value; }
        }

        /**
         * 是否初始化
         * 
         * */
        private static bool isInit;
        /// <summary>
        /// Init sets this to true as its last step and to false when it throws. A true value
        /// therefore means every assignment in the latest Init run completed.
        /// </summary>
        public static bool IsInit {
            get { return ConfigService.isInit; }
            set { ConfigService.isInit = value; }
        }

        /**
         * 店铺编号
         * 
         * */
        private static string shopNum;
        /// <summary>
        /// Init fills this from key shopNum. It holds an empty string when the key is absent,
        /// because GetValueByKey defaults to "".
        /// </summary>
        public static string ShopNum {
            get { return ConfigService.shopNum; }
            set { ConfigService.shopNum = value; }
        }
         /**
         * 店铺名称
         * 
         * */
        private static string shopName;
        public static string ShopName {
            get { return ConfigService.shopName; }
            set { ConfigService.shopName = value; }
        }

        /**
        * 店铺联系电话
        * 
        * */
        private static string shopPhone;
        public static string ShopPhone {
            get { return ConfigService.shopPhone; }
            set { ConfigService.shopPhone = value; }
        }

        /**
        * 店长
        * 
        * */
        private static string shopManager;
        public static string ShopManager {
            get { return ConfigService.shopManager; }
            set { ConfigService.shopManager = value; }
        }

        /**
        * 店长手机
        * 
        * */
        private static string shopManagerMobile;
        public static string ShopManagerMobile {
            get { return ConfigService.shopManagerMobile; }
            set { ConfigService.shopManagerMobile = value; }
        }

        /// <summary>
        /// This is a fixed value. Init does not read it from sysconfig or from the app config.
        /// </summary>
        public static readonly string Platform = "PC";

        /**
        * 店铺地址
        * 
        * */
        private static string shopAddress;
        public static string ShopAddress {
            get { return ConfigService.shopAddress; }
            set { ConfigService.shopAddress = value; }
        }

        /**
        * 店铺区域
        * 
        * */
        private static string shopAddressCode;
        public static string ShopAddressCode {
            get { return ConfigService.shopAddressCode; }
            set { ConfigService.shopAddressCode = value; }
        }

        /**
       * 乐台球服务器
       * 
       * */
        private static string leFendanorServer;
        /// <summary>
        /// Init loads this from key leFendanorServer. It is an empty string when the key is
        /// missing.
        /// </summary>
        public static string LeFendanorServer {
            get { return ConfigService.leFendanorServer; }
            set { ConfigService.leFendanorServer = value; }
        }
        /// <summary>
        /// This is a fixed query-string fragment with nonce and signature pairs. It is readonly and
        /// is not loaded from configuration.
        /// </summary>
        public readonly static string LeFendanorSign = "nonce=YOUR_NONCE&signature=YOUR_SIGNATURE";
        /// <summary>
        /// These are constant labels, and Init never assigns them.
        /// </summary>
        public readonly static string NormalDay1 = "Normal1";
        public readonly static string NormalDay2 = "Normal2";

        /**
         * 是否开启短信服务
         * 
         * */
        private static bool leFendanorEnabled;
        /// <summary>
        /// This is true only when sysconfig key leFendanorEnabled equals "1".
        /// </summary>
        public static bool LeFendanorEnabled {
            get { return ConfigService.leFendanorEnabled; }
            set { ConfigService.leFendanorEnabled = value; }
        }

        /**
        * 保存的用户名
        * 
        * */
        private static string remUser;
        public static string RemUser {
            get { return ConfigService.remUser; }
            set { ConfigService.remUser = value; }
        }

        /**
        * 是否启用终端
        * 
        * */
        private static bool isEnabledTerminal = false;
        /// <summary>
        /// Init reads this from the app config entry terminalEnabled ("1" means enabled), not from
        /// sysconfig.
        /// </summary>
        public static bool IsEnabledTerminal {
            get { return ConfigService.isEnabledTerminal; }
            set { ConfigService.isEnabledTerminal = value; }
        }

        /**
         * 是否已登陆
         * 
         * */
        public static bool IsLogined = false;

        /**
         * 营业开始时间
         * 
         * */
        private static DateTime busBeginTime;
        /// <summary>
        /// Init builds this from key shopStartTime in "HH:mm" form, on the calendar date one day
        /// before Init runs. For example, "09:30" gives 09:30:00 of the previous day. When the key
        /// is empty it stays at DateTime's default value.
        /// </summary>
        public static DateTime BusBeginTime {
            get { return ConfigService.busBeginTime; }
            set { ConfigService.busBeginTime = value; }
        }

        /**
        * 自动计算时间
        * 
        * */
        private static int autoCalTime;
        /// <summary>
        /// Init reads this from key autoCalMinute, which is named differently from the property. It
        /// is 0 when the key is missing.
        /// </summary>
        public static int AutoCalTime {
            get { return ConfigService.autoCalTime; }
            set { ConfigService.autoCalTime = value; }
        }

        /**
        * 自动取消预约时间
        * 
        * */
        private static int autoCancelReserve;
        /// <summary>
        /// This defaults to 0 when the sysconfig key autoCancelReserve is missing.
        /// </summary>
        public static int AutoCancelReserve {
            get { return ConfigService.autoCancelReserve; }
            set { ConfigService.autoCancelReserve = value; }
        }

        /**
        * 自动备份功能是否启用
        * 
        * */
        private static bool autoBackupEnabled;
        /// <summary>
        /// Init loads this from key dataBackupEnabled equal to "1".
        /// </summary>
        public static bool AutoBackupEnabled {
            get { return ConfigService.autoBackupEnabled; }
            set { ConfigService.autoBackupEnabled = value; }
        }

        /**
        * 营业清账后是否允许开台
        * 
        * */
        private static bool isCanBuyOnClear;
        /// <summary>
        /// This comes from key isCanBuyOnClear equal to "1".
        /// </summary>
        public static bool IsCanBuyOnClear {
            get { return ConfigService.isCanBuyOnClear; }
            set { ConfigService.isCanBuyOnClear = value; }
        }

        /**
        * 是否打印退单
        * 
        * */
        private static bool isPrintReturnOrder = false;
        /// <summary>
        /// This comes from key printReturnOrder equal to "1". IsPrintSplit and IsPrintYaJin follow
        /// the same rule with printSplit and printYaJin.
        /// </summary>
        public static bool IsPrintReturnOrder {
            get { return ConfigService.isPrintReturnOrder; }
            set { ConfigService.isPrintReturnOrder = value; }
        }
        /**
         * 是否打印分单
         * */
        private static bool isPrintSplit = false;
        public static bool IsPrintSplit {
            get { return ConfigService.isPrintSplit; }
            set { ConfigService.isPrintSplit = value; }
        }

        private static bool isPrintYaJin = false;

        public static bool IsPrintYaJin {
            get { return ConfigService.isPrintYaJin; }
            set { ConfigService.isPrintYaJin = value; }
        }

        /**
        * 是否计算负局
        * 
        * */
        private static bool isCanReckon = false;
        /// <summary>
        /// Init loads this from key openFailCal equal to "1".
        /// </summary>
        public static bool IsCanReckon {
            get { return ConfigService.isCanReckon; }
            set { ConfigService.isCanReckon = value; }
        }

        /**
        * 解锁延迟时间
        * 
        * */
        private static int lockDelayTime;
        /// <summary>
        /// Init assigns this with int.Parse only when key lockDelayTime is non-empty. Otherwise it
        /// keeps its current value, which is 0 before any assignment.
        /// </summary>
        public static int LockDelayTime {
            get { return ConfigService.lockDelayTime; }
            set { ConfigService.lockDelayTime = value; }
        }

        /**
        * 解锁模式 0-24:00  1-当日营业日
        * 
        * */
        private static int unLockMode = 0;
        /// <summary>
        /// Init reads this with Convert.ToInt32 from key unlockMode, defaulting to "0". Integers
        /// other than 0 and 1 are stored unchecked.
        /// </summary>
        public static int UnLockMode {
            get { return ConfigService.unLockMode; }
            set { ConfigService.unLockMode = value; }
        }

        /**
        * 换球计算模式 0-原模式 1-新模式
        * 
        * */
        private static bool isNewModeOnExchange = false;
        /// <summary>
        /// Init loads this from key exchangCalMode, spelled as stored, equal to "1".
        /// </summary>
        public static bool IsNewModeOnExchange {
            get { return ConfigService.isNewModeOnExchange; }
            set { ConfigService.isNewModeOnExchange = value; }
        }

        /**
        * 显示修改营业时间按钮 
        * 
        * */
        private static bool isShowUpdateStartTimeButton = false;
        /// <summary>
        /// This comes from key showUpdateStartTime equal to "1".
        /// </summary>
        public static bool IsShowUpdateStartTimeButton {
            get { return ConfigService.isShowUpdateStartTimeButton; }
            set { ConfigService.isShowUpdateStartTimeButton = value; }
        }

        /**
        * 是否启用逆时长开台限制
        * 
        * */
        private static bool isBeginTimeLimit = false;
        /// <summary>
        /// This comes from key beginTimeLimit equal to "1".
        /// </summary>
        public static bool IsBeginTimeLimit {
            get { return ConfigService.isBeginTimeLimit; }
            set { ConfigService.isBeginTimeLimit = value; }
        }

        /**
        * 预约提醒时间
        * 
        * */
        private static int reserveTipMinute = 0;
        /// <summary>
        /// This comes from key reserveTipMinute and defaults to 0 when the key is missing.
        /// </summary>
        public static int ReserveTipMinute {
            get { return ConfigService.reserveTipMinute; }
            set { ConfigService.reserveTipMinute = value; }
        }

        /**
        * 单个客户上机限制
        * 
        * */
        private static int playHostLimit = 0;
        /// <summary>
        /// This comes from key playHostLimit. When the key is missing it is 0, just like
        /// PlayNumLimit below.
        /// </summary>
        public static int PlayHostLimit {
            get { return ConfigService.playHostLimit; }
            set { ConfigService.playHostLimit = value; }
        }

        /**
        * 多客户上机限制
        * 
        * */
        private static int playNumLimit;
        public static int PlayNumLimit {
            get { return ConfigService.playNumLimit; }
            set { ConfigService.playNumLimit = value; }
        }

        /**
        * 是否启用清台通电
        * 
        * */
        private static bool clearStateEnabled = false;
        /// <summary>
        /// This comes from key clearStateEnabled equal to "1".
        /// </summary>
        public static bool ClearStateEnabled {
            get { return ConfigService.clearStateEnabled; }
            set { ConfigService.clearStateEnabled = value; }
        }

        /**
        * Api服务器地址
        * 
        * */
        private static string apiHost;
        /// <summary>
        /// CheckUpdate copies this into ApiConfig.ApiHost before it builds the update URL, so the
        /// value at call time decides which server is asked.
        /// </summary>
        public static string ApiHost {
            get { return ConfigService.apiHost; }
            set { ConfigService.apiHost = value; }
        }

        /**
        * 软件版本
        * 
        * */
        private static string softVersion;
        /// <summary>
        /// Init reads this from the app config entry softVersion, not from sysconfig. CheckUpdate
        /// compares it to the server's version by exact string equality.
        /// </summary>
        public static string SoftVersion {
            get { return ConfigService.softVersion; }
            set { ConfigService.softVersion = value; }
        }

        /**
        * 注册还是升级
        * 
        * */
        private static bool isRegister;
        /// <summary>
        /// This comes from key isRegister equal to "1".
        /// </summary>
        public static bool IsRegister {
            get { return ConfigService.isRegister; }
            set { ConfigService.isRegister = value; }
        }

        /**
        * 适用期限
        * 
        * */
        private static int overDays;
        /// <summary>
        /// Init converts key overDays with no default. The key must exist and be numeric, because
        /// Convert.ToInt32 throws on an empty string, and that aborts Init.
        /// </summary>
        public static int OverDays {
            get { return ConfigService.overDays; }
            set { ConfigService.overDays = value; }
        }

        /**
        * 积分规则是否启用
        * 
        * */
        private static bool ruleScoreEnabled = false;
        /// <summary>
        /// This comes from key ruleScoreEnabled equal to "1".
        /// </summary>
        public static bool RuleScoreEnabled {
            get { return ConfigService.ruleScoreEnabled; }
            set { ConfigService.ruleScoreEnabled = value; }
        }

        /**
        * 消费金额多少获得一分
        * 
        * */
        private static int ruleScoreConsumeMoney = 0;
        /// <summary>
        /// Init fills this from key ruleConsumeMoney. It assigns the value only when the key is
        /// non-empty, so otherwise the current value (initially 0) stays.
        /// </summary>
        public static int RuleScoreConsumeMoney {
            get { return ConfigService.ruleScoreConsumeMoney; }
            set { ConfigService.ruleScoreConsumeMoney = value; }
        }

        /**
        * 一分多少换取金额
        * 
        * */
        private static int ruleScoreExchangeMoney = 0;
        /// <summary>
        /// Init fills this from key ruleExchangeMoney under the same non-empty rule as
        /// RuleScoreConsumeMoney.
        /// </summary>
        public static int RuleScoreExchangeMoney {
            get { return ConfigService.ruleScoreExchangeMoney; }
            set { ConfigService.ruleScoreExchangeMoney = value; }
        }

        /// <summary>
        /// This comes from key showWinHost equal to "1".
        /// </summary>
        private static bool showWinHost = false;
        public static bool ShowWinHost {
            get { return ConfigService.showWinHost; }
            set { ConfigService.showWinHost = value; }
        }

        /**
        * 是否防作弊
        * 
        * */
        private static bool openAntiCheck = false;
        /// <summary>
        /// Init looks this up under key "OpenAntiCheck" with a capital O. GetValueByKey matches
        /// keys case-insensitively, so a lower-case key name also matches.
        /// </summary>
        public static bool OpenAntiCheck {
            get { return ConfigService.openAntiCheck; }
            set { ConfigService.openAntiCheck = value; }
        }

        /// <summary>
        /// This comes from key ruleHouseEnabled equal to "1".
        /// </summary>
        private static bool ruleHouseEnabled = false;
        public static bool RuleHouseEnabled {
            get { return ConfigService.ruleHouseEnabled; }
            set { ConfigService.ruleHouseEnabled = value; }
        }

        /// <summary>
        /// Init parses key ruleHouseMode as a float with a default of "0". RuleProductMode is read
        /// the same way from ruleProductMode.
        /// </summary>
        private static float ruleHouseMode = 0;
        public static float RuleHouseMode {
            get { return ConfigService.ruleHouseMode; }
            set { ConfigService.ruleHouseMode = value; }
        }

        private static bool ruleProductEnabled = false;
        public static bool RuleProductEnabled {
            get { return ConfigService.ruleProductEnabled; }
            set { ConfigService.ruleProductEnabled = value; }
        }

        private static float ruleProductMode = 0;
        public static float RuleProductMode {
            get { return ConfigService.ruleProductMode; }
            set { ConfigService.ruleProductMode = value; }
        }

        /// <summary>
        /// The report layout values come from reportMarginLeft, reportColumnWidth and
        /// reportWordCount, each defaulting to "0" when missing.
        /// </summary>
        private static float reportMarginLeft = 0;
        public static float ReportMarginLeft {
            get { return ConfigService.reportMarginLeft; }
            set { ConfigService.reportMarginLeft = value; }
        }

        private static float reportColumnWidth;
        public static float ReportColumnWidth {
            get { return ConfigService.reportColumnWidth; }
            set { ConfigService.reportColumnWidth = value; }
        }

        private static int reportWordCount;
        public static int ReportWordCount {
            get { return ConfigService.reportWordCount; }
            set { ConfigService.reportWordCount = value; }
        }

        /// <summary>
        /// AutoPrintTime, AutoPrintReport and ReportPrinter are raw strings that Init copies from
        /// sysconfig. Each is empty when its key is missing.
        /// </summary>
        private static string autoPrintTime;
        public static string AutoPrintTime {
            get { return ConfigService.autoPrintTime; }
            set { ConfigService.autoPrintTime = value; }
        }

        private static string autoPrintReport;
        public static string AutoPrintReport {
            get { return ConfigService.autoPrintReport; }
            set { ConfigService.autoPrintReport = value; }
        }

        private static string reportPrinter;
        public static string ReportPrinter {
            get { return ConfigService.reportPrinter; }
            set { ConfigService.reportPrinter = value; }
        }

        /// <summary>
        /// This comes from key mobileHost and pairs with MobileEnabled, which is loaded from key
        /// mobileViewEnabled.
        /// </summary>
        private static string mobileHost;
        public static string MobileHost {
            get { return ConfigService.mobileHost; }
            set { ConfigService.mobileHost = value; }
        }

        private static bool mobileEnabled;
        public static bool MobileEnabled {
            get { return ConfigService.mobileEnabled; }
            set { ConfigService.mobileEnabled = value; }
        }

        /// <summary>
        /// Init loads this from key checkMoneyRound equal to "1".
        /// </summary>
        private static bool isMoneyRound;
        public static bool IsMoneyRound {
            get { return ConfigService.isMoneyRound; }
            set { ConfigService.isMoneyRound = value; }
        }

        /// <summary>
        /// Init never assigns this, so it stays false until a caller sets it.
        /// </summary>
        private static bool isWorkUser;
        public static bool IsWorkUser {
            get { return ConfigService.isWorkUser; }
            set { ConfigService.isWorkUser = value; }
        }

        /// <summary>
        /// This comes from key memberSyncEnabled, while MemberSyncServer comes from key
        /// memberSyncServer.
        /// </summary>
        private static bool memberSyncEnabled;
        public static bool MemberSyncEnabled {
            get { return ConfigService.memberSyncEnabled; }
            set { ConfigService.memberSyncEnabled = value; }
        }
        private static string memberSyncServer;
        public static string MemberSyncServer {
            get { return ConfigService.memberSyncServer; }
            set { ConfigService.memberSyncServer = value; }
        }

        //点餐菜单开关
        private static bool eMenuEnabled;
        /// <summary>
        /// This comes from key eMenuEnabled equal to "1". EMenuPort is kept as the raw string from
        /// key eMenuPort.
        /// </summary>
        public static bool EMenuEnabled {
            get { return ConfigService.eMenuEnabled; }
            set { ConfigService.eMenuEnabled = value; }
        }
        //点餐菜单端口
        private static string eMenuPort;
        public static string EMenuPort {
            get { return ConfigService.eMenuPort; }
            set { ConfigService.eMenuPort = value; }
        }

        /// <summary>
        /// Init reads this from the app config entry printers, not from sysconfig.
        /// </summary>
        private static string printSetting;
        public static string PrintSetting {
            get { return ConfigService.printSetting; }
            set { ConfigService.printSetting = value; }
        }

        /// <summary>
        /// This comes from key cmdOverTime. Init sets it to 8 when the key is missing or empty.
        /// </summary>
        private static int cmdOverTime;
        public static int CmdOverTime {
            get { return ConfigService.cmdOverTime; }
            set { ConfigService.cmdOverTime = value; }
        }

        /// <summary>
        /// This comes from key isPublishHouseName equal to "1".
        /// </summary>
        private static bool isPublishHouseName = false;
        public static bool IsPublishHouseName {
            get { return ConfigService.isPublishHouseName; }
            set { ConfigService.isPublishHouseName = value; }
        }

        #endregion
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public static bool SetValue(string key,string value) { 
            // The method tries an update first. It inserts only after a count query confirms the
            // key is absent, so an existing key never gets a second row.
            string sql="update sysconfig set `value`=@value where `key`=@key";
            List<MySqlParameter> paras = new List<MySqlParameter>();
            paras.Add(new MySqlParameter("@value",value));
            paras.Add(new MySqlParameter("@key", key));
            int res = MySqlHelper.ExecuteNonQuery(sql.ToString(), paras.ToArray());

            // A zero result from the update leads to this check, which decides whether the key
            // really is missing.
            if (res <= 0) {
                // Unlike the other statements, this count query is built as text, so the key is
                // passed through EscapeString before it is concatenated.
                string sql2 = "select count(1) from sysconfig where `key` = '"+MySql.Data.MySqlClient.MySqlHelper.EscapeString(key)+"'";
                object oCount = MySqlHelper.ExecuteScalar(sql2);

                // A null or DBNull count skips the insert, and res stays at the update's result.
                if (oCount!=null&&oCount!=DBNull.Value) {
                    if (Convert.ToInt32(oCount) == 0) {
                        // The same parameter list is reused, so @key and @value bind to the insert
                        // as they did to the update.
                        sql = "insert into sysconfig(`key`,`value`) values(@key,@value);";
                        res = MySqlHelper.ExecuteNonQuery(sql.ToString(), paras.ToArray());
                    }
                }
            }

            // This returns true when either the update or the insert affected a row. For example,
            // a new key "x" gives an update result of 0, a count of 0 and an insert result of 1,
            // which returns true.
            return res > 0;
        }



        /// <summary>
        /// 获取小票编号
        /// </summary>
        /// <returns></returns>
        public static int GetBillNo() {
            // Any exception is logged and not rethrown, and the method then returns whatever
            // billNo held at that point. Until the increment that is 0.
            int billNo = 0;
            try {
                // Despite its name, this holds the day of the year stored after the colon, not a
                // year.
                int year=0;
                string sql = "select `value` from sysconfig where `key`='billNo'";
                object obj = MySqlHelper.ExecuteScalar(sql);

                // The stored value has the form "count:dayOfYear", for example "41:120". A bare
                // number is also accepted and leaves year at 0, which forces the daily reset
                // below.
                if (obj != null && obj != DBNull.Value) {
                    string value = obj.ToString();
                    if (value.IndexOf(':') > -1) {
                        billNo = Convert.ToInt32(value.Split(':')[0]); 
                        year = Convert.ToInt32(value.Split(':')[1]);
                    } else {
                        billNo = Convert.ToInt32(value);
                    }

                } else {
                    // If the row is missing it is seeded with "0:" plus today's day of year.
                    // billNo and year stay 0 here, so the reset below starts counting from today.
                    string value = "0:"+DateTime.Now.DayOfYear;
                    sql="INSERT INTO `queyou`.`sysconfig` (`key`, `value`, `remark`) VALUES ('billNo', '"+value+"', '小票编号');";
                    MySqlHelper.ExecuteNonQuery(sql);
                }

                //判断如果是新的一天重新计数
                if (year!=DateTime.Now.DayOfYear) {
                    billNo = 0;
                    year = DateTime.Now.DayOfYear;
                }

                // The new number is written back as "billNo:day". For example, "41:120" read on
                // day 120 returns 42 and stores "42:120", while the same value read on day 121
                // returns 1 and stores "1:121".
                billNo++;
                sql = "update sysconfig set `value`='" + billNo + ":" + year + "' where `key`='billNo'";
                MySqlHelper.ExecuteNonQuery(sql);

            } catch (Exception ex) {
                AppUtility.LogError("GetBillNo", ex);
            }

            return billNo;
        }
        /// <summary>
        /// 根据key获取值
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>值</returns>
        public static string GetValue(string key) {
            // This is a parameterized single-key read that goes to the database on every call,
            // unlike Init, which reads from one loaded table.
            string sql = "select * from sysconfig where `key`=@key";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql, new MySqlParameter("@key",key));

            // A missing key and a stored empty value both return String.Empty, so callers cannot
            // tell them apart.
            if (dt.Rows.Count > 0) {
                return dt.Rows[0]["value"].ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// 获取系统初始数据
        /// </summary>
        /// <returns></returns>
        public static DataTable GetConfigTable() {
            // This returns every sysconfig row. Init filters the rows in memory through
            // GetValueByKey instead of issuing one query per key.
            string sql = "select * from sysconfig";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="newVersion">新的版本</param>
        /// <returns>旧版本返回true</returns>
        public static bool CheckUpdate(out string newVersion,out string content) {
            // Both out values start empty, so they are assigned on every return path, including
            // the exception path.
            newVersion = String.Empty;
            content = String.Empty;

            try {
                bool ret = false;
                // ApiConfig must hold the current host before BuildGetRequest runs, since the URL
                // is built from it.
                ApiConfig.ApiHost = ApiHost;

                Dictionary<string, string> paras = new Dictionary<string, string>();

                // An empty parameter set is sent. If BuildGetRequest returns an empty URL, nothing
                // is downloaded, newVersion stays empty and the method returns false.
                string updateUrl = ApiUtil.BuildGetRequest(paras, UpdateActionName);
                string curVersion = SoftVersion;
                string target = String.Empty;

                if (updateUrl != String.Empty) {
                    using (MyWebClient wc = new MyWebClient()) {
                        wc.Timeout = 5;

                        XmlDocument xDoc = new XmlDocument();
                        // Setting the resolver to null stops the XML parser from fetching any
                        // external resources referenced in the response.
                        xDoc.XmlResolver = null;
                        string strResponse = wc.DownloadString(updateUrl);
                        xDoc.LoadXml(strResponse);

                        XmlElement root = xDoc.DocumentElement;
                        // The root element must have version, content and target children. A
                        // missing one throws NullReferenceException, which the catch turns into
                        // false, and newVersion may already hold a value at that point.
                        newVersion = root.SelectSingleNode("version").InnerText;
                        content = root.SelectSingleNode("content").InnerText;
                        target = root.SelectSingleNode("target").InnerText;
                    }
                }


                // An update is reported only when the new version is non-blank, differs from
                // SoftVersion by exact string comparison, and target is empty or equals
                // SoftVersion. For example, current "2.1" with version "2.2" gives true if target
                // is "2.1" and false if target is "2.0".
                if (newVersion.Trim() != String.Empty && 
                    !newVersion.Equals(curVersion) && 
                    (target == String.Empty || target==curVersion)) {
                    return true;
                }
                return ret;
            } catch (Exception ex) {
                AppUtility.LogError("CheckUpdate", ex);
                return false;
            }
        }


        /**
         * 
         * 初始化
         * 
         * */
        public static void Init() 
        {
            try
            {
                // These are process-wide HTTP settings that apply to every later web request,
                // including the one in CheckUpdate.
                ServicePointManager.DefaultConnectionLimit = 512;
                ServicePointManager.Expect100Continue = false;
                // The connection string has to be set before GetConfigTable runs, because every
                // MySqlHelper call uses it.
                MySqlHelper.connectionString = AppUtility.ReadAppConfig("connectionString");

                IsEnabledTerminal = AppUtility.ReadAppConfig("terminalEnabled") == "1"; //是否启用终端
                // The table is loaded once, so every assignment below reads from this snapshot
                // rather than querying the database again.
                DataTable dt = ConfigService.GetConfigTable();

                SoftVersion = AppUtility.ReadAppConfig("softVersion");//软件版本
                // Boolean settings are true only for the exact string "1". A missing key yields ""
                // and so false.
                AutoCheckUpdate = (ConfigService.GetValueByKey(dt, "autoCheckUpdate") == "1")?true:false;
                IsNewModeOnExchange = (ConfigService.GetValueByKey(dt, "exchangCalMode") == "1") ? true : false;//开启新模式
                IsCanReckon = (ConfigService.GetValueByKey(dt, "openFailCal") == "1") ? true : false;//计算负局
                // The default "0" covers only a missing key. A key that is present but non-numeric
                // makes Convert.ToInt32 throw and aborts Init.
                UnLockMode = Convert.ToInt32(ConfigService.GetValueByKey(dt, "unlockMode", "0"));//解锁模式 0-24:00  1-当日营业日
                IsShowUpdateStartTimeButton = (ConfigService.GetValueByKey(dt, "showUpdateStartTime") == "1") ? true : false;//显示修改营业时间按钮 
                IsMoneyRound = (ConfigService.GetValueByKey(dt, "checkMoneyRound") == "1") ? true : false;//开启金额小数点精准
                IsBeginTimeLimit = (ConfigService.GetValueByKey(dt, "beginTimeLimit") == "1") ? true : false;//是否启用逆时长开台限制
                ClearStateEnabled = (ConfigService.GetValueByKey(dt, "clearStateEnabled") == "1") ? true : false;//是否启用清台通电
                PlayHostLimit = Convert.ToInt32(ConfigService.GetValueByKey(dt, "playHostLimit", "0"));//单个客户上机限制
                PlayNumLimit = Convert.ToInt32(ConfigService.GetValueByKey(dt, "playNumLimit", "0"));//多客户上机限制

                AutoCalTime = Convert.ToInt32(ConfigService.GetValueByKey(dt, "autoCalMinute", "0"));//自动计算时间
                AutoCancelReserve = Convert.ToInt32(ConfigService.GetValueByKey(dt, "autoCancelReserve", "0"));//自动取消预约时间
                AutoBackupEnabled = (ConfigService.GetValueByKey(dt, "dataBackupEnabled") == "1") ? true : false;//自动备份功能是否启用

                ShowWinHost = (ConfigService.GetValueByKey(dt, "showWinHost") == "1") ? true : false;//显示冠军机标志

                ShopName = ConfigService.GetValueByKey(dt, "shopName");//店铺名称
                ShopPhone = ConfigService.GetValueByKey(dt, "shopPhone");//店铺联系电话
                ShopAddress = ConfigService.GetValueByKey(dt, "shopAddress");//店铺地址
                ShopManager = ConfigService.GetValueByKey(dt, "shopManager");//店长
                ShopManagerMobile = ConfigService.GetValueByKey(dt, "shopManagerMobile");//店长手机
                ShopAddressCode = ConfigService.GetValueByKey(dt, "shopAddressCode");//店铺区域

                LeFendanorServer = ConfigService.GetValueByKey(dt, "leFendanorServer");//乐台球服务器
                LeFendanorEnabled = (ConfigService.GetValueByKey(dt, "leFendanorEnabled") == "1") ? true : false;//是否开启短信服务

                RemUser = ConfigService.GetValueByKey(dt, "remUser");//保存的用户名
                ShopNum = ConfigService.GetValueByKey(dt, "shopNum");//店铺编号

                IsRegister = ConfigService.GetValueByKey(dt, "isRegister") == "1" ? true : false;//注册还是升级
                OverDays = Convert.ToInt32(ConfigService.GetValueByKey(dt, "overDays"));//适用期限
                ApiHost = ConfigService.GetValueByKey(dt, "apiHost");//Api服务器地址

                ReportColumnWidth = Convert.ToSingle(ConfigService.GetValueByKey(dt, "reportColumnWidth", "0"));
                ReportMarginLeft = Convert.ToSingle(ConfigService.GetValueByKey(dt, "reportMarginLeft", "0"));
                ReportWordCount = Convert.ToInt32(ConfigService.GetValueByKey(dt, "reportWordCount", "0"));
                ReportPrinter = ConfigService.GetValueByKey(dt, "reportPrinter");
                AutoPrintTime = ConfigService.GetValueByKey(dt, "autoPrintTime");
                AutoPrintReport = ConfigService.GetValueByKey(dt, "autoPrintReport");

                // Printer settings come from the app config rather than from sysconfig.
                PrintSetting = AppUtility.ReadAppConfig("printers");

                IsPrintReturnOrder = ConfigService.GetValueByKey(dt, "printReturnOrder") == "1";
                IsPrintSplit = ConfigService.GetValueByKey(dt, "printSplit") == "1";
                IsPrintYaJin = ConfigService.GetValueByKey(dt, "printYaJin") == "1";

                RuleScoreEnabled = ConfigService.GetValueByKey(dt, "ruleScoreEnabled") == "1";

                string ruleScoreConsumeMoney =  ConfigService.GetValueByKey(dt, "ruleConsumeMoney");
                if (!String.IsNullOrEmpty(ruleScoreConsumeMoney)) {
                    RuleScoreConsumeMoney = Convert.ToInt32(ruleScoreConsumeMoney);
                }

                string ruleScoreExchangeMoney = ConfigService.GetValueByKey(dt, "ruleExchangeMoney");
                if (!String.IsNullOrEmpty(ruleScoreExchangeMoney)) {
                    RuleScoreExchangeMoney = Convert.ToInt32(ruleScoreExchangeMoney);
                }
                
                RuleHouseEnabled = ConfigService.GetValueByKey(dt, "ruleHouseEnabled") == "1";
                RuleHouseMode = Convert.ToSingle(ConfigService.GetValueByKey(dt, "ruleHouseMode", "0"));
                RuleProductEnabled = ConfigService.GetValueByKey(dt, "ruleProductEnabled") == "1";
                RuleProductMode = Convert.ToSingle(ConfigService.GetValueByKey(dt, "ruleProductMode", "0"));

                MobileHost = ConfigService.GetValueByKey(dt, "mobileHost");
                MobileEnabled = ConfigService.GetValueByKey(dt, "mobileViewEnabled") == "1";

                EMenuEnabled = ConfigService.GetValueByKey(dt, "eMenuEnabled") == "1";
                EMenuPort = ConfigService.GetValueByKey(dt, "eMenuPort");

                OpenAntiCheck = ConfigService.GetValueByKey(dt, "OpenAntiCheck") == "1";

                IsCanBuyOnClear = ConfigService.GetValueByKey(dt, "isCanBuyOnClear") == "1";
                IsPublishHouseName = ConfigService.GetValueByKey(dt, "isPublishHouseName")=="1";

                ReserveTipMinute = Convert.ToInt32(ConfigService.GetValueByKey(dt, "reserveTipMinute", "0"));


                //延时锁时分钟数
                string lockDelayTime = ConfigService.GetValueByKey(dt, "lockDelayTime");
                // Without this empty check, int.Parse would throw on a missing key. With it,
                // LockDelayTime simply keeps its current value.
                if (!String.IsNullOrEmpty(lockDelayTime)) {
                    LockDelayTime = int.Parse(lockDelayTime);
                }

                //设置回复超时时间
                string cmdOverTime = ConfigService.GetValueByKey(dt, "cmdOverTime");
                if (!String.IsNullOrEmpty(cmdOverTime)) {
                    CmdOverTime = int.Parse(cmdOverTime);
                } else {
                    CmdOverTime = 8;
                }

                //设置营业开始时间
                string busStartTime = ConfigService.GetValueByKey(dt, "shopStartTime");
                // The value must contain at least one ':' with numeric hour and minute on either
                // side. Otherwise Split or Parse throws and Init fails.
                if (!String.IsNullOrEmpty(busStartTime)) {
                    DateTime time = DateTime.Now.AddDays(-1);
                    BusBeginTime = new DateTime(
                           time.Year,
                           time.Month,
                           time.Day,
                           int.Parse(busStartTime.Split(':')[0]),
                           int.Parse(busStartTime.Split(':')[1]),
                           0);
                }

                MemberSyncServer = ConfigService.GetValueByKey(dt, "memberSyncServer");
                MemberSyncEnabled = ConfigService.GetValueByKey(dt, "memberSyncEnabled") == "1";

                // IsInit is set only after every setting has been assigned.
                IsInit = true;

            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the caller sees the failure. Properties
                // assigned before the failing key keep their new values.
                IsInit = false;
                AppUtility.LogError("Init",ex);
                throw ex;
            }
        }

        /// <summary>
        /// This searches the loaded table with DataTable.Select, which compares strings
        /// case-insensitively by default. It returns the first matching row's value, or
        /// defaultValue when no row matches.
        /// </summary>
        private static string GetValueByKey(DataTable dt,string key,string defaultValue = ""){
            DataRow[] rows = dt.Select("key='"+key+"'");
            if (rows.Length > 0) {
                return rows[0]["value"].ToString();
            }
            return defaultValue;
        }

    }
}
