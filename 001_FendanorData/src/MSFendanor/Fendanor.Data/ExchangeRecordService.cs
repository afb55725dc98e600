/*
 * Stores and lists member exchange records in MySQL. Each record ties a member and a score amount,
 * and optionally a product and quantity, to the staff user who made it. Inserts use parameterized
 * commands. The listing builds its WHERE clause by appending string fragments, after passing
 * free-text values through EscapeValue. Query rows are joined with the member, product and user
 * tables and mapped field by field into ExchangeRecord objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using System.Data;
using MySql.Data.MySqlClient;

namespace Fendanor.Data
{
    /// <summary>
    /// 会员兑换商品建议方法
    /// </summary>
    public class ExchangeRecordService
    {
        #region 新增会员商品兑换记录

        /// <summary>
        /// 新增会员商品兑换记录
        /// </summary>
        /// <param name="er">实体对象</param>
        /// <returns>是否新增成功</returns>
        public bool InsertExchangeRecord(ExchangeRecord er) {
            // The record time comes from the database server's now(), so any time value set on the
            // entity is not stored.
            string sql = "insert into exchangeRecord(mid,score,remark,time,userId,proId,proNum) " +
                            "values(@mid,@score,@remark,now(),@userId,@proId,@proNum)";
            List<MySqlParameter> para = new List<MySqlParameter>();
            para.Add(new MySqlParameter("@mid", er.mid));
            para.Add(new MySqlParameter("@score", er.score));
            // Null remark and proId are stored as empty strings; the listing's product-exchange
            // filter only keeps rows whose proId is not empty.
            para.Add(new MySqlParameter("@remark", er.remark ?? string.Empty));
            para.Add(new MySqlParameter("@userId", er.userId));
            para.Add(new MySqlParameter("@proId", er.proId ?? string.Empty));
            para.Add(new MySqlParameter("@proNum", er.proNum));
            // Success means the command reported at least one affected row.
            return MySqlHelper.ExecuteNonQuery(sql, para.ToArray()) > 0;
        }

        #endregion

        #region 查询会员商品兑换记录

        /// <summary>
        /// 查询会员商品兑换记录
        /// </summary>
        /// <param name="keyword">会员卡号</param>
        /// <param name="proInfo">产品id或者名称</param>
        /// <param name="isPro">0-积分兑换 1-产品兑换 其他-所有</param>
        /// <param name="startTime">查询开始时间</param>
        /// <param name="endTime">查询结束时间</param>
        /// <returns>对象集合</returns>
        public List<ExchangeRecord> GetExchangeRecord(string keyword, string proInfo, int isPro, DateTime? startTime, DateTime? endTime)
        {
            // Left joins keep records whose member, product or user row is missing; "where 1=1"
            // lets every optional filter below start with "and".
            string sql = @"select er.*,m.name,m.cardNo,u.userName,p.prodName from exchangeRecord er 
                            left join productinfo p on er.proId = p.productId
                            left join member m on er.mid = m.id 
                            left join users u on er.userId=u.id where 1=1 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                string safeKeyword = EscapeValue(keyword);
                // The same keyword is matched exactly against card number, member name or mobile,
                // so one search box covers all three.
                sql = sql + " and (m.cardNo = '" + safeKeyword + "' or m.name='" + safeKeyword + "' or m.mobile='" + safeKeyword + "')";
            }

            if (startTime.HasValue)
            {
                // Both time bounds are inclusive and are written as literals in yyyy-MM-dd
                // HH:mm:ss form.
                sql = sql + " and er.time >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime.HasValue)
            {
                sql = sql + " and er.time <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            if (proInfo != string.Empty)
            {
                string safeProInfo = EscapeValue(proInfo);
                sql = sql + " and (p.productId='" + safeProInfo + "' or p.prodName like'%" + safeProInfo + "%')";
            }

            // isPro 0 keeps records with proNum at or below zero, and 1 keeps records with a
            // product id and proNum above zero. Any other value, such as 2, adds no condition and
            // returns both kinds.
            if (isPro == 0)
            {
                sql = sql + " and er.proNum <= 0" ;
            }
            if (isPro == 1)
            {
                sql = sql + " and er.proId<>'' and er.proNum > 0";
            }
            sql +=" order by er.time desc ";
            DataTable temp = MySqlHelper.ExecuteDataTable(sql);
            List<ExchangeRecord> eList = new List<ExchangeRecord>();
            for (int i = 0; i < temp.Rows.Count; i++)
            {
                ExchangeRecord e = new ExchangeRecord();
                e.cardNo = temp.Rows[i]["cardNo"].ToString();
                e.mid = Convert.ToInt32(temp.Rows[i]["mid"]);
                e.score = Convert.ToDecimal(temp.Rows[i]["score"]);
                e.remark = temp.Rows[i]["remark"].ToString();
                e.time = Convert.ToDateTime(temp.Rows[i]["time"]);
                e.id = Convert.ToInt32(temp.Rows[i]["id"]);
                e.userId = Convert.ToInt32(temp.Rows[i]["userId"]);
                e.memberName = temp.Rows[i]["name"].ToString();
                // prodName is null when the left join found no product, so it is mapped to an
                // empty string explicitly; the numeric Convert calls around it would throw on a
                // null column.
                e.proName = temp.Rows[i]["prodName"] == DBNull.Value ? string.Empty : temp.Rows[i]["prodName"].ToString();
                e.proNum = Convert.ToInt32(temp.Rows[i]["proNum"]);
                e.proId = temp.Rows[i]["proId"].ToString();
                e.userName = temp.Rows[i]["userName"].ToString();
                eList.Add(e);
            }
            return eList;
        }

        #endregion

        /// <summary>
        /// Null becomes an empty string; otherwise quotes and other special characters are escaped
        /// so the value can sit inside a single-quoted SQL literal.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value == null ? string.Empty : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
    }
}
