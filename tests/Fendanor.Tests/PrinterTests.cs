/*
 * Checks the receipts PrinterManager produces for orders, returns, bills, deposits, recharges,
 * exchanges, shift handovers, kitchen messages and the cash drawer. Each test starts from a reset
 * database and empty spool files, seeds the open room from PrintSample, and loads house 8 and
 * order 1 through the services. A test then calls a print method and reads back, per printer name,
 * the raw text the spool received. Spool.Cuts counts paper cuts, which tells how many slips
 * reached one printer. Some tests change printer rows or config values first, to steer routing,
 * copies and layout.
 */
using System;
using System.Collections.Generic;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 小票：PrinterManager 经 PrinterUtility 与 winspool.drv 的替身打印，读回替身收到的内容
    /// </summary>
    public class PrinterTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so the manager and the loaded house and
        /// order never carry over between tests.
        /// </summary>
        private readonly PrinterManager pm = new PrinterManager();
        private readonly HouseInfo house;
        private readonly Order order;

        public PrinterTests()
        {
            // Order matters: reset the data, clear old spool output, then seed, so each Receipt
            // call sees only this test's prints.
            Db.Reset();
            Spool.Clear("*.prn");
            PrintSample.Room();
            // Loaded after seeding, so house carries the open stay in HouseRecord that the bill
            // and deposit tests fill in.
            house = new TerminalService().GetHouseInfoById("8");
            order = new OrderService().GetOrder(1);
        }

        #region 点单、退单
        [Fact]
        public void OrderSlipsGoToFrontBarAndKitchenPrinters()
        {
            // 前台、吧台用 58 毫米纸（width 0）：按 GBK 一个汉字 2 字节排版，栏目名与点单人的名字整个印出
            Db.Exec("update printers set width=0 where pname in ('前台','吧台')");
            Assert.True(pm.PrintFrontOrder(order, house));
            Assert.True(pm.PrintBarOrder(order, house));
            Assert.True(pm.PrintKitchenOrder(order, house));
            string front = Spool.Receipt("前台"), bar = Spool.Receipt("吧台"), kitchen = Spool.Receipt("厨房");
            Assert.Contains("雀友棋牌", front);
            Assert.Contains("包厢：八号", front);
            Assert.Contains("可乐", front);
            // The front slip lists only the colas, 2 × 5 = 10.00; the fried rice never appears
            // there.
            Assert.Contains("共计：10.00元", front);
            Assert.Contains("名称            数量  单价  小计", front);
            Assert.DoesNotContain("炒饭", front);
            Assert.Contains("包厢名：八号", bar);
            // The slip shows the orderer's display name, while the detail row stores the user id
            // admin.
            Assert.Contains("点单：管理员", bar);
            Assert.Contains("合计：10.00", bar);
            Assert.DoesNotContain("炒饭", bar);
            // Kitchen slips carry a running number, and the first one is NO.00001.
            Assert.Contains("NO.00001", kitchen);
            Assert.Contains("炒饭", kitchen);
            Assert.Contains("备注：少辣", kitchen);
            Assert.DoesNotContain("可乐", kitchen);
            // Without splitting, all kitchen lines of the order share one slip, which gives one
            // cut.
            Assert.Equal(1, Spool.Cuts(kitchen));
        }

        [Fact]
        public void KitchenSplitPrintsOneNumberedSlipPerItem()
        {
            Db.Exec("insert into productinfo(productId,prodName,prodType,outPrice) values('2002','薯条',2,8)");
            Db.Exec("insert into orderdetail(orderId,productId,price,salePrice,`count`,userId,modifyTime) values(1,'2002',8,8,1,'admin',now())");
            // Init follows SetValue, so the print below reads printSplit as 1.
            ConfigService.SetValue("printSplit", "1");
            ConfigService.Init();
            // Order 1 is reloaded so its details include the fries. The kitchen now gets two snack
            // lines.
            Assert.True(pm.PrintKitchenOrder(new OrderService().GetOrder(1), house));
            string kitchen = Spool.Receipt("厨房");
            // Split printing gives one slip per line: two cuts, numbered NO.00001 and NO.00002.
            Assert.Equal(2, Spool.Cuts(kitchen));
            Assert.Contains("NO.00002", kitchen);
        }

        [Fact]
        public void BarCopiesComeFromSlot2()
        {
            // Groups are separated by '|'. Only the third group (index 2) ends in 2 instead of 1,
            // and the bar slip then comes out twice, as the two cuts show.
            ConfigService.PrintSetting = "1,1,1|1,1,1|1,1,2|1,1,1|1,1,1|1,1,1|1,1,1|1,1,1|1,1,1";
            pm.PrintBarOrder(order, house);
            Assert.Equal(2, Spool.Cuts(Spool.Receipt("吧台")));
        }

        [Fact]
        public void BarPrinterAfterAFailedOneStillPrints()
        {
            // 吧台（58 毫米）印不下十三个字的包厢名而失败，洋酒的吧台二照样出单
            Db.Exec("insert into productype(typeId,typeName,isPrintInBar,printers) values(3,'洋酒',1,'" + Spool.AddPrinter("吧台二", 2) + "')");
            Db.Exec("insert into productinfo(productId,prodName,prodType,outPrice) values('3001','威士忌',3,50)");
            Db.Exec("insert into orderdetail(orderId,productId,price,salePrice,`count`,userId,modifyTime) values(1,'3001',50,50,1,'admin',now())");
            Db.Exec("update printers set width=0 where pname='吧台'");
            house.houseName = "八号贵宾包厢靠窗一侧的大台";
            // False reports that a bar printer failed, yet the whisky slip still reaches the
            // second bar printer after it.
            Assert.False(pm.PrintBarOrder(new OrderService().GetOrder(1), house));
            Assert.Contains("威士忌", Spool.Receipt("吧台二"));
        }

        [Fact]
        public void TypesWithoutPrinterGoToTheDefaultBarAndKitchenPrinters()
        {
            // 类别未指定打印机：点单与退单印在 config.xml 的吧台、厨房位（都是打印机 1，前台）
            Db.Exec("update productype set printers=''");
            OrderService os = new OrderService();
            Assert.True(pm.PrintBarOrder(os.GetOrder(1), house));
            Assert.True(pm.PrintKitchenOrder(os.GetOrder(1), house));
            List<OrderDetail> list = os.GetReturnOrderDetail("1", "1001", 1);
            list.AddRange(os.GetReturnOrderDetail("1", "2001", 1));
            // Return slips take the detail list, the house id as a string and the operator name.
            // The id prints as '8' in the return lines.
            Assert.True(pm.PrintBarReturnOrder(list, "8", "管理员"));
            Assert.True(pm.PrintKitchenReturnOrder(list, "8", "管理员"));
            string r = Spool.Receipt("前台");
            // 10.00 is the colas (2 × 5) from the bar print, and 24.00 is the fried rice (2 × 12)
            // from the kitchen print. Both fall back to the front printer.
            Assert.Contains("合计：10.00", r);
            Assert.Contains("合计：24.00", r);
            Assert.Contains("8：(可乐)退单x1", r);
            Assert.Contains("8：(炒饭)退单x1", r);
        }

        [Fact]
        public void PrinterOfAnotherMachineGetsNothing()
        {
            Db.Exec("update printers set mac='00-11-22-33-44-55' where pname='前台'");
            // A printer row bound to another machine is skipped, yet the call still reports
            // success.
            Assert.True(pm.PrintFrontOrder(order, house));
            Assert.Null(Spool.Receipt("前台"));
        }

        [Fact]
        public void ReturnSlipsGoToFrontBarAndKitchenPrinters()
        {
            OrderService os = new OrderService();
            List<OrderDetail> list = os.GetReturnOrderDetail("1", "1001", 1);
            list.AddRange(os.GetReturnOrderDetail("1", "2001", 1));
            Assert.True(pm.PrintFrontReturnOrder(list, "8", "管理员"));
            Assert.True(pm.PrintBarReturnOrder(list, "8", "管理员"));
            Assert.True(pm.PrintKitchenReturnOrder(list, "8", "管理员"));
            string front = Spool.Receipt("前台");
            // Return slips name the house by the id passed in, not by its name.
            Assert.Contains("包间：8退单", front);
            Assert.Contains("炒饭", front);
            Assert.Contains("操作员：管理员", front);
            Assert.Contains("8：(可乐)退单x1", Spool.Receipt("吧台"));
            Assert.Contains("8：(炒饭)退单x1", Spool.Receipt("厨房"));
            // Routing follows the product type: the cola return goes to the bar only, the fried
            // rice return to the kitchen.
            Assert.DoesNotContain("可乐", Spool.Receipt("厨房"));
        }

        [Fact]
        public void OrderSlipsWriteThePrintLog()
        {
            pm.PrintBarOrder(order, house);
            order.isAlterPrint = true;
            order.alterUserId = "boss";
            pm.PrintKitchenOrder(order, house);
            // printlog gets one row per slip, in call order: user, house id and printer name. When
            // isAlterPrint is set, alterUserId replaces the orderer and '-补打' is appended.
            Assert.Equal("admin,8,吧台|boss,8,厨房-补打", Db.Scalar("select group_concat(userId,',',houseId,',',remark order by id separator '|') from printlog"));
        }
        #endregion

        #region 结账单
        [Fact]
        public void CheckOrderPrintsTheBill()
        {
            // A debt of 30 less a cleared 10 gives the printed outstanding debt of 20.00.
            Db.Exec("insert into debtrecord(recordId,money,`time`,memberId) values(1,30,now(),1)");
            Db.Exec("insert into debtclearrecord(pay0,`time`,memberId) values(10,now(),1)");
            HouseRecord record = Bill();
            // Against Bill's figures, the expected lines fit this arithmetic. Due 120 = room 60 +
            // night 20 + shortfall 6 + goods 34. The member room discount is 60 + 20 − 74 = 6, and
            // the member goods discount is 34 − 30 = 4.
            record.houseMoney = 74;
            record.nightMoney = 20;
            record.minimumMoneyCha = 6;
            record.productMoney = 30;
            record.preferen = 4;
            record.pay0 = 50;
            record.pay4 = 40;
            Assert.True(pm.PrintCheckOrder(order, record, house));
            string r = Spool.Receipt("前台");
            foreach (string line in new[] { "账 单 号：S0001", "会员卡号：M001", "会员类型：金卡", "卡内余额：200.00", "挂账总额：20.00", "本次积分：9", "总 积 分：10",
                "收 银 员：管理员", "包 厢 名：八号", "包厢类型：大厅", "使用时长：2小时0分钟", "包 厢 费： +60.00元", "夜 班 费： +20.00元", "消费差额： +6.00元",
                "可乐 +2 +10.00元", "炒饭 +2 +24.00元", "应付金额： +120.00元", "已收押金： +50.00元", "现金优惠： +4.00元", "会员包厢优惠： +6.00元",
                "会员商品优惠： +4.00元", "现金支付： +50.00元", "微信支付： +40.00元", "谢谢惠顾" })
            {
                // Matches reads each line as a regex. ' +' means one or more spaces, not a plus
                // sign, and '.' matches any character, so column padding may vary.
                Assert.Matches(line, r);
            }
        }

        [Fact]
        public void CheckOrderWithMinimumByTimePrintsTheTimeSliceDetail()
        {
            // Only the last of the four mode flags changes. With it, the bill prints the per-slice
            // time calculation.
            Db.Exec("update chargmode set modes='0,0,0,1'");
            HouseRecord record = Bill();
            record.minimumMoney = 60;
            // The extra argument is the end time. The slice runs 120 minutes at 30 per 60 minutes,
            // which is 60.00.
            Assert.True(pm.PrintCheckOrder(order, record, house, PrintSample.Start.AddHours(2)));
            string r = Spool.Receipt("前台");
            Assert.Contains("10:00-12:00 =  120分x(30/60)元 = 60.00元", r);
        }

        /// <summary>
        /// 结账时算好的开台记录：包厢费 60，商品 34
        /// </summary>
        private HouseRecord Bill()
        {
            // Works on the loaded stay object itself, so a test's overrides after Bill change the
            // same record the print reads.
            HouseRecord record = house.HouseRecord;
            record.originalHouseMoney = 60;
            record.houseMoney = 60;
            record.productMoney = 34;
            record.totalMoney = 94;
            record.userName = "管理员";
            record.checkoutTime = PrintSample.Start.AddHours(2);
            // The hours:minutes string prints as 2小时0分钟.
            record.useTime = "2:0";
            // Score earned by this stay. The printed total of 10 comes from the member row.
            record.getScore = 9;
            return record;
        }
        #endregion

        #region 押金、充值、兑换、交班、催菜、钱箱
        [Fact]
        public void DepositRechargeExchangeAndShiftSlipsPrint()
        {
            MemberService ms = new MemberService();
            Member m = ms.GetMember("M001");
            house.HouseRecord.userName = "管理员";
            house.HouseRecord.insertedTime = PrintSample.Start;
            Assert.True(pm.PrintYaJin(house.HouseRecord, house));
            // rechType 1 prints as bank card. The current amount of 200 is the member's stored
            // money.
            Assert.True(pm.PrintRecharge(m, new RechargeRecord { time = PrintSample.Start, rechType = 1, rechMoney = 100, returnMoney = 20, userName = "管理员" }));
            // 5 points exchanged print as an amount of 5. The current points of 10 come from the
            // member row.
            Assert.True(pm.PrintExchange(m, new ExchangeRecord { time = PrintSample.Start, score = 5, userName = "管理员" }));
            Assert.True(pm.PrintShift(ShiftOf(1, 2, 3)));
            string r = Spool.Receipt("前台");
            // Four prints, each with its own cut, all on the front printer.
            Assert.Equal(4, Spool.Cuts(r));
            foreach (string line in new[] { "房 间 号：八号", "缴 押 金：50", "充值方式：银行卡", "充值金额：100", "返现金额：20", "当前金额：200",
                "兑换积分：5", "兑换金额：5", "当前积分：10", "现金消费：", "交 班 人：" })
            {
                Assert.Contains(line, r);
            }
        }

        [Fact]
        public void ShiftSlipPrintsWeChatAndAlipayAmounts()
        {
            pm.PrintShift(ShiftOf(1, 2, 3));
            string r = Spool.Receipt("前台");
            // ' *' lets any padding sit between the label and the amount.
            Assert.Matches("代金券消费： *1.00元", r);
            Assert.Matches("微信消费： *2.00元", r);
            Assert.Matches("支付宝消费： *3.00元", r);
        }

        /// <summary>
        /// 交班：代金券、微信、支付宝消费各一笔，经 UserService 存入并读回
        /// </summary>
        private static ShiftModel ShiftOf(decimal coupon, decimal wx, decimal ali)
        {
            UserService us = new UserService();
            // Saved through the service, then read back by the newest shiftwork id, so the model
            // the print gets comes from the database.
            us.ShiftWork(new ShiftWork { time = PrintSample.Start, fromUser = 1, toUser = 1, mac = "" },
                new ShiftModel { moneyCoupon = coupon, moneyWX = wx, moneyAli = ali, moneyCash = 94, fromUserName = "管理员", toUserName = "管理员", beginTime = PrintSample.Start, endTime = PrintSample.Start.AddHours(8) });
            return us.GetShiftModel(Convert.ToInt32(Db.Scalar("select max(id) from shiftwork")));
        }

        [Fact]
        public void KitchenMessagesPrint()
        {
            // One hurry line per kitchen item of the order. Only the fried rice goes to the
            // kitchen here.
            Assert.True(pm.PrintStringInKitchen(order, "8"));
            // The list overload prints on the front printer, per the assert below.
            Assert.True(pm.PrintStringInKitchen(new List<string> { "8台催菜！" }));
            Assert.Contains("8台炒饭请加紧做！", Spool.Receipt("厨房"));
            Assert.Contains("8台催菜！", Spool.Receipt("前台"));
        }

        [Fact]
        public void CashDrawerKicksTheLastPrinterAndTestPagePrints()
        {
            pm.OpenMoneyBox();
            // Before anything has printed, opening the drawer sends nothing.
            Assert.Null(Spool.Receipt("前台"));
            pm.PrintStringInKitchen(new List<string> { "8台催菜！" });
            pm.OpenMoneyBox();
            // ESC p is the ESC/POS drawer kick. It goes to the front printer once that printer has
            // been used.
            Assert.EndsWith("\u001bp\u0000dd", Spool.Receipt("前台"));
            pm.PrintCode();
            string r = Spool.Receipt("RG-P88V Print Driver");
            // ESC a 1 switches to centred text for what follows.
            Assert.Contains("测试字符串\n\u001ba\u0001居中", r);
            Assert.Equal(1, Spool.Cuts(r));
        }
        #endregion
    }
}
