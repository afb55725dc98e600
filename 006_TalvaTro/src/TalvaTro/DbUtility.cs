/*
 * Reads and writes key/value rows of a sysconfig table through MySqlHelper, after pointing
 * MySqlHelper at the connection string from application config. SetValue updates a key and inserts
 * it only when it is absent; GetValue returns a key's value or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Utility;
using MySql.Data.MySqlClient;
using MySqlHelper = Fendanor.Data.MySqlHelper;

namespace TalvaTro
{
    public class DbUtility
    {
        /// <summary>
        /// Runs once, before the first use of any DbUtility member; code that calls MySqlHelper
        /// directly before DbUtility is touched gets no connection string from here.
        /// </summary>
        static DbUtility()
        {
            MySqlHelper.connectionString = AppUtility.ReadAppConfig("connectionString");
        }

        public static bool SetValue(string key, string value)
        {
            string strsql = "update sysconfig set `value`=@value where `key`=@key";
            List<MySqlParameter> prm = new List<MySqlParameter>();
            prm.Add(new MySqlParameter("@value", value));
            prm.Add(new MySqlParameter("@key", key));

            int iResult = MySqlHelper.ExecuteNonQuery(strsql, prm.ToArray());

            // When the update touches no row, the key is counted and a row is inserted only if
            // that count is 0; when the key exists, the result stays false.
            if (iResult <= 0)
            {
                string strsql2 = "select count(1) from sysconfig where `key` = @key";

                object obj = MySqlHelper.ExecuteScalar(strsql2, new MySqlParameter("@key", key));
                if (obj != null && obj != DBNull.Value)
                {
                    if (Convert.ToInt32(obj) == 0) //数据库无数据插入一条
                    {
                        strsql = "insert into sysconfig(`key`,`value`) values(@key,@value);";
                        iResult = MySqlHelper.ExecuteNonQuery(strsql, prm.ToArray());
                    }
                }
            }
            return iResult > 0;
        }

        public static string GetValue(string key)
        {
            string strsql = "select * from sysconfig where `key`=@key";
            MySqlParameter[] prm = new MySqlParameter[1];
            prm[0] = new MySqlParameter("@key", key);
            var dt = MySqlHelper.ExecuteDataTable(strsql, prm);
            if (dt.Rows.Count > 0)
            {
                // Uses the first matching row; a NULL value and a missing key both come back as an
                // empty string.
                return dt.Rows[0]["value"].ToString();
            }
            else
                return string.Empty;
        }
    }
}
