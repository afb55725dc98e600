/*
 * Reads and writes the single settings row, id 1, of the checksetting table. GetConfigTable loads
 * the table and hands it to GetSettingByTable, which copies that row's isUse flag and overMinute
 * text into the caller's ref variables, and SetValue writes both values back to the same row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
 

namespace Fendanor.Data
{
    //订单审核
    public class CheckSettingService
    {   
        /// <summary>
        /// 获取设置表中的值
        /// </summary>
        /// <returns></returns>
        public bool GetConfigTable(ref bool isUse, ref string overMinute)
        {
            bool flag = false;
            string sql = "select * from checksetting";
            // The whole table is loaded, and the row is picked in memory rather than in SQL.
            DataTable dt= MySqlHelper.ExecuteDataTable(sql);
            flag = GetSettingByTable(dt, ref isUse, ref overMinute);

            return flag;
        }

        private bool GetSettingByTable(DataTable dt, ref bool isUse, ref string overMinute)
        {
            bool flag= false;

            // When no row has id 1, the ref arguments keep the values the caller passed in, and
            // false is returned.
            DataRow[] drs = dt.Select("id='1'");
            if (drs.Length > 0)
            {
                // isUse becomes true only when the stored value's text is exactly "1".
                isUse = drs[0]["isUse"].ToString() == "1";
                overMinute = drs[0]["overMinute"].ToString();
                flag = true;
            }

            return flag;  
        }

        /// <summary>
        /// 修改设置表的值
        /// </summary>
        /// <param name="isUse"></param>
        /// <param name="overMinute"></param>
        /// <returns></returns>
        public bool SetValue(string isUse, string overMinute)
        {
            // Only row id 1 is changed; the result is false when that row does not exist.
            string sql = "update checksetting set `isUse`=@isUse,`overMinute`=@overMinute where `id`=1"; 
            List<MySqlParameter> lp=new List<MySqlParameter>(); 
            lp.Add(new MySqlParameter("@isUse", isUse));
            lp.Add(new MySqlParameter("@overMinute", overMinute));

            int result = MySqlHelper.ExecuteNonQuery(sql, lp.ToArray());

            return result > 0;            
        }
       

    }
}
