/*
 * Seeds the database with one open room stay, and then with one settled business day, for the
 * receipt and report printing tests. Room registers three spool printers and inserts rows with raw
 * SQL, so the fixed ids (house 8, record 1, order 1) must match what the tests look up. Day calls
 * Room first. It then closes and settles the stay and adds a deposit, a recharge, a stock-in and a
 * shift row. Every timestamp is derived from Start and formatted by Sql.
 */
using System;
using Fendanor.Data;

namespace Fendanor.Tests
{
    /// <summary>
    /// 打印测试的营业数据：八号包厢（大厅，全天 30 元/小时、最低消费 60、夜班费 20）由会员 M001 开台两小时，
    /// 点了 2 瓶可乐（酒水，出吧台打印机）和 2 份炒饭（小吃，出厨房打印机），押金 50；前台、吧台、厨房三台小票打印机
    /// </summary>
    public static class PrintSample
    {
        /// <summary>
        /// 开台时间：营业日开始后两小时
        /// </summary>
        public static readonly DateTime Start = ConfigService.BusBeginTime.AddHours(2);

        /// <summary>
        /// 开着的八号包厢（houserecord id 1，订单 id 1）
        /// </summary>
        public static void Room()
        {
            // The product types below name printers '2' and '3' for bar and kitchen. The tests
            // expect those to be the second and third printers added here, so keep this order.
            Spool.AddPrinter("前台", 2);
            Spool.AddPrinter("吧台", 2);
            Spool.AddPrinter("厨房", 1);
            Db.Exec("insert into chargmode(modeId,modeName,price1,priceMember1,minimum1,isIncludeHous,isIncludePro,hoursMode,nightMoney,modes) values(1,'全天',30,30,60,1,1,1,20,'0,0,0,0')");
            Db.Exec("insert into housetype(typeId,typeName,chargMode1) values(1,'大厅',1)");
            Db.Exec("insert into houseinfo(houseId,houseName,houseType,state) values(8,'八号',1,1)");
            // Only this type sets isPrintOnBuy. It is also the only type whose items reach the
            // front slip in the printer tests.
            Db.Exec("insert into productype(typeId,typeName,isReturn,isPrintInBar,isPrintOnBuy,printers) values(1,'酒水',1,1,1,'2')");
            Db.Exec("insert into productype(typeId,typeName,isReturn,isPrintInChu,printers) values(2,'小吃',1,1,'3')");
            Db.Exec("insert into productinfo(productId,prodName,prodType,inPrice,outPrice,stor) values('1001','可乐',1,2,5,100),('2001','炒饭',2,6,12,100)");
            Db.Exec("insert into memberrule(id,mtName,isall) values(1,'金卡',0)");
            Db.Exec("insert into member(cardNo,`name`,`level`,mobile,score,money,isDebt,state,regTime) values('M001','张三',1,'13800000000',10,200,1,1,'" + Sql(Start) + "')");
            Db.Exec("insert into houserecord(id,sno,houseId,cardId,membName,startDate,endDate,state,calState,deposit,orderId,userId,insertedTime) values(1,'S0001',8,'M001','张三','" + Sql(Start) + "','" + Sql(Start.AddHours(2)) + "',1,1,50,1,1,'" + Sql(Start) + "')");
            Db.Exec("insert into timeslice(recordId,houseId,beginTime,endTime,isEnd,typeId) values(1,8,'" + Sql(Start) + "','" + Sql(Start.AddHours(2)) + "',1,1)");
            // totalMoney 34 is the sum of the details inserted next: 2 colas at 5 plus 2 fried
            // rice at 12, which is 10 + 24.
            Db.Exec("insert into `order`(orderId,orderCode,recordId,totalMoney,modifyTime) values(1,'D0001',1,34,'" + Sql(Start) + "')");
            // The kitchen remark on the fried rice line is what the kitchen slip prints as its
            // note.
            Db.Exec("insert into orderdetail(orderId,productId,price,salePrice,`count`,userId,kitchenRemark,modifyTime) values(1,'1001',5,5,2,'admin','','" + Sql(Start.AddMinutes(5)) + "'),(1,'2001',12,12,2,'admin','少辣','" + Sql(Start.AddMinutes(5)) + "')");
        }

        /// <summary>
        /// 一天的营业：八号包厢结账（包厢费 60、商品 34、实收 94），另有押金、充值、入库和交班各一笔
        /// </summary>
        public static void Day()
        {
            Room();
            // No where clause here or in the next update, so every row changes; Room inserted only
            // one house and one stay.
            Db.Exec("update houseinfo set state=0");
            // Settlement figures: room 60 + goods 34 = 94, all paid as pay0. checkoutTime is two
            // hours after opening, the same as the stay's endDate.
            Db.Exec("update houserecord set state=0,calState=3,houseMoney=60,originalHouseMoney=60,productMoney=34,totalMoney=94,pay0=94,checkoutTime='" + Sql(Start.AddHours(2)) + "'");
            Db.Exec("insert into deposit(recordId,money,`time`,userId) values(1,50,'" + Sql(Start) + "',1)");
            // The recharge of 100 is what the revenue report shows in its last column.
            Db.Exec("insert into rechargerecord(cardNo,`time`,rechMoney,money,userId) values('M001','" + Sql(Start) + "',100,300,1)");
            Db.Exec("insert into productstock(productId,proTypeId,num,inPrice,avgPriceA,stor,userId,`time`) values('1001',1,24,2,2,124,1,'" + Sql(Start) + "')");
            // The shift is dated three hours after opening, inside the same business day as the
            // stay.
            Db.Exec("insert into shiftwork(`time`,fromUser,toUser,money,totalMoney) values('" + Sql(Start.AddHours(3)) + "',1,1,100,94)");
        }

        /// <summary>
        /// SQL 里的时间
        /// </summary>
        public static string Sql(DateTime t)
        {
            // Uses a 24-hour clock with year-month-day order, the literal form every raw SQL
            // insert above quotes.
            return t.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
