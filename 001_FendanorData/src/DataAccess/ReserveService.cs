/*
 * Keeps reservation rows in the reserve table in step with the state column of houseinfo.
 * AddReserve inserts a reservation and sets its house's state to 2 in one transaction, and
 * DeleteReserve can set state back to 0 for the houses it clears. The other methods read, edit or
 * move reservations through the shared MySqlHelper and its connectionString. Comma-separated id
 * strings are turned into named parameters by BuildInClause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Fendanor.Model;
using Fendanor.Utility;

namespace Fendanor.Data
{
    public class ReserveService
    {
        /// <summary>
        /// Runs the insert and the house update on one connection and one transaction, so either
        /// both rows change or neither does; any exception rolls back, is logged through
        /// AppUtility.LogError and makes the method return false instead of throwing.
        /// </summary>
        public bool AddReserve(Reserve rese)
        {

            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                // The transaction must be attached to the command before either statement runs, or
                // the statements would not be covered by the rollback.
                MySql.Data.MySqlClient.MySqlTransaction trans = conn.BeginTransaction();
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;

                try
                {
                    //添加预约信息
                    string insertSql = "insert into reserve(cardNo,name,mobile,useTime,houseId,isValid,isOccupy,isExpire,modifyTime,remark) values(@cardNo,@name,@mobile,@useTime,@houseId,@isValid,@isOccupy,@isExpire,@modifyTime,@remark)";

                    List<MySql.Data.MySqlClient.MySqlParameter> mysqlParam = new List<MySql.Data.MySqlClient.MySqlParameter>();
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@cardNo", rese.cardNo));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@name", rese.name));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@mobile", rese.mobile));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@useTime", rese.useTime));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@houseId", rese.houseId));
                    // The three flags are stored as 1 or 0; GetReserve turns them back into bool
                    // by comparing with 1.
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@isValid", rese.isValid ? 1 : 0));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@isOccupy", rese.isOccupy ? 1 : 0));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@isExpire", rese.isExpire ? 1 : 0));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@modifyTime", rese.modifyTime));
                    mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@remark", rese.remark));

                    cmd.CommandText = insertSql;
                    cmd.Parameters.AddRange(mysqlParam.ToArray());
                    cmd.ExecuteNonQuery();

                    //预约房间
                    string updateSql = "update houseinfo set state=2 where houseId=" + rese.houseId;

                    cmd.CommandText = updateSql;
                    // The update text has no placeholders, so the insert's parameters are removed
                    // before the same command object runs again.
                    cmd.Parameters.Clear();
                    cmd.ExecuteNonQuery();

                    // Commit is reached only when both statements have run without throwing.
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 修改预约信息
        /// </summary>
        /// <param name="rese"></param>
        /// <returns></returns>
        public bool UpdateReserve(Reserve rese)
        {
     
            // houseId is not in the SET list, so this edit never moves a reservation to another
            // house; UpdateReserveHouse does that.
            string updSql = "update reserve set cardNo=@cardNo,name=@name,mobile=@mobile,useTime=@useTime,isValid=@isValid,isOccupy=@isOccupy,isExpire=@isExpire,modifyTime=@modifyTime,remark=@remark where id=@id";

            List<MySql.Data.MySqlClient.MySqlParameter> mysqlParam = new List<MySql.Data.MySqlClient.MySqlParameter>();
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@cardNo", rese.cardNo));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@name", rese.name));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@mobile", rese.mobile));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@useTime", rese.useTime));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@isValid", rese.isValid ? 1 : 0));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@isOccupy", rese.isOccupy ? 1 : 0));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@isExpire", rese.isExpire ? 1 : 0));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@modifyTime", rese.modifyTime));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@remark", rese.remark));
            mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@id", rese.id));

            // Returns true only when the helper reports a count above zero for the row matched by
            // id.
            return MySqlHelper.ExecuteNonQuery(updSql, mysqlParam.ToArray()) > 0;
        }

        /// <summary>
        /// Moves every reservation whose houseId equals oldHouseId to newHouseId; returns false
        /// when no row had the old id.
        /// </summary>
        public bool UpdateReserveHouse(int oldHouseId, int newHouseId)
        {
            string updSql = "update reserve set houseId=" + newHouseId + " where houseId=" + oldHouseId;
            return MySqlHelper.ExecuteNonQuery(updSql) > 0;
        }

        /// <summary>
        /// 查找预约信息
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public Reserve GetReserve(int houseId)
        {
            string sql = "select * from reserve where houseId=" + houseId;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            // Only an exact single match builds a Reserve; zero rows or several rows for the house
            // both give null.
            if (dt.Rows.Count == 1)
            {
                return new Reserve()
                {
                    houseId = houseId,
                    cardNo = dt.Rows[0]["cardNo"].ToString(),
                    name = dt.Rows[0]["name"].ToString(),
                    mobile = dt.Rows[0]["mobile"].ToString(),
                    useTime = Convert.ToDateTime(dt.Rows[0]["useTime"]),
                    modifyTime = Convert.ToDateTime(dt.Rows[0]["modifyTime"]),
                    isValid = Convert.ToInt32(dt.Rows[0]["isValid"]) == 1,
                    isOccupy = Convert.ToInt32(dt.Rows[0]["isOccupy"]) == 1,
                    isExpire = Convert.ToInt32(dt.Rows[0]["isExpire"]) == 1,
                    id = Convert.ToInt32(dt.Rows[0]["id"]),
                    remark = dt.Rows[0]["remark"] == DBNull.Value ? "" : dt.Rows[0]["remark"].ToString()
                };
            }
            return null;
        }

        /// <summary>
        /// houseId may hold several ids separated by commas, for example "5,7". With updateState
        /// set, those houses' state is reset to 0 first, as a separate call that runs before the
        /// delete; the result reflects only the delete.
        /// </summary>
        public bool DeleteReserve(string houseId, bool updateState)
        {
            List<MySql.Data.MySqlClient.MySqlParameter> delParam = new List<MySql.Data.MySqlClient.MySqlParameter>();
            string sql = "delete from reserve where houseId in(" + BuildInClause(houseId, "houseId", delParam) + ")";
            if (updateState)
            {
                // Fresh parameter objects are built for the second statement instead of reusing
                // delParam.
                List<MySql.Data.MySqlClient.MySqlParameter> upParam = new List<MySql.Data.MySqlClient.MySqlParameter>();
                string up = "update houseinfo set state=0 where houseId in(" + BuildInClause(houseId, "houseId", upParam) + ")";
                MySqlHelper.ExecuteNonQuery(up, upParam.ToArray());
            }
            return MySqlHelper.ExecuteNonQuery(sql, delParam.ToArray()) > 0;
        }

        public List<int> GetReserveSaveHouse()
        {
            string sql = "select houseId from reserve where isExpire = 0 and isOccupy = 1";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<int> houseId = new List<int>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                houseId.Add(Convert.ToInt32(dt.Rows[i]["houseId"]));
            }

            return houseId;
        }

        /// <summary>
        /// 按houseId或人员信息查找预约
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public DataTable GetReserveList(string houseId, string keyword)
        {
            // The constant 1=1 condition lets each optional filter below be appended with a
            // leading "and"; with both arguments empty every reservation is returned.
            string sql = "select * from reserve where 1=1 ";
            List<MySql.Data.MySqlClient.MySqlParameter> mysqlParam = new List<MySql.Data.MySqlClient.MySqlParameter>();
            if (!string.IsNullOrEmpty(houseId))
            {
                sql += " and houseId = @houseId";
                mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@houseId", houseId));
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // One @keyword value is compared, as an exact match, against both name and mobile.
                sql += " and (name = @keyword or mobile = @keyword)";
                mysqlParam.Add(new MySql.Data.MySqlClient.MySqlParameter("@keyword", keyword));
            }

            DataTable dt = new DataTable();
            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(MySqlHelper.connectionString))
            using (MySql.Data.MySqlClient.MySqlDataAdapter adapter = new MySql.Data.MySqlClient.MySqlDataAdapter(sql, conn))
            {
                adapter.SelectCommand.Parameters.AddRange(mysqlParam.ToArray());
                // Fill opens and closes the connection itself, so no explicit Open is needed here.
                adapter.Fill(dt);
            }
            return dt;
        }

        private static string BuildInClause(string values, string prefix, List<MySql.Data.MySqlClient.MySqlParameter> parameters)
        {
            string[] items = (values ?? "").Split(',');
            List<string> names = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                string paramName = "@" + prefix + i;
                names.Add(paramName);
                parameters.Add(new MySql.Data.MySqlClient.MySqlParameter(paramName, items[i].Trim()));
            }
            return string.Join(",", names.ToArray());
        }
    }
}
