/*
 * Maintains the customRemark table of reusable remark texts, each with a pinyin column used for
 * lookup. Reads return either model objects or the raw DataTable. Add and update pass the texts as
 * parameters and report success when more than zero rows were affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using MySql.Data.MySqlClient;
using Fendanor.Utility;
using System.Data;

namespace Fendanor.Data
{
    public class RemarkService
    {
        /// <summary>
        /// A non-empty keyword matches as a substring of remark or pinyin, for example "ab" matches
        /// "xaby". A null or empty keyword returns every remark, in no set order.
        /// </summary>
        public List<CustomRemark> GetRemarkList(string keyword)
        {
            string sql = " select id,remark,pinyin from customRemark ";
            if (!String.IsNullOrEmpty(keyword))
            {
                string safeKeyword = global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(keyword);
                sql += " where remark like '%" + safeKeyword + "%' or pinyin like '%" + safeKeyword + "%'";
            }
            List<CustomRemark> list = new List<CustomRemark>();
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                CustomRemark Dr = new CustomRemark();
                Dr.id = Convert.ToInt32(dt.Rows[i]["id"]);
                Dr.remark = dt.Rows[i]["remark"].ToString();
                Dr.pinyin = dt.Rows[i]["pinyin"].ToString();
                list.Add(Dr);
            }
            return list;
        }
        public DataTable GetRemark()
        {
            string sql = " select id,remark,pinyin from customRemark ";
           return MySqlHelper.ExecuteDataTable(sql);
        }
        public bool AddRemark(CustomRemark remark)
        {
            string sql = "insert into customRemark(remark,pinyin) values(@remark,@pinyin)";
            List<MySqlParameter> parmList = new List<MySqlParameter>();
            // Null texts are stored as empty strings, here and in UpdateRemark.
            parmList.Add(new MySqlParameter("@remark", remark.remark ?? string.Empty));
            parmList.Add(new MySqlParameter("@pinyin", remark.pinyin ?? string.Empty));
            return MySqlHelper.ExecuteNonQuery(sql, parmList.ToArray()) > 0;
        }
        public bool UpdateRemark(CustomRemark remark)
        {
            // Returns false when no row has this id.
            string sql = "update customRemark set remark=@remark,pinyin=@pinyin where id="+remark.id;
            List<MySqlParameter> parmList = new List<MySqlParameter>();
            parmList.Add(new MySqlParameter("@remark", remark.remark ?? string.Empty));
            parmList.Add(new MySqlParameter("@pinyin", remark.pinyin ?? string.Empty));
            return MySqlHelper.ExecuteNonQuery(sql, parmList.ToArray()) > 0;
        }
        /// <summary>
        /// Takes a comma-separated id list such as "3, 7,12" and deletes all of those rows in one
        /// statement. Any character other than digits, commas and spaces makes it return false
        /// without running SQL. A null id is checked as an empty string.
        /// </summary>
        public bool DeleteRemark(string id)
        {
            foreach (char c in id ?? string.Empty)
            {
                if (!char.IsDigit(c) && c != ',' && c != ' ')
                {
                    return false;
                }
            }
            string sql = "delete from customRemark where id in(" + id + ")";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }
        /// <summary>
        /// Returns the remark text, or an empty string when no row matches or the remark is NULL.
        /// </summary>
        public string GetRemarkById(int id)
        {
            string sql = "select remark from customRemark where id=" + id;
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
                return obj.ToString();
            else return string.Empty;
        }
    }
}
