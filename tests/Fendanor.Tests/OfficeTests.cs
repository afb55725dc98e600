/*
 * Covers users and roles, shift handover, the area tree, expense and income records, custom
 * remarks and system settings, each against a database reset per test. The admin user, its role id
 * 3 and the seeded rights all come from that reset. Passwords are stored and compared as the hash
 * held in Pwd, and login accepts that hash in either letter case. One date-range query is also run
 * under a US culture, and the thread culture is restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using Fendanor.Data;
using Fendanor.Model;
using Fendanor.Utility;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 用户、角色、交接班、地区、收支、自定义备注、系统设置
    /// </summary>
    public class OfficeTests
    {
        /// <summary>
        /// 123456 的小写 SHA1
        /// </summary>
        private const string Pwd = "7c4a8d09ca3762af61e59520943dc26494f8941b";
        private readonly UserService users = new UserService();
        /// <summary>
        /// Row count from the paged list calls.
        /// </summary>
        private int total;

        public OfficeTests()
        {
            Db.Reset();
        }

        #region 用户与角色

        [Fact]
        public void UserIsAddedAndLogsInWithTheLowerCaseSha1()
        {
            // Role 3 is the seeded administrator role, so the user's Role.name is read back from
            // the role table.
            Assert.True(users.AddUserInfo(new UserInfo { userId = "001", pwd = Pwd, userName = "Wang", Role = new Role { id = 3 }, state = 1, rights = "1,4", houses = "" }));
            Assert.False(users.UserExists("002", 0));
            UserInfo user = users.GetUserInfo("001", Pwd);
            Assert.Equal("管理员", user.Role.name);
            Assert.Equal("Wang", users.GetUserInfoById(user.id).userName);

            Db.Exec("insert into terminal(code) values('T1')");
            // Terminal login takes the lower-case hash, returns the user name, and records the
            // user on terminal T1.
            Assert.Equal("Wang", users.CheckGetUserName("001", AppUtility.SHA1Hash("123456").ToLower(), "T1"));
            Assert.Equal("001", Db.Scalar("select userId from terminal where code='T1'"));
            Assert.True(users.UpdateLoginTime(user.id, "AA"));
            Assert.NotNull(users.GetUserInfo("001").loginTime);

            user.userName = "Wu";
            user.pwd = "x";
            // The pwd of x set on the object is replaced by the hash through
            // ChangePasswordByUserId, so afterwards both users report that hash.
            Assert.True(users.UpdateUserInfo(user));
            Assert.True(users.ChangePasswordByUserId("001", Pwd));
            // Hashes for the listed user ids come back joined by a comma.
            Assert.Equal(Pwd + "," + Pwd, users.GetPwdsByUserIds("admin,001"));
            // Role 3 now holds two users: admin and the one added here.
            Assert.Equal(2, users.GetUserList("", 3).Count);
            // The id list can carry a non-numeric entry such as x, and the numeric id is still
            // deleted.
            Assert.True(users.DeleteUser(user.id + ",x"));
            Assert.Null(users.GetUserInfo("001"));
        }

        [Fact]
        public void LoginIgnoresInputCaseAndTerminalsNeedAnActiveUser()
        {
            // An upper-case hash is accepted but the plain password is not, so only the hash
            // matches.
            Assert.NotNull(users.GetUserInfo("admin", Pwd.ToUpper()));
            Assert.Null(users.GetUserInfo("admin", "123456"));
            Db.Exec("update users set state=0");
            // With no active user, terminal login returns an empty name.
            Assert.Equal("", users.CheckGetUserName("admin", Pwd, ""));
        }

        [Fact]
        public void ShiftHandoverIsRecordedAndFoundByMac()
        {
            ShiftWork sw = new ShiftWork { time = DateTime.Now, fromUser = 1, toUser = 1, money = 100, totalMoney = 500, mac = "M1" };
            ShiftModel sm = new ShiftModel { moneyCash = 300, moneyBank = 200, fromUserName = "管理员", toUserName = "管理员", totalMoney = 500, beginTime = DateTime.Today, endTime = DateTime.Now };
            // The handover stores the ShiftWork row and its ShiftModel breakdown, and both can be
            // read back through the id.
            Assert.True(users.ShiftWork(sw, sm));

            // Macs are passed as a comma-separated list; the handover made at M1 is found.
            ShiftWork last = users.GetShiftWork("M0,M1");
            Assert.Equal(100m, last.money);
            Assert.Equal(300m, users.GetShiftModel(last.id).moneyCash);
            Assert.Equal("管理员", Assert.Single(users.GetShiftWorkList(DateTime.Today, null, "管", "", "M1", 1, 10, out total)).toUserName);
            // An unknown mac gives an empty ShiftWork with id 0, not null.
            Assert.Equal(0, users.GetShiftWork("M2").id);
        }

        [Fact]
        public void RolesAndRightsAreKept()
        {
            RoleService roles = new RoleService();
            Assert.True(roles.AddRole(new Role { name = "cashier", rights = "1" }));
            Assert.True(roles.AddRole(new Role { name = "waiter", rights = "28" }));
            Assert.True(roles.RoleExists("waiter", 0));
            List<Role> list = roles.GetRoleList();
            // The list holds the seeded role plus the two added here.
            Assert.Equal(3, list.Count);
            Assert.True(roles.UpdateRole(new Role { id = list[1].id, name = "cashier", rights = "1,4" }));
            Assert.True(users.HasUserInRole(3));
            Assert.True(roles.DeleteRole(list[1].id + "," + list[2].id));
            Assert.Single(roles.GetRoleList());

            // Right ids 1 and 28 give one right each. The seed holds three rights, with ids 1, 4
            // and 28.
            Assert.Equal(2, users.GetRightList("1,28").Count);
            Assert.Equal(3, users.GetRights(true).Rows.Count);
            Assert.Equal("1,4,28", users.GetRightIds());
            Assert.Equal(3, users.GetFirstAdminUser().Role.id);
        }

        #endregion

        #region 地区

        [Fact]
        public void AddressListWalksFromTheCountryDownToADistrict()
        {
            AddressModel area = Assert.Single(users.GetAddressList(0));
            Assert.Equal("全国", area.areaname);
            foreach (string name in new[] { "广东省", "广州市", "天河区" })
            {
                // Each step down should land exactly one level deeper, and Find picks the child
                // area by name.
                int level = area.arealevel + 1;
                area = users.GetAddressList(area.no).Find(a => a.areaname == name);
                Assert.Equal(level, area.arealevel);
            }
        }

        #endregion

        #region 收支

        [Fact]
        public void ExpensesAndIncomeAreTotalledApart()
        {
            PaymentService payments = new PaymentService();
            Assert.True(payments.AddPaymentType("rent", 0));
            int rent = Convert.ToInt32(payments.GetPaymentType("rent", -1).Rows[0]["id"]);
            Assert.True(payments.InsertPayment(new Payment { payTime = DateTime.Now, typeId = rent, money = -50, userId = 1, remark = "" }));
            Assert.True(payments.InsertPayment(new Payment { payTime = DateTime.Now, typeId = rent, money = 30, userId = 1, remark = "" }));

            // Negative money counts as expense and positive money as income: the flag true sums
            // -50, and false sums 30.
            Assert.Equal(-50m, payments.GetPaymentTotal(1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), true));
            Assert.Equal(30m, payments.GetPaymentTotal(1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), false));
            Payment p = Assert.Single(payments.GetPaymentList(DateTime.Today, null, rent, "管理员", true, 1, 10, out total));
            Assert.Equal("rent", p.typeName);
            Assert.True(payments.ExistsPaymentType(rent));
            // Editing moves the type to kind 1, so filtering by kind 1 finds it.
            Assert.True(payments.EditPaymentType(rent, "rents", 1));
            Assert.Single(payments.GetPaymentType("", 1).Rows);
            Assert.True(payments.DeletePaymentType(rent));
        }

        [Fact]
        public void PaymentTotalReadsTheRangeUnderAUsCulture()
        {
            PaymentService payments = new PaymentService();
            Assert.True(payments.InsertPayment(new Payment { payTime = DateTime.Now, typeId = 1, money = -50, userId = 1, remark = "" }));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal(-50m, payments.GetPaymentTotal(1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), true));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        #endregion

        #region 自定义备注

        [Fact]
        public void RemarksAreAddedSearchedEditedAndDeleted()
        {
            RemarkService remarks = new RemarkService();
            Assert.True(remarks.AddRemark(new CustomRemark { remark = "少辣", pinyin = "sl" }));
            Assert.True(remarks.AddRemark(new CustomRemark { remark = "免葱", pinyin = "mc" }));
            // The search matches either the remark text or its pinyin.
            CustomRemark r = Assert.Single(remarks.GetRemarkList("辣"));
            Assert.Equal(r.id, Assert.Single(remarks.GetRemarkList("s")).id);
            r.remark = "微辣";
            Assert.True(remarks.UpdateRemark(r));
            Assert.Equal("微辣", remarks.GetRemarkById(r.id));
            Assert.Equal(2, remarks.GetRemark().Rows.Count);

            // A list that is not plain comma-separated numbers is refused and deletes nothing, so
            // both remarks are still there for the next call.
            Assert.False(remarks.DeleteRemark("1) or (1=1"));
            Assert.True(remarks.DeleteRemark("1, 2"));
            Assert.Empty(remarks.GetRemarkList(""));
        }

        #endregion

        #region 系统设置

        [Fact]
        public void ConfigTableHoldsEverySetting()
        {
            Assert.True(ConfigService.SetValue("shopPhone", "12345"));
            DataTable dt = ConfigService.GetConfigTable();
            Assert.Equal("12345", dt.Select("[key]='shopPhone'")[0]["value"]);
            // autoCalMinute is present although it is never set here, so the table lists seeded
            // settings, not only the ones written.
            Assert.Single(dt.Select("[key]='autoCalMinute'"));
        }

        [Fact]
        public void UrlEncodePadsBytesBelowSixteen()
        {
            // Every byte is escaped, letters included, as % followed by two lower-case hex digits.
            // Tab and newline keep their leading zero, and the UTF-8 character gives three
            // escapes.
            Assert.Equal("%61%09%62%0a%63%e4%b8%ad", ApiUtil.UrlEncode("a\tb\nc中", Encoding.UTF8));
        }

        #endregion
    }
}
