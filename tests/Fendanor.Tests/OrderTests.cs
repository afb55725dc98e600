/*
 * Tests ordering against a reset database seeded with goods and room 8. An order takes stock and a
 * return gives it back, while a failing detail rolls the whole order back. Product totals are
 * priced by member type. Orders are placed through the Open and Buy helpers of the room fixture.
 */
using System;
using System.Linq;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;
using static Fendanor.Tests.RoomData;

namespace Fendanor.Tests
{
    /// <summary>
    /// 点单、退菜与商品金额
    /// </summary>
    public class OrderTests
    {
        private readonly OrderService os = new OrderService();

        public OrderTests()
        {
            Db.Reset();
            Goods();
            House(8, DayType());
        }

        [Fact]
        public void AddOrderTakesStockAndReturnOrderGivesItBack()
        {
            int rec = Open(8);
            Order order = Buy(rec, "P1", 2);
            // The first order of the day is numbered with the date followed by 0001.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "0001", order.orderCode);
            Assert.Equal(order.orderId.ToString(), new HouseRecordService().GetHouseRecordByHouseId("8").orderId);
            // Buying 2 of P1 takes its stock from 10 to 8.
            Assert.Equal("8", Db.Scalar("select stor from productinfo where productId='P1'"));
            Buy(rec, "P2", 1);
            // Buying P2 marks the record as having food.
            Assert.Equal("1", Db.Scalar("select hasFood from houserecord"));
            // P2 is not in this order, so nothing can be returned from it.
            Assert.Empty(os.GetReturnOrderDetail(order.orderId.ToString(), "P2", 1));
            Assert.True(os.ReturnOrder(os.GetReturnOrderDetail(order.orderId.ToString(), "P1", 1), "8", rec, 1, "mac"));
            Order now = os.GetOrder(rec);
            // After one P1 is returned, 2 × 12.5 + 5 = 30 becomes 12.5 + 5 = 17.5, and P1's stock
            // goes back to 9.
            Assert.Equal(17.5m, now.totalMoney);
            Assert.Equal(1, now.DetailList.Single(d => d.productId == "P1").count);
            Assert.Equal("9", Db.Scalar("select stor from productinfo where productId='P1'"));
            Assert.Equal("P1,1,2", Db.Scalar("select concat(prodId,',',count,',',reson) from returnorder"));
        }

        [Fact]
        public void AddOrderRollsBackWhenADetailFails()
        {
            int rec = Open(8);
            Order order = new Order { recordId = rec };
            order.DetailList.Add(new OrderDetail { productId = "P1", price = 12.5m, count = 2, Product = new ProductService().GetProductById("P1") });
            order.DetailList.Add(new OrderDetail { productId = null, count = 1 });
            // The second detail has no product, so the whole order fails: there is no order row,
            // stock stays at 10, and the record keeps no orderId.
            Assert.False(os.AddOrder(ref order, false));
            Assert.Equal("0 10", Db.Scalar("select concat((select count(1) from `order`),' ',(select stor from productinfo where productId='P1'))"));
            Assert.Null(new HouseRecordService().GetHouseRecordByHouseId("8").orderId);
        }

        [Fact]
        public void GoodsArePricedByMemberTypeWithoutGifts()
        {
            int rec = Open(8);
            Buy(rec, "P1", 2);
            Buy(rec, "P2", 1);
            Buy(rec, "P2", 3, true);
            // The gift line is left out, so 2 × 12.5 + 5 = 30; the true flag also leaves out the
            // P2 line, giving 25.
            Assert.Equal(30m, os.GetTotalProMoney(rec, 0, false));
            Assert.Equal(25m, os.GetTotalProMoney(rec, 0, true));
            Db.Exec("insert into memberrule(id,mtName,proDiscount) values(2,'金卡',9)");
            // A rule discount of 9 on type 2 gives 30 × 0.9 = 27.
            Assert.Equal(27m, os.GetTotalProMoney(rec, 2, false));
            Db.Exec("insert into producttypemember(ptId,mtId,discount) values(1,2,8)");
            // A type discount of 8 overrides the rule discount for P1's type: 25 × 0.8 + 4.5 =
            // 24.5.
            Assert.Equal(24.5m, os.GetTotalProMoney(rec, 2, false));
            Db.Exec("insert into productmember(productId,mtId,price) values('P1',2,7)");
            // A fixed member price of 7 for P1 gives 2 × 7 + 4.5 = 18.5.
            Assert.Equal(18.5m, os.GetTotalProMoney(rec, 2, false));
            Db.Exec("delete from productinfo where productId='P2'");
            // Without its product row, P2's line still counts at its order price, so the total
            // stays at 30.
            Assert.Equal(30m, os.GetTotalProMoney(rec, 0, false));
        }
    }
}
