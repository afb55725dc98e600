/*
 * Reads and writes materials, material types, product recipes, stock-in rows and check records in
 * MySQL. Filter queries are built as SQL strings: text values go through Escape, comma-separated
 * id lists go through ToIdList, and the result is run through MySqlHelper's ExecuteNonQuery,
 * ExecuteScalar or ExecuteDataTable. The add, update, stock, check and import methods each open
 * their own connection and run parameterized commands inside one transaction. On any exception
 * they roll back, log through AppUtility.LogError and return false. DoStock and DoCheck pair an
 * inserted history row with a write to materials.stor, so both take effect or neither does. The
 * two paged queries count the same filtered statement before fetching one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using System.Data;
using MySql.Data.MySqlClient;
using Fendanor.Utility;

namespace Fendanor.Data
{
    /// <summary>
    /// Holds no fields, so each call works only from its arguments and the database.
    /// </summary>
    public class MaterialService
    {

        /// <summary>
        /// 删除材料
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteMaterial(string id)
        {
            // id may hold several comma-separated ids. ToIdList keeps only the numeric ones, so
            // "4, '9',x" deletes ids 4 and 9.
            string sql = "delete from materials where id in(" + ToIdList(id) + ")";
            // Returns false when no row matched, for example when every listed id is already gone.
            return MySqlHelper.ExecuteNonQuery(sql) > 0 ? true : false;
        }

        /// <summary>
        /// 获取材料信息
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public DataTable GetMaterial(int typeId,string keyword)
        {
            // The constant "where 1=1" lets each optional filter below be appended with a leading
            // " and".
            string sql = "select m.*,mt.typeName " +
                        "from materials m " +
                        "left join materialType mt on m.typeId=mt.typeId where 1=1";
            // typeId takes precedence: when it is above zero the keyword is ignored, and the
            // keyword is used only when typeId is zero or negative.
            if (typeId > 0)
            {
                sql +=" and m.typeId="+typeId;
            }
            else if (!string.IsNullOrEmpty(keyword))
            {
                // Matches the keyword as a substring of either the name or the pinyin column.
                sql += " and (m.name like '%" + Escape(keyword) + "%' or m.pinyin like '%"+Escape(keyword)+"%')";
            }
           return MySqlHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 添加材料
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public bool AddMaterial(Material material)
        {
            // The connection is opened and the transaction begun outside the try block, so a
            // failure at those two steps is thrown to the caller instead of returning false.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try 
                {
                    string sql = "insert into materials(name,pinyin,unit1,unit2,typeId,excLimit,stor)";
                    sql += " values(@name,@pinyin,@unit1,@unit2,@typeId,@excLimit,@stor)";
                    List<MySqlParameter> paramList = new List<MySqlParameter>();
                    paramList.Add(new MySqlParameter("@name", material.name));
                    paramList.Add(new MySqlParameter("@pinyin", material.pinyin));
                    paramList.Add(new MySqlParameter("@unit1", material.unit1));
                    paramList.Add(new MySqlParameter("@unit2", material.unit2));
                    paramList.Add(new MySqlParameter("@typeId", material.typeId));
                    paramList.Add(new MySqlParameter("@excLimit", material.excLimit));
                    paramList.Add(new MySqlParameter("@stor", material.stor));                    
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(paramList.ToArray());
                    // The insert's affected-row count is not checked, so reaching Commit is what
                    // yields true.
                    cmd.ExecuteNonQuery();
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Undoes the uncommitted insert before the error is logged and false is
                    // returned.
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 修改材料
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public bool UpdateMaterial(Material material)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try
                {
                    // Overwrites all seven columns of the row with the given id. An id that
                    // matches no row still commits and returns true, because the affected-row
                    // count is not read.
                    string sql = "update materials set name=@name,pinyin=@pinyin,unit1=@unit1,unit2=@unit2,typeId=@typeId,excLimit=@excLimit,stor=@stor";
                    sql += " where id=@id";                    
                    List<MySqlParameter> paramList = new List<MySqlParameter>();
                    paramList.Add(new MySqlParameter("@name", material.name));
                    paramList.Add(new MySqlParameter("@pinyin", material.pinyin));
                    paramList.Add(new MySqlParameter("@unit1", material.unit1));
                    paramList.Add(new MySqlParameter("@unit2", material.unit2));
                    paramList.Add(new MySqlParameter("@typeId", material.typeId));
                    paramList.Add(new MySqlParameter("@excLimit", material.excLimit));
                    paramList.Add(new MySqlParameter("@stor", material.stor));
                    paramList.Add(new MySqlParameter("@id", material.id));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(paramList.ToArray());
                    cmd.ExecuteNonQuery();
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 添加材料类型
        /// </summary>
        /// <param name="mt"></param>
        /// <returns></returns>
        public bool AddMaterialType(MaterialType mt)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try
                {
                    // Inserts only typeName. The typeId is not set here, so its value comes from
                    // the database.
                    string sql = "insert into materialType(typeName) values(@typeName)";                    
                    List<MySqlParameter> paramList = new List<MySqlParameter>();
                    paramList.Add(new MySqlParameter("@typeName", mt.typeName));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(paramList.ToArray());
                    cmd.ExecuteNonQuery();
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }


        /// <summary>
        /// 修改材料类型
        /// </summary>
        /// <param name="mt"></param>
        /// <returns></returns>
        public bool UpdateMaterialType(MaterialType mt)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try
                {
                    // Renames the type whose typeId matches. Same transaction and rollback pattern
                    // as AddMaterial.
                    string sql = "update materialType set typeName=@typeName where typeId=@typeId";                   
                    List<MySqlParameter> paramList = new List<MySqlParameter>();
                    paramList.Add(new MySqlParameter("@typeName", mt.typeName));
                    paramList.Add(new MySqlParameter("@typeId", mt.typeId));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(paramList.ToArray());
                    cmd.ExecuteNonQuery();
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除材料类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool DeleteMaterialType(string typeId)
        {
            // Uses the same id-list cleaning as DeleteMaterial. It does not itself call
            // HasMaterialInType, so any such check belongs to the caller.
            string sql = "delete from materialType where typeId in ("+ToIdList(typeId)+")";
            return MySqlHelper.ExecuteNonQuery(sql) > 0 ? true : false;
        }


        /// <summary>
        /// 获取材料类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetMaterialType(string name)
        {
            // With a null or empty name, every material type is returned.
            string sql = "select * from materialType where 1=1";
            if (!string.IsNullOrEmpty(name))
            {
                sql += " and typeName like '%"+Escape(name)+"%'";
            }
            return MySqlHelper.ExecuteDataTable(sql);
        }


        /// <summary>
        /// 判断材料类型是否已经存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool MaterialTypeExists(string name,int id)
        {
            // Excludes the row whose typeId equals id, so renaming a type to its current name is
            // not reported as a duplicate. With an id that no row has, every row is compared.
            string sql = "select count(1) from materialType where typeName='"+Escape(name)+"' and typeId <> "+id;
            object result = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(result)>0?true:false;
        }

        /// <summary>
        /// 判断材料名称是否已经存在
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool MaterialExists(string name, int id)
        {
            // Same rule as MaterialTypeExists, applied to material names and the materials.id
            // column.
            string sql = "select count(1) from materials where name='" + Escape(name) + "' and id <> " + id;
            object result = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(result) > 0 ? true : false;
        }


        /// <summary>
        /// 判断该种类型是否已经添加材料
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool HasMaterialInType(int typeId)
        {
            // Returns true when at least one material still refers to typeId.
            string sql = "select count(1) from materials where typeId=" + typeId;
            object result = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(result) > 0 ? true : false;
        }


        /// <summary>
        /// 获取商品原料
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public List<ProductMaterial> GetProductMaterial(string productId)
        {
            // The left join keeps recipe rows whose material is missing. For those, matName is
            // DBNull, and ToString turns it into an empty string.
            string sql = "select pm.*,mt.name as matName from productMaterial pm left join materials mt on pm.matId=mt.Id where productId='"+Escape(productId)+"'";
            List<ProductMaterial> list = new List<ProductMaterial>();
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductMaterial pm = new ProductMaterial();
                // Convert.ToInt32 throws on DBNull, so id, matId and matNum must be present in
                // every row.
                pm.id = Convert.ToInt32(dt.Rows[i]["id"]);
                pm.matId = Convert.ToInt32(dt.Rows[i]["matId"]);
                // Taken from the argument rather than the row, since the query filters on exactly
                // this productId.
                pm.productId = productId;
                pm.matNum = Convert.ToInt32(dt.Rows[i]["matNum"]);
                pm.matName = dt.Rows[i]["matName"].ToString();
                list.Add(pm);
            }
            return list;
        }




        /// <summary>
        /// 获取材料出入核销记录
        /// </summary>
        /// <returns></returns>
        public DataTable GetMaterialCheckRecord(DateTime? startTime, DateTime? endTime,string keyword)
        {
            // Joins each record to its user name and to the material's name and unit2, which is
            // returned as unit.
            string sql = "select a.*,b.userName,c.name,c.unit2 as unit from materialrecord a left join users b on a.userId = b.id left join materials c on a.matId = c.id where 1=1 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                // Here the keyword must equal the user name exactly, unlike the substring matching
                // in the material queries.
                sql += " and b.userName = '" + Escape(keyword) + "'";
            }
            if (startTime != null)
            {
                // Both time bounds are inclusive, and either one may be omitted on its own.
                sql += " and a.time>='" + ((DateTime)startTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and a.time<='" + ((DateTime)endTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            sql += " order by a.time desc ";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            return dt;
        }



        /// <summary>
        /// 获取某一时刻材料商品盘点信息
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public DataTable GetMaterialList(int typeId, string keyword)
        {
            // stNum sums rate over this material's stock rows whose date equals the server's
            // current date, and is 0 when there are none. inPrice comes from the stock row with
            // the latest time for the material, or 0 when it has no stock rows. If two of its rows
            // share that latest time, both join, and the material appears once per row.
            string sql = @"select a.id,a.`name`,a.typeId,a.excLimit,a.stor,ifnull(c.stNum,0) as stNum,a.unit1,a.unit2,ifnull(c2.inPrice,0) as inPrice,a.pinyin from materials a 
                            left join materialtype b on a.typeId = b.typeId
                            left join (select matId,sum(c.rate) as stNum from materialstock c 
                            where DATE_FORMAT(c.time, '%Y-%m-%d') = DATE_FORMAT(now(), '%Y-%m-%d')
                            GROUP BY matId) c on a.id = c.matId
                            LEFT JOIN (select p2.matId,p2.inPrice from materialstock p2 inner join 
                            (select matId,max(time) as tm from materialstock GROUP BY matId) p1
                            on p2.time = p1.tm && p2.matId = p1.matId) c2 on a.id = c2.matId where 1=1 ";
            // As in GetMaterial, a positive typeId overrides the keyword.
            if (typeId > 0)
            {
                sql += " and a.typeId=" + typeId;
            }
            else if (!string.IsNullOrEmpty(keyword))
            {
                sql += " and (a.name like '%" + Escape(keyword) + "%' or a.pinyin like '%" + Escape(keyword) + "%')";
            }
            return MySqlHelper.ExecuteDataTable(sql);
        }


        /// <summary>
        /// 获取耗材销售表
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="keyword"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetMaterialSaleDetail(int typeId, string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            // totalCount is assigned up front because an out parameter must be set on every path.
            totalCount = 0;
            string field = @"msd.*,hr.sno,hr.houseId,mt.typeName,m.`name`,pro.prodName";
            // The {fields} placeholder is replaced twice: first with count(1) for the total, then
            // with the real column list for the page.
            string sql = @"select {fields} from materialsaledetail msd
                            left join `order` o on msd.orderId = o.orderId
                            left join orderdetail od on msd.detailId = od.detailId
                            left join productinfo pro on od.productId = pro.productId
                            left join houserecord hr on hr.id = o.recordId
                            LEFT JOIN materials m on msd.matId = m.id
                            left join materialtype mt on m.typeId = mt.typeId where hr.state=0 and hr.calState=3 ";

            if (startTime != null)
            {
                sql += " and hr.checkoutTime>='" + ((DateTime)startTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and hr.checkoutTime<='" + ((DateTime)endTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            // Unlike GetMaterial, the type filter and the keyword filter can both apply at once.
            if (typeId > 0)
            {
                sql += " and m.typeId = " + typeId;
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                sql += " and (m.name like '%" + Escape(keyword) + "%' or m.pinyin like '%" + Escape(keyword) + "%')";
            }

            sql += " order by hr.checkoutTime desc ";
            // The count runs before the limit is appended, so totalCount covers every matching
            // row, not just one page.
            object result = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(result);
            // A pageIndex of 0 is treated as the first page. With pageIndex 3 and pageSize 20 the
            // clause becomes "limit 40,20", which skips 40 rows and returns the next 20.
            if (pageIndex == 0) pageIndex = 1;
            sql += " limit " + ((pageIndex - 1) * pageSize) + "," + pageSize;
            return MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", field));
        }


        /// <summary>
        /// 获取进出库记录
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="keyword"></param>
        /// <param name="typeId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetMaterialStockRecord(DateTime? startTime, DateTime? endTime, string keyword,int typeId, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            // The stock row's rate and price are also returned under the aliases stNum and
            // stPrice.
            string field = @"ms.*,m.name,m.unit1,m.unit2,mt.typeName,(ms.rate) as stNum,(ms.price) as stPrice,ms.inPrice,u.userName";
            string sql = @"SELECT {fields} from materialstock ms 
                                left join materials m on ms.matId = m.id
                                left join materialtype mt on ms.matType = mt.typeId 
                                left join users u on ms.userId = u.id where 1=1 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The name is matched against the keyword as given, while the pinyin is matched
                // against its lowercase form.
                sql += " and (m.name like '%" + Escape(keyword) + "%' or m.pinyin like '%" + Escape(keyword.ToLower()) + "%')";
            }
            if (startTime != null)
            {
                sql += " and ms.time>='" + ((DateTime)startTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and ms.time<='" + ((DateTime)endTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (typeId > 0)
            {
                // Filters on the stock row's own matType, not on the material's current typeId, so
                // the row keeps the type it was recorded with.
                sql += " and ms.matType='" + typeId + "'";
            }
            sql += " order by ms.time desc ";
            // Same count-then-page sequence as GetMaterialSaleDetail, including treating a
            // pageIndex of 0 as page 1.
            object result = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(result);
            if (pageIndex == 0) pageIndex = 1;
            sql += " limit " + ((pageIndex - 1) * pageSize) + "," + pageSize;
            return MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", field));
        }


        /// <summary>
        /// 材料入库
        /// </summary>
        /// <param name="sr"></param>
        /// <returns></returns>
        public bool DoStock(MaterialStockRecord sr)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try
                {
                    // Records the stock-in row with all its figures. The update that follows sets
                    // materials.stor directly to sr.stor rather than adding to it, so sr.stor must
                    // already be the new total.
                    string sql = "insert into materialstock(matId,matType,num,rate,price,stor,userId,time,inPrice) " +
                                 "values(@matId,@matType,@num,@rate,@price,@stor,@userId,@time,@inPrice)";
                    List<MySqlParameter> paramList = new List<MySqlParameter>();
                    paramList.Add(new MySqlParameter("@matId", sr.matId));
                    paramList.Add(new MySqlParameter("@matType", sr.matType));
                    paramList.Add(new MySqlParameter("@num", sr.num));
                    paramList.Add(new MySqlParameter("@rate", sr.rate));
                    paramList.Add(new MySqlParameter("@price", sr.price));
                    paramList.Add(new MySqlParameter("@inPrice", sr.inPrice));
                    paramList.Add(new MySqlParameter("@stor", sr.stor));
                    paramList.Add(new MySqlParameter("@userId", sr.userId));
                    paramList.Add(new MySqlParameter("@time", sr.time));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(paramList.ToArray());
                    cmd.ExecuteNonQuery();
                    string sql1 = "update materials set stor=" + sr.stor + " where id=" + sr.matId;
                    // Clears the insert's parameters before the second statement, which carries
                    // its values inline instead of as parameters.
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql1;
                    cmd.ExecuteNonQuery();
                    // One commit covers both statements, so a failed update also discards the
                    // inserted stock row.
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 材料出入
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool DoCheck(MaterialCheckRecord record)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try
                {
                    // Stores storb and stora with the reason, user and time. The material's stor
                    // is then set to stora in the same transaction.
                    string sql = "insert into materialrecord(matId,storb,stora,reson,userId,time) " +
                                 "values(@matId,@storb,@stora,@reson,@userId,@time)";
                    List<MySqlParameter> paramList = new List<MySqlParameter>();
                    paramList.Add(new MySqlParameter("@matId", record.matId));
                    paramList.Add(new MySqlParameter("@storb", record.storb));
                    paramList.Add(new MySqlParameter("@stora", record.stora));
                    paramList.Add(new MySqlParameter("@reson", record.reson));
                    paramList.Add(new MySqlParameter("@userId", record.userId));
                    paramList.Add(new MySqlParameter("@time", record.time));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(paramList.ToArray());
                    cmd.ExecuteNonQuery();
                    // Like DoStock, this writes an absolute value: record.stora becomes the stored
                    // quantity.
                    string sql1 = "update materials set stor=" + record.stora + " where id=" + record.matId;
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql1;
                    cmd.ExecuteNonQuery();
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex); return false;
                }
            }
        }

        /// <summary>
        /// excel批量添加耗材
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool InsertAndUpdateMaterial(DataTable dt, int userId)
        {
            // Each DataTable row is inserted when its id is DBNull and updated by id otherwise.
            // The table must have the columns name, pinyin, unit1, unit2, typeId, excLimit, stor
            // and id, or reading a row throws.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction myTrans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = myTrans;
                try
                {
                    string addSql = "insert into materials(name,pinyin,unit1,unit2,typeId,excLimit,stor) values(@name,@pinyin,@unit1,@unit2,@typeId,@excLimit,@stor)";
                    string updtSql = "update materials set name=@name,pinyin=@pinyin,unit1=@unit1,unit2=@unit2,typeId=@typeId,excLimit=@excLimit,stor=@stor where id=@id";
                    string sql = string.Empty;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        sql = addSql;
                        List<MySqlParameter> paramList = new List<MySqlParameter>();
                        paramList.Add(new MySqlParameter("@name", dt.Rows[i]["name"]));
                        paramList.Add(new MySqlParameter("@pinyin", dt.Rows[i]["pinyin"]));
                        paramList.Add(new MySqlParameter("@unit1", dt.Rows[i]["unit1"]));
                        paramList.Add(new MySqlParameter("@unit2", dt.Rows[i]["unit2"]));
                        paramList.Add(new MySqlParameter("@typeId", dt.Rows[i]["typeId"]));
                        paramList.Add(new MySqlParameter("@excLimit", dt.Rows[i]["excLimit"]));
                        paramList.Add(new MySqlParameter("@stor", dt.Rows[i]["stor"]));
                        // When there is an id, the update statement and its @id parameter replace
                        // the insert chosen above.
                        if (dt.Rows[i]["id"] != null && dt.Rows[i]["id"] != DBNull.Value)
                        {
                            sql = updtSql;
                            paramList.Add(new MySqlParameter("@id", dt.Rows[i]["id"]));
                        }
                        cmd.CommandText = sql;
                        // Clears the previous row's parameters so each statement gets only the
                        // current row's values.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(paramList.ToArray());
                        cmd.ExecuteNonQuery();
                    }
                    // All rows share one transaction. A failure on any row rolls back the rows
                    // already written, and nothing is kept.
                    myTrans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTrans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Wraps the MySql.Data library's EscapeString. The fully qualified name picks that
        /// library's helper, and a null value stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Splits on commas, trims spaces and single quotes from each entry, and keeps only entries
        /// that parse as a long: "1, '2',abc" becomes "1,2". A null or empty input is returned
        /// unchanged, and input with no numeric entries becomes an empty string.
        /// </summary>
        private static string ToIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids)) return ids;
            long value;
            return string.Join(",", ids.Split(',').Select(s => s.Trim(' ', '\'')).Where(s => long.TryParse(s, out value)).ToArray());
        }

    }
}
