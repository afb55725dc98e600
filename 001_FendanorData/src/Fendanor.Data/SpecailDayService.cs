/*
 * Adds special-day storage on the specialday table to ChargModeService, the same partial class
 * that handles pricing schemes. It offers a full list read, an update of name and value by spId,
 * an insert, and a delete that accepts several ids at once. Each write runs one statement through
 * the helper and returns whether any row was affected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Fendanor.Model;
using Fendanor.Utility;

namespace Fendanor.Data
{
    //特殊日期设置业务类
    public partial class ChargModeService
    {
        /// <summary>
        /// 获取特殊日期列表 
        /// </summary>
        /// <returns></returns>
        public List<SpecialDay> GetSpecialDayList()
        {
            string sql = "select * from specialday";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<SpecialDay> list = new List<SpecialDay>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                SpecialDay sd = new SpecialDay();
                sd.spId = Convert.ToInt32(dt.Rows[i]["spId"]);
                sd.spName = dt.Rows[i]["spName"].ToString();
                sd.spValue = dt.Rows[i]["spValue"].ToString();
                // spType is converted through its text form, so a DBNull becomes an empty string
                // and Convert.ToInt32 throws a FormatException.
                sd.spType =Convert.ToInt32( dt.Rows[i]["spType"].ToString());
                list.Add(sd);
            }
            return list;
        }

        /// <summary>
        /// 更新特殊日子
        /// </summary>
        /// <param name="sd"></param>
        /// <returns></returns>
        public bool UpdateSpecialDay(SpecialDay sd)
        {
            // Only the name and value change; an update leaves spType as stored.
            string sql = "update specialday set spName=@spName,spValue=@spValue where spId=@spId";
            List<MySqlParameter> lp = new List<MySqlParameter>();
            lp.Add(new MySqlParameter("@spName", sd.spName));
            lp.Add(new MySqlParameter("@spValue", sd.spValue));
            lp.Add(new MySqlParameter("@spId", sd.spId));
            return MySqlHelper.ExecuteNonQuery(sql, lp.ToArray()) > 0;
        }

        /// <summary>
        /// 根据节日ID删除节日
        /// </summary>
        /// <param name="spId"></param>
        /// <returns></returns>
        public bool DeleteSpecialDay(string spId)
        {
            List<string> ids = new List<string>();
            // Takes a comma-separated list of ids; each piece is trimmed and kept only if it
            // parses as an int. For example, "4, x,9" keeps 4 and 9 and builds "in (4,9)". A null
            // input is treated as an empty string.
            foreach (string id in (spId ?? "").Split(','))
            {
                int value;
                if (int.TryParse(id.Trim(), out value)) { ids.Add(value.ToString()); }
            }
            // With no valid id, the method returns false without running a statement.
            if (ids.Count == 0) { return false; }
            string sql = "delete from specialday where spId in (" + string.Join(",", ids) + ")";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 新增特殊时间日期
        /// </summary>
        /// <param name="sd"></param>
        /// <returns></returns>
        public bool InsertSpecialDay(SpecialDay sd)
        {
            // spId is not supplied, so its value comes from the table, and the new id is not read
            // back into sd.
            string sql = "insert into specialday (spName,spValue,spType) values(@spName,@spValue,@spType);";
            List<MySqlParameter> lp = new List<MySqlParameter>();
            lp.Add(new MySqlParameter("@spName", sd.spName));
            lp.Add(new MySqlParameter("@spValue", sd.spValue));
            lp.Add(new MySqlParameter("@spType", sd.spType));
            return MySqlHelper.ExecuteNonQuery(sql, lp.ToArray()) > 0;
        }

         
    }
}
