/*
 * Reads and writes room-usage records in MySQL by building SQL text, running it through
 * MySqlHelper and mapping the result rows onto HouseRecord, UseRecordReport and OpeLog objects. A
 * record is open while state=1. CheckOrder closes it in one transaction: it ends its time slices,
 * frees the room, writes the bill with state=0 and calState=3, charges the member card and
 * reprices the order for member levels. RevokeCheck reverses those same writes. Several queries,
 * including the paged list, the usage report, GetPrevRecordByHouseId and CheckCanRevoke, read only
 * rows in that checked-out state. The paged lists run a count query and a page query built from
 * the same WHERE text.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using System.Data;
using Fendanor.Utility;
using Newtonsoft.Json;

namespace Fendanor.Data
{
    /// <summary>
    /// 房间使用记录表
    /// </summary>
    public class HouseRecordService
    {
       /// <summary>
       /// 获取使用记录列表
       /// </summary>
        /// <param name="keyword"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
       /// <param name="pageIndex"></param>
       /// <param name="pageSize"></param>
       /// <param name="totalCount"></param>
       /// <returns></returns>
        public List<HouseRecord> GetRecordList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            // The member name gets the alias mname so it does not clash with the membName column
            // that hr.* already returns.
            string columns = " hr.*,u.userName,m.name as mname ";
            // The {fields} placeholder lets one WHERE text serve both the count query and the page
            // query. The base filter keeps only records that have a card and are in the state=0,
            // calState=3 pair that CheckOrder writes.
            string sqlwhere = @" select {fields} from houserecord hr 
                                left join users u on hr.userId=u.id 
                                left join member m on hr.cardId = m.cardNo
                                where hr.cardId<>'' and hr.state=0 and hr.calState=3 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The same escaped keyword is compared for exact equality with the card number,
                // the stored member name and the mobile number. There is no wildcard matching.
                string safeKeyword = Escape(keyword);
                sqlwhere = sqlwhere + " and (hr.cardId='" + safeKeyword + "' or hr.membName='" + safeKeyword + "' or hr.mobile='" + safeKeyword + "')";
            }
            if (startTime != null)
            {
                // Both time bounds are inclusive and apply to checkoutTime. A null bound leaves
                // that side open.
                sqlwhere = sqlwhere + " and hr.checkoutTime >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sqlwhere = sqlwhere + " and hr.checkoutTime <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
            // The count runs before ORDER BY and LIMIT are appended, so totalCount covers every
            // matching row. For example, 45 matches with pageSize 20 give totalCount 45, while
            // page 3 returns 5 rows.
            object obj = MySqlHelper.ExecuteScalar(sqlwhere.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(obj);
            // A pageIndex of 0 is treated as the first page. Other values are used as given.
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sqlwhere = sqlwhere + " order by hr.checkoutTime desc ";
            // The offset is (pageIndex - 1) * pageSize. For example, pageIndex 3 and pageSize 20
            // append "limit 40,20".
            sqlwhere = sqlwhere + " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            DataTable table = MySqlHelper.ExecuteDataTable(sqlwhere.Replace("{fields}", columns));
            List<HouseRecord> records = new List<HouseRecord>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                HouseRecord record = new HouseRecord();
                // Only columns that may be NULL are checked first. The columns converted below
                // without a check are expected to hold values, and Convert throws on DBNull.
                if (table.Rows[i]["cardId"] != DBNull.Value)
                {
                    record.cardId = table.Rows[i]["cardId"].ToString();
                }
                if (table.Rows[i]["mname"] != DBNull.Value)
                {
                    // The name comes from the member table join, not from hr.membName. It stays
                    // unset when the card matches no member row.
                    record.membName = table.Rows[i]["mname"].ToString();
                }
                if (table.Rows[i]["endDate"] != DBNull.Value)
                {
                    record.endDate = Convert.ToDateTime(table.Rows[i]["endDate"]);
                }
                if (table.Rows[i]["userName"] != DBNull.Value)
                {
                    record.userName = table.Rows[i]["userName"].ToString();
                }
                record.id = Convert.ToInt32(table.Rows[i]["id"]);
                record.sno = table.Rows[i]["sno"].ToString();
                record.checkoutTime = Convert.ToDateTime(table.Rows[i]["checkoutTime"]);
                record.pay0 = Convert.ToDecimal(table.Rows[i]["pay0"]);
                record.pay1 = Convert.ToDecimal(table.Rows[i]["pay1"]);
                record.pay2 = Convert.ToDecimal(table.Rows[i]["pay2"]);
                record.pay3 = Convert.ToDecimal(table.Rows[i]["pay3"]);
                record.pay4 = Convert.ToDecimal(table.Rows[i]["pay4"]);
                record.pay5 = Convert.ToDecimal(table.Rows[i]["pay5"]);
                record.isGroup = Convert.ToBoolean(table.Rows[i]["isGroup"]);
                // shopNum is taken from configuration rather than from the row.
                record.shopNum = ConfigService.ShopNum;
                record.houseId = Convert.ToInt32(table.Rows[i]["houseId"]);
                record.killNum = Convert.ToInt32(table.Rows[i]["killNum"]);
                records.Add(record);
            }
            return records;
        }


        /// <summary>
        /// Looks for an open record (state=1) for the house. It returns a record only when exactly
        /// one row matches; zero rows or several rows both give null.
        /// </summary>
        public HouseRecord GetHouseRecordByHouseId(string houseId)
        {
            HouseRecord houseModel = null;
            string sqlHouse = "select * from houserecord where state=1 and houseId='" + Escape(houseId) + "'";
            DataTable tblHouse = MySqlHelper.ExecuteDataTable(sqlHouse);
            if (tblHouse.Rows.Count == 1)
            {
                houseModel = new HouseRecord();
                houseModel.id = Convert.ToInt32(tblHouse.Rows[0]["id"]);
                houseModel.calState = Convert.ToInt32(tblHouse.Rows[0]["calState"]);
                houseModel.deposit = Convert.ToDecimal(tblHouse.Rows[0]["deposit"]);
                if (tblHouse.Rows[0]["orderId"] != DBNull.Value)
                {
                    houseModel.orderId = tblHouse.Rows[0]["orderId"].ToString();
                }
                if (tblHouse.Rows[0]["cardId"] != DBNull.Value)
                {
                    houseModel.cardId = tblHouse.Rows[0]["cardId"].ToString();
                }
            }
            return houseModel;
        }


        /// <summary>
        /// 获取使用记录详细
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public HouseRecord GetHouseRecord(int recordId)
        {
            // A new object is returned even when no row matches. The caller then gets a blank
            // HouseRecord with id at its default value, never null.
            HouseRecord record = new HouseRecord();
            // recordId is an int, so it is appended unquoted.
            string sqlwhere = "select hr.*,u.userName from houserecord hr left join users u on hr.userId=u.id where hr.id=" + recordId;
            DataTable tblRecord = MySqlHelper.ExecuteDataTable(sqlwhere);
            if (tblRecord.Rows.Count > 0)
            {
                record.id = recordId;
                if (tblRecord.Rows[0]["cardId"] != DBNull.Value)
                {
                    record.cardId = tblRecord.Rows[0]["cardId"].ToString();
                }
                if (tblRecord.Rows[0]["endDate"] != DBNull.Value)
                {
                    record.endDate = Convert.ToDateTime(tblRecord.Rows[0]["endDate"]);
                }
                if (tblRecord.Rows[0]["userName"] != DBNull.Value)
                {
                    record.userName = tblRecord.Rows[0]["userName"].ToString();
                }
                record.houseId =Convert.ToInt32(tblRecord.Rows[0]["houseId"]);
                record.sno = tblRecord.Rows[0]["sno"].ToString();
                record.startDate = Convert.ToDateTime(tblRecord.Rows[0]["startDate"]);
                record.houseMoney = Convert.ToDecimal(tblRecord.Rows[0]["houseMoney"]);
                record.productMoney = Convert.ToDecimal(tblRecord.Rows[0]["productMoney"]);
                record.preferen = Convert.ToDecimal(tblRecord.Rows[0]["preferen"]);
                record.totalMoney = Convert.ToDecimal(tblRecord.Rows[0]["totalMoney"]);
                record.minimumMoney = Convert.ToDecimal(tblRecord.Rows[0]["minimumMoney"]);
                record.minimumMoneyCha = Convert.ToDecimal(tblRecord.Rows[0]["minimumMoneyCha"]);
                record.originalHouseMoney = Convert.ToDecimal(tblRecord.Rows[0]["originalHouseMoney"]);
                record.deposit = Convert.ToDecimal(tblRecord.Rows[0]["deposit"]);
                record.nightMoney = Convert.ToDecimal(tblRecord.Rows[0]["nightMoney"]);
                record.pay0 = Convert.ToDecimal(tblRecord.Rows[0]["pay0"]);
                record.pay1 = Convert.ToDecimal(tblRecord.Rows[0]["pay1"]);
                record.pay2 = Convert.ToDecimal(tblRecord.Rows[0]["pay2"]);
                record.pay3 = Convert.ToDecimal(tblRecord.Rows[0]["pay3"]);
                record.pay4 = Convert.ToDecimal(tblRecord.Rows[0]["pay4"]);
                record.pay5 = Convert.ToDecimal(tblRecord.Rows[0]["pay5"]);
                // checkoutTime and getScore are checked for NULL because a record that is not
                // checked out may lack them. The money columns above are read without a check.
                if (tblRecord.Rows[0]["checkoutTime"] != DBNull.Value)
                {
                    record.checkoutTime = Convert.ToDateTime(tblRecord.Rows[0]["checkoutTime"]);
                }
                if (tblRecord.Rows[0]["getScore"] != DBNull.Value)
                {
                    record.getScore = Convert.ToInt32(tblRecord.Rows[0]["getScore"]);
                }
                record.remark = tblRecord.Rows[0]["remark"].ToString();
            }
            return record;
        }
        /// <summary>
        /// 获取使用记录报表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="sort">时间或时长</param>
        /// <returns></returns>
        public List<UseRecordReport> GetRecordReport(DateTime startTime,DateTime endTime,int sort)
        {
            // The inner query sums, for each house and record, the seconds from beginTime to
            // endTime across that record's time slices. The outer query then adds these per house
            // and counts the records. For example, record A with slices of 600 and 300 seconds and
            // record B with 1200 seconds in house 5 give sec=2100, count=2.
            string strWhere ="select houseId,sum(sec) as sec,count(1) as count FROM"
                           +"(select tl.houseId,tl.recordId,sum(unix_timestamp(tl.endTime) -unix_timestamp(tl.beginTime)) as sec "
                           +"from timeslice tl left join houserecord hr on tl.recordId=hr.id"
                           +" where hr.state = 0 and hr.calState = 3 and hr.insertedTime < '" + endTime.ToString("yyyy-MM-dd HH:mm:ss") + "' and hr.insertedTime > '" + startTime.ToString("yyyy-MM-dd HH:mm:ss") + "'"
                           +"GROUP BY tl.houseId,tl.recordId) temp GROUP BY houseId";
            // sort 1 orders by total seconds, descending, and sort 2 by record count, descending.
            // Any other value adds no ORDER BY.
            if (sort > 0)
            {
                if (sort == 1)
                {
                    strWhere+=" order by sec desc";
                }
                if (sort == 2)
                {
                    strWhere+=" order by count desc";
                }
            }
            DataTable tblData = MySqlHelper.ExecuteDataTable(strWhere);

            List<UseRecordReport> reportList = new List<UseRecordReport>();
            for (int i = 0; i < tblData.Rows.Count; i++)
            {
                UseRecordReport item = new UseRecordReport();
                // The seconds total is read as a decimal and the count as an int.
                item.seconds = Convert.ToDecimal(tblData.Rows[i]["sec"]);
                item.houseId = tblData.Rows[i]["houseId"].ToString();
                item.num = Convert.ToInt32(tblData.Rows[i]["count"]);
                reportList.Add(item);
            }
            return reportList;
        }

        public System.Data.DataTable GetMoneyCensus(DateTime? startTime, DateTime? endTime, int userId)
        {
            // "where 1=1" lets each optional filter begin with " and". No state filter is applied,
            // so every record whose checkoutTime falls in range is summed.
            string strSql = "select sum(pay0) as pay0,sum(pay1) as pay1,sum(pay2) as pay2,sum(pay3) as pay3,sum(pay4) as pay4,sum(pay5) as pay5 from houserecord where 1=1 ";
            // A userId of 0 or less sums across all users.
            if (userId > 0)
            {
                strSql = strSql + " and userId=" + userId;
            }
            if (endTime != null)
            {
                strSql = strSql + " and checkoutTime<='" + endTime.Value.ToString ("yyyy-MM-dd HH:mm:ss")+ "'";
            }
            if (startTime != null)
            {
                strSql = strSql + " and checkoutTime>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            // The result has one row. Each sum is NULL when no record matches, because SQL SUM
            // over no rows yields NULL.
            return MySqlHelper.ExecuteDataTable(strSql);
        }


        /// <summary>
        /// 根据包间号获取上次使用记录
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public HouseRecord GetPrevRecordByHouseId(int houseId)
        {   
            // The lower time bound is the latest shift change recorded for this machine's MAC
            // address. If this machine has none, the latest shift of any machine is used.
            string macAddress=AppUtility.GetMACAddress();
            string sqlShift =string.Format("select * from shiftwork where mac='{0}' order by time desc limit 1",macAddress);
            System.Data.DataTable dataTable = MySqlHelper.ExecuteDataTable(sqlShift);
            if (dataTable.Rows.Count == 0)
            {
                sqlShift = "select * from shiftwork order by time desc limit 1";
                dataTable = MySqlHelper.ExecuteDataTable(sqlShift);
            }
            // With no shift rows at all, shiftTime stays null and the search covers all history up
            // to now.
            DateTime? shiftTime = null;
            DateTime endTime = DateTime.Now;
            if (dataTable.Rows.Count > 0)
            {
                shiftTime = Convert.ToDateTime(dataTable.Rows[0]["time"]);
            }
            HouseRecord record = null;

            // This finds the house's most recent checked-out record between the shift time and
            // now. CheckCanRevoke builds the same query, so the two methods agree on which record
            // is the revert candidate.
            string sql = "select * from houserecord where state = 0 and calState = 3 and houseId = " + houseId
               + " and checkoutTime<='" + endTime.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            if (shiftTime.HasValue)
            {
                sql = sql + " and checkoutTime>='" + shiftTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
            sql += " order by checkoutTime desc LIMIT 1 ";
            System.Data.DataTable tblData = MySqlHelper.ExecuteDataTable(sql);
            if (tblData.Rows.Count > 0)
            {
                record = new HouseRecord();
                record.sno = tblData.Rows[0]["sno"].ToString();
                record.id = Convert.ToInt32(tblData.Rows[0]["id"]);
                // A NULL card becomes an empty string rather than null.
                record.cardId = tblData.Rows[0]["cardId"] == DBNull.Value ? string.Empty : tblData.Rows[0]["cardId"].ToString();
                record.pay2 = Convert.ToDecimal(tblData.Rows[0]["pay2"]);
                record.houseId = Convert.ToInt32(tblData.Rows[0]["houseId"]);
                record.totalMoney = Convert.ToDecimal(tblData.Rows[0]["totalMoney"]);
                record.startDate = Convert.ToDateTime(tblData.Rows[0]["startDate"]);
                // startDate and endDate are read without a NULL check. CheckOrder writes both when
                // it checks out a record.
                record.endDate = Convert.ToDateTime(tblData.Rows[0]["endDate"]);
                record.checkoutTime = Convert.ToDateTime(tblData.Rows[0]["checkoutTime"]);
                if (tblData.Rows[0]["orderId"] != DBNull.Value)
                {
                    record.orderId = tblData.Rows[0]["orderId"].ToString();
                }
                if (tblData.Rows[0]["getScore"] != DBNull.Value)
                {
                    record.getScore = Convert.ToInt32(tblData.Rows[0]["getScore"]);
                }
            }
            return record;
        }

        /// <summary>
        /// Uses the same shift window and filter as GetPrevRecordByHouseId but selects only the id.
        /// It returns true when such a record exists, so a change to one query should be made to
        /// the other as well.
        /// </summary>
        public bool CheckCanRevoke(int houseId)
        {
            string macAddress = AppUtility.GetMACAddress();
            string sqlShift = string.Format("select * from shiftwork where mac='{0}' order by time desc limit 1", macAddress);
            System.Data.DataTable dataTable = MySqlHelper.ExecuteDataTable(sqlShift);
            if (dataTable.Rows.Count == 0)
            {
                sqlShift = "select * from shiftwork order by time desc limit 1";
                dataTable = MySqlHelper.ExecuteDataTable(sqlShift);
            }
            DateTime? shiftTime = null;
            DateTime endTime = DateTime.Now;
            if (dataTable.Rows.Count > 0)
            {
                shiftTime = Convert.ToDateTime(dataTable.Rows[0]["time"]);
            }
            string sql = "select id from houserecord where state = 0 and calState = 3 and houseId = " + houseId
               + " and checkoutTime<='" + endTime.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            if (shiftTime.HasValue)
            {
                sql = sql + " and checkoutTime>='" + shiftTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
            sql += " order by checkoutTime desc LIMIT 1 ";
            object val= MySqlHelper.ExecuteScalar(sql);
            // ExecuteScalar yields null or DBNull when no row matches. Both cases mean there is
            // nothing to revoke.
            return val != null && val != DBNull.Value;
        }

        public bool CheckCanUnion(int houseId)
        {
            // Counts pending union rows (ischeck=0) whose source record, in the `from` column,
            // belongs to this house.
            string sql = "select count(1) from houseunion hu left join houserecord hr on hu.`from` = hr.id where hu.ischeck = 0 and hr.houseId='" + houseId + "'";
            object val = MySqlHelper.ExecuteScalar(sql);
            // A pending union for the house returns false. The method returns true again once
            // UnionHouseCheck has marked those rows as checked.
            if (val != DBNull.Value && Convert.ToInt32(val) > 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 更新会员信息
        /// </summary>
        /// <param name="member"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public bool UpdateMemberInfo(Member member, int recordId)
        {
            // Escape returns null for a null field, and string concatenation turns null into empty
            // text, so a missing member field is stored as ''. The method returns true only when a
            // row with that id was changed.
            string sql = "update houseRecord set cardId='" + Escape(member.cardNo) + "',membName='" + Escape(member.name) + "',mobile='" + Escape(member.mobile) + "' where id=" + recordId;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 赠送时长
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="giveTime"></param>
        /// <returns></returns>
        public bool GiveTime(int recordId, int giveTime)
        {
            // The value is added to the stored giveTime, so repeated calls accumulate. A negative
            // giveTime lowers it.
            string sql = "update houserecord set giveTime=giveTime+" + giveTime + " where id=" + recordId;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 更新会员折扣标记
        /// </summary>
        /// <param name="isGroup"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public bool UpdateRecordIsGroup(bool isGroup, int recordId)
        {
            // The flag is stored as 1 or 0.
            string sql = "update houserecord set isGroup=" + (isGroup ? 1 : 0) + " where id=" + recordId;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 结账
        /// </summary>
        /// <returns></returns>
        public bool CheckOrder(HouseRecord record)
        {
            // Every write below uses this one connection and transaction. The checkout therefore
            // either commits as a whole or is rolled back in the catch.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand command = new MySqlCommand();
                command.Connection = conn;
                command.Transaction = trans;
                try
                {
                    #region 更新关台相关cmd
                    //更新计时关台相关信息
                    string strupdateTimerSlice = @"update timeslice set endTime='" + record.endDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "',isEnd=1 where isEnd = 0 && endTime is null && recordId=" + record.id;
                    command.CommandText = strupdateTimerSlice;
                    command.ExecuteNonQuery();

                    // Sets the room's state back to 0. isClear is reset only when
                    // ClearStateEnabled is on.
                    string strUpdateHouseState = "update houseinfo set state=0";
                    if (ConfigService.ClearStateEnabled)
                    {
                        strUpdateHouseState += ",isClear=0 ";
                    }
                    strUpdateHouseState += " where houseId=" + record.houseId;
                    command.CommandText = strUpdateHouseState;
                    command.ExecuteNonQuery();

                    // Writes the whole bill and moves the record into the checked-out state (0, 3)
                    // that the list, report and revoke queries filter on. Every amount comes from
                    // the passed record; none is recalculated here. startDate must be non-null.
                    string strUpdateHouseRecord = "update houseRecord set state=0,calState=3,cardId='" + Escape(record.cardId)
                        + "',membName='" + Escape(record.membName) + "',mobile='" + Escape(record.mobile) + "',useTime='" + Escape(record.useTime) + "',userId='" + record.userId + "',houseMoney='" + record.houseMoney
                        + "',originalHouseMoney='" + record.originalHouseMoney + "',productMoney='" + record.productMoney + "',totalMoney='" + record.totalMoney + "',startDate='" + record.startDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "',endDate='" + record.endDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "',getScore='" + record.getScore + "',pay0='" + record.pay0
                        + "',pay1='" + record.pay1 + "',pay2='" + record.pay2 + "',pay3='" + record.pay3 + "',pay4='" + record.pay4 + "',pay5='" + record.pay5 + "',minimumMoneyCha='" + record.minimumMoneyCha + "',minimumMoney='" + record.minimumMoney + "',preferen=" + record.preferen + ",remark='"
                        + Escape(record.remark) + "',checkoutTime='" + record.checkoutTime.ToString("yyyy-MM-dd HH:mm:ss") + "',nightMoney='" + record.nightMoney + "',isGroup='" + (record.isGroup ? "1" : "0") + "',killNum=" + record.killNum +
                        " where id=" + record.id;

                    command.CommandText = strUpdateHouseRecord;
                    command.ExecuteNonQuery();

                    Member member=null;
                    // The member is charged only when the card is not blank. If the card matches
                    // no member, member stays null, which skips both the charges and the member
                    // pricing below.
                    if (!String.IsNullOrEmpty(record.cardId) && record.cardId.Trim() != String.Empty)
                    {
                        MemberService memberService = new MemberService();
                       member = memberService.GetMember(record.cardId);
                        if (member != null)
                        {
                            // Consumption is total minus discount. For example, totalMoney 300
                            // with preferen 50 adds 250 to consumeMoney. getScore is added to the
                            // score and pay2 is deducted from the money balance. RevokeCheck
                            // undoes these with the opposite signs.
                            decimal money = record.totalMoney-record.preferen;
                            string sqlMember = @"update member set consumeMoney=consumeMoney+" + money + ",score=score+" + record.getScore + ",money=money-" + record.pay2 + ",lastConsumeTime='" + record.checkoutTime.ToString("yyyy-MM-dd HH:mm:ss") + "'";

                                sqlMember += " where cardNo='" + Escape(record.cardId) + "'";

                            command.CommandText = sqlMember;
                            command.ExecuteNonQuery();

                            // The count is reduced by killNum only for an isNum member that has a
                            // positive num and only when killNum is positive.
                            if (member.isNum && member.num > 0 && record.killNum > 0)
                            {
                                string strUpdateNum = "update member set num=num-" + record.killNum + " where cardNo='" + Escape(record.cardId) + "'";
                                command.CommandText = strUpdateNum;
                                command.ExecuteNonQuery();
                            }
                        }
                        
                    }
                    else
                    {
                       // With no card, a new Member object is used, so the level test below reads
                       // that object's default level.
                       member = new Member();
                    }

                    //如果是会员结账
                    if (member != null && member.level > 0 && !string.IsNullOrEmpty(record.orderId))
                    {
                        string strGetDetail = @"select od.detailId,od.count,od.price,od.productId,pt.prodType,pt.isTemp from orderdetail od 
                                                    left join productinfo pt on od.productId = pt.productId where od.isGive=0 and od.orderId={0}";

                        strGetDetail = string.Format(strGetDetail, record.orderId);
                        // The order details are read through MySqlHelper, not through the
                        // transaction's command, so this read happens outside the transaction.
                        DataTable dt = MySqlHelper.ExecuteDataTable(strGetDetail);
                        decimal price = 0;
                        decimal total = 0;
                        MemberRuleService ruleService = new MemberRuleService();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string strUpdatePrice = "update orderdetail set salePrice = {0} where detailId={1}";
                            string productId = dt.Rows[i]["productId"].ToString();
                            int typeId =Convert.ToInt32(dt.Rows[i]["prodType"]);
                            decimal oriPrice = Convert.ToDecimal(dt.Rows[i]["price"]);
                            Product p = new Product();
                            p.outPrice = oriPrice;
                            p.productId = productId;
                            p.typeId = typeId;
                            p.isTemp = Convert.ToBoolean(dt.Rows[i]["isTemp"]);
                            // Each non-gift line is repriced by MemberRuleService for the member's
                            // level. For example, if the rule gives 18 for a line with count 2,
                            // total grows by 36.
                            price = ruleService.GetProductPriceByMemberType(p, member.level);

                            strUpdatePrice = string.Format(strUpdatePrice, price, dt.Rows[i]["detailId"].ToString());
                            command.CommandText = strUpdatePrice;
                            command.ExecuteNonQuery();
                            total += price * Convert.ToInt32(dt.Rows[i]["count"]);
                        }

                        // The order total is replaced by the sum of the repriced lines. Gift lines
                        // (isGive=1) are left out, and an order with no such lines gets 0.
                        command.CommandText = "update `order` set totalMoney = " + total + " where orderId = "+ record.orderId;
                        command.ExecuteNonQuery();
                    }
                    #endregion
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Rollback undoes every statement run on the transaction so far, and the error
                    // is logged. A failure in conn.Open or BeginTransaction happens before the try
                    // block and reaches the caller instead.
                    trans.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 撤销结账
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool RevokeCheck(HouseRecord record)
        {
            #region  反结账
            // Reverses CheckOrder's writes in one transaction. There is no catch, so a failing
            // statement throws to the caller before Commit. The member adjustments use the amounts
            // in the passed record, so it must carry the values that were charged at checkout.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand command = new MySqlCommand();
                command.Connection = conn;
                command.Transaction = trans;

                // Reopens every ended slice of the record, not only the last one.
                string strupdateTimerSlice = @"update timeslice set endTime=null,isEnd=0 where isEnd = 1 && endTime<>'' && recordId=" + record.id;
                command.CommandText = strupdateTimerSlice;
                command.ExecuteNonQuery();

                string strUpdateHouseState = "update houseinfo set state=1 where houseId=" + record.houseId;

                command.CommandText = strUpdateHouseState;
                command.ExecuteNonQuery();

                // If startDate equals endDate, calState becomes 0 and startDate is cleared;
                // otherwise it becomes 1 and startDate is kept. For example, 20:00 to 20:00 gives
                // 0, and 20:00 to 22:30 gives 1. Both dates must be non-null.
                int calstate = record.startDate.Value == record.endDate.Value ? 0 : 1;

                // Resets every billing field to zero or empty and clears endDate, isUpload and
                // isShare. This puts the record back in the open state (state=1).
                string strUpdateHouseRecord = "update houseRecord set state=1,calState=" + calstate + ",useTime='',endDate=null,getScore=0,minimumMoney=0,minimumMoneyCha=0,originalHouseMoney=0,houseMoney=0,productMoney=0,totalMoney=0,pay0=0,pay1=0,pay2=0,pay3=0,pay4=0,pay5=0,preferen=0,remark='',isUpload=0,nightMoney=0,isShare=0 ";
                if (calstate == 0)
                {
                    strUpdateHouseRecord += ",startDate=null";
                }
                strUpdateHouseRecord += " where id=" + record.id;
                command.CommandText = strUpdateHouseRecord;
                command.ExecuteNonQuery();

                // Runs whenever cardId is non-empty. It subtracts (totalMoney - preferen) from
                // consumeMoney and getScore from the score, adds pay2 back to the balance and
                // resets isUpload.
                if (!string.IsNullOrEmpty(record.cardId))
                {
                    decimal money = record.totalMoney - record.preferen;
                    string strUpdateMemberInfo = "update member set isUpload=0,consumeMoney=consumeMoney-" + money + ",score=score-" + record.getScore + ",money=money+" + record.pay2 + " where cardNo='" + Escape(record.cardId) + "'";
                    command.CommandText = strUpdateMemberInfo;
                    command.ExecuteNonQuery();
                    if (record.killNum > 0)
                    {
                        // The count is restored only on cards with isNum=1.
                        command.CommandText = "update member set num=num+" + record.killNum + " where isNum=1 and cardNo='" + Escape(record.cardId) + "'";
                        command.ExecuteNonQuery();
                    }
                }
                //反结账
                if (!string.IsNullOrEmpty(record.orderId))
                {
                    // salePrice is reset to the list price for every line of the order, gift lines
                    // included. The new total counts only non-gift lines, at price times count.
                    string strUpdatePrice = "update `orderDetail` set salePrice=price where orderId=" + record.orderId;
                    string strSumPrice = "select sum(od.price*od.count) as totalMoney from orderdetail od where od.isGive=0 and od.orderId = " + record.orderId;

                    command.CommandText = strUpdatePrice;
                    command.ExecuteNonQuery();
                    command.CommandText = strSumPrice;
                    object val = command.ExecuteScalar();
                    // SUM gives NULL when the order has no non-gift lines, and the order total is
                    // then left unchanged.
                    if (val != null && val != DBNull.Value)
                    {
                        command.CommandText = "update `order` set totalMoney = " + val.ToString() + " where orderId=" + record.orderId;
                        command.ExecuteNonQuery();
                    }
                }
                trans.Commit();
                return true;
            }
            #endregion
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="ol"></param>
        public void LogOperation(OpeLog ol)
        {
            // The values are bound as MySqlParameter objects rather than concatenated into the SQL
            // text.
            string sql = "insert into opelog(time,userId,houseId,sno,logType,mac,remark) values(@time,@userId,@houseId,@sno,@logType,@mac,@remark)";
            List<MySqlParameter> lstParas = new List<MySqlParameter>();
            lstParas.Add( new MySqlParameter("@time", ol.time));
            lstParas.Add(new MySqlParameter("@userId", ol.userId));
            lstParas.Add(new MySqlParameter("@houseId", ol.houseId));
            lstParas.Add(new MySqlParameter("@sno", ol.sno));
            lstParas.Add(new MySqlParameter("@logType", ol.logType));
            lstParas.Add(new MySqlParameter("@mac", ol.mac));
            lstParas.Add(new MySqlParameter("@remark", ol.remark));
            MySqlHelper.ExecuteNonQuery(sql, lstParas.ToArray());
        }

        /// <summary>
        /// 获取操作日志
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="opType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<OpeLog> GetOpLogList(string keyword, int opType, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            // users is joined on users.userId here, whereas GetLoginLogList joins on users.id.
            string columns = " op.*,u.userName ";
            string sqlwhere = @" select {fields} from opelog op 
                                left join users u on op.userId=u.userId 
                                where 1=1 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                sqlwhere = sqlwhere + " and (u.userId='" + Escape(keyword) + "' or u.userName='" + Escape(keyword) + "')";
            }
            if (startTime != null)
            {
                sqlwhere = sqlwhere + " and op.time >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sqlwhere = sqlwhere + " and op.time <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
             // An opType of 0 or less returns every log type.
             if (opType > 0)
            {
                sqlwhere = sqlwhere + " and op.logType = " + opType;
            }
             object obj = MySqlHelper.ExecuteScalar(sqlwhere.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(obj);
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sqlwhere = sqlwhere + " order by op.time desc ";
            sqlwhere = sqlwhere + " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            DataTable table = MySqlHelper.ExecuteDataTable(sqlwhere.Replace("{fields}", columns));
            // The names are looked up by logType position, and position 0 is empty. A logType
            // outside 0 to 7 throws IndexOutOfRangeException at the lookup below.
            string[] arrOpType = new string[] { "", "反结账", "提权优惠", "取消开台","修改计时", "修改时间", "修改会员余额", "删除会员" };


            List<OpeLog> records = new List<OpeLog>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                OpeLog log = new OpeLog();
                log.time =Convert.ToDateTime( table.Rows[i]["time"]);
                log.userId =table.Rows[i]["userId"].ToString();
                // When the join finds no user, DBNull.ToString gives an empty name.
                log.userName =table.Rows[i]["userName"].ToString();
                log.houseId =table.Rows[i]["houseId"].ToString();
                log.sno =table.Rows[i]["sno"].ToString();
                log.logType =Convert.ToInt32( table.Rows[i]["logType"]);
                log.logTypeName = arrOpType[log.logType];
                log.mac =table.Rows[i]["mac"].ToString();
                log.remark = table.Rows[i]["remark"].ToString();
                records.Add(log);
            }
            return records;
        }

        /// <summary>
        /// Uses the same count-then-page steps as GetRecordList but returns the raw table.
        /// users.userId appears as loginName alongside userName.
        /// </summary>
        public DataTable GetLoginLogList(string keyword,  DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            string columns = " op.*,u.userId as loginName,u.userName ";
            string sqlwhere = @" select {fields} from loginlog op 
                                left join users u on op.userId=u.id 
                                where 1=1 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                sqlwhere = sqlwhere + " and (u.userId='" + Escape(keyword) + "' or u.userName='" + Escape(keyword) + "')";
            }
            if (startTime != null)
            {
                sqlwhere = sqlwhere + " and op.time >= '" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sqlwhere = sqlwhere + " and op.time <= '" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }
          
            object obj = MySqlHelper.ExecuteScalar(sqlwhere.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(obj);
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sqlwhere = sqlwhere + " order by op.time desc ";
            sqlwhere = sqlwhere + " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            DataTable table = MySqlHelper.ExecuteDataTable(sqlwhere.Replace("{fields}", columns));
            return table;
        }

        /// <summary>
        /// The argument is the id of the target record. The method lists the pending unions merging
        /// into it, each with its source record's details, house name, house type and user name.
        /// </summary>
        public DataTable GetUnionRecord(int record)
        {
            string strSql = @"select hr.id as recordId,h.houseName,hr.totalMoney,hu.time,u.userName,ht.typeName,hr.* from houseunion hu 
                                left join houserecord hr on hu.from = hr.id
                                left join houseinfo h on hr.houseId = h.houseId left join housetype ht on h.houseType = ht.typeId left join users u on hr.userId = u.id where hu.ischeck=0 and hu.to = " + record;
            DataTable dt = MySqlHelper.ExecuteDataTable(strSql);
            return dt;
        }

        public bool UnionHouseCheck(int recordId)
        {
            // Marks every union row that targets the record as checked. Those rows then drop out
            // of GetUnionRecord and stop blocking CheckCanUnion for their source houses. Returns
            // true if any row changed.
            string strSql = "update houseunion set ischeck = 1 where `to` = '" + recordId + "'";
            return MySqlHelper.ExecuteNonQuery(strSql) > 0;
        }

        /// <summary>
        /// A null value passes through as null. Otherwise the connector's EscapeString escapes
        /// characters such as quotes and backslashes, so the value can sit inside the single-quoted
        /// literals built above. Numbers and dates are appended without it.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
    }
}
