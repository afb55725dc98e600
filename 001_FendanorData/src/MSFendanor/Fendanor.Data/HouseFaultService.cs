/*
 * Records house faults and returns them newest first, one page at a time, together with the total
 * number of matches. The query is built once with a {fields} placeholder and run twice. The first
 * run uses count(1) to get the total, and the second uses the real column list plus a LIMIT clause
 * for the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using System.Data;

namespace Fendanor.Data
{
    /// <summary>
    /// Holds no state; each call builds its own SQL and parameter list.
    /// </summary>
    public class HouseFaultService
    {
        #region 新增房屋故障

        /// <summary>
        /// 新增房屋故障
        /// </summary>
        /// <param name="houseFault">实体</param>
        /// <returns>是否新增成功</returns>
        public bool AddHouseFault(HouseFault houseFault)
        {
            // faultTime is taken from the entity rather than the server clock, so callers must set
            // it.
            string sql = @"insert into houseFault(houseId,faultType,faultTime) values(@houseId,@faultType,@faultTime)";
            List<MySql.Data.MySqlClient.MySqlParameter> para = new List<MySql.Data.MySqlClient.MySqlParameter>();
            para.Add(new MySql.Data.MySqlClient.MySqlParameter("@houseId", houseFault.houseId));
            para.Add(new MySql.Data.MySqlClient.MySqlParameter("@faultType", houseFault.faultType));
            para.Add(new MySql.Data.MySqlClient.MySqlParameter("@faultTime", houseFault.faultTime));
            return MySqlHelper.ExecuteNonQuery(sql, para.ToArray()) > 0;
        }

        #endregion

        #region 查询房屋故障数据

        /// <summary>
        /// 查询房屋故障数据
        /// </summary>
        /// <param name="houseId">房屋ID</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">分页数量</param>
        /// <param name="totalCount">返回总数</param>
        /// <returns>故障数据列表</returns>
        public List<HouseFault> GetHouseFaultList(string houseId, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            string fields = "*";
            // {fields} is replaced just before each run, so the count and the page query share
            // exactly the same filters.
            string sql = "select {fields} from houseFault where 1=1 ";
            if (!string.IsNullOrEmpty(houseId))
            {
                // The house id is escaped and compared as an exact string match.
                sql = sql + " and houseId='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(houseId) + "'";
            }
            if (startTime.HasValue)
            {
                sql = sql + " and faultTime>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime.HasValue)
            {
                sql = sql + " and faultTime<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            sql += " order by faultTime desc ";

            // The count runs before LIMIT is appended, so totalCount covers every matching row,
            // not just the current page.
            object obj = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(obj);

            // pageIndex 0 is treated as the first page, matching pageIndex 1.
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            // The offset is (pageIndex - 1) * pageSize; for pageIndex 3 and pageSize 20 this gives
            // limit 40,20, which is rows 41 to 60 of the newest-first order.
            sql += " limit " + ((pageIndex - 1) * pageSize) + "," + pageSize;

            DataTable dt = MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields));
            List<HouseFault> hfList = new List<HouseFault>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HouseFault hf = new HouseFault();
                hf.id = Convert.ToInt32(dt.Rows[i]["id"]);
                hf.houseId = dt.Rows[i]["houseId"].ToString();
                hf.faultType = Convert.ToInt32(dt.Rows[i]["faultType"]);
                // The integer and date columns are converted directly, so a null in any of them
                // would make the Convert call throw.
                hf.faultTime = Convert.ToDateTime(dt.Rows[i]["faultTime"]);
                hfList.Add(hf);
            }
            return hfList;
        }

        #endregion
    }
}
