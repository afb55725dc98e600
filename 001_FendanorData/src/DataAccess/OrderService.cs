/*
 * Stores restaurant orders in MySQL and reads them back for the order screen and for reports.
 * AddOrder creates the order row if it is missing, inserts the dish lines, lowers stock, marks
 * kitchen food and rewrites the total inside one transaction. After that commit, it passes the new
 * detail ids to InsertMaterialSaleDetail, which books raw-material use on its own connection.
 * ReturnOrder undoes lines that GetReturnOrderDetail has chosen: it shrinks or deletes each
 * detail, lowers the total, logs the return and gives stock and materials back, then CheckHasFood
 * recomputes the kitchen flag. The read methods build SQL text, map rows through FillOrder and
 * FillOrderDetail, and page by running the same query template once as count(1) and once with a
 * limit clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Fendanor.Model;
using MySql.Data.MySqlClient;
using Fendanor.Utility;
using System.Collections;

namespace Fendanor.Data
{
    /// <summary>
    /// 订单相关操作
    /// 实现：下单、退菜、查询订单、查询订单明细
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="order">订单</param>
        /// <param name="isMulitStation">是否允许单个桌台一次添加多个同一个菜式</param>
        /// <returns>成功(true)或失败(false)</returns>
        public bool AddOrder(ref Order order, bool isMulitStation)
        {
            // Each call opens its own connection. The order insert, detail inserts, stock updates,
            // flag update and total update all share this one transaction, so an exception before
            // Commit undoes all of them together.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    #region 下单 插入订单
                    // An orderId of 0 means the table record has no order row yet. A non-zero id
                    // appends the new lines to that existing order and skips creating one.
                    if (order.orderId == 0) //如果订单为空 则新添加一个订单
                    {
                        //添加生成订单
                        string sql = "insert into `order` (orderCode,recordId,totalMoney,modifyTime) values(f_nextbh(),@recordId,@totalMoney,@modifyTime);select @@identity;";
                        // The insert and "select @@identity" run as one batch, so ExecuteScalar
                        // returns the new auto-increment id. The orderCode is produced by the
                        // database function f_nextbh(), not by the caller.
                        List<MySqlParameter> parList = new List<MySqlParameter>();
                        parList.Add(new MySqlParameter("@recordId", order.recordId.ToString()));
                        parList.Add(new MySqlParameter("@totalMoney", order.totalMoney.ToString()));
                        parList.Add(new MySqlParameter("@modifyTime", DateTime.Now));

                        cmd.CommandText = sql;
                        cmd.Parameters.AddRange(parList.ToArray());

                        //将当前的订单ID设置为实际的订单ID
                        order.orderId = Convert.ToInt32(cmd.ExecuteScalar());

                        //将房台记录里的订单ID设置为当前
                        string updateRecordSql = "update houseRecord set orderId = " + order.orderId + " where id=" + order.recordId;
                        // Points the houseRecord row at the new order, so that GetOrder and
                        // GetTotalProMoney can later find it by recordId.
                        cmd.CommandText = updateRecordSql;
                        // The command object is reused for every statement, so parameters are
                        // cleared before each parameterised or plain statement to drop the
                        // previous statement's values.
                        cmd.Parameters.Clear();
                        int k = cmd.ExecuteNonQuery();
                    }
                    #endregion

                    #region 下单菜式并 有库存的菜式减去库存
                    // The detail insert is batched with "select @@identity" so that ExecuteScalar
                    // yields the new detailId. That id is collected for the material bookkeeping
                    // done after commit.
                    string insertOrderDetailSql = ";insert into orderdetail(orderId,productId,price,memberPrice,salePrice,count,userId,serveTime,kitchenRemark,isGive,modifyTime,tmCode,sno)";
                    insertOrderDetailSql += " values(@orderId,@productId,@price,@memberPrice,@salePrice,@count,@userId,@serveTime,@kitchenRemark,@isGive,@modifyTime,@tmCode,@sno);select @@identity;";

                    // Used only when isMulitStation is true and the line has an sno. An
                    // orderDetail row with the same sno and productId means the line is already
                    // placed, so it is skipped with no insert, no stock change and no money added.
                    string isExistsDetailSql = "select count(1) from orderDetail where sno=@sno and productId=@productId ";
                    bool hasFood = false;
                    // Money of the newly inserted, non-gifted lines. For example, lines of 12.5 ×
                    // 2 and 8 × 1 give 33, which is added to order.totalMoney before the total is
                    // written.
                    decimal miniTotalMoney = 0;
                    // Holds the inserted detailIds as "41,42,"; the trailing comma is cut off
                    // before the list goes to InsertMaterialSaleDetail.
                    StringBuilder ids = new StringBuilder();
                    // Collects only the lines that really reached the table; it replaces
                    // order.DetailList, so the caller gets back exactly what was saved.
                    List<OrderDetail> realAdd = new List<OrderDetail>();
                    //处理订单详细集合
                    foreach (OrderDetail od in order.DetailList)
                    {
                        if (!string.IsNullOrEmpty(od.sno) && isMulitStation)
                        {
                            cmd.CommandText = isExistsDetailSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@sno", od.sno);
                            cmd.Parameters.AddWithValue("@productId", od.productId);
                            object result = cmd.ExecuteScalar();
                            // The null and DBNull checks guard the conversion; any count above
                            // zero counts as a duplicate.
                            if (result != null && result != DBNull.Value && Convert.ToInt32(result) > 0)
                            {
                                continue;
                            }
                        }

                        // The same timestamp is written to the row and stays on the detail object
                        // the caller keeps.
                        od.modifyTime = DateTime.Now;
                        //添加下单详细
                        List<MySqlParameter> odList = new List<MySqlParameter>();
                        odList.Add(new MySqlParameter("@orderId", order.orderId));
                        odList.Add(new MySqlParameter("@productId", od.productId));
                        odList.Add(new MySqlParameter("@price", od.price));
                        odList.Add(new MySqlParameter("@salePrice", od.salePrice));
                        // memberPrice is stored as "0" for every line, whatever the detail object
                        // holds.
                        odList.Add(new MySqlParameter("@memberPrice", "0"));
                        odList.Add(new MySqlParameter("@count", od.count));
                        odList.Add(new MySqlParameter("@userId", od.userId));
                        odList.Add(new MySqlParameter("@serveTime", od.serveTime));
                        odList.Add(new MySqlParameter("@kitchenRemark", od.kitchenRemark));
                        odList.Add(new MySqlParameter("@isGive", od.isGive));
                        odList.Add(new MySqlParameter("@modifyTime", od.modifyTime));
                        odList.Add(new MySqlParameter("@tmCode", od.tmCode));
                        odList.Add(new MySqlParameter("@sno", od.sno));

                        cmd.CommandText = insertOrderDetailSql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(odList.ToArray());

                        // The id comes from @@identity. Only a positive id puts the line into ids
                        // and realAdd and adds to the money sum.
                        int detailId = Convert.ToInt32(cmd.ExecuteScalar());
                        if (detailId > 0)
                        {
                            ids.Append(detailId).Append(",");

                            realAdd.Add(od);
                            // Gifted lines are saved and keep their stock and material effects,
                            // but they add nothing to the total.
                            if (!od.isGive)
                            {
                                miniTotalMoney += od.price * od.count;
                            }
                        }

                        #region 判断是否有库存
                        // Stock is lowered by count only when the product's type tracks stock.
                        // od.Product must not be null here, because a null Product throws and
                        // rolls the whole order back.
                        if (od.Product.prodType !=null && od.Product.prodType.isStor)
                        {
                            //减去产品的库存
                            string updateStor = "update productinfo set stor=stor-" + od.count + " where productId=@productId";
                            cmd.CommandText = updateStor;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@productId", od.productId);
                            cmd.ExecuteNonQuery();
                        }
                        #endregion

                        // isPrintInChu is copied from the product type by FillOrderDetail, or set
                        // by the caller. A single such line is enough to mark the record as having
                        // kitchen food.
                        if (od.isPrintInChu)
                        {
                            hasFood = true;
                        }
                    }
                    #endregion
                    #region 添加厨房打印标记
                    if (hasFood)
                    {
                        // This step only ever sets hasFood to 1; clearing it after returns is left
                        // to CheckHasFood.
                        string updateRecord = "update houseRecord set hasFood = 1 where id=" + order.recordId;
                        cmd.CommandText = updateRecord;
                        cmd.Parameters.Clear();
                        cmd.ExecuteNonQuery();
                    }
                    #endregion
                    #region 添加订单编码
                    // For a freshly created order, orderCode is still empty, so it is read back
                    // from the value f_nextbh() put in the row.
                    if (string.IsNullOrEmpty(order.orderCode))
                    {
                        //根据订单编号 从新查询
                        string orderCodeSql = "select orderCode from `order` where orderId=" + order.orderId;
                        cmd.Parameters.Clear();
                        cmd.CommandText = orderCodeSql;
                        object scalar = cmd.ExecuteScalar();
                        if (scalar != null && scalar != DBNull.Value)
                        {
                            order.orderCode = scalar.ToString();
                        }
                    }
                    #endregion
                    #region 更新订单的部分信息
                    //插入订单价格
                    order.totalMoney += miniTotalMoney;
                    // The caller's list is swapped for the list of lines that were really
                    // inserted; skipped duplicates drop out here.
                    order.DetailList = realAdd;   //记录实际插入数据库的订单菜品

                    //更新订单价格
                    string updateOrderSql = "update `order` set totalMoney=" + order.totalMoney + ",modifyTime=now() where orderId=" + order.orderId;
                    // The stored total is overwritten with the in-memory sum. For an existing
                    // order, the totalMoney passed in must equal the stored value, or the stored
                    // total changes by the difference.
                    cmd.CommandText = updateOrderSql;
                    cmd.Parameters.Clear();
                    cmd.ExecuteNonQuery();
                    #endregion

                    // Commit comes before the material step, because InsertMaterialSaleDetail
                    // reads the detail rows through a different connection and can only see them
                    // once they are committed.
                    tran.Commit();

                    #region Insert materialSaleDetail 添加消耗的原料
                    // ids is empty when nothing was inserted, for example when every line was a
                    // skipped duplicate; in that case no material rows are written.
                    if (ids.Length > 0)
                    {
                        string ide = ids.ToString();
                        //插入消耗的原料
                        InsertMaterialSaleDetail(ide.Substring(0, ide.Length - 1));
                    }
                    #endregion

                    // The result is true even if InsertMaterialSaleDetail returned false, since
                    // that method logs its own failures and does not undo the order.
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure before commit removes the order row, details, stock changes and
                    // flags, logs the error and returns false. The ref order may still carry an
                    // orderId or orderCode set before the failure.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 退单
        /// 实现：减去订单菜式、添加退单记录、退回分类或者菜式的库存、退回子原料 并返回到最初记录处
        /// </summary>
        /// <param name="odList">订单详细清单</param>
        /// <param name="houseId">房台号</param>
        /// <param name="recordId">房台记录号</param>
        /// <param name="userId">操作人ID</param>
        /// <param name="mac">设备号</param>
        /// <returns></returns>
        public bool ReturnOrder(List<OrderDetail> odList,string houseId, int recordId, int userId, string mac)
        {
            // All lines share one transaction. Each OrderDetail must carry detailId, orderId,
            // count, returnCount and price, as GetReturnOrderDetail fills them in.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();

                //启动事务
                MySqlTransaction tran = conn.BeginTransaction();         
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;

                try
                {
                    MaterialService service = new MaterialService();
                    int optIndx = 0;
                    foreach (OrderDetail od in odList)
                    {
                        #region 1) 退单重整 先更新或删除菜单详细表 在更新订单表需要退货的价格
                        string odSql = string.Empty;
                        // A full return deletes the row; a partial return lowers count instead.
                        // For example, count 3 with returnCount 1 leaves count 2.
                        if (od.returnCount == od.count)//当退货的数量等于菜式的总数量是 进行删除
                        {
                            optIndx++;
                            odSql = "delete from orderdetail where detailId=" + od.detailId;
                        }
                        else
                        {
                            odSql = "update orderdetail set count=count-" + od.returnCount + " where detailId=" + od.detailId;
                        }
                        cmd.CommandText = odSql;
                        cmd.ExecuteNonQuery();

                        // The order total drops by returnCount × unit price, for example 2 × 15 =
                        // 30. GetReturnOrderDetail already leaves gifted lines out, so they are
                        // not subtracted here.
                        string uOSql = "update `order` set totalMoney = totalMoney - " + (od.returnCount * od.price) + " where orderId=" + od.orderId;
                        cmd.CommandText = uOSql;
                        cmd.ExecuteNonQuery();
                        #endregion

                        #region 2) 添加退单记录
                        // Every return record written here gets reson 2, and its time comes from
                        // the database's now().
                        string retunSql = "insert into returnOrder(detailId,houseId,prodId,count,reson,orderId,time,userId,recordId,mac) values(" + od.detailId + ",@houseId,@prodId," + od.returnCount + ",2," + od.orderId + ",now()," + userId + "," + recordId + ",@mac)";
                        cmd.CommandText = retunSql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@houseId", houseId);
                        cmd.Parameters.AddWithValue("@prodId", od.productId);
                        cmd.Parameters.AddWithValue("@mac", mac);
                        cmd.ExecuteNonQuery();
                        #endregion

                        #region 3) 退回库存 不管是分类 还是普通菜式
                        // Stock comes back only for stock-tracked types, matching the deduction in
                        // AddOrder. A null Product or type skips this step.
                        if (od.Product != null && od.Product.prodType != null && od.Product.prodType.isStor) 
                        {
                            string prodStorSql = "update productInfo set stor=stor+" + od.returnCount + " where productId=@productId";
                            cmd.CommandText = prodStorSql;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@productId", od.productId);
                            cmd.ExecuteNonQuery();
                        }
                        #endregion

                        #region 4) 退回原料 并作相关操作
                        // Uses the material list of the product (matId, matNum) that
                        // InsertMaterialSaleDetail used to book the sale.
                        List<ProductMaterial> matList = service.GetProductMaterial(od.productId);
                        foreach (ProductMaterial pm in matList)
                        {
                            // The amount given back is matNum × returnCount. For example, 2 per
                            // dish with 3 returned puts 6 back into materials.stor.
                            int backMatCount = pm.matNum * od.returnCount;
                            string matSql = "update materials set stor=stor+" + backMatCount + " where id=" + pm.matId;
                            cmd.CommandText = matSql;
                            cmd.ExecuteNonQuery();

                            // The sale record written by InsertMaterialSaleDetail shrinks by the
                            // same amount. On a full return it is deleted instead, so no leftover
                            // row stays for the removed detail.
                            string materialSaleSql = "update materialSaleDetail set num = num-" + backMatCount + " where detailId=" + od.detailId + " and matId=" + pm.matId;
                            if (od.returnCount == od.count) //退货的数量等于菜式总数量时 则删除
                            {
                                materialSaleSql = "delete from materialSaleDetail where detailId=" + od.detailId + " and matId=" + pm.matId;
                            }
                            cmd.CommandText = materialSaleSql;
                            cmd.ExecuteNonQuery();

                            // Each material given back is logged, with the detail, order, table
                            // and product it belongs to.
                            string insertMSRDetail = "insert into materialReturnDetail(matId,detailId,orderId,houseId,productId,count) values(" + pm.matId + "," + od.detailId + "," + od.orderId + ",@houseId,@productId," + backMatCount + ")";
                            cmd.CommandText = insertMSRDetail;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@houseId", houseId);
                            cmd.Parameters.AddWithValue("@productId", od.productId);
                            cmd.ExecuteNonQuery();
                        }
                        #endregion
                    }
                    // CheckHasFood runs after commit, on separate connections, so that it sees the
                    // deleted and reduced detail rows.
                    tran.Commit();
                    CheckHasFood(recordId);

                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure undoes every line's changes together, logs the error and returns
                    // false; CheckHasFood is not reached.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 下单后调用
        /// 实现：添加订单菜品所使用的原材料在表materialSaleDetail、并且减去原材料的库存 materials
        /// </summary>
        /// <returns>成功(True)或失败(False)</returns>
        private bool InsertMaterialSaleDetail(string orderDetailId)
        {
            // orderDetailId is a comma-separated list of ids such as "41,42", placed into an
            // in(...) clause. It gets its own connection and transaction, separate from
            // AddOrder's.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();

                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;

                try
                {
                    MaterialService ms = new MaterialService();

                    string odSql = "select detailId,orderId,productId,count,modifyTime from orderdetail where detailId in(" + orderDetailId + ")";
                    // This read goes through MySqlHelper rather than through cmd, so it sees only
                    // the detail rows AddOrder has already committed.
                    DataTable dt = MySqlHelper.ExecuteDataTable(odSql);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string sql = "insert into materialSaleDetail(detailId,orderId,matId,num,time) values(@detailId,@orderId,@matId,@num,@time)";

                        int count = Convert.ToInt32(dt.Rows[i]["count"]);
                        int odId = Convert.ToInt32(dt.Rows[i]["detailId"]);
                        int orderId = Convert.ToInt32(dt.Rows[i]["orderId"]);
                        string productId = dt.Rows[i]["productId"].ToString();

                        // Each material of the product gives one sale row and one stock cut per
                        // detail row.
                        List<ProductMaterial> matList = ms.GetProductMaterial(productId);
                        foreach (ProductMaterial pm in matList)
                        {
                            // Material used is matNum × the stored count. For example, matNum 2
                            // and count 4 give 8, recorded in materialSaleDetail and subtracted
                            // from materials.stor.
                            int matCnt = pm.matNum * count;
                            //插入原料销售详细
                            List<MySqlParameter> parList = new List<MySqlParameter>();
                            parList.Add(new MySqlParameter("@detailId", odId));
                            parList.Add(new MySqlParameter("@orderId", orderId));
                            parList.Add(new MySqlParameter("@matId", pm.matId));
                            parList.Add(new MySqlParameter("@num", matCnt));
                            // The sale time is taken from the detail's modifyTime, so material
                            // records line up with the order line and not with when this method
                            // ran.
                            parList.Add(new MySqlParameter("@time", dt.Rows[i]["modifyTime"]));

                            cmd.Parameters.Clear();
                            cmd.Parameters.AddRange(parList.ToArray());
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();

                            string updateMatSql = "update materials set stor=stor-" + matCnt + " where id=" + pm.matId;
                            cmd.Parameters.Clear();
                            cmd.CommandText = updateMatSql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // All material rows and stock cuts for the batch commit together. A failure
                    // rolls them back and returns false, while the order itself stays committed.
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }

            return true;
        }
        
        #region 特殊处理 检查是否已经上齐  当退单的时候 可能这导致前面已经上菜的再次打印
        /// <summary>
        /// Sets houseRecord.hasFood to 1 if any remaining detail of the record's orders belongs to
        /// a type with isPrintInChu = 1, otherwise to 0. Errors are only logged.
        /// </summary>
        private void CheckHasFood(int recordId)
        {
            try
            {
                string sql = @"select count(1) from orderdetail od 
                                left join `order` o on od.orderId = o.orderId
                                left join productinfo p on od.productId = p.productId
                                left join productype pt on p.prodType = pt.typeId
                                where o.recordId = {0} and pt.isPrintInChu = 1;";
                // The first {0} takes the recordId. The update text below then gets its own {0},
                // which becomes 1 or 0.
                sql = string.Format(sql, recordId);
                object k = MySqlHelper.ExecuteScalar(sql);
                sql = "update houseRecord set hasFood = {0} where id= " + recordId;
                // A count above zero means kitchen dishes are still on the record after the
                // return.
                if (k != null && Convert.ToInt32(k) > 0)  //表示退单后依然有厨房菜
                {
                    sql = string.Format(sql, 1);
                }
                else
                {
                    sql = string.Format(sql, 0);
                }
                MySqlHelper.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
        }
        #endregion

        /// <summary>
        /// 根据记录号查找订单
        /// </summary>
        /// <param name="recordId">开台记录ID</param>
        /// <returns>订单</returns>
        public Order GetOrder(int recordId)
        {
            // A new Order comes back even when recordId is not positive or nothing matches;
            // GetOrderById returns null in that case instead.
            Order order = new Order();
            if (recordId > 0)
            {
                // state=0 picks the record's unfinished order; if several rows match, only the
                // first is used.
                string sql = "select * from `order` where state=0 and recordId=" + recordId;
                DataTable dt = MySqlHelper.ExecuteDataTable(sql);
                if (dt.Rows.Count > 0)
                {
                    FillOrder(dt.Rows[0], order);

                    // The product and type columns are joined in so that FillOrderDetail can build
                    // Product and ProductType. A null id there means no product matched.
                    string ordeDeailSql = "select od.*,p.*,pt.*,u.userName from orderdetail od LEFT JOIN productinfo p on od.productId = p.productId left join producType pt on p.prodType=pt.typeId left join users u on od.userId=u.userId where orderId=" + order.orderId;
                    DataTable dtD = MySqlHelper.ExecuteDataTable(ordeDeailSql);
                    for (int i = 0; i < dtD.Rows.Count; i++)
                    {
                        OrderDetail orderDetail = new OrderDetail();
                        FillOrderDetail(dtD.Rows[i], orderDetail, true);
                        order.DetailList.Add(orderDetail);
                    }
                }
            }
            return order;
        }


        /// <summary>
        /// With isUnion false, returns one row per ordered dish for records with h.state = 1,
        /// optionally filtered to one table. With isUnion true, returns the summed count per
        /// product over all orderdetail rows.
        /// </summary>
        public DataTable GetAllOrder(string houseId, string proId, int proType,bool isUnion)
        {
            houseId = Escape(houseId);
            proId = Escape(proId);
            string sql = @"select  h.houseId,od.productId,od.price,od.count,od.modifyTime,od.isGive,p.prodName,p.isTemp,p.isTempPrice,pt.typeId,pt.typename,u.userName,o.recordId,h.cardId,ifnull(m.`level`,0) as memberType 
                            from orderdetail od 
                            LEFT JOIN productinfo p on od.productId = p.productId
                            left join producType pt on p.prodType=pt.typeId 
                            left join users u on od.userId=u.userId
                            left join `order` o on od.orderId = o.orderId
                            left join houserecord h on o.recordId = h.id
                            left join member m on h.cardId = m.cardNo
                            where h.state = 1";
            if (isUnion)
            {
                // The union query replaces the base query entirely, so the houseId filter and the
                // open-record condition do not apply to it.
                sql = @"select a.*,p.prodName,pt.typeId,pt.typename from 
                            (select productId,sum(count) as count from orderdetail group by productId) a 
                            left join productinfo p on a.productId = p.productId
                            left join productype pt on p.prodType = pt.typeId
                            where 1=1 ";
            }
            else if (!string.IsNullOrEmpty(houseId))
            {
                sql += " and h.houseId = '" + houseId + "'";
            }

            if (!string.IsNullOrEmpty(proId))
            {
                // proId matches part of the product name or the whole productId.
                sql += " and (p.prodName like '%" + proId + "%' or p.productId='" + proId + "') ";
            }

            // A proType of 0 or less means all types.
            if (proType > 0)
            {
                sql += " and pt.typeId = " + proType;
            }

            return MySqlHelper.ExecuteDataTable(sql);
        }


        /// <summary>
        /// 根据订单ID查询订单
        /// </summary>
        /// <param name="orderId">orderId</param>
        /// <returns>订单</returns>
        public Order GetOrderById(int orderId)
        {
            // Stays null when no order has this id, so callers must check for null before using
            // the result.
            Order order = null;
            string sql = "select * from `order` where orderId=" + orderId;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                order = new Order();
                FillOrder(dt.Rows[0], order);

                string ordeDeailSql = "select od.*,p.*,pt.*,u.userName from orderdetail od LEFT JOIN productinfo p on od.productId = p.productId left join producType pt on p.prodType=pt.typeId left join users u on od.userId=u.userId where orderId=" + order.orderId;
                DataTable dtD = MySqlHelper.ExecuteDataTable(ordeDeailSql);
                for (int i = 0; i < dtD.Rows.Count; i++)
                {
                    OrderDetail orderDetail = new OrderDetail();
                    FillOrderDetail(dtD.Rows[i], orderDetail, true);
                    order.DetailList.Add(orderDetail);
                }
            }
            return order;
        }

        /// <summary>
        /// 获取退菜明细集合
        /// </summary>
        /// <param name="orderId">订单id</param>
        /// <param name="proId">菜式编号</param>
        /// <param name="returnCount">要退货的数量</param>
        /// <returns>订单明细列表</returns>
        public List<OrderDetail> GetReturnOrderDetail(string orderId, string proId, int returnCount)
        {
            // Spreads the requested return count over matching lines, newest first. For example,
            // asking for 5 over lines with counts 2 and 4 gives returnCount 2, then 3, and stops.
            // If less is available, the shortfall is dropped without notice.
            int count = returnCount;
            string ordeDeailSql = "select od.*,p.*,pt.*,u.userName from orderDetail od LEFT JOIN productinfo p on od.productId = p.productId left join producType pt on p.prodType=pt.typeId " +
                        " left join users u on od.userId=u.userId " +
                        " where p.productId='" + Escape(proId) + "' and od.orderId ='" + Escape(orderId) + "' and pt.isReturn = 1 order by od.modifyTime desc"; //只退可以退的菜
            DataTable dtD = MySqlHelper.ExecuteDataTable(ordeDeailSql);
            List<OrderDetail> detailList = new List<OrderDetail>();
            for (int i = 0; i < dtD.Rows.Count; i++)
            {
                OrderDetail orderDetail = new OrderDetail();
                FillOrderDetail(dtD.Rows[i], orderDetail, true);
                // Gifted and hooked lines are never picked, and lines after the count reaches 0
                // are ignored.
                if (count > 0 && !orderDetail.isGive && !orderDetail.isHook)
                {
                    // This line covers the rest of the request, so it takes only what remains and
                    // the loop ends.
                    if (orderDetail.count >= count)
                    {
                        orderDetail.returnCount = count;
                        count = 0;
                        detailList.Add(orderDetail);
                        break;
                    }
                    // This line is used up entirely and the remainder carries on to the next,
                    // older line.
                    orderDetail.returnCount = orderDetail.count;
                    count -= orderDetail.returnCount;
                    detailList.Add(orderDetail);
                }
            }

            return detailList;
        }

        /// <summary>
        /// 填充订单实体
        /// </summary>
        /// <param name="dr">取出的值</param>
        /// <param name="order">订单</param>
        private void FillOrder(DataRow dr, Order order)
        {
            // Columns are read by name. Convert throws on a DBNull in any of these columns, so
            // every order row must have all of them filled.
            order.orderId = Convert.ToInt32(dr["orderId"]);
            order.recordId = Convert.ToInt32(dr["recordId"]);
            order.payState = Convert.ToInt32(dr["payState"]) == 1;
            order.orderCode = Convert.ToString(dr["orderCode"]);
            order.modifyTime = Convert.ToDateTime(dr["modifyTime"]);
            order.totalMoney = Convert.ToDecimal(dr["totalMoney"]);
            // The detail list is reset to empty so that the callers can append the lines they
            // load.
            order.DetailList = new List<OrderDetail>();
        }

        /// <summary>
        /// 填充订单详细
        /// </summary>
        /// <param name="dr">取出的值</param>
        /// <param name="od">订单明细</param>
        /// <param name="hasPro">是否包含菜式信息</param>
        private void FillOrderDetail(DataRow dr, OrderDetail od, bool hasPro)
        {
            #region 填充订单明细
            od.orderId = Convert.ToInt32(dr["orderId"]);
            od.detailId = Convert.ToInt32(dr["detailId"]);
            od.userId = Convert.ToString(dr["userId"]);
            od.productId = Convert.ToString(dr["productId"]);

            od.price = Convert.ToDecimal(dr["price"]);
            od.salePrice = Convert.ToDecimal(dr["salePrice"]);

            od.modifyTime = Convert.ToDateTime(dr["modifyTime"]);
            od.kitchenRemark = Convert.ToString(dr["kitchenRemark"]);

            od.isGive = Convert.ToBoolean(dr["isGive"]);

            od.count = Convert.ToInt32(dr["count"]);
            // returnCount defaults to the full count; GetReturnOrderDetail overwrites it when it
            // spreads a partial return.
            od.returnCount = od.count;

            // isHook and serveTime are optional; when they are null the detail keeps its default
            // values.
            if (dr["isHook"] != DBNull.Value)
            {
                od.isHook = Convert.ToInt32(dr["isHook"]) == 1;
            }
            if (dr["serveTime"] != DBNull.Value)
            {
                od.serveTime = Convert.ToDateTime(dr["serveTime"]);
            }
            if (dr["userName"] != DBNull.Value)
            {
                od.userName = dr["userName"].ToString();
            }
            else
            {
                // When the users join found no name, the userId is shown in its place.
                od.userName = od.userId;
            }
            #endregion

            #region 填充菜式
            // The product is built only when the caller asks for it and the join matched. Its
            // columns are then read without null checks, so a null in any of them throws.
            if (hasPro && dr["id"] != DBNull.Value)
            {
                Product pro = new Product();
                pro.id = Convert.ToInt32(dr["id"]);
                pro.productId = Convert.ToString(dr["productId"]);
                pro.prodName = Convert.ToString(dr["prodName"]);
                pro.inPrice = Convert.ToDecimal(dr["inPrice"]);
                pro.outPrice = Convert.ToDecimal(dr["outPrice"]);
                pro.stor = Convert.ToInt32(dr["stor"]);
                pro.prodImage = Convert.ToString(dr["prodImage"]);
                pro.unit = Convert.ToString(dr["unit"]);
                pro.freeTime = Convert.ToInt32(dr["freeTime"]);
                pro.isMinimum = Convert.ToBoolean(dr["isminimum"]);
                pro.barcode = dr["barcode"].ToString();

                pro.details = Convert.ToString(dr["details"]);
                pro.isTemp = Convert.ToBoolean(dr["isTemp"]);

                pro.isTempPrice = Convert.ToBoolean(dr["isTempPrice"]);
                pro.comm = Convert.ToDecimal(dr["comm"]);
                od.Product = pro;

                // The print flags are copied onto the detail itself, so that AddOrder's hasFood
                // check can read isPrintInChu straight from the line.
                if (dr["typeId"] != DBNull.Value)
                {
                    ProductType type = new ProductType();
                    type.isStor = Convert.ToBoolean(dr["isStor"]);
                    type.typeId = Convert.ToInt32(dr["typeId"]);
                    type.typeName = Convert.ToString(dr["typeName"]);
                    type.isPoint = Convert.ToBoolean(dr["isPoint"]);
                    type.isReturn = Convert.ToBoolean(dr["isReturn"]);
                    type.isPrintInBar = Convert.ToBoolean(dr["isPrintInBar"]);
                    type.isPrintInChu = Convert.ToBoolean(dr["isPrintInChu"]);
                    type.printers = dr["printers"].ToString();
                    type.isPrintMater = Convert.ToBoolean(dr["isPrintMater"]);
                    type.isPrintOnBuy = Convert.ToBoolean(dr["isPrintOnBuy"]);

                    od.isPrintMater = type.isPrintMater;
                    od.isPrintInChu = type.isPrintInChu;
                    od.isPrintInBar = type.isPrintInBar;
                    od.isPrintOnBuy = type.isPrintOnBuy;

                    od.Product.prodType = type;
                }
            }
            #endregion
        }

        /// <summary>
        /// 取得下单列表
        /// </summary>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="typeId">类型ID 如果=0 则全部</param>
        /// <param name="userName">操作员</param>
        /// <param name="isCommi">是否计算提成</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="totalCount">记录总数</param>
        /// <returns>订单菜式集合</returns>
        public DataTable GetOrderDetailList(DateTime? startTime, DateTime? endTime, int typeId, string keyword, string userName,bool isCommi,bool isLike, int pageIndex, int pageSize, out int totalCount)
        {
            // Returns a paged list of sold dish lines for records with h.state=0, filtered by
            // keyword, checkout time, operator, type and commission flag. totalCount holds the
            // number of all matching rows before paging.
            totalCount = 0;
            keyword = Escape(keyword);
            userName = Escape(userName);
            // comm is the product's commission × count, and miniTotal is count × salePrice; for
            // example, salePrice 18 with count 2 gives 36.
            string fields = " od.*,p.prodName,p.isCommission,(p.comm*od.count) as comm,h.sno as hsno,h.houseId,h.checkoutTime,ifnull(u.userName,u.userId) as userName,pt.typeName,(od.count*od.salePrice) as miniTotal ";
            // {fields} is filled twice: with count(1) for the total, then with the column list for
            // the page itself.
            string sql = @"select {fields} from orderdetail od 
                            left join `order` o on od.orderId = o.orderId
                            left JOIN houserecord h on o.recordId = h.id
                            left join productinfo p on od.productId = p.productId
                            left join productype pt on p.prodType = pt.typeId
                            left join users u on od.userId = u.userId
                            where 1=1 and h.state=0 ";

            if (!string.IsNullOrEmpty(keyword))
            {
                // isLike matches part of the name or the pinyin; otherwise all four fields must
                // match exactly. Pinyin is compared against the lowercased keyword.
                if (isLike)
                {
                    sql += " and (p.prodName like '%" + keyword + "%' or p.productId='" + keyword + "' or p.barcode='" + keyword + "' or p.pinyin like '%" + keyword.ToLower() + "%') ";
                }
                else
                {
                    sql += " and (p.prodName = '" + keyword + "' or p.productId='" + keyword + "' or p.barcode='" + keyword + "' or p.pinyin = '" + keyword.ToLower() + "') ";
                }
            }

            if (startTime.HasValue)
            {
                // Both time bounds are inclusive and are written as yyyy-MM-dd HH:mm:ss text.
                sql += " and h.checkoutTime >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
            if (endTime.HasValue)
            {
                sql += " and h.checkoutTime <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
            if (!string.IsNullOrEmpty(userName))
            {
                sql += " and (u.userName='" + userName + "' or od.userId='" + userName + "')";
            }

            if (typeId > 0)
            {
                sql += " and p.prodType = " + typeId;
            }

            if (isCommi)
            {
                sql += " and p.isCommission=1 ";
            }
            sql += " order by h.checkoutTime desc ";

            // The count query still carries the order by clause, but it returns one number
            // covering every matching row.
            object k = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(k);

            // A pageIndex of 0 is treated as page 1. The offset is (pageIndex-1) × pageSize, so
            // page 3 with a size of 20 gives "limit 40,20".
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            return MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields));
        }

        /// <summary>
        /// 获取总菜式价格
        /// </summary>
        /// <param name="recordId">开台记录</param>
        /// <param name="mtId">会员类型ID 如果为0 则获取的是原价购买的价格</param>
        /// <param name="isMinimum">是否打包输出计算价格</param>
        /// <returns>计算价格</returns>
        public decimal GetTotalProMoney(int recordId,int mtId,bool isMinimum)
        {
            // Sums the member-type price × count over the non-gifted lines of the record's order,
            // optionally only for isMinimum products. It returns 0 when recordId is not positive,
            // no order exists or an error is logged.
            decimal totalMoney = 0;
            try
            {
                // Here the alias pt stands for productinfo, so pt.prodType and pt.isTemp come from
                // the product row.
                string sql = "select od.productId,od.count,od.price,pt.prodType,pt.isTemp from orderdetail od left JOIN productinfo pt on od.productId = pt.productId";
                if (recordId > 0)
                {
                    //去掉赠送的的菜式
                    string findOeder = "select orderId from `order` where recordId = " + recordId;
                    int orderId = 0;
                    // Takes the first orderId for the record, with no state filter, unlike
                    // GetOrder.
                    object k = MySqlHelper.ExecuteScalar(findOeder);
                    if (k != null && k != System.DBNull.Value)
                    {
                        orderId = Convert.ToInt32(k);
                        sql += " where od.isGive = 0 and od.orderId = " + orderId;
                        if (isMinimum)
                        {
                            sql += " and pt.isMinimum = 1 ";
                        }

                        MemberRuleService memberService = new MemberRuleService();
                        DataTable dt = MySqlHelper.ExecuteDataTable(sql);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            decimal price = Convert.ToDecimal(dt.Rows[i]["price"].ToString());
                            string id = dt.Rows[i]["productId"].ToString();
                            // A null type becomes 0 before it is passed to member pricing.
                            int type = dt.Rows[i]["prodType"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["prodType"].ToString());
                            int count = Convert.ToInt32(dt.Rows[i]["count"].ToString());

                            Product product = new Product();
                            // The stored line price is passed in as outPrice for MemberRuleService
                            // to reprice. For example, if price 20 becomes 18 for the member type,
                            // a count of 3 adds 54.
                            product.outPrice = price;
                            product.productId = id;
                            product.typeId = type;
                            product.isTemp = dt.Rows[i]["isTemp"] != DBNull.Value && Convert.ToBoolean(dt.Rows[i]["isTemp"]);
                            price = memberService.GetProductPriceByMemberType(product, mtId);
                            totalMoney += price * count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return totalMoney;
        }

        /// <summary>
        /// 查询退菜列表
        /// </summary>
        /// <param name="startTime">开始时间 取自退菜记录的时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="typeId">菜式类型</param>
        /// <param name="userId">退菜操作员ID</param>
        /// <param name="keyword">关键词</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="totalCount">记录总数</param>
        /// <returns></returns>
        public DataTable GetReturnDetailList(DateTime? startTime, DateTime? endTime, int typeId, string userId, string keyword, int pageIndex, int pageSize, out int totalCount)
        {
            // Pages the returnorder rows in the same count-then-limit way, filtered by return
            // time, keyword, type and operator, newest id first.
            totalCount = 0;
            keyword = Escape(keyword);
            userId = Escape(userId);
            string fields = " ro.time,hr.sno,ro.houseId,p.prodName,ro.count,u.userName ";
            string sql = @"select {fields} from returnorder ro 
                            left join houseinfo h on ro.houseId = h.houseId
                            left join productinfo p on ro.prodId = p.productId
                            left join houserecord hr on ro.recordId = hr.id
                            left join users u on ro.userId = u.id where 1=1  ";
            if (!string.IsNullOrEmpty(keyword))
            {
                sql += " and (p.prodName like '%" + keyword + "%' or p.productId='" + keyword + "' or p.barcode='" + keyword + "' or p.pinyin like '%" + keyword.ToLower() + "%')";
            }

            if (startTime.HasValue)
            {
                sql += " and ro.time >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
            if (endTime.HasValue)
            {
                sql += " and ro.time <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            if (typeId > 0)
            {
                sql += " and p.prodType = " + typeId;
            }
            if (!string.IsNullOrEmpty(userId))
            {
                // The operator matches either on users.userId or on users.userName.
                sql += " and (u.userId = '" + userId + "' or u.userName = '" + userId + "')";
            }

            sql += " order by ro.id desc";

            object k = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(k);

            // A pageIndex of 0 becomes 1, so the offset is never negative for that input.
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            return MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields));
        }

        /// <summary>
        /// 对订单菜式进行合并
        /// </summary>
        /// <param name="order"></param>
        public void UniteOrder(ref Order order)
        {
            // Merges lines that have the same Product.productId, price and isGive by adding later
            // counts into the first such line. For example, unpaid lines of product A at 10 with
            // counts 1 and 2 become one line with count 3, while a gifted A line stays separate.
            List<OrderDetail> detailList = new List<OrderDetail>();
            #region
            //对下单详细集合进行排序 
            CaseInsensitiveComparer objCompare = new CaseInsensitiveComparer(); //不区分大小写
            // The caller's list is sorted in place, case-insensitively by productId, before the
            // merge.
            order.DetailList.Sort(delegate(OrderDetail a, OrderDetail b)
            {
                return objCompare.Compare(a.productId, b.productId);
            });

            foreach (OrderDetail o in order.DetailList)
            {
                int odIndex = FindOrderDetail(detailList, o);
                if (odIndex == -1) //没有找到 则添加一个
                {
                    detailList.Add(o);
                }
                else
                {
                    // This changes the count on the object already kept from the caller's list, so
                    // the original detail objects change too.
                    detailList[odIndex].count += o.count;
                }
            }
            #endregion

            // The caller's order now holds one merged line per key; every line must have a
            // non-null Product for FindOrderDetail.
            order.DetailList = detailList;
        }

        /// <summary>
        /// 对订单详细进行合并
        /// </summary>
        /// <param name="odList">订单详细列表</param>
        /// <param name="od">订单详细</param>
        /// <returns>如果找到 返回其索引，没有找到 则返回 -1</returns>
        private int FindOrderDetail(List<OrderDetail> odList, OrderDetail od)
        {
            // A linear search that returns the first line matching product, price and gift flag,
            // or -1.
            int index = -1;
            for (int i = 0; i < odList.Count; i++)
            {
                if (odList[i].Product.productId == od.Product.productId && odList[i].price == od.price && odList[i].isGive==od.isGive)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// 转义拼接到SQL语句中的字符串
        /// </summary>
        private static string Escape(string value)
        {
            // Null passes through unchanged so that the callers' IsNullOrEmpty checks still skip
            // the filter. Other strings go through the MySQL client library's EscapeString before
            // being put inside quoted literals.
            return value == null ? null : global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
    }
}
