/*
 * Reads and writes product, product-type, recipe-material, stock and loss records in a MySQL
 * database, returning model objects or DataTables to callers. Single queries go through the static
 * MySqlHelper calls. Each multi-statement write opens its own MySqlConnection and runs every
 * statement on one command bound to one transaction; it commits on success, and on any exception
 * it rolls back, logs through AppUtility.LogError and returns false instead of throwing.
 * FillProduct is the shared mapper from a productinfo row joined with its productype row to a
 * Product, and BuildInList turns comma-separated code strings into numbered parameters for IN
 * clauses. GetNewProductId supplies numeric product codes, both on its own and row by row inside
 * InsertAndUpdateProduct, and the class keeps no fields, so calls share nothing but the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fendanor.Model;
using System.Data;
using MySql.Data.MySqlClient;
using Fendanor.Utility;

namespace Fendanor.Data
{
    /// <summary>
    /// Holds no state: every method builds its own SQL and either calls MySqlHelper or opens a
    /// connection of its own, so one instance can serve any number of calls in any order.
    /// </summary>
    public class ProductService
    {
        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="keyword">查询关键字</param>
        /// <param name="typeId">商品类型</param>
        /// <param name="showTemp">是否显示临时菜</param>
        /// <param name="showPoint">只显示积分菜品</param>
        /// <param name="getScore">只显示积分兑换菜品</param>
        /// <param name="pageIndex">页索引(从1开始)</param>
        /// <param name="pageSize">一页大小</param>
        /// <param name="totalCount">总记录数</param>
        /// <param name="isBarCode">是否是条形码</param>
        public List<Product> GetProductList(string keyword, int typeId, bool showTemp, bool showPoint, bool getScore, int pageIndex, int pageSize, out int totalCount,out bool isBarCode)
        {
            // Runs up to two count-and-page rounds: an exact barcode match first, then a fuzzy
            // name, code and pinyin match only when the barcode finds nothing. The out values are
            // set first, so a caller gets 0 and false even when no rows match, and isBarCode turns
            // true only after a barcode hit.
            totalCount = 0;
            isBarCode = false;
            // Only zero is mapped to the first page. The LIMIT offset below is (pageIndex - 1) *
            // pageSize, so pageIndex 3 with pageSize 20 becomes "limit 40,20".
            if (pageIndex == 0)
                pageIndex = 1;
            // {fields} in the query text is a placeholder, swapped for count(1) to get the total
            // and for * to fetch the page, so both queries share exactly the same WHERE clauses.
            // The leading 1=1 lets each filter below be appended as " and ...".
            string fields = "*";
            string sqlQuery = "select {fields} from productinfo a left join productype b on a.prodType = b.typeId where 1=1 and isDelete = 0 ";
            List<Product> proList = new List<Product>();

            DataTable dt = new DataTable();

            // Both parameters use the name @keyword, and each query is run with exactly one of
            // them. para carries the keyword as given for the exact barcode test; para2 carries
            // the lowercased keyword wrapped in %, so "Ab" becomes "%ab%", and a null keyword
            // becomes "%%" instead of throwing.
            MySqlParameter para = new MySqlParameter("@keyword", keyword);
            MySqlParameter para2 = new MySqlParameter("@keyword", "%" + (keyword ?? string.Empty).ToLower() + "%");
            //barcode
            string barWhereQuery = string.Empty;
            // The barcode clause is appended before the other filters, and its text is kept in
            // barWhereQuery so the fallback branch can cut it out again with Replace while the
            // filters added after it stay in place.
            if (!string.IsNullOrEmpty(keyword))
            {
                barWhereQuery = " and a.barcode = @keyword";
                sqlQuery += barWhereQuery;
            }

            //精确查询类型
            if (typeId > 0)
            {
                // typeId is an int, so only digits reach the SQL text; a value of 0 or less means
                // no type filter.
                sqlQuery += " and a.prodType = " + typeId;
            }
            // showTemp widens the result, while showPoint and getScore narrow it; every filter is
            // joined with AND, so setting both narrowing flags needs an item to satisfy both.
            if (!showTemp)
            {
                sqlQuery += " and a.isTemp=0 ";
            }

            if (showPoint)
            {
                sqlQuery += " and b.isPoint=1 ";
            }

            if (getScore)
            {
                sqlQuery += " and a.score>0 ";
            }

            object objTotal = 0;
            //是否完全匹配
            if (!string.IsNullOrEmpty(keyword))
            {
                // First pass: count the rows whose barcode equals the keyword exactly under all
                // the other filters.
                string sql = sqlQuery.Replace("{fields}", " count(1) ");
                objTotal = MySqlHelper.ExecuteScalar(sql, para);
                totalCount = Convert.ToInt32(objTotal);
                // A barcode hit wins: only those rows are paged and returned, and name, code and
                // pinyin matches are not looked at at all.
                if (totalCount > 0)
                {
                    sqlQuery += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;
                    sql = sqlQuery.Replace("{fields}", fields);
                    dt = MySqlHelper.ExecuteDataTable(sql, para);
                    isBarCode = true;
                }
                else
                {
                    // No barcode hit: the barcode clause is removed and replaced by a
                    // contains-match on the name, the product code or the pinyin, all three bound
                    // to para2. The count and the page are both taken from this query, and
                    // isBarCode stays false.
                    sqlQuery = sqlQuery.Replace(barWhereQuery, string.Empty);
                    sqlQuery += " and (a.prodName like @keyword or a.productId like @keyword or a.pinyin like @keyword) ";
                    sql = sqlQuery.Replace("{fields}", " count(1) ");
                    objTotal = MySqlHelper.ExecuteScalar(sql, para2);
                    totalCount = Convert.ToInt32(objTotal);
                    sqlQuery += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;
                    sql = sqlQuery.Replace("{fields}", fields);
                    dt = MySqlHelper.ExecuteDataTable(sql, para2);
                }
            }
            else
            {                
                // No keyword: no @keyword placeholder was added, so the count and the page run
                // without any parameters.
                objTotal = MySqlHelper.ExecuteScalar(sqlQuery.Replace("{fields}", " count(1) "));
                totalCount = Convert.ToInt32(objTotal);
                sqlQuery += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;
                dt = MySqlHelper.ExecuteDataTable(sqlQuery.Replace("{fields}", fields));
            }

            // Each row is mapped by FillProduct, so the select must keep every column FillProduct
            // reads; the LIMIT already capped the row count at pageSize.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Product prod = new Product();
                FillProduct(dt.Rows[i], prod);
                proList.Add(prod);
            }

            return proList;
        }

        /// <summary>
        /// 填充商品信息
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="prod"></param>
        private void FillProduct(DataRow dr, Product prod)
        {
            // Maps one row of productinfo left-joined to productype. When the join found no type,
            // typeId is DBNull, and the product keeps a freshly constructed ProductType with no
            // fields read from the row; prod.typeId is then copied from that object, so it mirrors
            // whatever a new ProductType holds.
            ProductType pt = new ProductType();
            if (!(dr["typeId"] == DBNull.Value))
            {
                pt.typeId = Convert.ToInt32(dr["typeId"]);
                pt.typeName = dr["typeName"].ToString();
                pt.isPoint = Convert.ToBoolean(dr["isPoint"]);
                pt.isReturn = Convert.ToBoolean(dr["isReturn"]);
                pt.isPrintInBar = Convert.ToBoolean(dr["isPrintInBar"]);
                pt.isPrintInChu = Convert.ToBoolean(dr["isPrintInChu"]);
                pt.isStor = Convert.ToBoolean(dr["isStor"]);
                pt.printers = dr["printers"].ToString();
                pt.isPrintMater = Convert.ToBoolean(dr["isPrintMater"]);
                pt.isPrintOnBuy = Convert.ToBoolean(dr["isPrintOnBuy"]);
            }
            prod.prodType = pt;
            prod.typeId = prod.prodType.typeId;
            // Numeric and boolean columns are converted without a DBNull check, so a NULL in any
            // of them makes Convert throw and aborts the caller's whole list. String columns go
            // through ToString, which turns DBNull into an empty string.
            prod.id = Convert.ToInt32(dr["id"]);
            prod.productId = dr["productId"].ToString();
            prod.prodName = dr["prodName"].ToString();
            prod.inPrice = Convert.ToDecimal(dr["inPrice"]);
            prod.outPrice = Convert.ToDecimal(dr["outPrice"]);
            prod.stor = Convert.ToInt32(dr["stor"]);
            prod.storWaring = Convert.ToInt32(dr["storWaring"]);
            prod.prodImage = dr["prodImage"].ToString();
            prod.unit = dr["unit"].ToString();
            prod.freeTime = Convert.ToInt32(dr["freeTime"]);
            prod.isMinimum = Convert.ToBoolean(dr["isminimum"]);
            prod.isTemp = Convert.ToBoolean(dr["isTemp"]);
            prod.isTempPrice = Convert.ToBoolean(dr["isTempPrice"]);
            prod.isCommission = Convert.ToBoolean(dr["isCommission"]);
            prod.isPanEveryDay = Convert.ToBoolean(dr["isPanEveryDay"]);
            prod.barcode = dr["barcode"].ToString();
            prod.details = dr["details"].ToString();
            prod.pinyin = dr["pinyin"].ToString();
            prod.comm = Convert.ToDecimal(dr["comm"]);
            prod.score = Convert.ToInt32(dr["score"]);
            prod.isTerm = Convert.ToBoolean(dr["isTerm"]);
        }

        /// <summary>
        /// 根据商品编号获取商品信息
        /// </summary>
        /// <param name="prodId">商品编号</param>
        /// <returns>商品信息</returns>
        public Product GetProductById(string prodId)
        {
            // Returns a new, unfilled Product rather than null when no non-deleted product has
            // this code, so callers must inspect the returned object's fields to tell a miss from
            // a hit. When several rows share the code, only the first one is mapped.
            Product prod = new Product();
            string sqlQuery = "select * from productinfo a left join productype b on a.prodType = b.typeId where a.isDelete = 0 and a.productId=@productId";
            DataTable dt = MySqlHelper.ExecuteDataTable(sqlQuery, new MySqlParameter[] { new MySqlParameter("@productId", prodId) });
            if (dt.Rows.Count > 0)
            {
                FillProduct(dt.Rows[0], prod);
            }
            return prod;
        }
        /// <summary>
        /// 向数据库中插入一条商品记录
        /// </summary>
        /// <param name="product">商品对象</param>
        /// <returns>插入成功/失败</returns>
        public bool AddProduct(ref Product product)
        {
            // The insert and the id lookup share one connection and one transaction, so the lookup
            // sees the new row before it is committed. memberPrice and isdelete are written as a
            // literal 0 rather than taken from the product.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    string strSql = "insert into productinfo(productId,prodName,prodType,inPrice,outPrice,stor,storWaring,prodImage,unit,memberPrice,freeTime,isminimum,isTemp,isPanEveryDay,barcode,details,pinyin,isdelete,isTempPrice,isCommission,score,comm,isTerm)";
                    strSql += " values(@productId,@prodName,@prodType,@inPrice,@outPrice,@stor,@storWaring,@prodImage,@unit,0,@freeTime,@isminimum,@isTemp,@isPanEveryDay,@barcode,@details,@pinyin,0,@isTempPrice,@isCommission,@score,@comm,@isTerm)";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@productId", product.productId));
                    parameters.Add(new MySqlParameter("@prodName", product.prodName));
                    // prodType must be non-null. Because this line is inside the try, a null makes
                    // it throw, the transaction rolls back and the method returns false.
                    parameters.Add(new MySqlParameter("@prodType", product.prodType.typeId));
                    parameters.Add(new MySqlParameter("@inPrice", product.inPrice));
                    parameters.Add(new MySqlParameter("@outPrice", product.outPrice));
                    parameters.Add(new MySqlParameter("@stor", product.stor));
                    parameters.Add(new MySqlParameter("@storWaring", product.storWaring));
                    parameters.Add(new MySqlParameter("@prodImage", product.prodImage));
                    parameters.Add(new MySqlParameter("@unit", product.unit));
                    parameters.Add(new MySqlParameter("@freeTime", product.freeTime));
                    parameters.Add(new MySqlParameter("@isminimum", product.isMinimum));
                    parameters.Add(new MySqlParameter("@isTemp", product.isTemp));
                    parameters.Add(new MySqlParameter("@isTempPrice", product.isTempPrice));
                    parameters.Add(new MySqlParameter("@isCommission", product.isCommission));
                    parameters.Add(new MySqlParameter("@isPanEveryDay", product.isPanEveryDay));
                    parameters.Add(new MySqlParameter("@barcode", product.barcode));
                    parameters.Add(new MySqlParameter("@details", product.details));
                    parameters.Add(new MySqlParameter("@pinyin", product.pinyin));
                    parameters.Add(new MySqlParameter("@score", product.score));
                    parameters.Add(new MySqlParameter("@comm", product.comm));
                    parameters.Add(new MySqlParameter("@isTerm", product.isTerm));
                    cmd.CommandText = strSql;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.ExecuteNonQuery();

                    // The new row's id is read back by looking up productId, so the result depends
                    // on the code matching one row; with duplicates, ExecuteScalar returns the id
                    // from the first row it gets. Writing the id into the ref product gives the
                    // caller the key without a reload.
                    strSql = "select id from productinfo where productId=@productId";
                    cmd.CommandText = strSql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new MySqlParameter("@productId", product.productId));
                    object objId = cmd.ExecuteScalar();
                    product.id = Convert.ToInt32(objId);

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception from either statement lands here. The rollback leaves no
                    // half-written product, and the error is logged rather than rethrown.
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// 修改商品信息
        /// </summary>
        /// <param name="product">商品对象</param>
        /// <returns>修改成功/失败</returns>
        public bool UpdateProduct(Product product)
        {
            // Updates by the primary key id, so the product code itself can be changed here.
            // inPrice, stor and memberPrice are not in the SET list, which leaves stock levels to
            // DoStock and InsertProductRecord.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    string strSql = "update productinfo set productId=@productId,prodName=@prodName,prodType=@prodType,outPrice=@outPrice,storWaring=@storWaring,prodImage=@prodImage,unit=@unit,freeTime=@freeTime,isminimum=@isminimum,isTemp=@isTemp,isPanEveryDay=@isPanEveryDay,barcode=@barcode,details=@details,pinyin=@pinyin,isTempPrice=@isTempPrice,isCommission=@isCommission,score=@score,comm=@comm,isTerm=@isTerm where id=@id";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@productId", product.productId));
                    parameters.Add(new MySqlParameter("@prodName", product.prodName));
                    parameters.Add(new MySqlParameter("@prodType", product.prodType.typeId));
                    parameters.Add(new MySqlParameter("@outPrice", product.outPrice));
                    parameters.Add(new MySqlParameter("@storWaring", product.storWaring));
                    parameters.Add(new MySqlParameter("@prodImage", product.prodImage));
                    parameters.Add(new MySqlParameter("@unit", product.unit));
                    parameters.Add(new MySqlParameter("@freeTime", product.freeTime));
                    parameters.Add(new MySqlParameter("@isminimum", product.isMinimum));
                    parameters.Add(new MySqlParameter("@isTemp", product.isTemp));
                    parameters.Add(new MySqlParameter("@isTempPrice", product.isTempPrice));
                    parameters.Add(new MySqlParameter("@isCommission", product.isCommission));
                    parameters.Add(new MySqlParameter("@isPanEveryDay", product.isPanEveryDay));
                    parameters.Add(new MySqlParameter("@barcode", product.barcode));
                    parameters.Add(new MySqlParameter("@details", product.details));
                    parameters.Add(new MySqlParameter("@pinyin", product.pinyin));
                    parameters.Add(new MySqlParameter("@score", product.score));
                    parameters.Add(new MySqlParameter("@comm", product.comm));
                    parameters.Add(new MySqlParameter("@isTerm", product.isTerm));
                    parameters.Add(new MySqlParameter("@id", product.id));
                    cmd.CommandText = strSql;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.ExecuteNonQuery();

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// 修改商品配方信息
        /// </summary>
        /// <param name="productId">商品编号</param>
        /// <param name="pmList">商品配方列表</param>
        /// <returns></returns>
        public bool UpdateProductMaterial(string productId, List<ProductMaterial> pmList)
        {
            // Applies a whole recipe edit in one transaction, so a failure on any entry undoes
            // every entry already applied. An empty list commits nothing and returns true, while a
            // null list throws inside the try and returns false.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    foreach (var pm in pmList)
                    {
                        // Per entry, IsDelete is tested first and deletes by id; otherwise a
                        // positive id updates that row, and anything else is inserted. For example
                        // {id 0} inserts, {id 7} updates row 7, and {id 7, IsDelete true} deletes
                        // row 7.
                        string strSql = "insert into productMaterial(productId,matId,matNum) values(@productId,@matId,@matNum);";
                        if (pm.IsDelete)
                        {
                            strSql = "delete from productMaterial where id=@id";
                        }
                        else if (pm.id > 0)
                        {
                            strSql = "update productMaterial set productId=@productId,matId=@matId,matNum=@matNum where id=@id";
                        }

                        // All four parameters are bound for every statement, even when the SQL
                        // uses only @id. Clearing the command's parameters on each pass keeps the
                        // previous entry's values from leaking in, and every entry is written
                        // under the productId argument.
                        List<MySqlParameter> parameters = new List<MySqlParameter>();
                        parameters.Add(new MySqlParameter("@productId", productId));
                        parameters.Add(new MySqlParameter("@matId", pm.matId));
                        parameters.Add(new MySqlParameter("@matNum", pm.matNum));
                        parameters.Add(new MySqlParameter("@id", pm.id));

                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(parameters.ToArray());
                        cmd.CommandText = strSql;
                        cmd.ExecuteNonQuery();
                    }

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 检查菜品是否在在做状态
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public bool ProductIsInSale(string productId)
        {
            // Counts order-detail lines for this product whose house record has a calState other
            // than 3. The test on od.productId in WHERE drops rows the left joins filled with
            // NULL, so only records that hold a matching detail line are counted.
            string sql = @"select count(1)  from 
                            houserecord h left join `order` o on o.recordId = h.id
                            left JOIN orderdetail od on o.orderId = od.orderId
                            where h.calState <> 3 and od.productId = @productId";
            object oVal = MySqlHelper.ExecuteScalar(sql, new MySqlParameter[] { new MySqlParameter("@productId", productId) });
            // A NULL or missing scalar is treated the same as a count of zero.
            if (oVal != null && oVal!=DBNull.Value)
                return Convert.ToInt32(oVal) > 0;
            return false;
        }

        /// <summary>
        /// 修改商品销售价格
        /// </summary>
        /// <param name="price">销售价格</param>
        /// <param name="id">商品Id</param>
        /// <returns></returns>
        public bool UpdateProductPrice(decimal price, int id, int detailId, int orderId)
        {
            // Changes the catalogue sale price. When both detailId and orderId are positive, it
            // also reprices that one order line and refreshes the order total. All of this runs in
            // one transaction, so the price and the total change together or not at all.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    string strSql = "update productInfo set outPrice=" + price
                        + " where id=" + id;
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();

                    if (detailId > 0 && orderId > 0)
                    {
                        // Both price and salePrice of that detail line take the new price.
                        strSql = "update orderDetail set price=" + price + ",salePrice=" + price
                            + " where detailId=" + detailId;
                        cmd.CommandText = strSql;
                        cmd.ExecuteNonQuery();

                        strSql = "select sum(od.price*od.count) as totalPrice from orderdetail od where orderId = " + orderId;
                        cmd.CommandText = strSql;
                        object obj = cmd.ExecuteScalar();
                        // sum() over no lines returns NULL; in that case totalMoney is left as it
                        // was.
                        if(obj!=null && obj!=DBNull.Value)
                        {
                            decimal totalPrice = Convert.ToDecimal(obj);
                            strSql = "update `order` set totalMoney=" + totalPrice + " where orderId=" + orderId;
                            cmd.CommandText = strSql;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除商品
        /// </summary>
        /// <param name="productId">商品编号</param>
        /// <returns>删除成功/失败</returns>
        public bool DeleteProduct(string productId)
        {
            // productId may be a comma-separated list. BuildInList turns it into @productId0,
            // @productId1, ... parameters that are added once and never cleared, because every
            // statement below reuses the same placeholders.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    string inList = BuildInList(productId, "@productId", parameters);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    // The check covers the whole list at once. If any listed product appears in
                    // any order detail, every listed product is only flagged isDelete = 1, so the
                    // productinfo rows those details join to remain. Example: for "A01,B02" where
                    // only B02 was ever ordered, both are soft-deleted.
                    string sql = "select count(1) as num from orderdetail where productId in (" + inList + ")";
                    cmd.CommandText = sql;
                    object objNum = cmd.ExecuteScalar();
                    if (Convert.ToInt32(objNum) > 0)
                    {
                        sql = "update productinfo set isDelete = 1 where productId in (" + inList + ")";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // These five deletes run only when no order detail references any listed
                        // product. They remove the product rows together with their material,
                        // member, stock and loss rows.
                        sql = "delete from productinfo where productId in (" + inList + ")";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        sql = "delete from productmaterial where productId in (" + inList + ")";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        sql = "delete from productmember where productId in (" + inList + ")";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        sql = "delete from productstock where productId in (" + inList + ")";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        sql = "delete from productrecord where productId in (" + inList + ")";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// 商品是否存在
        /// </summary>
        /// <param name="productId">商品编号</param>
        /// <returns></returns>
        public bool ProductExists(string productId, int id)
        {
            // Checks whether another row already uses this product code. The row with the given id
            // is excluded, so an edit does not collide with itself, and an id that matches no row
            // checks the whole table. Soft-deleted rows count as well, because isDelete is not
            // filtered.
            string sql = "select count(1) from productinfo where productId=@productId and id <> " + id;
            object obj = MySqlHelper.ExecuteScalar(sql, new MySqlParameter[] { new MySqlParameter("@productId", productId) });
            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 获取所有商品
        /// </summary>
        /// <returns></returns>
        public DataTable GetProduct()
        {
            // Returns raw productinfo columns, without the type join, for products that are
            // neither deleted nor temporary.
            string sqlQuery = "select * from productinfo where isDelete = 0 and isTemp<>1 ";
            return MySqlHelper.ExecuteDataTable(sqlQuery);
        }

        /// <summary>
        /// 获取商品库存情况
        /// </summary>
        /// <param name="keyword">查询关键字</param>
        /// <param name="typeId">商品分类</param>
        /// <returns></returns>
        public DataTable GetStockState(string keyword, int typeId)
        {
            // Builds one row per stock-tracked product: not deleted, not temporary, and of a type
            // with isStor = 1. The WHERE test on pt also drops products that have no type. Sold
            // and stocked quantities count only rows dated today by the server's now(). befStor
            // works back the opening stock as stor + sold - stocked, so 10 + 3 - 5 gives 8, and
            // storMoney is stor times the latest avgPriceA. ifnull turns any missing aggregate
            // into 0.
            string sqlQuery = @"select pr.productId,pr.prodType,pr.prodName,pr.outPrice,ifnull(proSale.num,0) as saleNum,pr.unit,
                            (pr.stor+ifnull(proSale.num,0)-ifnull(proStock.inNum,0)) as befStor,pr.stor,ifnull(proStock.inNum,0) as inNum,
                            ifnull(proAvg.avgPriceA,0) as avgPrice,(pr.stor*ifnull(proAvg.avgPriceA,0)) as storMoney,ifnull(proAvg.inPrice, 0) AS inPrice
                            from productinfo pr
                            left join (select productId,sum(count) as num 
                            from orderdetail where date_format(modifyTime,'%Y-%m-%d')=date_format(now(),'%Y-%m-%d') 
                            GROUP BY productId) proSale
                            on pr.productId = proSale.productId
                            LEFT JOIN (select productId,sum(num) as inNum from productstock 
                            where date_format(time,'%Y-%m-%d')=date_format(now(),'%Y-%m-%d') 
                            GROUP BY productId) proStock
                            on pr.productId = proStock.productId
                            LEFT JOIN (select p2.productId,p2.avgPriceA,p2.inPrice from productstock p2 inner join 
                            (select productId,max(time) as tm from productstock GROUP BY productId) p1
                            on p2.time = p1.tm && p2.productId = p1.productId) proAvg
                            on pr.productId = proAvg.productId left JOIN productype pt on pr.prodType = pt.typeId where 1=1 and pr.isDelete=0 and pr.isTemp=0 and pt.isStor = 1 ";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            // A keyword matches a name fragment, the exact product code, the exact barcode or a
            // pinyin fragment. Only the pinyin pattern is lowercased, so name matching follows the
            // column's collation.
            if (!string.IsNullOrEmpty(keyword))
            {
                sqlQuery += " and (pr.prodName like @nameKeyword or pr.productId=@keyword or pr.barcode=@keyword or pr.pinyin like @pinyinKeyword)";
                parameters.Add(new MySqlParameter("@nameKeyword", "%" + keyword + "%"));
                parameters.Add(new MySqlParameter("@keyword", keyword));
                parameters.Add(new MySqlParameter("@pinyinKeyword", "%" + keyword.ToLower() + "%"));
            }
            if (typeId > 0)
            {
                // typeId is an int, so only digits are appended; 0 or less keeps every type.
                sqlQuery += " and pr.prodType = " + typeId;
            }
            return MySqlHelper.ExecuteDataTable(sqlQuery, parameters.ToArray());
        }

        /// <summary>
        /// 获取临时菜品分类
        /// </summary>
        /// <returns></returns>
        public int GetTempProductType()
        {
            // Looks for a type whose name contains the literal 临时, and otherwise falls back to any
            // single type, since LIMIT 1 without ORDER BY does not fix which row comes back. With
            // an empty productype table, both lookups give null, and Convert.ToInt32(null) returns
            // 0.
            string sqlQuery = "select typeId from productype where typeName like '%临时%' limit 1";
            object obj = MySqlHelper.ExecuteScalar(sqlQuery);
            if (obj == null || obj == DBNull.Value)//没有临时分类，则使用第一个菜品分类
            {
                sqlQuery = "select typeId from productype limit 1";
                obj = MySqlHelper.ExecuteScalar(sqlQuery);
            }
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Produces the next free numeric product code as a string. With no preProductId, it starts
        /// from the highest productId read as an unsigned number, limited to prodTypeId when that
        /// is positive; with one, it continues from that code. The candidate is the start plus one,
        /// raised until no productinfo row uses it. Example: a maximum of 1005 with 1006 already
        /// taken gives "1007". Any exception yields an empty string.
        /// </summary>
        public string GetNewProductId(string preProductId, int prodTypeId)
        {
            string productId=string.Empty;
            try
            {
                if (string.IsNullOrEmpty(preProductId))
                {
                    string sql = "select max(cast(productId as unsigned)) from productinfo ";
                    if (prodTypeId > 0)
                    {
                        sql += " where prodType = " + prodTypeId;
                    }
                    object objPId = MySqlHelper.ExecuteScalar(sql);
                    // An empty table, or a type with no products, gives NULL from max(). productId
                    // then stays empty, and the first code becomes 1.
                    if (objPId != null && objPId != DBNull.Value)
                    {
                        productId = objPId.ToString();
                    } 
                }
                else
                    productId = preProductId;

                int intProductId = 0;
                // When the start text is not a valid int, such as letters or digits beyond int
                // range, int.TryParse leaves intProductId at 0. No increment happens, the
                // existence check is skipped, and the method returns "0".
                if (string.IsNullOrEmpty(productId) || int.TryParse(productId, out intProductId))
                {
                    intProductId++;
                }
                
				//检查当前编号是否被使用
				if(intProductId > 0)
				{
					// The candidate comes from a positive int, so only digits go into the quoted
					// literal. The check covers every type and includes soft-deleted rows, so a
					// code is never handed out while any row holds it.
					string sqlCheck = "select count(1) from productinfo where productId = '{0}'";
					object objCheckProd = MySqlHelper.ExecuteScalar(string.Format(sqlCheck, intProductId));
					// Each pass costs one query, so k used codes in a row after the start mean k +
					// 1 lookups.
					while (objCheckProd != null && objCheckProd != DBNull.Value && Convert.ToInt32(objCheckProd) > 0)
					{
						intProductId++;
						objCheckProd = MySqlHelper.ExecuteScalar(string.Format(sqlCheck, intProductId));
					}
				}
				
				productId = intProductId.ToString();
            }
            catch (Exception ex)
            {
                productId = string.Empty;
                AppUtility.LogError(this.GetType(), ex);
            }
            return productId;
        }

        /// <summary>
        /// 获取菜品名称
        /// </summary>
        /// <param name="prodId"></param>
        /// <returns></returns>
        public string GetProdNameById(string prodId)
        {
            // Does not filter on isDelete, so soft-deleted products still resolve to their names;
            // an unknown code returns an empty string.
            string sql = "select prodName from productinfo where productId=@productId";
            object obj = MySqlHelper.ExecuteScalar(sql, new MySqlParameter[] { new MySqlParameter("@productId", prodId) });
            if (obj != DBNull.Value && obj != null)
                return obj.ToString();
            return string.Empty;
        }

        /// <summary>
        /// Imports a table of product rows in one transaction: rows with an id update that product
        /// by primary key, rows without one are inserted, and a failure on any row rolls back the
        /// whole import. Generated codes are written back into dt, so the caller's table holds them
        /// afterwards, even when the import then rolls back.
        /// </summary>
        public bool InsertAndUpdateProduct(DataTable dt,int userId)
        {
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    // The insert writes inPrice and stor from the row and always sets isDelete =
                    // 0. The update leaves inPrice and stor alone but takes isDelete from the row,
                    // so an import can soft-delete or restore a product.
                    string insertSql = "insert into productinfo(productId,prodName,prodType,inPrice,outPrice,stor,prodImage,unit,memberPrice,freeTime,isminimum,barcode,details,pinyin,isDelete,isTempPrice,isCommission,comm,score,isTerm) values(@productId,@prodName,@prodType,@inPrice,@outPrice,@stor,@prodImage,@unit,@memberPrice,@freeTime,@isminimum,@barcode,@details,@pinyin,0,@isTempPrice,@isCommission,@comm,@score,@isTerm)";
                    string updateSql = "update productinfo set productId=@productId,prodName=@prodName,prodType=@prodType,outPrice=@outPrice,prodImage=@prodImage,unit=@unit,memberPrice=@memberPrice,freeTime=@freeTime,isMinimum=@isMinimum,barcode=@barcode,details=@details,pinyin=@pinyin,isDelete=@isDelete,isTempPrice=@isTempPrice,isCommission=@isCommission,comm=@comm,score=@score,isTerm=@isTerm where id=@id";
                    string currSql = string.Empty;
                    
                    // newProdIds maps a type id to the last code generated for that type in this
                    // import. The first blank-code row of a type asks GetNewProductId for the
                    // database maximum, and later rows continue from the stored code. This keeps
                    // consecutive rows on increasing codes without reading back rows inserted
                    // earlier in this transaction.
                    Dictionary<int, string> newProdIds = new Dictionary<int, string>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Reset on every pass so that an update chosen for the previous row never
                        // carries over to this one.
                        currSql = insertSql;
                        if (dt.Rows[i]["productId"] == null || dt.Rows[i]["productId"] == DBNull.Value || dt.Rows[i]["productId"].ToString().Trim()==string.Empty)
                        {
                            // prodType must convert to an int; a DBNull here throws and rolls back
                            // the whole import.
                            int prodTypeid = Convert.ToInt32(dt.Rows[i]["prodType"]);
                            if (newProdIds.ContainsKey(prodTypeid))
                            {
                                // If generation for this type once returned an empty string, later
                                // blank rows of the type stay blank and are dropped by the skip
                                // test below.
                                if (newProdIds[prodTypeid] != string.Empty)
                                {
                                    dt.Rows[i]["productId"] = GetNewProductId(newProdIds[prodTypeid], prodTypeid);
                                    newProdIds[prodTypeid] = dt.Rows[i]["productId"].ToString();
                                }
                            }
                            else
                            {
                                 dt.Rows[i]["productId"] = GetNewProductId(string.Empty, prodTypeid);
                                 newProdIds.Add(prodTypeid, dt.Rows[i]["productId"].ToString());
                            }
                        }
                        // Parameters are built before the skip test, so a skipped row costs
                        // nothing but this list.
                        List<MySqlParameter> parameters = new List<MySqlParameter>();
                        parameters.Add(new MySqlParameter("@productId", dt.Rows[i]["productId"]));
                        parameters.Add(new MySqlParameter("@prodName", dt.Rows[i]["prodName"]));
                        parameters.Add(new MySqlParameter("@prodType", dt.Rows[i]["prodType"]));
                        parameters.Add(new MySqlParameter("@inPrice", dt.Rows[i]["inPrice"]));
                        parameters.Add(new MySqlParameter("@outPrice", dt.Rows[i]["outPrice"]));
                        parameters.Add(new MySqlParameter("@stor", dt.Rows[i]["stor"]));
                        parameters.Add(new MySqlParameter("@prodImage", dt.Rows[i]["prodImage"]));
                        parameters.Add(new MySqlParameter("@unit", dt.Rows[i]["unit"]));
                        parameters.Add(new MySqlParameter("@memberPrice", dt.Rows[i]["memberPrice"]));
                        parameters.Add(new MySqlParameter("@freeTime", dt.Rows[i]["freeTime"]));
                        // Flags are normalised by their text: only a value whose text is "true",
                        // in any case, becomes "1". DBNull, the number 1 or the string "yes" all
                        // become "0".
                        parameters.Add(new MySqlParameter("@isMinimum", dt.Rows[i]["isMinimum"].ToString().ToLower()=="true"?"1":"0"));
                        parameters.Add(new MySqlParameter("@isTemp", dt.Rows[i]["isTemp"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameters.Add(new MySqlParameter("@isTempPrice", dt.Rows[i]["isTempPrice"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameters.Add(new MySqlParameter("@isCommission", dt.Rows[i]["isCommission"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameters.Add(new MySqlParameter("@isDelete", dt.Rows[i]["isDelete"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameters.Add(new MySqlParameter("@isTerm", dt.Rows[i]["isTerm"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameters.Add(new MySqlParameter("@barcode", dt.Rows[i]["barcode"]));
                        parameters.Add(new MySqlParameter("@details", dt.Rows[i]["details"]));
                        parameters.Add(new MySqlParameter("@pinyin", dt.Rows[i]["pinyin"]));
                        parameters.Add(new MySqlParameter("@comm", dt.Rows[i]["comm"]));
                        parameters.Add(new MySqlParameter("@score", dt.Rows[i]["score"]));

                        // Besides hand-entered codes, this drops rows for which GetNewProductId
                        // returned "0" or an empty string. A nine-digit code is at most
                        // 999,999,999, which still fits in an int.
                        string productId = dt.Rows[i]["productId"].ToString();
                        //以0开头、超过9位或为空的编号不处理
                        if ((productId.Length > 0 && productId.Substring(0, 1)  == "0") || productId.Length>9 || productId.Trim()==string.Empty)
                        {
                            continue;
                        }
                        else
                        {
                            // A non-null id selects the update by primary key; otherwise the
                            // insert text set at the top of the loop is used.
                            if (dt.Rows[i]["id"] != null && dt.Rows[i]["id"] != DBNull.Value)
                            {
                                currSql = updateSql;
                                parameters.Add(new MySqlParameter("@id", dt.Rows[i]["id"]));
                            }
                            cmd.CommandText = currSql;
                            // Cleared before each row because one command is reused for every row.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddRange(parameters.ToArray());
                            cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 向数据库中添加报损信息
        /// </summary>
        /// <param name="record">报损对象</param>
        /// <returns></returns>
        public bool InsertProductRecord(ProductCheckRecord record)
        {
            // Writes a loss record and sets the product's stock to the record's stora in one
            // transaction. The stock is overwritten with stora, not reduced by num, so after storb
            // 20 and num 3 the stored stock is whatever stora says, for example 17.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    string insertSql = "insert into ProductRecord(productId,storb,num,stora,reson,userId,time) values(@productId,@storb,@num,@stora,@reson,@userId,@time)";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@productId", record.productId));
                    parameters.Add(new MySqlParameter("@storb", record.storb));
                    parameters.Add(new MySqlParameter("@num", record.num));
                    parameters.Add(new MySqlParameter("@stora", record.stora));
                    parameters.Add(new MySqlParameter("@reson", record.reson));
                    parameters.Add(new MySqlParameter("@userId", record.userId));
                    parameters.Add(new MySqlParameter("@time", record.time));

                    cmd.CommandText = insertSql;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.ExecuteNonQuery();

                    string sql = "update productInfo set stor=" + record.stora + " where productId=@productId ";
                    // Cleared because the insert's seven parameters are still attached to the
                    // reused command.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new MySqlParameter("@productId", record.productId));
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();//更新库存

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// 获取商品报损列表
        /// </summary>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="keyword">用户名</param>
        /// <returns></returns>
        public List<ProductCheckRecord> GetProductRecordList(DateTime? startTime, DateTime? endTime, string keyword)
        {
            // The left joins keep records whose user or product row is gone. Their userName,
            // prodName and unit then come back as DBNull and become empty strings below, unless
            // the userName filter excludes them first.
            string sql = "select a.*,b.userName,c.prodName,c.unit from ProductRecord a left join users b on a.userId = b.id left join productinfo c on a.productId = c.productId where 1=1 ";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            if (!string.IsNullOrEmpty(keyword))
            {
                sql += " and b.userName = @keyword";
                parameters.Add(new MySqlParameter("@keyword", keyword));
            }
            // Either bound may be omitted, both are inclusive, and any part of a bound below whole
            // seconds is dropped by the format.
            if (startTime.HasValue)
            {
                sql += " and a.time>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime.HasValue)
            {
                sql += " and a.time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            // Newest records come first.
            sql += " order by a.time desc ";

            DataTable dt = MySqlHelper.ExecuteDataTable(sql, parameters.ToArray());
            List<ProductCheckRecord> list = new List<ProductCheckRecord>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductCheckRecord record = new ProductCheckRecord();
                record.id = Convert.ToInt32(dt.Rows[i]["id"]);
                record.num = Convert.ToInt32(dt.Rows[i]["num"]);
                record.productId = dt.Rows[i]["productId"].ToString();
                record.reson = dt.Rows[i]["reson"].ToString();
                // stora, storb and userId go through ToString and then Convert.ToInt32(string), so
                // a DBNull in any of them becomes an empty string and throws FormatException.
                record.stora = Convert.ToInt32(dt.Rows[i]["stora"].ToString());
                record.storb = Convert.ToInt32(dt.Rows[i]["storb"].ToString());
                record.userId = Convert.ToInt32(dt.Rows[i]["userId"].ToString());
                record.userName = dt.Rows[i]["userName"].ToString();
                record.time = Convert.ToDateTime(dt.Rows[i]["time"]);
                record.productName = dt.Rows[i]["prodName"].ToString();
                record.unit = dt.Rows[i]["unit"].ToString();
                list.Add(record);
            }

            return list;
        }

        /// <summary>
        /// 修改商品拼音
        /// </summary>
        /// <param name="id">商品主键</param>
        /// <param name="pinyin">拼音</param>
        /// <returns></returns>
        public bool UpdatePinyin(int id, string pinyin)
        {
            // Returns true when at least one row was affected. The id is an int appended to the
            // text, and pinyin is bound as a parameter.
            string sql = "update productinfo set pinyin=@pinyin where id=" + id;
            return MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { new MySqlParameter("@pinyin", pinyin) }) > 0;
        }

        /// <summary>
        /// 商品入库出库
        /// </summary>
        /// <param name="sr">入库出库记录</param>
        /// <returns></returns>
        public bool DoStock(ProductStockRecord sr)
        {
            // Records a stock movement and sets productinfo.stor to sr.stor in one transaction. As
            // with loss records, the new level comes from the record rather than from num, so
            // sr.stor must already be the level after the movement. GetStockState reads avgPriceA
            // and inPrice from the latest of these rows for each product.
            using (MySqlConnection con = new MySqlConnection(MySqlHelper.connectionString))
            {
                con.Open();
                MySqlTransaction trans = con.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = con;
                cmd.Transaction = trans;
                try
                {
                    string insertSql = "insert into productStock(productId,proTypeId,num,inPrice,outPrice,avgPriceB,avgPriceA,stor,userId,time) "
                        + " values(@productId,@proTypeId,@num,@inPrice,@outPrice,@avgPriceB,@avgPriceA,@stor,@userId,@time)";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@productId", sr.productId));
                    parameters.Add(new MySqlParameter("@proTypeId", sr.proTypeId));
                    parameters.Add(new MySqlParameter("@num", sr.num));
                    parameters.Add(new MySqlParameter("@inPrice", sr.inPrice));
                    parameters.Add(new MySqlParameter("@outPrice", sr.outPrice));
                    parameters.Add(new MySqlParameter("@avgPriceB", sr.avgPriceB));
                    parameters.Add(new MySqlParameter("@avgPriceA", sr.avgPriceA));
                    parameters.Add(new MySqlParameter("@stor", sr.stor));
                    parameters.Add(new MySqlParameter("@userId", sr.userId));
                    parameters.Add(new MySqlParameter("@time", sr.time));

                    cmd.CommandText = insertSql;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.ExecuteNonQuery();

                    string sql = "update productInfo set stor=" + sr.stor + " where productId= @productId ";
                    // Cleared because the ten insert parameters are still attached to the reused
                    // command.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new MySqlParameter("@productId", sr.productId));
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取菜品分类列表
        /// </summary>
        /// <returns></returns>
        public List<ProductType> GetProductTypeList()
        {
            // Returns every type, unfiltered and in no set order. The same column mapping appears
            // in GetProductType and FillProduct, so a new type column has to be read in all three.
            string sql = "select * from productype";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<ProductType> list = new List<ProductType>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductType pt = new ProductType();
                pt.typeId = Convert.ToInt32(dt.Rows[i]["typeId"]);
                pt.typeName = dt.Rows[i]["typeName"].ToString();
                pt.isPrintInBar = Convert.ToBoolean(dt.Rows[i]["isPrintInBar"]);
                pt.isPoint = Convert.ToBoolean(dt.Rows[i]["isPoint"]);
                pt.isReturn = Convert.ToBoolean(dt.Rows[i]["isReturn"]);
                pt.isPrintInChu = Convert.ToBoolean(dt.Rows[i]["isPrintInChu"]);
                pt.isStor = Convert.ToBoolean(dt.Rows[i]["isStor"]);
                pt.printers = dt.Rows[i]["printers"].ToString();
                pt.isPrintMater = Convert.ToBoolean(dt.Rows[i]["isPrintMater"]);
                pt.isPrintOnBuy = Convert.ToBoolean(dt.Rows[i]["isPrintOnBuy"]);
                list.Add(pt);
            }
            return list;
        }
        /// <summary>
        /// 增加菜品分类
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool AddProductType(ProductType pt)
        {
            // Returns true when the insert affected a row; unlike AddProduct, the new typeId is
            // not read back.
            string sql = "insert into productype(typeName,isPoint,isReturn,isPrintInBar,isPrintInChu,isStor,printers,isPrintMater,isPrintOnBuy)";
            sql += " values(@typeName,@isPoint,@isReturn,@isPrintInBar,@isPrintInChu,@isStor,@printers,@isPrintMater,@isPrintOnBuy)";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@typeName", pt.typeName));
            parameters.Add(new MySqlParameter("@isPoint", pt.isPoint));
            parameters.Add(new MySqlParameter("@isReturn", pt.isReturn));
            parameters.Add(new MySqlParameter("@isPrintInBar", pt.isPrintInBar));
            parameters.Add(new MySqlParameter("@isPrintInChu", pt.isPrintInChu));
            parameters.Add(new MySqlParameter("@isStor", pt.isStor));
            parameters.Add(new MySqlParameter("@printers", pt.printers));
            parameters.Add(new MySqlParameter("@isPrintMater", pt.isPrintMater));
            parameters.Add(new MySqlParameter("@isPrintOnBuy", pt.isPrintOnBuy));
            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 更新菜品分类
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool UpdateProductType(ProductType pt)
        {
            // Keyed by typeId; it returns false when no row was affected, for example when no type
            // has that id.
            string sql = "update productype set typeName=@typeName,isPoint=@isPoint,isReturn=@isReturn,isPrintInBar=@isPrintInBar,"
                + "isPrintInChu=@isPrintInChu,isStor=@isStor,printers=@printers,isPrintMater=@isPrintMater,isPrintOnBuy=@isPrintOnBuy where typeId=@typeId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@typeName", pt.typeName));
            parameters.Add(new MySqlParameter("@isPoint", pt.isPoint));
            parameters.Add(new MySqlParameter("@isReturn", pt.isReturn));
            parameters.Add(new MySqlParameter("@isPrintInBar", pt.isPrintInBar));
            parameters.Add(new MySqlParameter("@isPrintInChu", pt.isPrintInChu));
            parameters.Add(new MySqlParameter("@isStor", pt.isStor));
            parameters.Add(new MySqlParameter("@typeId", pt.typeId));
            parameters.Add(new MySqlParameter("@printers", pt.printers));
            parameters.Add(new MySqlParameter("@isPrintMater", pt.isPrintMater));
            parameters.Add(new MySqlParameter("@isPrintOnBuy", pt.isPrintOnBuy));
            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 删除菜品分类
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool DeleteProductType(string typeId)
        {
            // typeId may be a comma-separated list, turned into @typeId0, @typeId1, ... by
            // BuildInList. Products in those types are not checked here; HasProductInType reports
            // whether any non-deleted product still uses a type.
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            string sql = "delete from productype where typeId in(" + BuildInList(typeId, "@typeId", parameters) + ")";
            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 将逗号分隔的列表转换为参数占位符
        /// </summary>
        private static string BuildInList(string list, string prefix, List<MySqlParameter> parameters)
        {
            // Appends one parameter per comma-separated item to the caller's list and returns
            // their names joined for an IN clause, so the caller must attach those same parameters
            // to the command. Example: " 'A01', B02" with prefix @productId gives
            // "@productId0,@productId1", bound to A01 and B02. A null or empty list yields one
            // parameter holding an empty string, and empty items between commas are kept.
            string[] items = (list ?? string.Empty).Split(',');
            List<string> names = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                // Trimming comes before the quote test, so spaces outside the quotes do not stop
                // them from being stripped.
                string value = items[i].Trim();
                // The length test keeps a lone quote from counting as both the opening and the
                // closing quote; only one outer pair is removed.
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                    value = value.Substring(1, value.Length - 2);
                // Names are numbered by position, so two lists built with the same prefix cannot
                // share one command.
                string name = prefix + i;
                names.Add(name);
                parameters.Add(new MySqlParameter(name, value));
            }
            return string.Join(",", names.ToArray());
        }
        /// <summary>
        /// 菜品分类是否存在
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool ProductTypeExists(string typeName, int typeId)
        {
            // Same pattern as ProductExists: the type being edited is excluded by typeId, and a
            // typeId that matches no row checks every type.
            string sql = "select count(1) from productype where typeName = @typeName and typeId <> " + typeId;
            object obj = MySqlHelper.ExecuteScalar(sql, new MySqlParameter[] { new MySqlParameter("@typeName", typeName) });
            return Convert.ToInt32(obj) > 0;
        }
        /// <summary>
        /// 分类对应的菜品是否存在
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool HasProductInType(int typeId)
        {
            // Only non-deleted products count, so a type holding nothing but soft-deleted products
            // reports false.
            string sql = "select count(1) from productinfo where isDelete=0 and prodType=" + typeId;
            object obj = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(obj) > 0;
        }
        /// <summary>
        /// 获取菜品分类
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public ProductType GetProductType(int typeId)
        {
            // typeId is an int appended to the text. When it matches nothing, a new ProductType
            // with no fields read from the database is returned.
            string sql = "select * from productype where typeId=" + typeId;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            ProductType pt = new ProductType();
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                pt.typeId = Convert.ToInt32(dr["typeId"]);
                pt.typeName = dr["typeName"].ToString();
                pt.isPoint = Convert.ToBoolean(dr["isPoint"]);
                pt.isReturn = Convert.ToBoolean(dr["isReturn"]);
                pt.isPrintInBar = Convert.ToBoolean(dr["isPrintInBar"]);
                pt.isPrintInChu = Convert.ToBoolean(dr["isPrintInChu"]);
                pt.isStor = Convert.ToBoolean(dr["isStor"]);
                pt.printers = dr["printers"].ToString();
                pt.isPrintMater = Convert.ToBoolean(dr["isPrintMater"]);
                pt.isPrintOnBuy = Convert.ToBoolean(dr["isPrintOnBuy"]);
            }
            return pt;
        }

        /// <summary>
        /// 警戒库存提醒
        /// </summary>
        /// <param name="ids">菜品编号列表</param>
        /// <returns></returns>
        public DataTable GetStorWaringProduct(string ids)
        {
            // Lists products at or below their warning level: storWaring 5 with stor 5 is listed,
            // while stor 6 is not. A storWaring of 0 turns the warning off, and only non-deleted,
            // non-temporary products of types with isStor = 1 are considered.
            string sql = "select p.productId,p.prodName from productinfo p left join productype pt on p.prodType=pt.typeId where p.isDelete=0 and p.isTemp=0 and pt.isStor = 1 and p.stor<=storWaring and p.storWaring<>0 ";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            // Without ids every product is checked; with ids, only those codes, bound through
            // BuildInList.
            if (!string.IsNullOrEmpty(ids))
            {
                sql += " and p.productId in(" + BuildInList(ids, "@productId", parameters) + ")";
            }
            return MySqlHelper.ExecuteDataTable(sql, parameters.ToArray());
        }

        /// <summary>
        /// 检查商品原材料是否充足
        /// </summary>
        /// <param name="proId"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public Dictionary<string, int> CheckProductMaterial(string proId, int num)
        {
            // For each recipe material of the product, works out how many of the num requested
            // servings its stock covers, keyed by material name. Example: with stor 7, matNum 3
            // and num 4, 7 is not below 3 but is below 12, so the result is 7 / 3 = 2 by integer
            // division. stor 20 gives 4, and stor 2 gives 0. A product with no recipe rows gives
            // an empty dictionary.
            Dictionary<string, int> dict = new Dictionary<string, int>();
            string sql = @"select m.`name`,m.stor,pm.matNum from productmaterial pm 
                                left join materials m on pm.matId = m.id
                                where pm.productId = @productId";
            DataTable dtMats = MySqlHelper.ExecuteDataTable(sql, new MySqlParameter[] { new MySqlParameter("@productId", proId) });
            for (int i = 0; i < dtMats.Rows.Count; i++)
            {
                int stor = Convert.ToInt32(dtMats.Rows[i]["stor"]);
                int matNum = Convert.ToInt32(dtMats.Rows[i]["matNum"]);
                string name = dtMats.Rows[i]["name"].ToString();
                // When two recipe rows carry the same material name, only the first row's result
                // is kept.
                if (dict.ContainsKey(name))
                    continue;
                else if (stor < matNum)
                {
                    dict.Add(name, 0);
                }
                else if (stor < (matNum * num))//做不成{0}荤菜
                {
                    // Reached only when matNum <= stor < matNum * num. With matNum 0, a
                    // non-negative stock fails both earlier tests and covers all num servings, and
                    // a negative one takes the first branch, so this division never sees a zero
                    // divisor.
                    dict.Add(name, stor / matNum);
                }
                else
                {
                    dict.Add(name, num);
                }
            }
            return dict;
        }

        /// <summary>
        /// 获取已沽清原材料提示消息
        /// </summary>
        /// <param name="proId"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string GetGuQingMessage(string proId, int num)
        {
            /**原材料是否足够**/
            Dictionary<string, int> dictMats = CheckProductMaterial(proId, num);
            // A message is built only when ConfigService.IsCanBuyOnClear is false; when it is
            // true, or when every material covers all num servings, an empty string comes back.
            // Each short material adds a line with its name and the servings it still covers.
            // Example: num 4 with one material covering 2 gives the header line followed by that
            // material and 2.
            string commentMessage = string.Empty;
            if (!ConfigService.IsCanBuyOnClear)
            {
                string strMsg = "以下原材料已沽清：\r\n{0}";
                StringBuilder sbMessage = new StringBuilder();
                foreach (var item in dictMats.Keys)
                {
                    // CheckProductMaterial stores exactly num for a material that covers every
                    // serving, so a value below num marks exactly the short materials.
                    if (dictMats[item] < num)//不能做
                    {
                        sbMessage.Append("\r\n" + item + "剩余:" + dictMats[item]);
                    }
                }
                if (sbMessage.Length > 0)
                    commentMessage = string.Format(strMsg, sbMessage.ToString());
            }
            return commentMessage;
        }
    }
}
