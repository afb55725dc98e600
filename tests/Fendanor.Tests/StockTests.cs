/*
 * Runs the product, category, package, stock, recipe and raw-material services against a freshly
 * loaded database and checks both their return values and the rows they leave behind. The
 * constructor resets the database and reloads the shop data before every test, so each fact starts
 * from the same seeded beer product 1001, types 1 and 2 and material 1 ("malt"). Some tests write
 * their own setup rows with Db.Exec or ShopData helpers and then read results back through the
 * services or with raw Db.Scalar queries. The two shared out fields only receive the totals and
 * barcode flags from the list methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 商品、类别、套餐、库存、配方与原材料
    /// </summary>
    public class StockTests
    {
        /// <summary>
        /// xUnit builds a new StockTests for every fact, so these service instances are never
        /// shared between tests.
        /// </summary>
        private readonly ProductService products = new ProductService();
        private readonly MaterialService materials = new MaterialService();
        /// <summary>
        /// Receivers for the out parameters of the paged list calls; each call overwrites them.
        /// </summary>
        private int total;
        private bool isBarCode;

        public StockTests()
        {
            // Reset must come before Load: Load fills the empty database that Reset leaves, and
            // later assertions depend on those seeded ids and names.
            Db.Reset();
            ShopData.Load();
        }

        #region 商品

        [Fact]
        public void ProductsAreAddedFoundStockedAndPackaged()
        {
            // AddProductType only returns a bool, so the new typeId is read back by name on the
            // next line.
            Assert.True(products.AddProductType(new ProductType { typeName = "wine", isStor = true, printers = "" }));
            int wine = int.Parse(Db.Scalar("select typeId from productype where typeName='wine'"));
            Assert.True(products.ProductTypeExists("wine", 0));
            // A type with no products yet is expected to start numbering at "1".
            Assert.Equal("1", products.GetNewProductId("", wine));
            Product p = new Product { productId = "3001", prodName = "红酒", outPrice = 88, barcode = "693001", pinyin = "hj", unit = "瓶", prodImage = "", details = "" };
            // The product type is set through the nested prodType object, not a flat field.
            p.prodType.typeId = wine;
            // Passed by ref so AddProduct can write the new database id back into p, which the
            // next assertion checks.
            Assert.True(products.AddProduct(ref p));
            Assert.True(p.id > 0);
            Assert.True(products.HasProductInType(wine));

            // A keyword that equals a barcode finds the product and sets isBarCode; the upper-case
            // "HJ" on the next call still matches pinyin "hj" and leaves isBarCode false.
            Assert.Equal("红酒", products.GetProductList("693001", 0, false, false, false, 1, 10, out total, out isBarCode)[0].prodName);
            Assert.True(isBarCode);
            Assert.Equal("3001", products.GetProductList("HJ", 0, false, false, false, 1, 10, out total, out isBarCode)[0].productId);
            Assert.False(isBarCode);
            // An empty keyword and a null keyword are both expected to return the same unfiltered
            // list of three products.
            Assert.Equal(3, products.GetProductList("", 0, false, false, false, 1, 10, out total, out isBarCode).Count);
            Assert.Equal(3, products.GetProductList(null, 0, false, false, false, 1, 10, out total, out isBarCode).Count);

            // Stocking 6 bottles at 40 each gives stor 6 and storMoney 6 × 40 = 240, as asserted
            // below.
            Assert.True(products.DoStock(new ProductStockRecord { productId = "3001", proTypeId = wine, num = 6, inPrice = 40, avgPriceA = 40, stor = 6, userId = 1, time = DateTime.Now }));
            DataRow row = products.GetStockState("红", 0).Rows[0];
            Assert.Equal(6, Convert.ToInt32(row["stor"]));
            Assert.Equal(240m, Convert.ToDecimal(row["storMoney"]));

            ProductPackage pack = new ProductPackage { packName = "套餐" };
            pack.PackageDetail.Add(new ProductPackageDetail { prodId = "3001", prodNum = 2, isChecked = true, groupNo = 1 });
            ProductPackageService packages = new ProductPackageService();
            Assert.True(packages.AddPackage(pack));
            // The nested Assert.Single requires exactly one package matching "套" and exactly one
            // detail line in it; the detail's prodName is filled in from prodId 3001.
            ProductPackageDetail detail = Assert.Single(Assert.Single(packages.GetProductPackage("套")).PackageDetail);
            Assert.Equal("红酒", detail.prodName);
            Assert.True(packages.DeletePackage(pack.id));
            // After the delete, an empty search is expected to find no packages at all.
            Assert.Empty(packages.GetProductPackage(""));
        }

        [Fact]
        public void ProductEditsAndTypeDeletesTakeEffect()
        {
            Product beer = products.GetProductById("1001");
            beer.prodName = "lager";
            beer.storWaring = 3;
            // storWaring is changed along with the name so UpdateProduct is exercised on more than
            // one column.
            Assert.True(products.UpdateProduct(beer));
            Assert.True(products.UpdatePinyin(beer.id, "lg"));
            Assert.Equal("lager", products.GetProdNameById("1001"));
            Assert.Equal("lg", products.GetProductById("1001").pinyin);
            Assert.True(products.ProductExists("1001", 0));
            Assert.True(products.UpdateProductType(new ProductType { typeId = 2, typeName = "noodles", printers = "" }));
            Assert.Equal("noodles", products.GetProductType(2).typeName);
            // DeleteProductType takes a comma-separated id list; deleting 1 and 2 is expected to
            // leave no types.
            Assert.True(products.DeleteProductType("1,2"));
            Assert.Empty(products.GetProductTypeList());
        }

        [Fact]
        public void CloneCopiesThePackageAndTheDeleteFlag()
        {
            Product beer = products.GetProductById("1001");
            beer.package = "套餐";
            beer.isDelete = true;
            // Clone returns object, so the cast is needed; the copy keeps the seeded name "beer"
            // as well as the two fields set just above.
            Product copy = (Product)beer.Clone();
            Assert.Equal("beer", copy.prodName);
            Assert.Equal("套餐", copy.package);
            Assert.True(copy.isDelete);
        }

        [Fact]
        public void StockStateCountsTodaysSalesAndStockIns()
        {
            // Sells 3 of product 1001 today at price 20 before stocking it, so both today's sale
            // and today's stock-in show up in the stock state.
            int record = ShopData.Record(1, 1, 1, "");
            ShopData.OrderLine(record, "1001", 20, 3);
            // stor 13 is the stock level written with this stock-in of 5 at 8 each.
            Assert.True(products.DoStock(new ProductStockRecord { productId = "1001", proTypeId = 1, num = 5, inPrice = 8, avgPriceA = 8, stor = 13, userId = 1, time = DateTime.Now }));

            DataRow row = Assert.Single(products.GetStockState("", 0).Rows.Cast<DataRow>());
            // befStor 11 is the current 13 minus today's stock-in of 5 plus the 3 sold today;
            // storMoney 104 is 13 × 8.
            Assert.Equal(11, Convert.ToInt32(row["befStor"]));
            Assert.Equal(3, Convert.ToInt32(row["saleNum"]));
            Assert.Equal(104m, Convert.ToDecimal(row["storMoney"]));

            // A check record going from storb 13 to stora 12 (num 1 lost) is expected to set the
            // product's stor to 12.
            Assert.True(products.InsertProductRecord(new ProductCheckRecord { productId = "1001", storb = 13, num = 1, stora = 12, reson = "loss", userId = 1, time = DateTime.Now }));
            Assert.Equal(12, products.GetProductById("1001").stor);
            // The start date is today, the end is open (null), and the list is filtered by the
            // user's display name.
            Assert.Equal("管理员", Assert.Single(products.GetProductRecordList(DateTime.Today, null, "管理员")).userName);
        }

        [Fact]
        public void StorWarningListsStockedTypesAtOrBelowTheMark()
        {
            // Every existing product gets the warning mark 10; cola at 11 is above it, and soda is
            // inserted with stor 0 and mark 0.
            Db.Exec("update productinfo set storWaring=10");
            Db.Exec("insert into productinfo(productId,prodName,prodType,stor,storWaring) values('1003','cola',1,11,10),('1004','soda',1,0,0)");
            DataRow row = Assert.Single(products.GetStorWaringProduct("").Rows.Cast<DataRow>());
            Assert.Equal("1001", row["productId"]);
            // A non-empty argument is a quoted, comma-separated id list that narrows the search;
            // neither 1002 nor 1003 is at or below its mark, so nothing is returned.
            Assert.Empty(products.GetStorWaringProduct("'1002','1003'").Rows);
        }

        [Fact]
        public void RecipeSufficiencyAndSoldOutMessage()
        {
            // Sets the recipe of 1001 to 3 units of material 1 per portion; GetProductMaterial
            // reads it back with the material name joined in.
            Assert.True(products.UpdateProductMaterial("1001", new List<ProductMaterial> { new ProductMaterial { matId = 1, matNum = 3 } }));
            ProductMaterial pm = Assert.Single(materials.GetProductMaterial("1001"));
            Assert.Equal("malt", pm.matName);

            Db.Exec("update materials set stor=14");
            // For 3 portions at 3 units each, the expected counts fit floor(stor / 3) capped at
            // the 3 requested: stor 14 gives 3, stor 7 gives 2, stor 2 gives 0.
            Assert.Equal(3, products.CheckProductMaterial("1001", 3)["malt"]);
            // An empty message means every material covers the request; below it, the message
            // lists each short material with what is left.
            Assert.Equal("", products.GetGuQingMessage("1001", 3));
            Db.Exec("update materials set stor=7");
            Assert.Equal(2, products.CheckProductMaterial("1001", 3)["malt"]);
            Assert.Equal("以下原材料已沽清：\r\n\r\nmalt剩余:2", products.GetGuQingMessage("1001", 3));
            Db.Exec("update materials set stor=2");
            Assert.Equal(0, products.CheckProductMaterial("1001", 3)["malt"]);
            // With buying on clear allowed, the sold-out message is expected to be empty even when
            // a material is at 0.
            ConfigService.IsCanBuyOnClear = true;
            Assert.Equal("", products.GetGuQingMessage("1001", 3));

            // Sending the existing recipe line back with IsDelete set removes it, so afterwards no
            // material limits the product.
            pm.IsDelete = true;
            Assert.True(products.UpdateProductMaterial("1001", new List<ProductMaterial> { pm }));
            Assert.Empty(products.CheckProductMaterial("1001", 3));
        }

        [Fact]
        public void PriceChangeOnAnOpenOrderRetotalsTheOrder()
        {
            int record = ShopData.Record(1, 1, 1, "");
            // Keeps the detail id of the 3 × 20 line; the 1 × 30 line for 1002 is added to the
            // same order.
            int detail = ShopData.OrderLine(record, "1001", 20, 3);
            ShopData.OrderLine(record, "1002", 30, 1);
            int orderId = int.Parse(Db.Scalar("select orderId from `order` where recordId=" + record));
            Assert.True(products.ProductIsInSale("1001"));

            // Arguments are the new price, the product's internal id (not "1001"), the order
            // detail id and the order id; the order total becomes 25 × 3 + 30 × 1 = 105.00.
            Assert.True(products.UpdateProductPrice(25, products.GetProductById("1001").id, detail, orderId));
            Assert.Equal("105.00", Db.Scalar("select totalMoney from `order` where orderId=" + orderId));
            Assert.Equal(25m, products.GetProductById("1001").outPrice);

            // Once the record's calState is 3, the product is no longer counted as in an open
            // sale.
            Db.Exec("update houserecord set calState=3");
            Assert.False(products.ProductIsInSale("1001"));
        }

        [Fact]
        public void DeleteSoftDeletesOrderedProductsAndRemovesOthersWithTheirRows()
        {
            // Puts 1001 on an order line so its delete becomes a soft delete; 1002 has no order
            // line but does get a member price row.
            ShopData.OrderLine(ShopData.Record(1, 0, 3, ""), "1001", 20, 1);
            Db.Exec("insert into productmember(productId,mtId,price) values('1002',1,25)");
            // DeleteProduct takes quoted ids, as in an SQL in-list.
            Assert.True(products.DeleteProduct("'1001'"));
            Assert.True(products.DeleteProduct("'1002'"));
            Assert.Equal("1", Db.Scalar("select isDelete from productinfo where productId='1001'"));
            Assert.Equal("0", Db.Scalar("select count(1) from productinfo where productId='1002'"));
            // Removing 1002 is also expected to remove its productmember rows.
            Assert.Equal("0", Db.Scalar("select count(1) from productmember"));
        }

        [Fact]
        public void NewProductIdsSkipUsedIdsAndImportNumbersBlankRows()
        {
            // Takes id 1003 in type 2, so the next free id for type 1 must skip it.
            Db.Exec("insert into productinfo(productId,prodName,prodType) values('1003','tea',2)");
            Assert.Equal("1004", products.GetNewProductId("", 1));

            DataTable dt = new DataTable();
            // Column layout of the import table; every column is added untyped, so the rows carry
            // strings and numbers converted to text, with booleans as "True"/"False".
            foreach (string c in "id,productId,prodName,prodType,inPrice,outPrice,stor,prodImage,unit,memberPrice,freeTime,isMinimum,isTemp,isTempPrice,isCommission,isDelete,isTerm,barcode,details,pinyin,comm,score".Split(','))
            {
                dt.Columns.Add(c);
            }
            string beerId = Db.Scalar("select id from productinfo where productId='1001'");
            // A row with an existing id is an update: the name becomes "lager" and isTerm becomes
            // true.
            dt.Rows.Add(beerId, "1001", "lager", 1, 8, 22, 10, "", "", 0, 0, "False", "False", "False", "False", "False", "True", "", "", "", 0, 0);
            // A row with no id and a blank productId is an insert, and it receives the next free
            // product id, 1004.
            dt.Rows.Add(null, "", "cider", 1, 6, 18, 4, "", "", 0, 0, "False", "False", "False", "False", "False", "False", "", "", "", 0, 0);
            Assert.True(products.InsertAndUpdateProduct(dt, 1));
            Assert.Equal("lager", products.GetProdNameById("1001"));
            Assert.True(products.GetProductById("1001").isTerm);
            Assert.Equal("cider", products.GetProdNameById("1004"));
        }

        [Fact]
        public void TempProductTypeIsTheOneNamedTemporaryElseTheFirst()
        {
            // With no type named 临时菜, the first type, id 1, is returned; adding one named 临时菜
            // switches the result to its id, 7.
            Assert.Equal(1, products.GetTempProductType());
            Db.Exec("insert into productype(typeId,typeName) values(7,'临时菜')");
            Assert.Equal(7, products.GetTempProductType());
        }

        #endregion

        #region 原材料

        [Fact]
        public void MaterialsAreStockedCheckedAndReported()
        {
            // Same lookup pattern as product types: AddMaterialType returns a bool, so typeId is
            // read back by name.
            Assert.True(materials.AddMaterialType(new MaterialType { typeName = "fruit" }));
            int fruit = int.Parse(Db.Scalar("select typeId from materialtype where typeName='fruit'"));
            Assert.True(materials.MaterialTypeExists("fruit", 0));
            Assert.True(materials.AddMaterial(new Material { name = "lemon", pinyin = "nm", unit1 = "箱", unit2 = "个", typeId = fruit, excLimit = "", stor = 0 }));
            int lemon = int.Parse(Db.Scalar("select id from materials where name='lemon'"));
            Assert.True(materials.HasMaterialInType(fruit));
            Assert.Single(materials.GetMaterial(fruit, "").Rows);

            // Stocks 2 boxes at rate 24 per box; stNum 24 below matches num × rate, stor is the 24
            // passed here and inPrice is 30.
            Assert.True(materials.DoStock(new MaterialStockRecord { matId = lemon, matType = fruit, num = 2, rate = 24, price = 30, inPrice = 30, stor = 24, userId = 1, time = DateTime.Now }));
            DataRow row = materials.GetMaterialList(fruit, "").Rows[0];
            Assert.Equal(24, Convert.ToInt32(row["stor"]));
            Assert.Equal(24, Convert.ToInt32(row["stNum"]));
            Assert.Equal(30m, Convert.ToDecimal(row["inPrice"]));
            // Null start and end dates leave the time range open; "lem" matches the start of
            // "lemon", and with page 1 of size 10 the total is 1.
            Assert.Equal("lemon", materials.GetMaterialStockRecord(null, null, "lem", 0, 1, 10, out total).Rows[0]["name"]);
            Assert.Equal(1, total);

            // A check from storb 24 to stora 18 is expected to write 18 into the material's stock.
            Assert.True(materials.DoCheck(new MaterialCheckRecord { matId = lemon, storb = 24, stora = 18, reson = "loss", userId = 1, time = DateTime.Now }));
            Assert.Equal("18", Db.Scalar("select stor from materials where id=" + lemon));
            Assert.Equal("管理员", materials.GetMaterialCheckRecord(DateTime.Today, null, "").Rows[0]["userName"]);

            Assert.True(materials.UpdateMaterialType(new MaterialType { typeId = fruit, typeName = "fruits" }));
            // The update renames the material to "lime"; GetMaterial with type 0 searches every
            // type and joins the renamed type.
            Assert.True(materials.UpdateMaterial(new Material { id = lemon, name = "lime", typeId = fruit, stor = 18 }));
            Assert.Equal("fruits", materials.GetMaterial(0, "lim").Rows[0]["typeName"]);
            // Both deletes take comma-separated ids and also remove the seeded material 1 and type
            // 1, so no material type remains.
            Assert.True(materials.DeleteMaterial("1," + lemon));
            Assert.True(materials.DeleteMaterialType("1," + fruit));
            Assert.Empty(materials.GetMaterialType("").Rows);
        }

        [Fact]
        public void MaterialImportAddsNewRowsAndUpdatesKnownOnes()
        {
            DataTable dt = new DataTable();
            // Column layout for importing materials; as with products, every column holds text.
            foreach (string c in "id,name,pinyin,unit1,unit2,typeId,excLimit,stor".Split(','))
            {
                dt.Columns.Add(c);
            }
            // Id 1 already exists, so the seeded material is updated to "barley" with stor 25; the
            // null-id row is inserted, and ordering by id puts it second.
            dt.Rows.Add(1, "barley", "dm", "", "", 1, "", 25);
            dt.Rows.Add(null, "hops", "jhh", "", "", 1, "", 9);
            Assert.True(materials.InsertAndUpdateMaterial(dt, 1));
            Assert.Equal("barley:25,hops:9", Db.Scalar("select group_concat(concat(name,':',stor) order by id) from materials"));
        }

        [Fact]
        public void MaterialSaleDetailListsSettledBillsOnly()
        {
            // Two records, one named paid and one named open, each with a 1001 line; only the paid
            // one's material rows should be listed.
            int paid = ShopData.Record(1, 0, 3, "");
            int open = ShopData.Record(2, 1, 1, "");
            int d1 = ShopData.OrderLine(paid, "1001", 20, 1);
            int d2 = ShopData.OrderLine(open, "1001", 20, 1);
            // Copies both order lines into materialsaledetail as 3 units of material 1 each.
            Db.Exec("insert into materialsaledetail(detailId,orderId,matId,num,time) select detailId,orderId,1,3,now() from orderdetail where detailId in(" + d1 + "," + d2 + ")");
            // Filtered by material 1, the name "malt", today and an open end date, only the paid
            // line comes back, so total is 1.
            DataRow row = Assert.Single(materials.GetMaterialSaleDetail(1, "malt", DateTime.Today, null, 1, 10, out total).Rows.Cast<DataRow>());
            Assert.Equal("beer", row["prodName"]);
            Assert.Equal(1, total);
        }

        [Fact]
        public void MaterialSearchesFindTheStartOfThePinyin()
        {
            // Gives material 1 a Chinese name with pinyin "my" so that the search term "m" can
            // match only through the pinyin.
            Db.Exec("update materials set name='麦芽',pinyin='my' where id=1");
            Assert.True(materials.DoStock(new MaterialStockRecord { matId = 1, matType = 1, num = 1, rate = 10, price = 5, inPrice = 5, stor = 30, userId = 1, time = DateTime.Now }));
            int paid = ShopData.Record(1, 0, 3, "");
            Db.Exec("insert into materialsaledetail(detailId,orderId,matId,num,time) select detailId,orderId,1,3,now() from orderdetail where detailId=" + ShopData.OrderLine(paid, "1001", 20, 1));
            // Each of the four material queries is expected to find its single row from the pinyin
            // prefix "m".
            Assert.Single(materials.GetMaterial(0, "m").Rows);
            Assert.Single(materials.GetMaterialList(0, "m").Rows);
            Assert.Single(materials.GetMaterialStockRecord(null, null, "m", 0, 1, 10, out total).Rows);
            Assert.Single(materials.GetMaterialSaleDetail(0, "m", null, null, 1, 10, out total).Rows);
        }

        #endregion
    }
}
