/*
 * Drives the member services over a database that is reset and seeded by the shop fixture before
 * each test. It covers registration, editing, import and card numbering, then balances and
 * recharge records. It also covers member types with their product prices and discounts, score
 * exchange, and debt. Paged list calls report their row count through the total field. Some tests
 * switch the thread culture to check that date filters do not depend on it, and restore the
 * culture in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 会员、充值、会员类型与折扣、积分、挂账
    /// </summary>
    public class MemberTests
    {
        private readonly MemberService members = new MemberService();
        private readonly MemberRuleService rules = new MemberRuleService();
        private readonly DebtRecordService debts = new DebtRecordService();
        /// <summary>
        /// Row count from the paged list calls, checked wherever a test asserts a total.
        /// </summary>
        private int total;

        /// <summary>
        /// Reset and seed run for every test, because xUnit creates this class anew for each one.
        /// </summary>
        public MemberTests()
        {
            Db.Reset();
            ShopData.Load();
        }

        #region 会员

        [Fact]
        public void MemberIsRegisteredEditedFoundAndRemoved()
        {
            Member m = new Member { cardNo = "0001", name = "Zhang", birthday = new DateTime(1990, 5, 1), level = 1, mobile = "13800000000", score = 250, money = 100, regTime = DateTime.Now, pwd = "", remark = "" };
            Assert.True(members.InsertMember(m));
            // GetMember accepts a mobile number here and a card number further on.
            m = members.GetMember("13800000000");
            Assert.Equal("0001", m.cardNo);

            m.name = "Li";
            Assert.True(members.UpdateMember(m));
            // One member matches, and its mtName comes from the member type table for level 1.
            List<Member> list = members.GetMemberList("", "", "", new DateTime(2026, 5, 1), false, 1, 1, 10, out total);
            Assert.Equal(1, total);
            Assert.Equal("Li", list[0].name);
            Assert.Equal("gold", list[0].mtName);
            // The birthday lookup matches on month and day: a member born in 1990 is found for a
            // date in 2026.
            Assert.Single(members.GetMemberByBirthday(new DateTime(2026, 5, 1)));

            // With card 0001 taken, an empty argument yields the next number, 0002.
            Assert.Equal("0002", members.GetNewCardNo(""));
            // The card is changed by member id, so later lookups must use the new number 0002.
            Assert.True(members.UpdateMmeberCard("0002", m.id));
            Assert.True(members.UpdateMemberState(0, m.id));
            Assert.Equal(0, members.GetMember("0002").state);
            Assert.True(members.DeleteMember(m.id));
            Assert.Null(members.GetMember("0002"));
        }

        [Fact]
        public void NewCardNumbersStartAtOneAndSkipFoursAndSevens()
        {
            // With no cards on file the first number is 0001. After 0039, every number from 0040
            // to 0049 contains a 4, so the next one is 0050.
            Assert.Equal("0001", members.GetNewCardNo(""));
            Assert.Equal("0050", members.GetNewCardNo("0039"));
        }

        [Fact]
        public void UpdateWithoutIdInsertsOnlyAnUnusedCard()
        {
            ShopData.Member(0, 0);
            Member m = new Member { cardNo = "0001", name = "Wang", regTime = DateTime.Now, birthday = DateTime.Today };
            // Card 0001 already belongs to the seeded member, so an update that carries no id is
            // refused. With a free card number the same call inserts a new member.
            Assert.False(members.UpdateMember(m));
            m.cardNo = "0002";
            Assert.True(members.UpdateMember(m));
            Assert.Equal("Wang", members.GetMember("0002").name);
        }

        [Fact]
        public void ImportGivesBlankCardsNewNumbersAndUpdatesKnownRows()
        {
            int id = ShopData.Member(0, 0);
            DataTable dt = new DataTable();
            foreach (string c in "id,cardNo,pwd,name,gender,birthday,level,mobile,score,regTime,consumeMoney,lastConsumeTime,overTime,state,money,isDebt,debtMoney,isNum,num,remark".Split(','))
            {
                dt.Columns.Add(c);
            }
            // The first row carries a known id, so it updates that member's name. The second row
            // has no id and a blank card, so it is inserted under the next free number, and its
            // "True" text becomes isDebt true.
            dt.Rows.Add(id, "0001", "", "Zhao", 0, "1990-05-01", 1, "", 0, "2026-01-01", 0, "", "", 1, 5, "False", 0, "False", 0, "");
            dt.Rows.Add(null, "", "", "Qian", 0, "1991-01-01", 1, "", 0, "2026-01-01", 0, "", "", 1, 0, "True", 0, "False", 0, "");
            Assert.True(members.InsertOrUpdateMember(dt));

            Assert.Equal("Zhao", members.GetMember("0001").name);
            Member added = members.GetMember("0002");
            Assert.Equal("Qian", added.name);
            Assert.True(added.isDebt);
        }

        #endregion

        #region 充值

        [Fact]
        public void RechargeRaisesTheBalanceAndIsRecorded()
        {
            int id = ShopData.Member(0, 100);
            // Recharge adds to the balance: 100 + 120 gives 220.00. UpdateMemberMoney then sets
            // the balance outright, so it becomes 50.00, not 270.
            Assert.True(members.RechargeMoney(120, id));
            Assert.Equal("220.00", members.GetMemberMoney("0001"));
            Assert.True(members.UpdateMemberMoney("0001", 50));
            Assert.Equal("50.00", members.GetMemberMoney("0001"));

            RechargeRecordService records = new RechargeRecordService();
            // The total query sums rechMoney, so this row contributes 120, not the paid 100.
            Assert.True(records.InsertRecord(new RechargeRecord { cardNo = "0001", money = 100, returnMoney = 20, rechMoney = 120, rechType = 0, userId = 1 }));
            Assert.Equal(120.00m, records.GetRechargeMoney(1, -1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)));
            List<RechargeRecord> list = records.GetRechargeRecordList("0001", DateTime.Now.AddHours(-1), null, -1, 1, 10, out total);
            Assert.Equal(1, total);
            // Member name and user name come from joins on the card number and userId.
            Assert.Equal("Zhang", list[0].memberName);
            Assert.Equal("管理员", list[0].userName);
            Assert.Equal(20m, list[0].returnMoney);
        }

        [Fact]
        public void RechargeTotalsAndListFilterByType()
        {
            ShopData.Member(0, 0);
            RechargeRecordService records = new RechargeRecordService();
            records.InsertRecord(new RechargeRecord { cardNo = "0001", rechMoney = 120, userId = 1, rechType = 0 });
            records.InsertRecord(new RechargeRecord { cardNo = "0001", rechMoney = -30, userId = 1, rechType = 1 });
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);
            // Type -1 takes all types, so 120 - 30 = 90, while type 0 keeps only the 120. The
            // first argument matches the userId 1 that both rows carry, so passing 2 gives 0.
            Assert.Equal(90m, records.GetRechargeMoney(1, -1, from, to));
            Assert.Equal(120m, records.GetRechargeMoney(1, 0, from, to));
            Assert.Equal(0m, records.GetRechargeMoney(2, -1, from, to));
            // Filtering the list by type 1 returns only the -30 row.
            Assert.Equal(-30m, records.GetRechargeRecordList("", null, null, 1, 1, 10, out total)[0].rechMoney);
            Assert.Equal(1, total);
        }

        #endregion

        #region 会员类型与折扣

        [Fact]
        public void MemberTypesAndDiscountsAreKeptAndLookedUp()
        {
            // Clearing the seeded rules lets the test insert ids 1 and 2 itself.
            Db.Exec("delete from memberrule");
            Assert.True(rules.InsertMemberRule(new MemberRule { id = 1, mtName = "gold", proDiscount = 9.5m, remark = "" }));
            Assert.True(rules.InsertMemberRule(new MemberRule { id = 2, mtName = "silver", proDiscount = 8, isAll = true, remark = "" }));
            // A newId equal to id keeps the key and changes only the name and discount.
            Assert.True(rules.UpdateMemberRule(new MemberRule { id = 1, newId = 1, mtName = "golden", proDiscount = 9, remark = "" }));
            Assert.Equal("golden", rules.GetMemberRuleByID(1).mtName);
            // GetMemberRuleAll returns the rule flagged isAll, which is id 2 here.
            Assert.Equal(2, rules.GetMemberRuleAll().id);
            // Rules are found by part of their name.
            Assert.Single(rules.GetMemberRule("silv"));
            Assert.True(rules.IsExistsMemberRule("silver", 1));
            Assert.True(rules.IsExistsMemberRuleAll(1));

            Assert.True(rules.InsertProductMember(new ProductMember { productId = "1001", mtId = 1, price = 15, remark = "" }));
            Assert.True(rules.InsertProductTypeMember(new ProductTypeMember { ptId = 2, mtId = 1, discount = 8.5m, remark = "" }));
            // Product and product-type prices are found by part of the product or type name, and
            // come back with the joined names.
            Assert.Equal("beer", rules.GetProductMember("beer")[0].prodName);
            Assert.Equal("food", rules.GetProductTypeMember("foo")[0].ptName);
            Assert.True(rules.IsExistsProduct("1001", 1, 0));
            Assert.True(rules.IsExistsProductType(2, 1, 0));

            ShopData.Member(0, 0);
            // The seeded member has level 1, so its type id is 1 and its type name is the renamed
            // one.
            Assert.True(rules.MemberTypeHasMember(1));
            Assert.Equal(1, rules.GetMemberTypeId("0001"));
            Assert.Equal("golden", members.GetMemberTypeName("0001"));
        }

        [Fact]
        public void MemberPriceTakesProductPriceThenTypeDiscountThenRule()
        {
            rules.InsertProductMember(new ProductMember { productId = "1001", mtId = 1, price = 15, remark = "" });
            rules.InsertProductTypeMember(new ProductTypeMember { ptId = 2, mtId = 1, discount = 8.5m, remark = "" });
            Product beer = new ProductService().GetProductById("1001");
            Product noodle = new ProductService().GetProductById("1002");
            // Type 1 has a fixed price of 15 for product 1001, and that price wins over any
            // discount.
            Assert.Equal(15.00m, rules.GetProductPriceByMemberType(beer, 1));
            // Product 1002 has no fixed price for type 1, so its product-type discount of 8.5
            // applies: 25.5 is 85% of its base price.
            Assert.Equal(25.5m, rules.GetProductPriceByMemberType(noodle, 1));
            // Type 2 has neither a fixed price nor a type discount here, so its rule discount
            // gives 16, which is 80% of the base price of 20.
            Assert.Equal(16m, rules.GetProductPriceByMemberType(beer, 2));
            // Type 0, type 9 (which has no rule) and type 3 all come back at the base price of 20.
            Assert.Equal(20m, rules.GetProductPriceByMemberType(beer, 0));
            Assert.Equal(20m, rules.GetProductPriceByMemberType(beer, 9));
            Assert.Equal(20m, rules.GetProductPriceByMemberType(beer, 3));
        }

        [Fact]
        public void ListDeletesRemoveEveryListedId()
        {
            Db.Exec("insert into productmember(id,productId,mtId,price) values(1,'1001',1,15),(2,'1001',2,16),(3,'1002',1,25)");
            Db.Exec("insert into producttypemember(id,ptId,mtId,discount) values(1,1,1,9),(2,1,2,8),(3,2,1,8.5)");
            // Ids arrive as a comma-separated list; every listed row is deleted and id 2 stays.
            Assert.True(rules.DeleteMemberRule("1,3"));
            Assert.True(rules.DeleteProductMember("1,3"));
            // A space after the comma is accepted as well.
            Assert.True(rules.DeleteProductTypeMember("1, 3"));
            Assert.Equal("2", Db.Scalar("select group_concat(id) from memberrule"));
            Assert.Equal("2", Db.Scalar("select group_concat(id) from productmember"));
            Assert.Equal("2", Db.Scalar("select group_concat(id) from producttypemember"));
        }

        #endregion

        #region 积分

        [Fact]
        public void ScoreIsExchangedForMoneyRecordedAndCleared()
        {
            int id = ShopData.Member(250, 100);
            // The exchange rate is a static setting, so it stays set beyond this test. Here it is
            // 100 points per unit of money.
            ConfigService.RuleScoreExchangeMoney = 100;
            Assert.True(members.ExchangeScore(new ExchangeRecord { mid = id, score = 250, proId = "", proNum = 0, remark = "", userId = 1, time = DateTime.Now }));
            // Only whole units are credited: 250 / 100 gives 2, so the balance goes from 100 to
            // 102.00. All 250 points are still removed.
            Assert.Equal("102.00", members.GetMemberMoney("0001"));
            Assert.Equal("0", members.GetMemberScore("0001"));

            ExchangeRecordService records = new ExchangeRecordService();
            Assert.True(records.InsertExchangeRecord(new ExchangeRecord { mid = id, score = 10, proId = "1001", proNum = 1, userId = 1 }));
            // Type 0 lists money exchanges, so only the 250-point row is returned and the 10-point
            // goods row is not.
            ExchangeRecord money = Assert.Single(records.GetExchangeRecord("0001", "", 0, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)));
            Assert.Equal(250m, money.score);
            Assert.Equal("管理员", money.userName);
            // Type 1 lists goods exchanges, matched by part of the product name; type 2 returns
            // both kinds.
            Assert.Equal("beer", Assert.Single(records.GetExchangeRecord("", "bee", 1, null, null)).proName);
            Assert.Equal(2, records.GetExchangeRecord("", "", 2, null, null).Count);

            Db.Exec("update member set score=30");
            // The score of 30 set just above is cleared back to 0.
            Assert.True(members.ClearMemberScore());
            Assert.Equal("0", members.GetMemberScore("0001"));
        }

        [Fact]
        public void ExchangeRecordsAreFoundByTimeUnderAUsCulture()
        {
            ExchangeRecordService records = new ExchangeRecordService();
            Assert.True(records.InsertExchangeRecord(new ExchangeRecord { mid = ShopData.Member(0, 0), score = 10, proId = "1001", proNum = 1, userId = 1 }));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The date range must reach the query in a form that does not depend on the thread
            // culture. The culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Single(records.GetExchangeRecord("0001", "", 2, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ScoreForGoodsTakesStockAndRecipeMaterials()
        {
            int id = ShopData.Member(0, 100);
            Db.Exec("insert into productmaterial(productId,matId,matNum) values('1001',1,3)");
            // A goods exchange with isStore set takes 2 from product stock (10 to 8) and 2 × 3 = 6
            // from material 1 (20 to 14). The score drops by 50 even from 0, and the money balance
            // is untouched.
            Assert.True(members.ExchangeScore(new ExchangeRecord { mid = id, score = 50, proId = "1001", proNum = 2, isStore = true, remark = "", userId = 1, time = DateTime.Now }));
            Assert.Equal("-50", members.GetMemberScore("0001"));
            Assert.Equal("100.00", members.GetMemberMoney("0001"));
            Assert.Equal("8", Db.Scalar("select stor from productinfo where productId='1001'"));
            Assert.Equal("14", Db.Scalar("select stor from materials where id=1"));
        }

        [Fact]
        public void ScoreForMoneyWithoutARateChangesNothing()
        {
            int id = ShopData.Member(250, 100);
            ConfigService.RuleScoreExchangeMoney = 0;
            // With a rate of 0 the exchange fails as a whole: the score stays at 250 and no
            // exchange row is written.
            Assert.False(members.ExchangeScore(new ExchangeRecord { mid = id, score = 250, proId = "", remark = "", time = DateTime.Now }));
            Assert.Equal("250", members.GetMemberScore("0001"));
            Assert.Equal("0", Db.Scalar("select count(1) from exchangerecord"));
        }

        #endregion

        #region 挂账

        [Fact]
        public void OutstandingDebtIsDebtsLessClearances()
        {
            int id = ShopData.Member(0, 0);
            Assert.True(debts.InsertDebtRecord(new DebtRecord { memberId = id, money = 80, userId = 1, time = DateTime.Now, remark = "" }));
            Assert.True(debts.InsertDebtRecord(new DebtRecord { memberId = id, money = 20, userId = 1, time = DateTime.Now, remark = "" }));
            Assert.True(debts.InsertDebtClearRecord(new DebtClearRecord { memberId = id, pay0 = 30, pay1 = 10, userId = 1, time = DateTime.Now, remark = "" }));

            // Debts total 80 + 20 = 100 and clearances total 30 + 10 = 40. The member list shows
            // the outstanding 100 - 40 = 60 as dmoney.
            Assert.Equal(100.00m, debts.GetDebtMoney(id));
            DebtClearRecord cleared = debts.GetDebtClearMoney(id);
            Assert.Equal(40.00m, cleared.pay0 + cleared.pay1);
            Assert.Equal(60.00m, members.GetMemberList("0001", "", "", null, false, 0, 1, 10, out total)[0].dmoney);
            Assert.Equal("Zhang", debts.GetDebtRecordList("0001", null, null, 1, 10, out total)[0].memberName);
            Assert.Equal(2, total);
            // A payment type of -1 lists clearance rows of every type.
            Assert.Equal("管理员", debts.GetDebtClearRecordList("", null, null, -1, 1, 10, out total)[0].userName);
            Assert.Equal(1, total);
        }

        [Fact]
        public void DebtTotalsAndClearListFilterByTimeAndPayment()
        {
            int id = ShopData.Member(0, 0);
            debts.InsertDebtRecord(new DebtRecord { memberId = id, money = 80, time = DateTime.Now.AddDays(-2) });
            debts.InsertDebtRecord(new DebtRecord { memberId = id, money = 20, time = DateTime.Now });
            debts.InsertDebtClearRecord(new DebtClearRecord { memberId = id, pay0 = 30, time = DateTime.Now });
            debts.InsertDebtClearRecord(new DebtClearRecord { memberId = id, pay1 = 10, time = DateTime.Now.AddDays(-2) });

            // A start date of today keeps only today's 20; the 80 from two days ago is left out.
            Assert.Equal(20m, debts.GetDebtMoney(id, DateTime.Today));
            // Member id 0 covers all members, and an end date of today keeps only the older 80.
            Assert.Equal(80m, debts.GetDebtMoney(0, null, DateTime.Today));
            // The pay1 clearance is two days old, so counted from today it sums to 0.
            Assert.Equal(0m, debts.GetDebtClearMoney(id, DateTime.Today).pay1);
            // Payment filter 0 returns the pay0 row, and filter 1 returns the pay1 row.
            Assert.Equal(30m, Assert.Single(debts.GetDebtClearRecordList("", null, null, 0, 1, 10, out total)).pay0);
            Assert.Equal(10m, Assert.Single(debts.GetDebtClearRecordList("", null, null, 1, 1, 10, out total)).pay1);
            Assert.Single(debts.GetDebtRecordList("", DateTime.Today, null, 1, 10, out total));
        }

        #endregion
    }
}
