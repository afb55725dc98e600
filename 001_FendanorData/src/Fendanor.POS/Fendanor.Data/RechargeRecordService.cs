/*
 * Stores and queries top-up records in the rechargeRecord table, which links to members by card
 * number rather than by member id. InsertRecord stamps each row with the local clock.
 * GetRechargeRecordList pages through filtered rows and returns a separate total count, and
 * GetRechargeMoney totals rechMoney for one operator over a time window. In both reading methods,
 * a rechType of -1 or below means no type filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using MySql.Data.MySqlClient;
using System.Data;

namespace Fendanor.Data
{
    public class RechargeRecordService
    {
        /// <summary>
        /// Ignores any time on rr and stores DateTime.Now. It returns true when at least one row
        /// was inserted.
        /// </summary>
        public bool InsertRecord(RechargeRecord rr)
        {
            string sql = "insert into rechargeRecord(cardNo,time,rechMoney,money,returnMoney,userId,rechType) values(@cardNo,@time,@rechMoney,@money,@returnMoney,@userId,@rechType)";
            List<MySqlParameter> parmList = new List<MySqlParameter>();
            parmList.Add(new MySqlParameter("@cardNo", rr.cardNo));
            parmList.Add(new MySqlParameter("@time", DateTime.Now));
            parmList.Add(new MySqlParameter("@rechMoney", rr.rechMoney));
            parmList.Add(new MySqlParameter("@money", rr.money));
            parmList.Add(new MySqlParameter("@returnMoney", rr.returnMoney));
            parmList.Add(new MySqlParameter("@userId", rr.userId));
            parmList.Add(new MySqlParameter("@rechType", rr.rechType));
            return MySqlHelper.ExecuteNonQuery(sql, parmList.ToArray()) > 0;
        }
        /// <summary>
        /// Uses the same {fields} count-then-page scheme and 1-based paging as the debt lists. The
        /// member join is on cardNo, so a card with no matching member still lists, with an empty
        /// name.
        /// </summary>
        public List<RechargeRecord> GetRechargeRecordList(string keyword, DateTime? startTime, DateTime? endTime,int rechType,int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            string fields = "a.*,b.name,c.userName";
            string sql = "select {fields} from rechargeRecord a left join member b on a.cardNo=b.cardNo "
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
            if (rechType > -1)
            {
                sql += " and a.rechType=" + rechType;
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
            List<RechargeRecord> list = new List<RechargeRecord>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                RechargeRecord Dr = new RechargeRecord();
                // cardNo comes from the recharge row itself (a.*), since the field list takes only
                // name from member.
                Dr.cardNo = dt.Rows[i]["cardNo"].ToString();
                Dr.id = Convert.ToInt32(dt.Rows[i]["id"]);
                Dr.money = Convert.ToDecimal(dt.Rows[i]["money"]);
                Dr.rechMoney = Convert.ToDecimal(dt.Rows[i]["rechMoney"]);
                Dr.time = Convert.ToDateTime(dt.Rows[i]["time"]);
                Dr.userId = Convert.ToInt32(dt.Rows[i]["userId"]);
                Dr.memberName = dt.Rows[i]["name"].ToString();
                Dr.userName = dt.Rows[i]["userName"].ToString();
                Dr.returnMoney = Convert.ToDecimal(dt.Rows[i]["returnMoney"]);
                Dr.rechType = Convert.ToInt32(dt.Rows[i]["rechType"]);
                // shopNum is not read from the row; every record gets the shop number currently
                // held by ConfigService.
                Dr.shopNum = ConfigService.ShopNum;
                list.Add(Dr);
            }
            return list;
        }
        /// <summary>
        /// Both time bounds are required and inclusive, and userId is always filtered, even when it
        /// is 0. NULL from a sum over no rows becomes 0.
        /// </summary>
        public decimal GetRechargeMoney(int userId, int rechType, DateTime startTime, DateTime endTime)
        {
            decimal money = 0;
            string sql = "select sum(rechMoney) as money from rechargeRecord where time<='" + endTime.ToString("yyyy-MM-dd HH:mm:ss") + "' and time>='" + startTime.ToString("yyyy-MM-dd HH:mm:ss") + "' and userId=" + userId;
            if (rechType > -1)
            {
                sql += " and rechType = " + rechType;
            }
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                money =Convert.ToDecimal(obj);
            }
            return money;
        }
    }
}
