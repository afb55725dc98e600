/*
 * Inserts one printLog row from a SQL string, with the time formatted as yyyy-MM-dd HH:mm:ss and
 * the text values escaped, and returns true when at least one row is affected.
 */
using System;
using Fendanor.Model;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Fendanor.Utility;

namespace Fendanor.Data
{
    public static class LogService
    {
        public static bool PrintLog(DateTime time, string userId, string houseId, string remark)
        {
            string sql = string.Format("insert into printLog(time,userId,houseId,remark) values('{0}','{1}','{2}','{3}')", time.ToString("yyyy-MM-dd HH:mm:ss"), Escape(userId), Escape(houseId), Escape(remark));
            return MySqlHelper.ExecuteNonQuery(sql) > 0 ? true : false;
        }

        /// <summary>
        /// A null value stays null, and string.Format then writes it as an empty string between the
        /// quotes.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
    }
}
