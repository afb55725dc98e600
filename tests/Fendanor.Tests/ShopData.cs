/*
 * Inserts the shared member and product sample data straight into tables with SQL: Load fills
 * member types, product types, products and materials, while Member, Record and OrderLine add one
 * member, one room record with its order, and lines on that order. Record must run before
 * OrderLine for the same record, because OrderLine finds the order by its recordId. Ids are read
 * back with max() or by card number right after each insert.
 */
namespace Fendanor.Tests
{
    /// <summary>
    /// 会员、商品测试共用的资料（members-products 说明中的例子）
    /// </summary>
    public static class ShopData
    {
        #region 资料

        /// <summary>
        /// 会员类型 1 gold 9.5折、2 silver 8折（适用全部）、3 zero 0折；
        /// 类别 1 drinks（计库存）、2 food；商品 1001 beer 20 元库存 10、1002 noodle 30 元；原料 1 malt 库存 20
        /// </summary>
        public static void Load()
        {
            // isall is 1 only for silver, the type the summary gives as applying to all.
            Db.Exec("insert into memberrule(id,mtName,proDiscount,isall) values(1,'gold',9.5,0),(2,'silver',8,1),(3,'zero',0,0)");
            Db.Exec("insert into productype(typeId,typeName,isStor) values(1,'drinks',1),(2,'food',0)");
            Db.Exec("insert into productinfo(productId,prodName,prodType,outPrice,stor,pinyin,barcode) values('1001','beer',1,20,10,'pj','690001'),('1002','noodle',2,30,0,'mt','')");
            Db.Exec("insert into materialtype(typeId,typeName) values(1,'grain')");
            Db.Exec("insert into materials(id,name,typeId,stor,unit2) values(1,'malt',1,20,'kg')");
        }

        /// <summary>
        /// 新增会员 0001 Zhang（gold），返回 id
        /// </summary>
        public static int Member(int score, decimal money)
        {
            // score and money go into the SQL text as given; level 1 is gold.
            Db.Exec("insert into member(cardNo,name,birthday,level,mobile,score,money,regTime) values('0001','Zhang','1990-05-01',1,'13800000000'," + score + "," + money + ",now())");
            return int.Parse(Db.Scalar("select id from member where cardNo='0001'"));
        }

        /// <summary>
        /// 包厢 houseId 的开台记录（state、calState 给定），带一张点单，返回记录 id
        /// </summary>
        public static int Record(int houseId, int state, int calState, string cardId)
        {
            // sno comes from the database function f_nextsn(); checkoutTime is now and pay0 is
            // fixed at 50.
            Db.Exec("insert into houserecord(sno,houseId,cardId,state,calState,userId,insertedTime,checkoutTime,pay0) values(f_nextsn()," + houseId + ",'" + cardId + "'," + state + "," + calState + ",1,now(),now(),50)");
            // max(id) is taken as the record just inserted.
            string id = Db.Scalar("select max(id) from houserecord");
            // Each record gets one order, coded by f_nextbh().
            Db.Exec("insert into `order`(orderCode,recordId,modifyTime) values(f_nextbh()," + id + ",now())");
            return int.Parse(id);
        }

        /// <summary>
        /// 给开台记录的点单加一行商品，返回 detailId
        /// </summary>
        public static int OrderLine(int recordId, string productId, decimal price, int count)
        {
            // Takes orderId from the record's order, with price and salePrice set to the same
            // value; if the record has no order, no line is inserted.
            Db.Exec("insert into orderdetail(orderId,productId,price,salePrice,`count`,modifyTime) select orderId,'" + productId + "'," + price + "," + price + "," + count + ",now() from `order` where recordId=" + recordId);
            // max(detailId) is taken as the new line.
            return int.Parse(Db.Scalar("select max(detailId) from orderdetail"));
        }

        #endregion
    }
}
