/*
 * Builds MySQL query text for a set of paged business reports, and manages the per-report column
 * configuration kept in the reportsetting table. Each configuration row stores its columns as one
 * delimited string. FillFieldCheck parses that string into FieldCheck objects, and
 * SaveReprotSetting writes it back in the same nine-part order. The paged report methods share one
 * pattern: a query template carries a field-list marker, filters are appended, and the text runs
 * once with count(1) in that marker to fill totalCount; then a limit clause is appended and the
 * text runs again with the real column list. The Revenue and RevenueDetail configurations also
 * decide which per-product-type sum columns the revenue queries pivot out, and InitListView and
 * SaveListViewConfig tie the same configuration to WinForms ListView columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using Fendanor.Utility;
using Fendanor.Model;
using System.Windows.Forms;

namespace Fendanor.Data
{
    /// <summary>
    /// Declares no fields, so every method works only from its arguments and the database, and any
    /// instance behaves like any other. SaveListViewConfig relies on this when it creates a fresh
    /// instance.
    /// </summary>
    public class ReportService
    {
        /// <summary>
        /// 转义SQL字符串值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Null and empty values come back unchanged. Anything else goes through the MySQL
            // client library's EscapeString, which backslash-escapes quote and backslash
            // characters so the value can sit inside the single-quoted literals these queries
            // build by concatenation. A null result concatenates as an empty string in C#, so a
            // null name ends up compared with ''.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// 保存配置报表
        /// </summary>
        /// <param name="fcList"></param>
        /// <returns></returns>
        public bool SaveReprotSetting(string name, List<FieldCheck> fcList)
        {
            // Encodes each FieldCheck as nine comma-separated parts in the order FillFieldCheck
            // reads them back, with booleans as 1 or 0 and a '|' after every entry. For example,
            // field amount, title Amount, index 2, width 80, align 2, shown, proType 0, not
            // totalled and printed becomes amount,Amount,2,80,2,1,0,0,1|. Because the parts are
            // split on ',' and '|' when read, neither character may appear in a field or title.
            StringBuilder str = new StringBuilder();
            foreach (FieldCheck f in fcList)
            {
                str.Append(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}|", f.field, f.title, f.index, f.width, f.align, f.isShow ? "1" : "0", f.proType,f.isTotal?"1":"0",f.isPrint?"1":"0"));
            }

            string strData = str.ToString();
            // Drops the one trailing '|' so the stored string has separators only between entries.
            // An empty list leaves the string empty, and the guard keeps Substring from being
            // called with a length of minus one.
            if (strData != string.Empty)
            {
                strData = strData.Substring(0, strData.Length - 1);
            }

            // Only updates an existing row matched by reportName. No row is inserted, so a name
            // not already in reportsetting changes nothing.
            string strSql = "update reportsetting set fields = '" + EscapeSql(strData) + "' where reportName='" + EscapeSql(name) + "'";
            // Reports success only when the helper returns a positive affected-row count, so an
            // unknown report name yields false.
            return MySqlHelper.ExecuteNonQuery(strSql) > 0;
        }

        /// <summary>
        /// 根据报表配置过滤数据源
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fcList"></param>
        public void ColumnFilter(DataTable data, List<FieldCheck> fcList)
        {
            // Collects the indexes of columns that no FieldCheck names and removes them only after
            // the scan, because removing inside the loop would shift later indexes while i keeps
            // advancing.
            List<int> re = new List<int>();

            for (int i = 0; i < data.Columns.Count; i++)
            {
                bool isExists = false;
                foreach (FieldCheck fc in fcList)
                {
                    // Field names are compared case-insensitively, and the first matching
                    // FieldCheck wins. A matched column is renamed to that entry's title at once,
                    // so the display title replaces the query column name in the caller's table.
                    if (fc.field.ToLower() == data.Columns[i].ColumnName.ToLower())
                    {
                        isExists = true;
                        data.Columns[i].ColumnName = fc.title;
                        break;
                    }
                }

                if (!isExists)
                {
                    re.Add(i);
                }
            }


            for (int i = 0; i < re.Count; i++)
            {
                // The indexes in re are ascending, and each earlier removal shifts the later
                // columns left by one, hence the subtraction of i. With unmatched columns at 1 and
                // 3 out of five, the first pass removes index 1; the old column 3 then sits at 2,
                // which is 3 - 1.
                data.Columns.RemoveAt(re[i] - i);
            }
        }

        /// <summary>
        /// 获取所有报表配置
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<FieldCheck>> GetReportSetting()
        {
            // Loads every configuration row with no filter or ordering. Each row is parsed by
            // FillFieldCheck, so every row's fields string must meet that method's format.
            string strSql = "select * from reportsetting";
            DataTable dt = MySqlHelper.ExecuteDataTable(strSql);

            Dictionary<string, List<FieldCheck>> re = new Dictionary<string, List<FieldCheck>>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string name = dt.Rows[i]["reportName"].ToString();
                string title = dt.Rows[i]["reportTitle"].ToString();

                List<FieldCheck> fcList = new List<FieldCheck>();
                FillFieldCheck(dt.Rows[i], fcList);

                // The key joins reportName and reportTitle with '|', so callers split it to
                // recover both parts. Dictionary.Add throws ArgumentException if two rows produce
                // the same key.
                re.Add(name+"|"+title,fcList);
            }
            return re;
        }

        /// <summary>
        /// 根据报表名获取字段配置
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public List<FieldCheck> GetFieldByReportName(string name)
        {
            string strSql = "select * from reportsetting ";

            // With a null or empty name the query has no WHERE clause and returns the whole table,
            // and only the first returned row is used below. SQL gives no order here, so which
            // report that row belongs to is not fixed.
            if (!string.IsNullOrEmpty(name))
            {
                strSql += " where reportName = '"+EscapeSql(name)+"' ";
            }

            DataTable dt = MySqlHelper.ExecuteDataTable(strSql);

            List<FieldCheck> re = new List<FieldCheck>();
            // No matching row yields an empty list rather than null, so callers can iterate the
            // result without a check.
            if (dt.Rows.Count > 0)
            {
                FillFieldCheck(dt.Rows[0], re);
            }
            
            return re;
        }

        /// <summary>
        /// 获取报表配置
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DataTable GetReportSetting(string name)
        {
            string strSql = "select * from reportsetting ";

            if (!string.IsNullOrEmpty(name))
            {
                // Uses the same name filter as GetFieldByReportName, but returns the raw rows
                // unparsed, including the stored fields string.
                strSql += " where reportName = '" + EscapeSql(name) + "' ";
            }

            DataTable dt = MySqlHelper.ExecuteDataTable(strSql);

            return dt;
        }


        /// <summary>
        /// 获取报表标题
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetReportTitle(string name)
        {
            string re = string.Empty;
            string strSql = "select reportTitle from reportsetting where reportName = '"+EscapeSql(name)+"' ";
            object title = MySqlHelper.ExecuteScalar(strSql);
            // The result is checked against both null and DBNull, which covers a missing row and a
            // stored NULL title; both yield an empty string.
            if (title != null && title != DBNull.Value)
            {
                re = title.ToString();
            }

            return re;
        }

        /// <summary>
        /// 解析fields
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fcList"></param>
        private void FillFieldCheck(DataRow dr, List<FieldCheck> fcList)
        {
            // Reads the fields string by position, as column 1 of the row. It therefore depends on
            // the column order that select * returns from reportsetting rather than on a column
            // name.
            string fields = dr[1].ToString();
            var array = fields.Split('|');
            for (int i = 0; i < array.Length; i++)
            {
                // Every '|'-separated entry must split into at least five comma-separated parts:
                // the first two are text and the next three are integers. Fewer parts throw
                // IndexOutOfRangeException, and a non-numeric integer part throws FormatException;
                // either stops the parse of the whole row.
                var temp = array[i].Split(',');
                FieldCheck f = new FieldCheck();
                // Carriage returns and line feeds are stripped from the first five parts, so a
                // stored string wrapped across lines still parses. The optional parts below are
                // used as stored.
                f.field = temp[0].Replace("\r", string.Empty).Replace("\n", string.Empty);
                f.title = temp[1].Replace("\r", string.Empty).Replace("\n", string.Empty);
                f.index = int.Parse(temp[2].Replace("\r", string.Empty).Replace("\n", string.Empty));
                f.width = int.Parse(temp[3].Replace("\r", string.Empty).Replace("\n", string.Empty));
                f.align = int.Parse(temp[4].Replace("\r", string.Empty).Replace("\n", string.Empty));
                // Parts six to nine are read only when present. Shorter entries still parse and
                // keep whatever values a new FieldCheck starts with for isShow, proType, isTotal
                // and isPrint.
                if (temp.Length >= 6)
                {
                    f.isShow = temp[5] == "1";
                }
                if (temp.Length >= 7)
                {
                    // Unlike the first five parts, this one is parsed without line-break
                    // stripping, so it must be a bare integer.
                    f.proType = int.Parse(temp[6]);
                }

                if (temp.Length >= 8)
                {
                    f.isTotal = temp[7] == "1";
                }

                if (temp.Length >= 9)
                {
                    f.isPrint = temp[8] == "1";
                }
                fcList.Add(f);
            }
        }

        /// <summary>
        /// 业务统计报表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetBusinessCensus(DateTime? startTime, DateTime? endTime, string sno, string houseId, string userName,int userId, int pageIndex, int pageSize, out int totalCount)
        {
            StringBuilder sb = new StringBuilder();
            // Entries of the RevenueDetail configuration with proType 1 name product type ids.
            // Each one becomes an extra column holding that type's sales amount per house record.
            List<FieldCheck> proTypeList = GetFieldByReportName("RevenueDetail");
            string tempStr = string.Empty;
            //商品分类统计
            string proTypeTemp = @"select od.recordId,tempProType.* from `order` od left JOIN (select temp.orderId,{$} from 
                                    (select od.orderId,(od.salePrice*od.count) as sprice,pt.typeId from orderdetail od left join productinfo pro on od.productId = pro.productId 
                                    left join productype pt on pro.prodType = pt.typeId) temp GROUP BY temp.orderId) tempProType on od.orderId = tempProType.orderId";

            StringBuilder proTypeStrBuild = new StringBuilder();
            foreach (FieldCheck fc in proTypeList)
            {
                // Two fragments are built for each such entry. One is an inner sum that, grouped
                // per order, adds salePrice times count only for lines of that type; the other is
                // an outer select item that reads the column back and turns a missing value into
                // 0. Type ids 3 and 5 produce inner columns named 3 and 5 and outer items
                // ifnull(proTypeReport.`3`,0) and ifnull(proTypeReport.`5`,0).
                if (fc.proType == 1)
                {
                    proTypeStrBuild.Append(string.Format(",ifnull(proTypeReport.`{0}`,0) as '{1}'", fc.field, fc.field));
                    sb.Append(string.Format("sum(case typeId when '{0}' then sprice else 0 end)  as '{1}',", fc.field, fc.field));
                }
            }

            if (sb.Length > 0)
            {
                tempStr = sb.ToString();
                // The trailing comma of the last sum is removed before the list replaces {$}. When
                // no entry qualifies, tempStr stays empty, and the template keeps its marker but
                // is never used.
                tempStr = tempStr.Substring(0, tempStr.Length - 1);
                proTypeTemp = proTypeTemp.Replace("{$}", tempStr);
            }

            totalCount = 0;

            // totalMoneyFact is totalMoney minus preferen. preProductMoney is the order-detail
            // price total minus the record's productMoney. preHouseMoney is originalHouseMoney
            // minus houseMoney plus nightMoney. ifnull turns a missing order or a NULL operand
            // into 0.
            string fields = "hr.*,hi.houseName,ht.typeName,u.userName,chTemp.changeDate,(hr.totalMoney-hr.preferen) as totalMoneyFact,ifnull((orDetail.orPrice-hr.productMoney),0) as preProductMoney,ifnull((hr.originalHouseMoney - hr.houseMoney + hr.nightMoney),0) as preHouseMoney";
            // The chTemp join supplies changeDate, the latest timeslice beginTime, only for
            // records with more than one timeslice row; other records get NULL there.
            string strSql = @"select {fields} from houserecord hr
                                left join houseinfo hi on hr.houseId = hi.houseId
                                left join housetype ht on hi.houseType = ht.typeId
                                left join (select sum(price*count) as orPrice,orderId from orderdetail GROUP BY orderId) orDetail on hr.orderId = orDetail.orderId
                                left join users u on u.id = hr.userId
                                left join (select recordId,MAX(beginTime) as changeDate from timeslice group by recordId HAVING(count(1)) > 1) chTemp on chTemp.recordId = hr.id ";
            // The pivot join and its columns are added only together, so the outer select never
            // references proTypeReport unless the join exists.
            if (tempStr != string.Empty)
            {
                fields += proTypeStrBuild.ToString();
                strSql += " left join (" + proTypeTemp + ") proTypeReport on hr.id = proTypeReport.recordId ";
            }

            // Only records with state 0 and calState 3 are reported. Each remaining filter is
            // added only when its argument is set, and userId is ignored when it is zero or
            // negative.
            strSql += " where hr.state = 0 and hr.calState=3 ";
            if (userId > 0)
            {
                strSql += " and hr.userId=" + userId;
            }

            if (!string.IsNullOrEmpty(sno))
            {
                strSql += " and hr.sno = '" + EscapeSql(sno) + "' ";
            }
            if (!string.IsNullOrEmpty(houseId))
            {
                strSql += " and hr.houseId = '" + EscapeSql(houseId) + "' ";
            }
            if (!string.IsNullOrEmpty(userName))
            {
                strSql += " and u.userName = '" + EscapeSql(userName) + "'";
            }
            if (endTime != null)
            {
                // Both bounds are inclusive and are written as yyyy-MM-dd HH:mm:ss text compared
                // with hr.checkoutTime.
                strSql += " and hr.checkoutTime<='" + (endTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (startTime != null)
            {
                strSql += " and hr.checkoutTime>='" + (startTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            // Newest checkouts come first. The order by stays in the count query as well, where it
            // does not change the result.
            strSql += " order by hr.checkoutTime desc ";

            // The count runs before the limit is appended, so totalCount covers all matching rows
            // rather than one page. The same text, with count(1) in place of the field list,
            // counts the rows the full query would return.
            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            // Page numbers start at 1, and 0 is treated as 1. The offset is (pageIndex - 1) *
            // pageSize, so page 3 with size 20 gives limit 40,20, which is rows 41 to 60.
            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            return MySqlHelper.ExecuteDataTable(strSql.Replace("{fields}",fields));
        }

        /// <summary>
        /// 时间统计报表
        /// </summary>
        /// <param name="dateType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetReportByDate(int dateType, DateTime? startTime, DateTime? endTime, DateTime busBeginTime, int pageIndex, int pageSize, out int totalCount)
        {
            // Groups checked-out house records into day, week or month periods of a business day.
            // For each period it adds recharge totals and optional per-product-type sales, then
            // pages the periods.
            totalCount = 0;
            string dateFmt = string.Empty;
            string where = string.Empty;
            // The MySQL date_format pattern chosen here turns the business-day date into the
            // period key. 0 gives year-month-day, 1 gives the year and the %u week number (weeks
            // start on Monday), and any other value gives year-month. All three are zero-padded,
            // so sorting the keys as text in descending order puts the newest period first.
            if (dateType == 0)//按日
            {
                dateFmt = "%Y-%m-%d";
            }
            else if (dateType == 1)//周
            {
                dateFmt = "%Y-%u";
            }
            else//月
            {
                dateFmt = "%Y-%m";
            }

            // These inclusive bounds are collected into where and later replace {where} inside the
            // innermost houserecord select, so they limit which checkouts are summed.
            if (endTime != null)
            {
                where += " and checkoutTime<='" + (endTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (startTime != null)
            {
                where += " and checkoutTime>='" + (startTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }


            StringBuilder sb = new StringBuilder();
            // Uses the Revenue configuration, so its proType 1 entries decide the extra per-type
            // columns of this report.
            List<FieldCheck> proTypeList = GetFieldByReportName("Revenue");
            string tempStr = string.Empty;
            //商品分类统计
            string proTypeTemp = @"SELECT CONVERT (date_format(temp.grpDate, '{$}') USING utf8) AS mdDate,{tempStr} FROM 
                                        (SELECT CASE
		                                        WHEN HOUR (hr.checkoutTime) < {busBeginHour} or (HOUR (hr.checkoutTime) = {busBeginHour} and minute(hr.checkoutTime) < {busBeginMinute})
		                                        THEN date_format(DATE_ADD(hr.checkoutTime,INTERVAL - 1 DAY),'%Y-%m-%d')
		                                        ELSE DATE_FORMAT(hr.checkoutTime, '%Y-%m-%d') END grpDate,
		                                        od.count,od.price,od.salePrice,pinfo.prodType FROM orderdetail od
	                                        LEFT JOIN `order` o ON od.orderId = o.orderId
	                                        LEFT JOIN houserecord hr ON o.recordId = hr.id
	                                        LEFT JOIN productinfo pinfo ON od.productId = pinfo.productId
	                                        WHERE hr.state = 0 AND 1 = 1) temp GROUP BY mdDate";

            foreach (FieldCheck fc in proTypeList)
            {
                if (fc.proType == 1)
                {
                    // Each qualifying type id becomes a column that sums salePrice times count for
                    // order lines of that type within a period key. The comma after the last one
                    // is trimmed below.
                    sb.Append(string.Format("sum(case temp.prodType when '{0}' then temp.salePrice * temp.count else 0 end)  as '{1}',",fc.field,fc.field));
                }
            }

            if (sb.Length > 0)
            {
                tempStr = sb.ToString();
                tempStr = tempStr.Substring(0, tempStr.Length - 1);
                proTypeTemp = proTypeTemp.Replace("{tempStr}", tempStr);
            }

            // type1, type2 and type3 are constant zero columns. Recharge and return sums default
            // to 0 when no recharge row shares the period key.
            string fields = @"hr2.*, ifnull(rech2.rechMoney, 0) AS rechMoney,
	                                ifnull(rech2.returnMoney, 0) AS returnMoney,
	                                0 AS type1,
	                                0 AS type2,
	                                0 AS type3";
            // Each of the three date sources shifts its timestamp to a business day before
            // formatting: a time earlier than busBeginTime's hour and minute counts toward the
            // previous calendar day. With a business start of 06:00, a checkout at 05:59 falls on
            // the day before, while one at 06:00 stays on its own day. hr2 then sums house records
            // per key, rech2 sums rechargerecord per key, and the two are joined on that key.
            string tempSql = @"SELECT
	                            {fields}
                            FROM
	                            (
		                            SELECT
			                            convert(date_format(hr.grpDate, '{$}') using utf8) AS checkDate,
			                            count(1) AS recordCount,sum(hr.totalMoney) AS totalMoney,
			                            sum(hr.houseMoney) AS houseMoney,
			                            sum(hr.productMoney) AS productMoney,
			                            sum(hr.minimumMoneyCha) AS minimumMoneyCha,
			                            sum(hr.preferen) AS preferen,sum(hr.totalMoneyFact) AS totalMoneyFact,
			                            sum(hr.pay0) AS pay0,
			                            sum(hr.pay2) AS pay2,
			                            sum(hr.pay1) AS pay1,
			                            sum(hr.pay3) AS pay3,
                                        sum(hr.pay4) AS pay4,
                                        sum(hr.pay5) AS pay5,
                                        sum(hr.preHouseMoney) as preHouseMoney,
				                        sum(hr.preProductMoney) as preProductMoney
		                            FROM
			                            (
				                            SELECT
					                            CASE
				                            WHEN HOUR (checkoutTime) < {busBeginHour} or (HOUR (checkoutTime) = {busBeginHour} and minute(checkoutTime) < {busBeginMinute}) THEN
					                            date_format(
						                            DATE_ADD(checkoutTime, INTERVAL - 1 DAY),
						                            '%Y-%m-%d'
					                            )
				                            ELSE
					                            DATE_FORMAT(checkoutTime, '%Y-%m-%d')
				                            END grpDate,totalMoney,
				                            houseMoney,
				                            productMoney,
				                            minimumMoneyCha,(totalMoney-preferen) as totalMoneyFact,
				                            preferen,
				                            pay0,
				                            pay2,
				                            pay1,
				                            pay3,
				                            pay4,
				                            pay5,
                                            ifnull((orDetail.orPrice - hrd.productMoney),0) as preProductMoney,
					                        ifnull((hrd.originalHouseMoney - hrd.houseMoney + hrd.nightMoney),0) as preHouseMoney
			                            FROM
				                            houserecord hrd
                                            left join (select sum(price*count) as orPrice,orderId from orderdetail GROUP BY orderId) orDetail
					                        on hrd.orderId = orDetail.orderId
			                            WHERE
				                            state = 0
			                            AND calState = 3 {where}
			                            ) hr
		                            GROUP BY
			                            checkDate
	                            ) hr2
                            LEFT JOIN (
	                            SELECT
		                            convert(date_format(rech.rechTime, '{$}') using utf8) AS checkDate,
		                            rech.rechTime,
		                            sum(rechMoney) AS rechMoney,
		                            sum(returnMoney) AS returnMoney
	                            FROM
		                            (
			                            SELECT
				                            CASE
			                            WHEN HOUR (time) < {busBeginHour} or (HOUR (time) = {busBeginHour} and minute(time) < {busBeginMinute}) THEN
				                            date_format(
					                            DATE_ADD(time, INTERVAL - 1 DAY),
					                            '%Y-%m-%d'
				                            )
			                            ELSE
				                            DATE_FORMAT(time, '%Y-%m-%d')
			                            END rechTime,
			                            rechMoney,
			                            returnMoney
		                            FROM
			                            rechargerecord
		                            ) rech
	                            GROUP BY
		                            checkDate
                            ) rech2 ON hr2.checkDate = rech2.checkDate ";
            // The pivot join is appended before the marker replacements below, so its {$},
            // {busBeginHour} and {busBeginMinute} markers are filled in the same pass as the main
            // query's.
            if (tempStr != string.Empty)
            {
                fields += ",proTypeReport.*";
                tempSql += " left join (" + proTypeTemp + ") proTypeReport on hr2.checkDate = proTypeReport.mdDate ";
            }
            tempSql += " order by hr2.checkDate desc ";
            // Only the hour and minute of busBeginTime are used; its date part plays no role.
            tempSql = tempSql.Replace("{busBeginHour}", busBeginTime.Hour.ToString()).Replace("{busBeginMinute}", busBeginTime.Minute.ToString());
            tempSql = tempSql.Replace("{$}", dateFmt).Replace("{where}", where);
            // Counted before the limit is added, so totalCount is the number of period rows the
            // full query returns over all pages.
            object totalCountObj = MySqlHelper.ExecuteScalar(tempSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            // Follows the same paging rule as the other reports: 0 is treated as page 1, and the
            // offset is (pageIndex - 1) * pageSize.
            tempSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            return MySqlHelper.ExecuteDataTable(tempSql.Replace("{fields}", fields));
        }

        /// <summary>
        /// 工作区排行销售报表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetBestSellReport(DateTime? startTime, DateTime? endTime, DateTime busBeginTime, int pageIndex, int pageSize, out int totalCount)
        {
            // Builds the same query as GetReportByDate with the period fixed to calendar month,
            // using the Revenue configuration for pivot columns. There is no dateType argument.
            totalCount = 0;
            string dateFmt = string.Empty;
            string where = string.Empty;

            dateFmt = "%Y-%m";//月

            if (endTime != null)
            {
                where += " and checkoutTime<='" + (endTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (startTime != null)
            {
                where += " and checkoutTime>='" + (startTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }


            StringBuilder sb = new StringBuilder();
            List<FieldCheck> proTypeList = GetFieldByReportName("Revenue");
            string tempStr = string.Empty;
            //商品分类统计
            string proTypeTemp = @"SELECT CONVERT (date_format(temp.grpDate, '{$}') USING utf8) AS mdDate,{tempStr} FROM 
                                        (SELECT CASE
		                                        WHEN HOUR (hr.checkoutTime) < {busBeginHour} or (HOUR (hr.checkoutTime) = {busBeginHour} and minute(hr.checkoutTime) < {busBeginMinute})
		                                        THEN date_format(DATE_ADD(hr.checkoutTime,INTERVAL - 1 DAY),'%Y-%m-%d')
		                                        ELSE DATE_FORMAT(hr.checkoutTime, '%Y-%m-%d') END grpDate,
		                                        od.count,od.price,od.salePrice,pinfo.prodType FROM orderdetail od
	                                        LEFT JOIN `order` o ON od.orderId = o.orderId
	                                        LEFT JOIN houserecord hr ON o.recordId = hr.id
	                                        LEFT JOIN productinfo pinfo ON od.productId = pinfo.productId
	                                        WHERE hr.state = 0 AND 1 = 1) temp GROUP BY mdDate";

            foreach (FieldCheck fc in proTypeList)
            {
                if (fc.proType == 1)
                {
                    sb.Append(string.Format("sum(case temp.prodType when '{0}' then temp.salePrice * temp.count else 0 end)  as '{1}',", fc.field, fc.field));
                }
            }

            if (sb.Length > 0)
            {
                tempStr = sb.ToString();
                tempStr = tempStr.Substring(0, tempStr.Length - 1);
                proTypeTemp = proTypeTemp.Replace("{tempStr}", tempStr);
            }

            string fields = @"hr2.*, ifnull(rech2.rechMoney, 0) AS rechMoney,
	                                ifnull(rech2.returnMoney, 0) AS returnMoney,
	                                0 AS type1,
	                                0 AS type2,
	                                0 AS type3";
            string tempSql = @"SELECT
	                            {fields}
                            FROM
	                            (
		                            SELECT
			                            convert(date_format(hr.grpDate, '{$}') using utf8) AS checkDate,
			                            count(1) AS recordCount,sum(hr.totalMoney) AS totalMoney,
			                            sum(hr.houseMoney) AS houseMoney,
			                            sum(hr.productMoney) AS productMoney,
			                            sum(hr.minimumMoneyCha) AS minimumMoneyCha,
			                            sum(hr.preferen) AS preferen,sum(hr.totalMoneyFact) AS totalMoneyFact,
			                            sum(hr.pay0) AS pay0,
			                            sum(hr.pay2) AS pay2,
			                            sum(hr.pay1) AS pay1,
			                            sum(hr.pay3) AS pay3,
                                        sum(hr.pay4) AS pay4,
                                        sum(hr.pay5) AS pay5,
                                        sum(hr.preHouseMoney) as preHouseMoney,
				                        sum(hr.preProductMoney) as preProductMoney
		                            FROM
			                            (
				                            SELECT
					                            CASE
				                            WHEN HOUR (checkoutTime) < {busBeginHour} or (HOUR (checkoutTime) = {busBeginHour} and minute(checkoutTime) < {busBeginMinute}) THEN
					                            date_format(
						                            DATE_ADD(checkoutTime, INTERVAL - 1 DAY),
						                            '%Y-%m-%d'
					                            )
				                            ELSE
					                            DATE_FORMAT(checkoutTime, '%Y-%m-%d')
				                            END grpDate,totalMoney,
				                            houseMoney,
				                            productMoney,
				                            minimumMoneyCha,(totalMoney-preferen) as totalMoneyFact,
				                            preferen,
				                            pay0,
				                            pay2,
				                            pay1,
				                            pay3,
				                            pay4,
				                            pay5,
                                            ifnull((orDetail.orPrice - hrd.productMoney),0) as preProductMoney,
					                        ifnull((hrd.originalHouseMoney - hrd.houseMoney + hrd.nightMoney),0) as preHouseMoney
			                            FROM
				                            houserecord hrd
                                            left join (select sum(price*count) as orPrice,orderId from orderdetail GROUP BY orderId) orDetail
					                        on hrd.orderId = orDetail.orderId
			                            WHERE
				                            state = 0
			                            AND calState = 3 {where}
			                            ) hr
		                            GROUP BY
			                            checkDate
	                            ) hr2
                            LEFT JOIN (
	                            SELECT
		                            convert(date_format(rech.rechTime, '{$}') using utf8) AS checkDate,
		                            rech.rechTime,
		                            sum(rechMoney) AS rechMoney,
		                            sum(returnMoney) AS returnMoney
	                            FROM
		                            (
			                            SELECT
				                            CASE
			                            WHEN HOUR (time) < {busBeginHour} or (HOUR (time) = {busBeginHour} and minute(time) < {busBeginMinute}) THEN
				                            date_format(
					                            DATE_ADD(time, INTERVAL - 1 DAY),
					                            '%Y-%m-%d'
				                            )
			                            ELSE
				                            DATE_FORMAT(time, '%Y-%m-%d')
			                            END rechTime,
			                            rechMoney,
			                            returnMoney
		                            FROM
			                            rechargerecord
		                            ) rech
	                            GROUP BY
		                            checkDate
                            ) rech2 ON hr2.checkDate = rech2.checkDate ";
            // As in GetReportByDate, the pivot join must be appended before the replacements so
            // that its markers are filled too.
            if (tempStr != string.Empty)
            {
                fields += ",proTypeReport.*";
                tempSql += " left join (" + proTypeTemp + ") proTypeReport on hr2.checkDate = proTypeReport.mdDate ";
            }
            tempSql += " order by hr2.checkDate desc ";
            tempSql = tempSql.Replace("{busBeginHour}", busBeginTime.Hour.ToString()).Replace("{busBeginMinute}", busBeginTime.Minute.ToString());
            tempSql = tempSql.Replace("{$}", dateFmt).Replace("{where}", where);
            object totalCountObj = MySqlHelper.ExecuteScalar(tempSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            tempSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            return MySqlHelper.ExecuteDataTable(tempSql.Replace("{fields}", fields));
        }

        
        /// <summary>
        /// 库存报表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="keyword"></param>
        /// <param name="typeId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetProductReport(int typeId, string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            // Lists products with their purchase, sale and stock-value figures. The date range
            // limits sales by checkout time and purchases by stock-entry time, but not the current
            // stock amount.
            totalCount = 0;

            // storMoney is the current stor multiplied by avgPriceA from the product's most recent
            // productstock row, or 0 when there is none. A stor of 10 with a latest avgPriceA of
            // 2.5 gives 25.
            string fields = "pr.productId,pr.prodName,pt.typename,ifnull(proStock.inNum,0) as inNum,ifnull(proStock.inTotalPrice,0) as inTotalPrice,\r\n                            ifnull(proSale.saleNum,0) as saleNum,ifnull(proSale.saleTotalPrice,0) as saleTotalPrice,pr.stor,(pr.stor*ifnull(proAvg.avgPriceA,0)) as storMoney";

            // proSale sums sold quantity and salePrice times count from order lines whose house
            // record has state 0. proStock sums received num and num times inPrice. proAvg finds
            // each product's latest productstock time and reads avgPriceA from the row at that
            // time. Deleted and temporary products are excluded.
            string strSql = @"select {fields}
                            from productinfo pr left join productype pt on pr.prodType = pt.typeId
                            left join (select od.productId,sum(od.count) as saleNum,sum(od.count*od.salePrice) as saleTotalPrice 
                                        from orderdetail od LEFT JOIN `order` o on od.orderId = o.orderId  left join houserecord hr on o.recordId = hr.id
                                        WHERE hr.state = 0 {saleWhere} GROUP BY od.productId ) proSale
                            on pr.productId = proSale.productId
                            LEFT JOIN (select productId,sum(num) as inNum,sum(num*inPrice) as inTotalPrice from productstock where 1=1 {stockWhere} GROUP BY productId) proStock
                            on pr.productId = proStock.productId
                            LEFT JOIN (select p2.productId,p2.avgPriceA from productstock p2 inner join 
                            (select productId,max(time) as tm from productstock GROUP BY productId) p1
                            on p2.time = p1.tm && p2.productId = p1.productId) proAvg
                            on pr.productId = proAvg.productId where 1=1 and pr.isDelete=0 and pr.isTemp = 0 ";

            // The keyword matches a name or pinyin substring, or an exact productId or barcode.
            // Pinyin is compared with the lowercased keyword.
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql += " and (pr.prodName like '%" + EscapeSql(keyword) + "%' or pr.productId='" + EscapeSql(keyword) + "' or pr.barcode='" + EscapeSql(keyword) + "' or pr.pinyin like '%"+EscapeSql(keyword.ToLower())+"%')";
            }  
            if (typeId > 0)
            {
                strSql += " and pr.prodType = " + typeId;
            }

            string saleWhere = string.Empty;
            string stockWhere = string.Empty;
            if (startTime != null)
            {
                saleWhere += " and hr.checkoutTime >='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                stockWhere += " and time >='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                saleWhere += " and hr.checkoutTime <='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                stockWhere += " and time <='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            // {saleWhere} and {stockWhere} are filled only after both bounds are known. When both
            // bounds are null, they are replaced by empty text and the subqueries are unfiltered.
            strSql = strSql.Replace("{saleWhere}", saleWhere).Replace("{stockWhere}", stockWhere);
            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            return MySqlHelper.ExecuteDataTable(strSql.Replace("{fields}", fields));
        }


        /// <summary>
        /// 分类销售统计
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetProductTypeReport(DateTime? startTime, DateTime? endTime, DateTime busBeginTime, int dateType, int proType, int pageIndex, int pageSize, out int totalCount)
        {
            // Reports sales per product and period key, joined to product type names. It uses the
            // same business-day shifting and day, week or month keys as GetReportByDate.
            totalCount = 0;

            string fields = "result.mdDate,pt.typeId,pt.typename,result.productId,result.prodName,ifnull(result.saleCount,0) as saleCount,ifnull(result.avgPrice,0) as avgPrice,IFNULL(result.saleMoney,0) as saleMoney";


            // avgPrice is the quantity-weighted sale price rounded to two places: 2 sold at 10 and
            // 3 sold at 15 give 65 / 5 = 13.00. A group whose counts sum to 0 divides by zero,
            // which MySQL returns as NULL, and ifnull in the field list then shows 0. The right
            // join keeps each result row even when its typeId has no productype row.
            string strSql = @"SELECT
	                            {fields}
                            FROM
	                            productype pt
                            right JOIN (
	                            SELECT
	                            CONVERT (
		                            date_format(temp.grpDate, '{$}') USING utf8
	                            ) AS mdDate,
	                            temp.typeId,
	                            sum(temp.count) AS saleCount,
	                            round(
		                            sum(temp.salePrice * temp.count) / sum(temp.count),
		                            2
	                            ) AS avgPrice,
	                            sum(temp.salePrice * temp.count) AS saleMoney
                                ,temp.prodName,temp.productId
                            FROM
	                            (
		                            SELECT
			                            CASE
		                            WHEN HOUR (hr.checkoutTime) < {busBeginHour} or (HOUR (hr.checkoutTime) = {busBeginHour} and minute(hr.checkoutTime) < {busBeginMinute}) THEN
			                            date_format(
				                            DATE_ADD(
					                            hr.checkoutTime,
					                            INTERVAL - 1 DAY
				                            ),
				                            '%Y-%m-%d'
			                            )
		                            ELSE
			                            DATE_FORMAT(hr.checkoutTime, '%Y-%m-%d')
		                            END grpDate,
		                            od.count,
		                            od.price,
		                            od.salePrice,
		                            ptype.typeId
                                    ,od.productId,pinfo.prodName
	                            FROM
		                            orderdetail od
	                            LEFT JOIN `order` o ON od.orderId = o.orderId
	                            LEFT JOIN houserecord hr ON o.recordId = hr.id
	                            LEFT JOIN productinfo pinfo ON od.productId = pinfo.productId
	                            LEFT JOIN productype ptype ON pinfo.prodType = ptype.typeId
	                            WHERE
		                            hr.state = 0
	                            AND 1 = 1 ";

            // The hour and minute are substituted at once because the template already holds all
            // the CASE markers. {$} waits until dateFmt is chosen.
            strSql = strSql.Replace("{busBeginHour}", busBeginTime.Hour.ToString()).Replace("{busBeginMinute}", busBeginTime.Minute.ToString());
            string dateFmt = string.Empty;
            if (dateType == 0)//按日
            {
                dateFmt = "%Y-%m-%d";
            }
            else if (dateType == 1)//周
            {
                dateFmt = "%Y-%u";
            }
            else//月
            {
                dateFmt = "%Y-%m";
            }

            // The type filter goes into the innermost WHERE, which is still open at this point,
            // along with the checkout bounds that follow.
            if (proType > 0)
            {
                strSql += " and pinfo.prodType = " + proType;
            }

            if (startTime != null)
            {
                strSql += " and hr.checkoutTime >='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                strSql += " and hr.checkoutTime <='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            // Closes the innermost select, groups it per product and period key, and closes the
            // right-joined subquery. Every inner WHERE condition must be appended before this
            // line.
            strSql += " ) temp GROUP BY productId,mdDate ) result ON pt.typeId = result.typeId";

            
           

            // {$} appears only in the mdDate expression, so this step turns the business-day date
            // into the chosen period key.
            strSql = strSql.Replace("{$}", dateFmt);

            if (proType > 0)
            {
                strSql += " and pt.typeId = " + proType;
            }

            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            string tempStr = strSql.Replace("{fields}", fields);

            return MySqlHelper.ExecuteDataTable(tempStr);
        }

        /// <summary>
        /// 库存进出记录
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="keyword"></param>
        /// <param name="typeId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetStockRecordList(DateTime? startTime, DateTime? endTime, string keyword, int typeId, int pageIndex, int pageSize, out int totalCount)
        {
            // Lists individual stock movements, newest first, with product, type and user names,
            // filtered by the optional keyword, time range and type.
            totalCount = 0;

            // storMoney here is computed per stock row, from that row's own stor and avgPriceA.
            string fields = "a.*,pt.typeName,c.prodName,(a.stor*a.avgPriceA) as storMoney,u.userName";

            string strSql = "select {fields} from productStock a  left join productype pt on pt.typeId = a.proTypeId left join productinfo c on a.productId = c.productId left join users u on a.userId=u.id where 1=1 ";

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql += " and (c.prodName like '%" + EscapeSql(keyword) + "%' or c.productId='" + EscapeSql(keyword) + "' or c.barcode='" + EscapeSql(keyword) + "' or c.pinyin like '%" + EscapeSql(keyword.ToLower()) + "%')";
            }


            if (startTime!=null)
            {
                strSql += " and a.time>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                strSql += " and a.time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            
            if (typeId>0)
            {
                // The type id is written as a quoted literal, which MySQL converts for the
                // comparison with typeId.
                strSql += " and pt.typeId='" + typeId + "'";
            }

            // The count query below includes this order by, which does not change the count.
            strSql += " order by a.time desc ";

            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            string tempStr = strSql.Replace("{fields}", fields);

            return MySqlHelper.ExecuteDataTable(tempStr);
        }

        /// <summary>
        /// 会员消费报表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="keyword"></param>
        /// <param name="memberTypeId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetMemberConsumeReport(DateTime? startTime, DateTime? endTime, string keyword, int memberTypeId, int pageIndex, int pageSize, out int totalCount)
        {
            // Summarises each member's spending, exchanged points and recharges in the date range.
            // The range narrows the three aggregated subqueries, and members with no activity
            // still appear with zeros.
            totalCount = 0;

            // getScore adds the points spent on exchanges back to the current score, so a member
            // holding 120 points who exchanged 30 in the range shows 150. totalMoney, preferen and
            // consumeNum come from house records carrying the member's card number.
            string fields = "m.cardNo,m.`name`,m.mobile,m.gender,m.lastConsumeTime,ifnull(mr.totalMoney,0) as totalMoney,m.money,\r\n                        (m.score+ifnull(exRecord.exScore,0)) as getScore,m.score,ifnull(exRecord.exScore,0) as exScore,\r\n                        ifnull(mr.preferen,0) as preferen,ifnull(mr.consumeNum,0) as consumeNum,ifnull(rechRecord.rechMoney,0) as rechMoney";

            string strSql = @"select {fields}
                        from member m left JOIN
                        (select cardId,sum(totalMoney) as totalMoney,sum(preferen) as preferen,count(1) as consumeNum 
                        from houserecord where cardId<>'' {where1} GROUP BY cardId) mr
                        on m.cardNo = mr.cardId
                        left join (select mid,sum(score) as exScore from exchangerecord where 1=1 {where2} GROUP BY mid) exRecord
                        on m.id = exRecord.mid
                        left join (select cardNo,sum(rechMoney) as rechMoney from rechargerecord where 1=1 {where3} group by cardNo) rechRecord
                        on m.cardNo = rechRecord.cardNo where 1=1 ";

            // The keyword must equal the card number, name or mobile exactly. memberTypeId is
            // compared with the level column.
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql += " and (m.cardNo='" + EscapeSql(keyword) + "' or m.name='" + EscapeSql(keyword) + "' or m.mobile='" + EscapeSql(keyword) + "')";
            }

            if (memberTypeId > 0)
            {
                strSql += " and m.level = " + memberTypeId;
            }

            string where1 = string.Empty;
            string where2 = string.Empty;
            string where3 = string.Empty;
            // Each bound is written three times because each subquery filters its own time column:
            // checkoutTime for house records, and time for exchanges and recharges.
            if (startTime != null)
            {
                where1 += " and checkoutTime >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                where2 += " and time >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                where3 += " and time >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            if (endTime != null)
            {
                where1 += " and checkoutTime <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                where2 += " and time <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                where3 += " and time <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            // The three markers sit inside the subqueries, so the filters limit what is summed per
            // member but not which members are listed.
            strSql = strSql.Replace("{where1}", where1).Replace("{where2}", where2).Replace("{where3}", where3);

            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            string tempStr = strSql.Replace("{fields}", fields);

            return MySqlHelper.ExecuteDataTable(tempStr);
        }

        /// <summary>
        /// 工作区统计分析表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="keyword"></param>
        /// <param name="houseType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetHouseReport(DateTime? startTime, DateTime? endTime, string keyword, int houseType, int pageIndex, int pageSize, out int totalCount)
        {
            // Totals house records per house, and lists every house even when it has no records in
            // the range.
            totalCount = 0;

            string fields = "a.houseName,a.houseId,ifnull(b.num,0) as num,ifnull(b.hours,0) as hours,ifnull(b.productMoney,0) as productMoney,ifnull(b.houseMoney,0) as houseMoney,ifnull(b.totalMoney,0) as totalMoney";

            // The field marker is #fields# rather than a brace marker because the template goes
            // through string.Format below, which would reject {fields} as a format item. hours
            // adds up whole hours per record, since TIMESTAMPDIFF(HOUR, …) truncates: a record of
            // 2 hours 50 minutes adds 2. totalMoney here is productMoney plus houseMoney.
            string strSql = @"SELECT
                                #fields#
                            FROM
	                            houseinfo a left join
                                (select 
		                                houseId,COUNT(1) as num,sum(TIMESTAMPDIFF(HOUR,startDate,endDate)) as hours,
		                                sum(productMoney) as productMoney,
		                                sum(houseMoney) as houseMoney,
		                                sum(productMoney + houseMoney) as totalMoney from houserecord where 1=1 {0} group by houseId) b
                                on a.houseId = b.houseId where 1=1 {1}";

            string where1 = string.Empty;
            string where2 = string.Empty;
            if (startTime != null)
            {
                where1 += " and checkoutTime >='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            if (endTime != null)
            {
                where1 += " and checkoutTime <='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            if (houseType > 0)
            {
                where2 += " and a.houseType = " + houseType;
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                where2 += " and (a.houseId='" + EscapeSql(keyword) + "' or a.houseName='" + EscapeSql(keyword) + "')";
            }

            // {0} receives the checkout bounds inside the grouped subquery, and {1} receives the
            // house filters on the outer WHERE. The escaped keyword is passed as an argument, so
            // braces in it are not parsed as format items.
            strSql = string.Format(strSql,where1,where2);

            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("#fields#", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            string tempStr = strSql.Replace("#fields#",fields);

            return MySqlHelper.ExecuteDataTable(tempStr);
        }

        /// <summary>
        /// 工作区时段统计
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public DataTable GetHouseTimeReport(DateTime? startTime, DateTime? endTime, string houseId)
        {
            // Builds one query covering each of the 24 hour slots. For each slot it returns how
            // many records started in it, how many checked out in it together with their total
            // money, and how many were under way at its closing hour. All counts are limited by
            // the start-time range and the optional house.
            StringBuilder sb = new StringBuilder();

            sb.Append(@"select a.tm,a.openNum,b.checkNum,c.zNum,b.checkMoney from (");

            // hourMax sets the number of UNION branches and slot labels; d is the slot's end hour
            // used in the label.
            int hourMax = 24;

            int d = 0;
            for (int i = 0; i < hourMax; i++)
            {
                d = 0;
                // The last slot wraps to 00, so its label reads 23:00 - 00:00.
                if (i != hourMax - 1)
                {
                    d = i + 1;
                }
                // Each branch is an aggregate without GROUP BY, so it returns exactly one row,
                // with a count of 0 when nothing matches; every slot therefore appears once in a.
                // date_format with %H gives a two-digit hour text, which MySQL compares with the
                // plain number i.
                sb.Append("select '").Append(i.ToString().PadLeft(2,'0')).Append(":00 - ").Append(d.ToString().PadLeft(2,'0')).Append(":00' as tm,count(1) as openNum from houserecord where calState=3 and date_format(startDate, '%H') = ").Append(i.ToString());
                if (startTime != null)
                {
                    sb.Append(" and startDate >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                if (endTime != null)
                {
                    sb.Append(" and startDate <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                if (!string.IsNullOrEmpty(houseId))
                {
                    sb.Append(" and houseId = '" + EscapeSql(houseId) + "'");
                }
                if (i != hourMax - 1)
                {
                    // UNION drops duplicate rows, but every branch carries a distinct label, so no
                    // slot is merged away.
                    sb.Append(" UNION ");
                }
            }
            

            sb.Append(") a left join (");
            for (int i = 0; i < hourMax; i++)
            {
                d = 0;
                if (i != hourMax - 1)
                {
                    d = i + 1;
                }
                // b counts records by checkout hour and sums their totalMoney, with IFNULL turning
                // an empty hour's NULL sum into 0. The range bounds still apply to startDate.
                sb.Append("select '").Append(i.ToString().PadLeft(2, '0')).Append(":00 - ").Append(d.ToString().PadLeft(2, '0')).Append(":00' as tm,count(1) as checkNum,IFNULL(sum(totalMoney),0) as checkMoney from houserecord where calState=3 and date_format(checkoutTime, '%H') = ").Append(i.ToString());
                if (startTime != null)
                {
                    sb.Append(" and startDate >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                if (endTime != null)
                {
                    sb.Append(" and startDate <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                if (!string.IsNullOrEmpty(houseId))
                {
                    sb.Append(" and houseId = '" + EscapeSql(houseId) + "'");
                }
                if (i != hourMax - 1)
                {
                    sb.Append(" UNION ");
                }
            }
            sb.Append(") b on a.tm = b.tm ");


            sb.Append(" left join (");
            for (int i = 0; i < hourMax; i++)
            {
                d = 0;
                if (i != hourMax - 1)
                {
                    d = i + 1;
                }
                sb.Append("select '").Append(i.ToString().PadLeft(2, '0')).Append(":00 - ").Append(d.ToString().PadLeft(2, '0')).Append(":00' as tm,count(1) as zNum from houserecord where calState=3 ");
                if (i != hourMax - 1)
                {
                    // For every slot but the last, a record counts when its span covers the
                    // boundary hour d. That means it started before d and ended at or after d or
                    // on another day of the month, or it started at or after d and ended at or
                    // after d on another day. For slot 07:00 - 08:00, d is 8, so a record from
                    // 07:30 to 09:10 on one day counts, while one from 07:10 to 07:50 does not.
                    sb.Append(string.Format(@" and ((date_format(startDate, '%H') < {0} AND (date_format(endDate, '%H') >= {0} or date_format(startDate, '%d')<>date_format(endDate, '%d')))
        || (date_format(startDate, '%H') >= {0} and date_format(endDate, '%H') >= {0} and date_format(startDate, '%d') <> date_format(endDate, '%d')))", d));
                }
                else
                {
                    // The last slot counts records whose start and end fall on different days of
                    // the month.
                    sb.Append(@" and (date_format(startDate, '%d')<>date_format(endDate, '%d'))");
                }
               
                if (startTime != null)
                {
                    sb.Append(" and startDate >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                if (endTime != null)
                {
                    sb.Append(" and startDate <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                if (!string.IsNullOrEmpty(houseId))
                {
                    sb.Append(" and houseId = '" + EscapeSql(houseId) + "'");
                }
                if (i != hourMax - 1)
                {
                    sb.Append(" UNION ");
                }
            }
            // c is joined on b.tm; because b and c both hold one row per label, every slot from a
            // keeps its counts.
            sb.Append(") c on b.tm = c.tm ");

            DataTable dt = MySqlHelper.ExecuteDataTable(sb.ToString());

            return dt;
        }

        /// <summary>
        /// 押金退款明细
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="keyword"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetDepositRecordReport(DateTime? startTime, DateTime? endTime, string keyword, int pageIndex, int pageSize, out int totalCount)
        {
            // Lists deposit rows with their house id, serial number and user name. Only deposits
            // whose house record has calState 3 and an endDate are kept.
            totalCount = 0;

            string fields = "d.*,h.houseId,h.sno,u.userName";

            // #fields# is used instead of a brace marker because string.Format fills {0} and would
            // reject {fields}.
            string strSql = @"SELECT
                                #fields#
                            FROM
	                            deposit d 
                            left join houserecord h on d.recordId = h.id 
                            left join users u on d.userId = u.id
                            where h.calState = 3 and h.endDate is not null {0}";

            string where = string.Empty;
            if (startTime != null)
            {
                where += " and d.time >='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            if (endTime != null)
            {
                where += " and d.time <='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                where += " and h.houseId='"+EscapeSql(keyword)+"' ";
            }

            // The whole where text goes into {0}. Because the template has no ORDER BY, row order
            // across pages is left to MySQL.
            strSql = string.Format(strSql, where);

            object totalCountObj = MySqlHelper.ExecuteScalar(strSql.Replace("#fields#", " count(1) "));
            totalCount = Convert.ToInt32(totalCountObj);

            if (pageIndex == 0)
            {
                pageIndex = 1;
            }

            strSql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            string tempStr = strSql.Replace("#fields#", fields);

            return MySqlHelper.ExecuteDataTable(tempStr);
        }

        /// <summary>
        /// 初始化报表显示
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="reportName"></param>
        public void InitListView(ListView listView, string reportName)
        {
            // Replaces all existing columns with one column per shown FieldCheck, in the order the
            // configuration lists them rather than by their index values.
            listView.Columns.Clear();
            List<FieldCheck> fcList = GetFieldByReportName(reportName);
            List<ColumnHeader> chList = new List<ColumnHeader>();
            foreach (FieldCheck fc in fcList)
            {
                if (fc.isShow)
                {
                    ColumnHeader ch = new ColumnHeader();
                    ch.Text = fc.title;
                    ch.Width = fc.width;
                    // Tag keeps the field name so SaveListViewConfig can map a resized column back
                    // to its FieldCheck.
                    ch.Tag = fc.field;
                    // align 0, 1 and 2 map to left, center and right; any other value leaves the
                    // header at its default alignment.
                    if (fc.align == 0)
                    {
                        ch.TextAlign = HorizontalAlignment.Left;
                    }
                    else if (fc.align == 1)
                    {
                        ch.TextAlign = HorizontalAlignment.Center;
                    }
                    else if (fc.align == 2)
                    {
                        ch.TextAlign = HorizontalAlignment.Right;
                    }

                    chList.Add(ch);
                }
            }
            // The columns are added in one AddRange call after the list is complete.
            listView.Columns.AddRange(chList.ToArray());
        }

        public void SaveListViewConfig(ListView listView, string reportName)
        {
            // The configuration is reloaded from the database, so only widths change; hidden
            // fields and every other part are written back as stored.
            ReportService rs = new ReportService();
            List<FieldCheck> fcList = rs.GetFieldByReportName(reportName);

            foreach (ColumnHeader ch in listView.Columns)
            {
                foreach (FieldCheck fc in fcList)
                {
                    // Matching is exact and case-sensitive, unlike ColumnFilter. Every header
                    // needs a Tag, as InitListView sets; a header without one makes the ToString
                    // call fail on null. Headers with no matching field are skipped.
                    if (fc.field == ch.Tag.ToString())
                    {
                        fc.width = ch.Width;
                        break;
                    }
                }
            }
            // Writes all fields back through SaveReprotSetting, whose boolean result is not passed
            // on to the caller.
            rs.SaveReprotSetting(reportName, fcList);
        }
        
    }
}
