/*
 * Reads and writes rows of the MySQL member table: single inserts and updates, a bulk import from
 * a DataTable, a paged search that joins usage and debt totals, balance, score, card and state
 * changes, and point exchanges. FillMemberList turns result tables into Member objects, and the
 * list, birthday and lookup methods all go through it. Many of the writes set isUpload to 0, which
 * marks the row as not yet synced; GetMemberTable can filter on that flag and
 * UpdateMemberUploadState sets it explicitly. Text that is pasted into SQL strings goes through
 * EscapeSql, while other statements bind MySqlParameter values. The class holds no state, and each
 * call runs its own statements through MySqlHelper or a connection it opens itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using Fendanor.Model;
using Fendanor.Utility;

namespace Fendanor.Data
{
    /// <summary>
    /// 会员资料数据处理类
    /// </summary>
    public class MemberService
    {
        /// <summary>
        /// 新增会员信息
        /// </summary>
        /// <param name="member">会员信息对象</param>
        /// <returns></returns>
        public bool InsertMember(Member member)
        {
            // Starts as false so that the exception path and a zero-row insert both report
            // failure.
            bool result = false;
            try
            {
                // Parameters bind by name, not by position, so the order in which parameterList is
                // filled need not follow the column order here. Every @name in the statement must
                // still have a matching parameter.
                string sql = "insert into member(cardNo,pwd,name,gender,birthday,level,mobile,score,regTime,consumeMoney,lastConsumeTime,";
                sql += "state,money,isDebt,debtMoney,remark,isUpload,overTime,isNum,num,header) values(@cardNo,@pwd,@name,@gender,@birthday,@level,@mobile,@score,@regTime,@consumeMoney,@lastConsumeTime,";
                sql += "@state,@money,@isDebt,@debtMoney,@remark,@isUpload,@overTime,@isNum,@num,@header)";

                List<MySqlParameter> parameterList = new List<MySqlParameter>();
                parameterList.Add(new MySqlParameter("@cardNo", member.cardNo));
                parameterList.Add(new MySqlParameter("@pwd", member.pwd));
                parameterList.Add(new MySqlParameter("@name", member.name));
                parameterList.Add(new MySqlParameter("@gender", member.gender));
                parameterList.Add(new MySqlParameter("@birthday", member.birthday));
                parameterList.Add(new MySqlParameter("@level", member.level));
                parameterList.Add(new MySqlParameter("@mobile", member.mobile));
                parameterList.Add(new MySqlParameter("@score", member.score));
                parameterList.Add(new MySqlParameter("@regTime", member.regTime));
                parameterList.Add(new MySqlParameter("@consumeMoney", member.consumeMoney));
                // A null nullable date is sent as DBNull.Value so the column receives SQL NULL
                // instead of a default date.
                if (member.lastConsumeTime != null)
                {
                    parameterList.Add(new MySqlParameter("@lastConsumeTime", member.lastConsumeTime.Value));
                }
                else
                {
                    parameterList.Add(new MySqlParameter("@lastConsumeTime", DBNull.Value));
                }
                if (member.overTime != null)
                {
                    parameterList.Add(new MySqlParameter("@overTime", member.overTime.Value));
                }
                else
                {
                    parameterList.Add(new MySqlParameter("@overTime", DBNull.Value));
                }
                parameterList.Add(new MySqlParameter("@state", member.state));
                parameterList.Add(new MySqlParameter("@money", member.money));
                parameterList.Add(new MySqlParameter("@isDebt", member.isDebt));
                parameterList.Add(new MySqlParameter("@debtMoney", member.debtMoney));
                parameterList.Add(new MySqlParameter("@remark", member.remark));
                // The booleans are sent as the integers 1 and 0.
                parameterList.Add(new MySqlParameter("@isUpload", member.isUpload ? 1 : 0));
                parameterList.Add(new MySqlParameter("@isNum", member.isNum ? 1 : 0));
                parameterList.Add(new MySqlParameter("@num", member.num));
                // Null and empty headers are both stored as an empty string.
                parameterList.Add(new MySqlParameter("@header", string.IsNullOrEmpty(member.header) ? string.Empty : member.header));
                // Success means at least one row was affected, judged by the count that
                // ExecuteNonQuery returns.
                result = MySqlHelper.ExecuteNonQuery(sql, parameterList.ToArray()) > 0;
            }
            catch (Exception ex)
            {
                result = false;
                // Every exception is logged and turned into false. Callers see the same result for
                // a database error as for a rejected row.
                AppUtility.LogError(this.GetType(), ex);
            }

            return result;
        }

        /// <summary>
        /// 修改会员信息
        /// </summary>
        /// <param name="member">会员信息对象</param>
        /// <returns></returns>
        public bool UpdateMember(Member member)
        {
            bool result = false;
            try
            {
                // An id of 0 is treated as a record that has not been saved yet. It is inserted
                // only when no row already uses its cardNo. If the card number is taken, the
                // method returns false and changes nothing.
                if (member.id == 0)
                {

                    string cardNoCheck = "select count(1) from member where cardNo='" + EscapeSql(member.cardNo) + "'";
                    object objExist = MySqlHelper.ExecuteScalar(cardNoCheck);
                    // A null or DBNull scalar is treated like a count of 0, so the insert goes
                    // ahead.
                    if (objExist == null || objExist == DBNull.Value || Convert.ToInt32(objExist) == 0)
                    {
                        result = InsertMember(member);
                    }
                    return result;
                }

                // Every editable column is written from the object, including isUpload, but
                // regTime is left unchanged. No row is updated when id matches nothing, and the
                // method then returns false.
                string sql = "update member set cardNo=@cardNo,pwd=@pwd,name=@name,gender=@gender,birthday=@birthday,level=@level,mobile=@mobile,score=@score,";
                sql += "state=@state,money=@money,remark=@remark,consumeMoney=@consumeMoney,lastConsumeTime=@lastConsumeTime,isDebt=@isDebt,debtMoney=@debtMoney,isUpload=@isUpload,overTime=@overTime,isNum=@isNum,num=@num,header=@header where id=@id";

                List<MySqlParameter> parameterList = new List<MySqlParameter>();
                parameterList.Add(new MySqlParameter("@cardNo", member.cardNo));
                parameterList.Add(new MySqlParameter("@pwd", member.pwd));
                parameterList.Add(new MySqlParameter("@name", member.name));
                parameterList.Add(new MySqlParameter("@gender", member.gender));
                parameterList.Add(new MySqlParameter("@birthday", member.birthday));
                parameterList.Add(new MySqlParameter("@level", member.level));
                parameterList.Add(new MySqlParameter("@mobile", member.mobile));
                parameterList.Add(new MySqlParameter("@score", member.score));
                parameterList.Add(new MySqlParameter("@state", member.state));
                parameterList.Add(new MySqlParameter("@money", member.money));
                parameterList.Add(new MySqlParameter("@consumeMoney", member.consumeMoney));
                if (member.lastConsumeTime != null)
                {
                    parameterList.Add(new MySqlParameter("@lastConsumeTime", member.lastConsumeTime.Value));
                }
                else
                {
                    parameterList.Add(new MySqlParameter("@lastConsumeTime", DBNull.Value));
                }
                parameterList.Add(new MySqlParameter("@isDebt", member.isDebt));
                parameterList.Add(new MySqlParameter("@debtMoney", member.debtMoney));
                parameterList.Add(new MySqlParameter("@remark", member.remark));
                parameterList.Add(new MySqlParameter("@isUpload", member.isUpload ? 1 : 0));
                if (member.overTime != null)
                {
                    parameterList.Add(new MySqlParameter("@overTime", member.overTime.Value));
                }
                else
                {
                    parameterList.Add(new MySqlParameter("@overTime", DBNull.Value));
                }
                parameterList.Add(new MySqlParameter("@isNum", member.isNum ? 1 : 0));
                parameterList.Add(new MySqlParameter("@num", member.num));
                parameterList.Add(new MySqlParameter("@id", member.id));
                parameterList.Add(new MySqlParameter("@header", string.IsNullOrEmpty(member.header) ? string.Empty : member.header));
                result = MySqlHelper.ExecuteNonQuery(sql, parameterList.ToArray()) > 0;
            }
            catch (Exception ex)
            {
                result = false;
                AppUtility.LogError(this.GetType(), ex);
            }

            return result;
        }

        /// <summary>
        /// 获取会员列表
        /// </summary>
        /// <param name="cardNo">卡号(模糊)</param>
        /// <param name="mobile">手机(模糊)</param>
        /// <param name="name">名称(模糊)</param>
        /// <param name="birthday">生日</param>
        /// <param name="mtId">会员类型Id</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="totalCount">数据总数</param>
        /// <returns></returns>
        public List<Member> GetMemberList(string cardNo, string mobile, string name, DateTime? birthday, bool isUpload, int mtId, int pageIndex, int pageSize, out int totalCount)
        {
            // totalCount receives the count of every matching row before paging, while the list
            // holds only the requested page. Passing isUpload as true restricts the result to rows
            // whose isUpload is 0.
            DataTable dt = GetMemberTable(cardNo, mobile, name, birthday, isUpload, mtId, pageIndex, pageSize, out totalCount);
            List<Member> memberList = new List<Member>();
            // The list created on the line above is replaced by the one FillMemberList returns.
            memberList = FillMemberList(dt);

            return memberList;
        }

        public List<Member> GetMemberByBirthday(DateTime dt)
        {
            // Matches by month and day and ignores the year. For a date of 5 March, only rows with
            // MONTH = 3 and DAYOFMONTH = 5 are returned. None of the joined columns are selected,
            // so mtName, useCount and killNum keep their defaults and dmoney is 0.
            string sql = "select * from member where MONTH(birthday) = '"+dt.Month+"' and DAYOFMONTH(birthday) = '"+dt.Day+"'";
            DataTable table = MySqlHelper.ExecuteDataTable(sql);
            return FillMemberList(table);
        }

        /// <summary>
        /// 填充会员信息列表
        /// </summary>
        /// <param name="dt">会员信息表</param>
        /// <returns></returns>
        private List<Member> FillMemberList(DataTable dt)
        {
            // Maps each row to a Member. The base member columns must exist. A NULL in a converted
            // column such as birthday or score makes Convert throw InvalidCastException. An empty
            // table gives an empty list.
            List<Member> memberList = new List<Member>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Member member = new Member();
                member.id = Convert.ToInt32(dt.Rows[i]["id"]);
                member.cardNo = dt.Rows[i]["cardNo"].ToString();
                member.pwd = dt.Rows[i]["pwd"].ToString();
                member.name = dt.Rows[i]["name"].ToString();
                member.gender = Convert.ToInt32(dt.Rows[i]["gender"]);
                member.birthday = Convert.ToDateTime(dt.Rows[i]["birthday"]);
                member.level = Convert.ToInt32(dt.Rows[i]["level"]);
                member.mobile = dt.Rows[i]["mobile"].ToString();
                member.score = Convert.ToInt32(dt.Rows[i]["score"]);
                member.regTime = Convert.ToDateTime(dt.Rows[i]["regTime"]);
                member.consumeMoney = Convert.ToDecimal(dt.Rows[i]["consumeMoney"]);
                // lastConsumeTime and overTime stay null when the column holds SQL NULL.
                if (dt.Rows[i]["lastConsumeTime"] != DBNull.Value)
                {
                    member.lastConsumeTime = Convert.ToDateTime(dt.Rows[i]["lastConsumeTime"]);
                }
                if (dt.Rows[i]["overTime"] != DBNull.Value)
                {
                    member.overTime = Convert.ToDateTime(dt.Rows[i]["overTime"]);
                }
                member.state = Convert.ToInt32(dt.Rows[i]["state"]);
                member.money = Convert.ToDecimal(dt.Rows[i]["money"]);
                member.isDebt = Convert.ToBoolean(dt.Rows[i]["isDebt"]);
                member.debtMoney = Convert.ToDecimal(dt.Rows[i]["debtMoney"]);
                member.remark = dt.Rows[i]["remark"].ToString();
                member.isNum = Convert.ToBoolean(dt.Rows[i]["isNum"]);
                member.num = Convert.ToInt32(dt.Rows[i]["num"]);
                member.header = dt.Rows[i]["header"].ToString();
                member.isUpload = Convert.ToBoolean(dt.Rows[i]["isUpload"]);
                // These columns appear only in the joined query from GetMemberTable. Checking the
                // column first lets the same mapper handle plain select * results.
                if (dt.Columns["mtName"] != null && dt.Rows[i]["mtName"] != DBNull.Value)
                {
                    member.mtName = dt.Rows[i]["mtName"].ToString();
                }
                if (dt.Columns["useCount"] != null && dt.Rows[i]["useCount"] != DBNull.Value)
                {
                    member.useCount = Convert.ToInt32(dt.Rows[i]["useCount"].ToString());
                }
                if (dt.Columns["killNum"] != null && dt.Rows[i]["killNum"] != DBNull.Value)
                {
                    member.killNum = Convert.ToInt32(dt.Rows[i]["killNum"].ToString());
                }
                // dmoney becomes the debt total minus the cleared total. For example, a dmoney of
                // 300 and a cmoney of 120 store 180, and a missing side counts as 0.
                decimal dmoney = 0;
                decimal cmoney = 0;
                if (dt.Columns["dmoney"] != null && dt.Rows[i]["dmoney"] != DBNull.Value)
                {
                    dmoney = Convert.ToDecimal(dt.Rows[i]["dmoney"].ToString());
                }
                if (dt.Columns["cmoney"] != null && dt.Rows[i]["cmoney"] != DBNull.Value)
                {
                    cmoney = Convert.ToDecimal(dt.Rows[i]["cmoney"].ToString());
                }
                member.dmoney = dmoney - cmoney;
                memberList.Add(member);
            }

            return memberList;
        }

        /// <summary>
        /// 卡充值
        /// </summary>
        /// <param name="money">充值金额</param>
        /// <param name="id">充值卡id</param>
        /// <returns></returns>
        public bool RechargeMoney(decimal money, int id)
        {
            // The amount is added to the stored balance in SQL rather than replacing it. For
            // example, 50 on a balance of 100 gives 150. The row is also marked unsynced, and
            // exceptions are not caught here.
            string sql = "update member set isUpload=0,money=money+@money where id=@id";
            return MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { 
            new MySqlParameter("@money",money),
            new MySqlParameter("@id",id)
            }) > 0;
        }

        public bool UpdateMemberMoney(string cardNo, decimal money)
        {
            // Sets the balance to an absolute value for every row with this card number. The
            // isUpload flag is left as it is.
            string sql = "update member set money = " + money + " where cardNo = '" + EscapeSql(cardNo) + "';";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 补换卡
        /// </summary>
        /// <param name="cardNo">新卡号</param>
        /// <param name="id">会员卡id</param>
        /// <returns></returns>
        public bool UpdateMmeberCard(string cardNo, int id)
        {
            // Replaces the card number on one row and marks it unsynced. No duplicate check is
            // made here; ExistsMember(cardNo, id) answers that question.
            string sql = "update member set isUpload=0,cardNo=@cardNo where id=@id";
            return MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { 
            new MySqlParameter("@cardNo",cardNo),
            new MySqlParameter("@id",id)
            }) > 0;
        }

        /// <summary>
        /// 获取会员列表表
        /// </summary>
        /// <param name="cardNo">卡号(模糊)</param>
        /// <param name="mobile">手机(模糊)</param>
        /// <param name="name">名称(模糊)</param>
        /// <param name="birthday">生日</param>
        /// <param name="mtId">会员类型Id</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="totalCount">数据总数</param>
        /// <returns></returns>
        public DataTable GetMemberTable(string cardNo, string mobile, string name, DateTime? birthday, bool noSync, int mtId, int pageIndex, int pageSize, out int totalCount)
        {
            // The {fields} placeholder in the query is filled twice: once with count(1) for the
            // total and once with the column list for the page.
            totalCount = 0;
            // The ifnull calls turn members with no usage, debt or clearing rows into zeros
            // instead of NULLs.
            string fields = " m.*,mt.mtName,ifnull(h.useCount,0) as useCount,ifnull(h.killNum,0) as killNum,ifnull(d.dmoney,0) as dmoney,ifnull(dc.cmoney,0) as cmoney ";
            // h counts houserecord rows and sums killNum per cardId, matched to the member's
            // cardNo. d sums debt per member, and dc sums the six pay columns of the clearing
            // records. Each subquery is grouped by its key, so it gives at most one row per
            // member. The "where 1=1" lets every filter below be appended with a leading "and".
            string sql = @"select {fields} from member m left join memberRule mt on m.level = mt.id
                            left join (select cardId,COUNT(1) as useCount,sum(killNum) as killNum from houserecord where cardId<>'' and cardId is not NULL group by cardId) h on m.cardNo = h.cardId
                            left join (select memberId as mid,sum(money) as dmoney from debtrecord group by memberId) d on m.id = d.mid
                            left join (select memberId as mid,(sum(pay0)+sum(pay1)+sum(pay2)+sum(pay3)+sum(pay4)+sum(pay5)) as cmoney from debtclearrecord group by memberId) dc on m.id = dc.mid
                            where 1=1";
            DataTable table = new DataTable();
            if (!string.IsNullOrEmpty(cardNo))
            {
                // cardNo, name and mobile are substring matches. For example, "12" matches "0123"
                // and "1200".
                sql += " and m.cardNo like '%" + EscapeSql(cardNo) + "%' ";
            }
            if (!string.IsNullOrEmpty(name))
            {
                sql += " and m.name like '%" + EscapeSql(name) + "%' ";
            }
            if (!string.IsNullOrEmpty(mobile))
            {
                sql += " and m.mobile like '%" + EscapeSql(mobile) + "%' ";
            }
            if (birthday != null)
            {
                sql += " and MONTH(m.birthday) = '" + birthday.Value.Month + "' and DAYOFMONTH(m.birthday) = '" + birthday.Value.Day + "'";
            }
            if (mtId > 0)
            {
                // level is compared against the member type id given in mtId, and a value of 0 or
                // less means no type filter.
                sql += " and level = " + mtId;
            }
            if (noSync)
            {
                sql += " and m.isUpload = 0 ";
            }
            // The count runs before the limit is appended, so totalCount covers all filtered rows.
            object objMTCount = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(objMTCount);
            // A page index of 0 is treated as page 1. Page 3 with a pageSize of 20 gives "limit
            // 40,20".
            if (pageIndex == 0)
                pageIndex = 1;
            sql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;
            table = MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields));

            return table;
        }

        /// <summary>
        /// 兑换积分
        /// </summary>
        /// <param name="er"></param>
        /// <returns></returns>
        public bool ExchangeScore(ExchangeRecord er)
        {
            // All statements share one connection and transaction, so the score deduction, the
            // exchange record and the stock changes are committed or rolled back together.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    //更新积分
                    string sql = "update member set isUpload=0,score=score-" + er.score;
                    // With no product involved, the points are turned into money at
                    // ConfigService.RuleScoreExchangeMoney points per unit and truncated to an
                    // integer. For example, 250 points at a rate of 100 gives 2.5, and 2 is added.
                    // A rate of 0 throws DivideByZeroException, which rolls everything back.
                    if (er.proNum == 0 && string.IsNullOrEmpty(er.proId))//非兑换商品
                    {
                        decimal convertMoney = er.score / (decimal)ConfigService.RuleScoreExchangeMoney;
                        sql += ",money=money+" + (int)convertMoney;
                    }
                    sql += " where id=" + er.mid;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    //插入兑换记录
                    string sqlInsert = "insert into exchangeRecord(mid,score,remark,time,userId,proId,proNum) values("
                        + er.mid + "," + er.score + ",'" + EscapeSql(er.remark) + "','" + er.time.ToString("yyyy-MM-dd HH:mm:ss") + "'," + er.userId + ",'" + EscapeSql(er.proId) + "'," + er.proNum + ")";
                    cmd.CommandText = sqlInsert;
                    cmd.ExecuteNonQuery();
                    //减少库存
                    if (er.isStore)
                    {
                        // Product stock drops by proNum, and each linked material drops by matNum
                        // times proNum. For example, a matNum of 2 with a proNum of 3 removes 6.
                        string sqlStore = "update productInfo set stor=stor-" + er.proNum + " where productId='" + EscapeSql(er.proId) + "'";
                        cmd.CommandText = sqlStore;
                        cmd.ExecuteNonQuery();

                        //减少物料库存
                        MaterialService msrv = new MaterialService();
                        List<ProductMaterial> pmList = msrv.GetProductMaterial(er.proId);
                        foreach (ProductMaterial pm in pmList)
                        {
                            string sqlMat = "update materials set stor=stor-" + pm.matNum * er.proNum + " where id=" + pm.matId;
                            cmd.Parameters.Clear();
                            cmd.CommandText = sqlMat;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // The method returns true after commit, even if the member update matched no
                    // row.
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure undoes every statement already run in this exchange before
                    // logging and returning false.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }

            }
        }

        /// <summary>
        /// 修改会员状态
        /// </summary>
        /// <param name="state">状态</param>
        /// <param name="id">会员id</param>
        /// <returns></returns>
        public bool UpdateMemberState(int state, int id)
        {
            // Sets the state value as given and marks the row unsynced.
            string sql = "update member set isUpload=0,state=@state where id=@id";
            return MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { 
            new MySqlParameter("@state",state),
            new MySqlParameter("@id",id)
            }) > 0;
        }

        /// <summary>
        /// 删除会员信息
        /// </summary>
        /// <param name="id">会员编号</param>
        /// <returns></returns>
        public bool DeleteMember(int id)
        {
            // Removes only the member row. Nothing here touches records in other tables that refer
            // to it.
            string sql = "delete from member where id=" + id;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 获取会员记录
        /// </summary>
        /// <param name="keyword">会员卡号或电话</param>
        /// <returns></returns>
        public Member GetMember(string keyword)
        {
            // The keyword must equal either the card number or the mobile number exactly. When
            // several rows match, the first row returned is used. When none match, the result is
            // null.
            string sql = "select * from member where cardNo = '" + EscapeSql(keyword) + "' or mobile = '" + EscapeSql(keyword) + "'";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<Member> mList = FillMemberList(dt);
            if (mList.Count > 0)
            {
                return mList[0];
            }
            return null;
        }

        /// <summary>
        /// 验证会员记录是否存在
        /// </summary>
        /// <param name="cardNo">会员卡号</param>
        /// <param name="id">会员id 非必填，当为0时不验证id是否存在</param>
        /// <returns></returns>
        public bool ExistsMember(string cardNo, int id)
        {
            // Rows with the given id are excluded, so a member being edited does not collide with
            // its own card number. Passing 0 checks every row unless a row with id 0 exists.
            string sql = "select count(1) from member where cardNo='" + EscapeSql(cardNo) + "' and id <> " + id + "";
            object obj = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// Zeroes the score of every member and marks all of them unsynced. It returns false only
        /// when no row was affected, for example on an empty table.
        /// </summary>
        public bool ClearMemberScore()
        {
            string sql = "update member set isUpload=0,score=0 ";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// With no defaultNo, the last four characters of MAX(cardNo) are added to 10001 and the
        /// last four digits of the sum are kept. A maximum of "0123" gives 10124, then "0124", then
        /// 124, while an empty table gives 1. With a defaultNo, that value is parsed and
        /// incremented, and a non-numeric value throws. MAX compares the card numbers as strings.
        /// </summary>
        public string GetNewCardNo(string defaultNo)
        {
            string maxNo = defaultNo;
            if (string.IsNullOrEmpty(defaultNo))
            {
                string sql = "select cast(right(10001+IFNULL(right(MAX(cardNo),4),0),4) as unsigned) from member";
                object o = MySqlHelper.ExecuteScalar(sql);
                maxNo = o.ToString();
            }

            int newNo = Convert.ToInt32(maxNo);
            if (!string.IsNullOrEmpty(defaultNo))
            {
                newNo++;
            }
            // Numbers containing a 4 or a 7 are skipped. From 124, the loop tries 125, 126 and 127
            // and settles on 128.
            while (true)
            {
                //含4或7的号码丢弃
                if (newNo.ToString().IndexOf('4') > -1 || newNo.ToString().IndexOf('7') > -1)
                {
                    newNo++;
                }
                else
                {
                    break;
                }
            }
            // The number is padded to at least four digits, so 128 becomes "0128".
            return newNo.ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// Imports every table row in one transaction. Rows with an id update that member, and rows
        /// without one are inserted. One failing row rolls back the whole batch and the method
        /// returns false.
        /// </summary>
        public bool InsertOrUpdateMember(DataTable dt)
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
                    string insertSql = "insert into member(cardNo,pwd,name,gender,birthday,level,mobile,score,regTime,consumeMoney,lastConsumeTime,";
                    insertSql += "state,money,isDebt,debtMoney,remark,isUpload,overTime,isNum,num,header) values(@cardNo,@pwd,@name,@gender,@birthday,@level,@mobile,@score,@regTime,@consumeMoney,@lastConsumeTime,";
                    // Inserted rows always get isUpload 0, whatever the table holds.
                    insertSql += "@state,@money,@isDebt,@debtMoney,@remark,0,@overTime,@isNum,@num,@header)"; //新增后把上传状态改为未同步

                    string updateSql = "update member set cardNo=@cardNo,pwd=@pwd,name=@name,gender=@gender,birthday=@birthday,level=@level,mobile=@mobile,score=@score,";
                    // An update leaves regTime, consumeMoney, lastConsumeTime, isDebt, debtMoney
                    // and header unchanged, even though parameters are built for some of them.
                    updateSql += "state=@state,money=@money,remark=@remark,isUpload=0,overTime=@overTime,isNum=@isNum,num=@num where id=@id";

                    string sql = string.Empty;
                    // The generated card number carries over between rows. The first blank row
                    // queries the table, and each later blank row continues from the previous
                    // number. For example, 0128 is followed by 0129.
                    string cardNo = string.Empty;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        sql = insertSql;
                        //会员卡号
                        if (dt.Rows[i]["cardNo"] == null || dt.Rows[i]["cardNo"] == DBNull.Value || dt.Rows[i]["cardNo"].ToString().Trim() == string.Empty)
                        {
                            cardNo = GetNewCardNo(cardNo);
                            // The generated number is written back into the caller's DataTable.
                            dt.Rows[i]["cardNo"] = cardNo;
                        }
                        List<MySqlParameter> parameterList = new List<MySqlParameter>();
                        parameterList.Add(new MySqlParameter("@cardNo", dt.Rows[i]["cardNo"]));
                        parameterList.Add(new MySqlParameter("@pwd", dt.Rows[i]["pwd"]));
                        parameterList.Add(new MySqlParameter("@name", dt.Rows[i]["name"]));
                        parameterList.Add(new MySqlParameter("@gender", dt.Rows[i]["gender"]));
                        parameterList.Add(new MySqlParameter("@birthday", dt.Rows[i]["birthday"]));
                        parameterList.Add(new MySqlParameter("@level", dt.Rows[i]["level"]));
                        // A null mobile value is bound as an empty string.
                        parameterList.Add(new MySqlParameter("@mobile", dt.Rows[i]["mobile"] == null ? string.Empty : dt.Rows[i]["mobile"].ToString()));
                        parameterList.Add(new MySqlParameter("@score", dt.Rows[i]["score"]));
                        parameterList.Add(new MySqlParameter("@regTime", dt.Rows[i]["regTime"]));
                        parameterList.Add(new MySqlParameter("@consumeMoney", dt.Rows[i]["consumeMoney"]));
                        //最后消费时间
                        if (dt.Rows[i]["lastConsumeTime"] != null && dt.Rows[i]["lastConsumeTime"] != DBNull.Value && dt.Rows[i]["lastConsumeTime"].ToString().Trim() != string.Empty)
                        {
                            parameterList.Add(new MySqlParameter("@lastConsumeTime", dt.Rows[i]["lastConsumeTime"]));
                        }
                        else
                        {
                            parameterList.Add(new MySqlParameter("@lastConsumeTime", DBNull.Value));
                        }
                        //截止时间
                        if (dt.Rows[i]["overTime"] != null && dt.Rows[i]["overTime"] != DBNull.Value && dt.Rows[i]["overTime"].ToString().Trim() != string.Empty)
                        {
                            parameterList.Add(new MySqlParameter("@overTime", dt.Rows[i]["overTime"]));
                        }
                        else
                        {
                            parameterList.Add(new MySqlParameter("@overTime", DBNull.Value));
                        }
                        parameterList.Add(new MySqlParameter("@state", dt.Rows[i]["state"]));
                        parameterList.Add(new MySqlParameter("@money", dt.Rows[i]["money"]));
                        // Only text equal to "true", in any case, becomes "1". Every other value,
                        // including DBNull, becomes "0".
                        parameterList.Add(new MySqlParameter("@isDebt", dt.Rows[i]["isDebt"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameterList.Add(new MySqlParameter("@debtMoney", dt.Rows[i]["debtMoney"]));
                        parameterList.Add(new MySqlParameter("@isNum", dt.Rows[i]["isNum"].ToString().ToLower() == "true" ? "1" : "0"));
                        parameterList.Add(new MySqlParameter("@num", dt.Rows[i]["num"]));
                        parameterList.Add(new MySqlParameter("@remark", dt.Rows[i]["remark"]));
                        // The presence of an id chooses the update statement. The header parameter
                        // is added only for inserts, because only the insert statement uses it.
                        if (dt.Rows[i]["id"] != null && dt.Rows[i]["id"] != DBNull.Value)
                        {
                            sql = updateSql;
                            parameterList.Add(new MySqlParameter("@id", dt.Rows[i]["id"]));
                        }
                        else
                        {
                            parameterList.Add(new MySqlParameter("@header", string.Empty));
                        }

                        cmd.CommandText = sql;
                        // The command object is reused for every row, so the previous row's
                        // parameters must be removed before the new ones are added.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(parameterList.ToArray());
                        cmd.ExecuteNonQuery();
                    }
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

        public bool UpdateMemberUploadState(int state, string cardNo)
        {
            // An empty or null cardNo leaves off the where clause and sets the flag on every
            // member.
            string sql = "update member set isUpload = " + state;
            if (!string.IsNullOrEmpty(cardNo))
            {
                sql = sql + " where cardNo = '" + EscapeSql(cardNo) + "' ";
            }
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        public string GetMemberTypeName(int level)
        {
            // Returns an empty string when no rule has this id or its name is NULL.
            string sql = "select mtName from memberrule where id = " + level;
            object o = MySqlHelper.ExecuteScalar(sql);
            if (o != null && o != DBNull.Value)
            {
                return o.ToString();
            }
            return string.Empty;
        }

        public string GetMemberTypeName(string cardNo)
        {
            // Returns an empty string when no member has this card or the member's level has no
            // matching rule.
            string sql = "select mr.mtName from member m left join memberrule mr on m.level = mr.id  where m.cardNo = '" + EscapeSql(cardNo) + "'";
            object o = MySqlHelper.ExecuteScalar(sql);
            if (o != null && o != DBNull.Value)
            {
                return o.ToString();
            }
            return string.Empty;
        }

        public string GetMemberScore(string cardNo)
        {
            // The score is returned as text, and an empty string means no member has this card.
            string sql = "select score from member where cardNo = '" + EscapeSql(cardNo) + "'";
            object o = MySqlHelper.ExecuteScalar(sql);
            if (o != null && o != DBNull.Value)
            {
                return o.ToString();
            }
            return string.Empty;
        }

        public string GetMemberMoney(string cardNo)
        {
            // The balance is returned as text, and an empty string means no member has this card.
            string sql = "select money from member where cardNo = '" + EscapeSql(cardNo) + "'";
            object o = MySqlHelper.ExecuteScalar(sql);
            if (o != null && o != DBNull.Value)
            {
                return o.ToString();
            }
            return string.Empty;
        }

        public int GetMemberIdByCardNo(string cardNo)
        {
            int mId = 0;
            // Returns 0 when the card number is not found, the same value UpdateMember reads as an
            // unsaved member.
            string sql = "select id from member where cardNo = '" + EscapeSql(cardNo) + "'";
            object o = MySqlHelper.ExecuteScalar(sql);
            if (o != null && o != DBNull.Value)
            {
                mId = Convert.ToInt32(o.ToString());
            }
            return mId;
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        /// <param name="value">原始字符串</param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Null and empty input both become an empty string. A null keyword therefore searches
            // for an empty card number rather than failing.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Only the special characters are escaped and no quotes are added, so callers wrap the
            // result in single quotes themselves.
            return global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
    }
}
