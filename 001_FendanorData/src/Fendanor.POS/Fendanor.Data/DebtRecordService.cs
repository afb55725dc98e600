/*
 * Reads and writes member debt data in two MySQL tables: debtrecord holds debt amounts, and
 * debtclearrecord holds clearings split over six pay columns. Each insert method opens its own
 * connection and transaction and reports success as a bool, rolling back and logging on an
 * exception. GetDebtMoney and GetDebtClearMoney total debts and clearings for an optional member
 * and time window, so a caller can set one against the other. The list methods build one filtered
 * query and run it twice, once as a count and once as a page. Filters are appended to a "where
 * 1=1" base so every optional clause can start with "and".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Fendanor.Utility;
using System.Data;
using Fendanor.Model;

namespace Fendanor.Data
{
    public class DebtRecordService
    {
        /// <summary>
        /// Inserts one debt row inside a transaction. It returns true after commit, or false after
        /// rollback and logging when the command throws. Exceptions from conn.Open or
        /// BeginTransaction happen before the try and reach the caller.
        /// </summary>
        public bool InsertDebtRecord(DebtRecord rr)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    string sql = "insert into debtrecord(recordId,money,time,memberId,userId,remark) values(@recordId,@money,@time,@memberId,@userId,@remark)";
                    List<MySqlParameter> parmList = new List<MySqlParameter>();
                    // Parameters are matched by name, so their order here need not follow the
                    // column list in the SQL.
                    parmList.Add(new MySqlParameter("@recordId", rr.recordId));
                    parmList.Add(new MySqlParameter("@time", rr.time));
                    parmList.Add(new MySqlParameter("@memberId", rr.memberId));
                    parmList.Add(new MySqlParameter("@money", rr.money));
                    parmList.Add(new MySqlParameter("@userId", rr.userId));
                    parmList.Add(new MySqlParameter("@remark", rr.remark));
                    cmd.Parameters.AddRange(parmList.ToArray());
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    //commit
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Undoes the insert so a failed statement leaves no row behind; the exception
                    // is not rethrown, so callers only see false.
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Follows the same transaction, rollback and logging pattern as InsertDebtRecord. It
        /// writes the six pay amounts with time, member, user and remark, and supplies no id
        /// column.
        /// </summary>
        public bool InsertDebtClearRecord(DebtClearRecord rr)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    string sql = "insert into debtclearrecord(pay0,pay1,pay2,pay3,pay4,pay5,time,memberId,userId,remark) values(@pay0,@pay1,@pay2,@pay3,@pay4,@pay5,@time,@memberId,@userId,@remark)";
                    List<MySqlParameter> parmList = new List<MySqlParameter>();
                    parmList.Add(new MySqlParameter("@pay0", rr.pay0));
                    parmList.Add(new MySqlParameter("@pay1", rr.pay1));
                    parmList.Add(new MySqlParameter("@pay2", rr.pay2));
                    parmList.Add(new MySqlParameter("@pay3", rr.pay3));
                    parmList.Add(new MySqlParameter("@pay4", rr.pay4));
                    parmList.Add(new MySqlParameter("@pay5", rr.pay5));
                    parmList.Add(new MySqlParameter("@time", rr.time));
                    parmList.Add(new MySqlParameter("@memberId", rr.memberId));
                    parmList.Add(new MySqlParameter("@userId", rr.userId));
                    parmList.Add(new MySqlParameter("@remark", rr.remark));
                    cmd.Parameters.AddRange(parmList.ToArray());
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    //commit
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Sums debtrecord.money. It filters by member only when memberId is positive, and by time
        /// only for the bounds given; both bounds are inclusive. SUM over no matching rows yields
        /// NULL, which the DBNull check turns into 0. Example: memberId 0 with no times totals
        /// every row in the table.
        /// </summary>
        public decimal GetDebtMoney(int memberId, DateTime? beginTime = null, DateTime? endTime = null)
        {
            decimal debtMoney = 0;
            string sql = "select sum(money) as debtMoney from debtrecord where 1=1 ";
            if (memberId > 0)
            {
                sql += " and memberId=" + memberId;
            }
            if (beginTime != null)
            {
                // The time is inlined as quoted 24-hour "yyyy-MM-dd HH:mm:ss" text, so fractions
                // of a second are dropped: an end of 10:00:00.700 becomes 10:00:00.
                sql += " and time>='" + beginTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                debtMoney = Convert.ToDecimal(obj);
            }
            return debtMoney;
        }
        /// <summary>
        /// Returns the six pay totals for the same member and time filters as GetDebtMoney, packed
        /// into a DebtClearRecord. Only the pay fields are set. ifnull turns an empty match into 0
        /// per column, so each value converts without a DBNull check.
        /// </summary>
        public DebtClearRecord GetDebtClearMoney(int memberId, DateTime? beginTime = null, DateTime? endTime = null)
        {
            DebtClearRecord dcr = new DebtClearRecord();
            string sql = "select ifnull(sum(pay0),0) as pay0,ifnull(sum(pay1),0) as pay1,ifnull(sum(pay2),0) as pay2,ifnull(sum(pay3),0) as pay3,ifnull(sum(pay4),0) as pay4,ifnull(sum(pay5),0) as pay5 from debtclearrecord where 1=1 ";
            if (memberId > 0)
            {
                sql += " and memberId=" + memberId;
            }
            if (beginTime != null)
            {
                sql += " and time>='" + beginTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            DataTable ds = MySqlHelper.ExecuteDataTable(sql);
            // An aggregate with no GROUP BY returns one row even when nothing matches. This check
            // only keeps the zeroed record if the table somehow comes back empty.
            if (ds.Rows.Count > 0)
            {
                dcr.pay0 = Convert.ToDecimal(ds.Rows[0]["pay0"]);
                dcr.pay1 = Convert.ToDecimal(ds.Rows[0]["pay1"]);
                dcr.pay2 = Convert.ToDecimal(ds.Rows[0]["pay2"]);
                dcr.pay3 = Convert.ToDecimal(ds.Rows[0]["pay3"]);
                dcr.pay4 = Convert.ToDecimal(ds.Rows[0]["pay4"]);
                dcr.pay5 = Convert.ToDecimal(ds.Rows[0]["pay5"]);
            }
            return dcr;
        }
        /// <summary>
        /// Returns one page of debt rows with the member's name and card number, the operator's
        /// user name, and the sno of the houserecord whose id equals recordId. Left joins keep debt
        /// rows with no partner row, and those fields become empty strings after ToString.
        /// totalCount is the match count before paging.
        /// </summary>
        public List<DebtRecord> GetDebtRecordList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            // {fields} is a placeholder, replaced by count(1) for the count and by this column
            // list for the page, so both queries share the same joins and filters.
            string fields = "a.*,b.name,b.cardNo,c.userName,h.sno";
            string sql = "select {fields} from debtrecord a left join member b on a.memberId=b.id "
                + " left join users c on a.userId=c.id left join houserecord h on h.id = a.recordId where 1=1 ";
            if (!String.IsNullOrEmpty(keyword))
            {
                string safeKeyword = global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(keyword);
                // The escaped keyword must equal the card number, mobile or name exactly; it is
                // not a partial match.
                sql += " and (b.cardNo='" + safeKeyword + "' or b.mobile='" + safeKeyword + "' or b.name='" + safeKeyword + "')";
            }
            if (startTime != null)
            {
                sql += " and a.time>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and a.time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            sql += " order by a.time desc ";
            object obj = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(obj);
            // Page 0 is treated as page 1 so the offset below is not negative; other values pass
            // through unchanged.
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            // Pages are 1-based: pageIndex 3 with pageSize 20 gives "limit 40,20", which is rows
            // 41 to 60 in newest-first order.
            sql += (" limit " + (pageIndex - 1) * pageSize + "," + pageSize);
            DataTable dt = MySqlHelper.ExecuteDataTable(sql.Replace("{fields}",fields));
            List<DebtRecord> list = new List<DebtRecord>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DebtRecord Dr = new DebtRecord();
                // Convert.ToInt32 and Convert.ToDateTime throw on DBNull, so recordId, id, userId
                // and time must be filled in every listed row.
                Dr.recordId = Convert.ToInt32(dt.Rows[i]["recordId"]);
                Dr.id = Convert.ToInt32(dt.Rows[i]["id"]);
                Dr.money = Convert.ToDecimal(dt.Rows[i]["money"]);
                Dr.time = Convert.ToDateTime(dt.Rows[i]["time"]);
                Dr.userId = Convert.ToInt32(dt.Rows[i]["userId"]);
                Dr.cardId = dt.Rows[i]["cardNo"].ToString();
                Dr.memberName = dt.Rows[i]["name"].ToString();
                Dr.userName = dt.Rows[i]["userName"].ToString();
                Dr.remark = dt.Rows[i]["remark"].ToString();
                Dr.sno = dt.Rows[i]["sno"].ToString();
                list.Add(Dr);
            }
            return list;
        }
        /// <summary>
        /// Uses the same keyword, time, count and paging scheme as GetDebtRecordList over
        /// debtclearrecord, without the houserecord join. clearType 0 keeps rows with pay0 above 0,
        /// and 1 keeps rows with pay1 above 0. Any other value adds no pay filter.
        /// </summary>
        public List<DebtClearRecord> GetDebtClearRecordList(string keyword, DateTime? startTime, DateTime? endTime, int clearType, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            string fields = "a.*,b.name,b.cardNo,c.userName";
            string sql = "select {fields} from debtclearrecord a left join member b on a.memberId=b.id "
                + " left join users c on a.userId=c.id where 1=1 ";
            if (!String.IsNullOrEmpty(keyword))
            {
                string safeKeyword = global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(keyword);
                sql += " and (b.cardNo='" + safeKeyword + "' or b.mobile='" + safeKeyword + "' or b.name='" + safeKeyword + "')";
            }
            if (startTime != null)
            {
                sql += " and a.time>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and a.time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (clearType==0)//现金
            {
                sql += " and a.pay0 > 0";
            }
            if (clearType == 1)//免挂账
            {
                sql += " and a.pay1 > 0";
            }
            sql += " order by a.time desc ";
            object obj = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(obj);
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sql += (" limit " + (pageIndex - 1) * pageSize + "," + pageSize);
            DataTable dt = MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields));
            List<DebtClearRecord> list = new List<DebtClearRecord>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DebtClearRecord Dr = new DebtClearRecord();
                Dr.id = Convert.ToInt32(dt.Rows[i]["id"]);
                Dr.pay0 = Convert.ToDecimal(dt.Rows[i]["pay0"]);
                Dr.pay1 = Convert.ToDecimal(dt.Rows[i]["pay1"]);
                Dr.pay2 = Convert.ToDecimal(dt.Rows[i]["pay2"]);
                Dr.pay3 = Convert.ToDecimal(dt.Rows[i]["pay3"]);
                Dr.pay4 = Convert.ToDecimal(dt.Rows[i]["pay4"]);
                Dr.pay5 = Convert.ToDecimal(dt.Rows[i]["pay5"]);
                Dr.time = Convert.ToDateTime(dt.Rows[i]["time"]);
                Dr.userId = Convert.ToInt32(dt.Rows[i]["userId"]);
                Dr.cardId = dt.Rows[i]["cardNo"].ToString();
                Dr.memberName = dt.Rows[i]["name"].ToString();
                Dr.userName = dt.Rows[i]["userName"].ToString();
                Dr.remark = dt.Rows[i]["remark"].ToString();
                list.Add(Dr);
            }
            return list;
        }
    }
}
