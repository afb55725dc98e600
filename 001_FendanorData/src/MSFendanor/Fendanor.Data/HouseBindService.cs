/*
 * Reads and updates the link between a house and its device in the houseBind table, keyed by row
 * id, device code (tmCode) or call code. The single-value lookups return an empty string or false
 * when no row matches, so callers can chain them. For example, they can resolve a house id from a
 * device code and then its name from houseinfo. The listing and the full update move the same
 * columns between rows and HouseBind objects, with the two flag columns read as true only when
 * they hold 1. Lock-state changes run in an explicit transaction on their own connection, while
 * other methods use single static MySqlHelper calls.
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
    /// 房屋绑定设备对象服务类
    /// </summary>
    public class HouseBindService
    {
        #region 查询房屋绑定设备信息

        /// <summary>
        /// 查询房屋绑定设备信息
        /// </summary>
        /// <param name="keyword">房屋名称</param>
        /// <returns>对象集合</returns>
        public List<HouseBind> GetHouseBind(string keyword)
        {
            // The left join keeps bindings whose house row is missing; houseName then maps to an
            // empty string.
            string sql = @"select a.*,b.houseName from houseBind a left join houseInfo b on a.houseId=b.houseId where 1=1";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The escaped keyword is matched as a substring anywhere in the house name.
                sql = sql + " and b.houseName like '%" + EscapeValue(keyword) + "%'";
            }
            DataTable temp = MySqlHelper.ExecuteDataTable(sql);
            List<HouseBind> hdList = new List<HouseBind>();
            for (int i = 0; i < temp.Rows.Count; i++)
            {
                HouseBind hd = new HouseBind();
                hd.id = Convert.ToInt32(temp.Rows[i]["id"]);
                hd.houseName = temp.Rows[i]["houseName"].ToString();
                hd.houseMac = temp.Rows[i]["houseMac"].ToString();
                hd.houseIp = temp.Rows[i]["houseIp"].ToString();
                hd.houseSealNo = temp.Rows[i]["houseSealNo"].ToString();
                // Only 1 maps to true, so 0 or any other stored integer reads as false; a null
                // column would make Convert.ToInt32 throw.
                hd.isEnabledControl = Convert.ToInt32(temp.Rows[i]["isEnabledControl"]) == 1;
                hd.remindTime = temp.Rows[i]["remindTime"].ToString();
                hd.houseId = Convert.ToInt32(temp.Rows[i]["houseId"]);
                hd.tmCode = temp.Rows[i]["tmCode"].ToString();
                hd.callCode = temp.Rows[i]["callCode"].ToString();
                hd.isIntelligent = Convert.ToInt32(temp.Rows[i]["isIntelligent"]) == 1;
                hdList.Add(hd);
            }
            return hdList;
        }

        #endregion

        #region 修改房屋绑定设备

        /// <summary>
        /// 修改房屋绑定设备
        /// </summary>
        /// <param name="hb">房屋绑定设备实体</param>
        /// <returns>是否修改成功</returns>
        public bool UpdateHouseBind(HouseBind hb)
        {
            // Every device column is overwritten from the entity, so callers need a fully
            // populated object. houseId and isLock are left as they are, and the row is found by
            // id alone.
            string sql = "update houseBind set houseIp=@houseIp,houseMac=@houseMac,houseSealNo=@houseSealNo," +
                         "isEnabledControl=@isEnabledControl,remindTime=@remindTime,tmCode=@tmCode,callCode=@callCode,isIntelligent=@isIntelligent " +
                         "where id=@id";
            List<MySqlParameter> para = new List<MySqlParameter>();
            para.Add(new MySqlParameter("@houseIp", hb.houseIp));
            para.Add(new MySqlParameter("@houseMac", hb.houseMac));
            para.Add(new MySqlParameter("@houseSealNo", hb.houseSealNo));
            // The bool flags are passed as parameters, and the listing reads these same columns
            // back as integers compared with 1.
            para.Add(new MySqlParameter("@isEnabledControl", hb.isEnabledControl));
            para.Add(new MySqlParameter("@remindTime", hb.remindTime));
            para.Add(new MySqlParameter("@tmCode", hb.tmCode));
            para.Add(new MySqlParameter("@callCode", hb.callCode));
            para.Add(new MySqlParameter("@isIntelligent", hb.isIntelligent));
            para.Add(new MySqlParameter("@id", hb.id));
            // True only when the update reported at least one affected row for this id.
            return MySqlHelper.ExecuteNonQuery(sql, para.ToArray()) > 0;
        }

        /// <summary>
        /// 修改锁状态
        /// </summary>
        /// <param name="tmCode">设备码</param>
        /// <param name="isLock">是否上锁</param>
        /// <returns>是否成功</returns>
        public bool UpdateLockState(string tmCode, bool isLock)
        {
            bool result = false;
                using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
                {
                    conn.Open();
                    // Both statements run on the same connection and transaction, so the existence
                    // check and the update commit or roll back together.
                    MySqlTransaction tran = conn.BeginTransaction();
                    MySqlCommand cmd = new MySqlCommand();
                    cmd.Connection = conn;
                    cmd.Transaction = tran;
                    try
                    {
                        // One @tmCode parameter is added once and reused by both statements below,
                        // which is why one command object is kept and only CommandText changes;
                        // null becomes an empty string.
                        cmd.Parameters.AddWithValue("@tmCode", tmCode ?? string.Empty);
                        string sql = "select houseId from housebind where tmCode=@tmCode";
                        cmd.CommandText = sql;
                        object obj = cmd.ExecuteScalar();
                        string houseID = string.Empty;
                        if (obj != null && obj != DBNull.Value)
                        {
                            houseID = obj.ToString();
                        }
                        // The lock update runs only when a binding with this device code exists.
                        if (houseID != string.Empty)
                        {
                            int tempLock = isLock ? 1 : 0;
                            // isLock is built from the bool as a literal 1 or 0, so only those two
                            // values can reach the column.
                            string sql2 = @"update houseBind set isLock=" + tempLock + " where tmCode=@tmCode";
                            cmd.CommandText = sql2;
                            cmd.ExecuteNonQuery();
                        }
                        // Commit and true also happen when no binding matched, so true means no
                        // exception was raised, not that a row changed.
                        tran.Commit();
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure in either statement rolls back, is logged against this type,
                        // and yields false instead of propagating.
                        tran.Rollback();
                        AppUtility.LogError(this.GetType(), ex);
                        result = false;
                    }
                    return result;
                }
        }

        #endregion

        #region 根据设备序列ID查询房屋ID

        /// <summary>
        /// 根据设备序列ID查询房屋ID
        /// </summary>
        /// <param name="tmCode">设备序列ID</param>
        /// <returns></returns>
        public string GetHouseIdByTmCode(string tmCode)
        {
            string houseId = string.Empty;
            // ExecuteScalar yields the first column of the first row, so if several bindings share
            // a code only one house id comes back; no match or a null column gives an empty
            // string.
            string sql = "select houseId from housebind where tmCode='" + EscapeValue(tmCode) + "'";
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                houseId = obj.ToString();
            }
            return houseId;
        }

        #endregion

        #region 根据安防密码查询房屋ID

        /// <summary>
        /// 根据安防密码查询房屋ID
        /// </summary>
        /// <param name="callCode">安防密码</param>
        /// <returns>房屋ID</returns>
        public string GetHouseIdByCallCode(string callCode)
        {
            string houseId = string.Empty;
            // Same lookup as by device code, but keyed on the call code; no match returns an empty
            // string.
            string sql = "select houseId from housebind where callCode='" + EscapeValue(callCode) + "'";
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                houseId = obj.ToString();
            }
            return houseId;
        }

        #endregion

        #region 根据房屋ID查询房屋名称

        /// <summary>
        /// 根据房屋ID查询房屋名称
        /// </summary>
        /// <param name="houseId">房屋ID</param>
        /// <returns>房屋名称</returns>
        public string GetHouseNameByHouseId(string houseId)
        {
            string houseName = string.Empty;
            // Reads houseinfo rather than houseBind, so it also works for houses that have no
            // device binding.
            string sql = "select houseName from houseinfo where houseId='" + EscapeValue(houseId) + "'";
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                houseName = obj.ToString();
            }
            return houseName;
        }

        #endregion

        #region 根据设备序列ID查询是否是智能设备

        /// <summary>
        /// 根据设备序列ID查询是否是智能设备
        /// </summary>
        /// <param name="tmCode">设备序列ID</param>
        /// <returns></returns>
        public bool GetIsIntelligentByTmCode(string tmCode)
        {
            bool isIntelligent = false;
            string sql = "select isIntelligent from housebind where tmCode='" + EscapeValue(tmCode) + "'";
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                // The value is compared as text, so only a value printing as "1" counts as
                // intelligent; a missing row or null column gives false.
                string Intelligent = obj.ToString();
                if (Intelligent == "1")
                    isIntelligent = true;
            }
            return isIntelligent;
        }

        #endregion

        /// <summary>
        /// Null becomes an empty string; otherwise special characters are escaped for use inside
        /// the single-quoted literals above.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value == null ? string.Empty : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
    }
}
