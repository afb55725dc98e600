/*
 * Reads and writes the room ("house") tables of a MySQL database: room info and its hardware
 * binding, room types, open-room records, timing slices, deposits, room merges, call logs and
 * reservations. Single statements mostly go through the shared MySqlHelper. Multi-step changes
 * open their own connection and run their statements on one reused command inside one transaction.
 * They commit at the end, or roll back, log the error and return false on any exception. The wide
 * joined room query feeds FillHoseInfo, which maps one row to a HouseInfo with its HouseType and,
 * while an open record exists, its HouseRecord. OpenHouse creates a state-1 record, StartCalTime,
 * ChangeHouse and UnionHouse act on it while it is open, and CloseHouse deletes it along with its
 * slices and orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using Fendanor.Utility;
using System.Data;
using MySql.Data.MySqlClient;

namespace Fendanor.Data
{
    /// <summary>
    /// Has no fields, so nothing is shared between calls; each method builds its own SQL and uses
    /// either a helper call or its own connection.
    /// </summary>
    public class HouseService
    {
        /// <summary>
        ///  获取包间信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetHouseInfo(string keyword, int typeId)
        {
            // Returns one row per room, joined to its room type (b), its open record with state 1
            // (c, with the record's id aliased as recordId), its reservation, its hardware binding
            // (tmCode renamed moduleCode) and its playhost row. FillHoseInfo reads these columns
            // by name, aliases included, so renaming or dropping any of them breaks the mapping.
            // The trailing where 1=1 lets each optional filter below be appended as "and ...".
            string sql = @"select a.*,b.*,c.*,ph.*,hb.tmCode as moduleCode,hb.houseIp,hb.isEnabledControl,hb.isIntelligent,hb.isLock,hb.houseSealNo,re.useTime as revTime,re.name as revName from houseInfo a 
                            left join houseType b on a.houseType = b.typeId
                            left join (select *,id as recordId from houserecord where state = 1 group by houseId) c
                            on a.houseId = c.houseId 
                            left join reserve re on a.houseId = re.houseId
                            left join housebind hb on a.houseId = hb.houseId 
                            left join playhost ph on a.houseId = ph.houseId
                            where 1=1 ";
            // The keyword matches either part of the room name or the whole room number, after the
            // connector's EscapeString has escaped it for the quoted literals. Example: "8"
            // matches a room named "A8" and the room whose houseId is 8.
            if (!string.IsNullOrEmpty(keyword))
            {
                string safeKeyword = global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(keyword);
                sql += " and (a.houseName like '%" + safeKeyword + "%' or a.houseId = '" + safeKeyword + "')";
            }
            // Zero or a negative typeId adds no type filter, so rooms of every type are returned.
            if (typeId > 0)
            {
                sql += " and a.houseType = " + typeId;
            }
            // Ordered by room number so lists come back in a fixed order.
            sql += " order by a.houseId ";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            return dt;
        }

        /// <summary>
        ///  获取包间信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetHouseInfo()
        {
            // Only the plain houseInfo columns, with no joins, so this table can't be passed to
            // FillHoseInfo, which needs the joined columns.
            string sql = @" select * from houseInfo ";

            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            return dt;
        }

        /// <summary>
        /// 插入包间信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool InsertHouseInfo(HouseInfo info)
        {
            // Inserts the room and, for a non-zero room number, its binding row and its entry in
            // the users' houses lists, all in one transaction so that a failure in any step leaves
            // none of them written.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                // The same pattern is used by the writers below: one connection, one transaction,
                // and one command reused for every statement, with parameters cleared or replaced
                // between statements that bind different sets. The using block disposes the
                // connection on every exit path.
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {

                    string sql1 = "insert into houseinfo (houseId,houseName,houseType,deskInfo,state,selectProduct,leFendanorId)";
                    sql1 += " values(@houseId,@houseName,@houseType,@deskInfo,@state,@selectProduct,@leFendanorId);";
                    List<MySqlParameter> parameter1 = new List<MySqlParameter>();
                    parameter1.Add(new MySqlParameter("@houseId", info.houseId));
                    parameter1.Add(new MySqlParameter("@houseName", info.houseName));
                    parameter1.Add(new MySqlParameter("@houseType", info.houseType));
                    parameter1.Add(new MySqlParameter("@deskInfo", info.deskInfo));
                    parameter1.Add(new MySqlParameter("@state", info.state));
                    parameter1.Add(new MySqlParameter("@selectProduct", info.selectProduct));
                    parameter1.Add(new MySqlParameter("@leFendanorId", info.leFendanorId));
                    cmd.CommandText = sql1;
                    cmd.Parameters.AddRange(parameter1.ToArray());
                    cmd.ExecuteNonQuery();

                    // A room number of 0 gets only the houseinfo row: no housebind row and no
                    // change to users.
                    if (info.houseId.ToString() != "0")
                    {
                        // The binding row starts with empty IP, MAC, seal number, module code and
                        // remind time, control enabled (1) and isLock 0.
                        string sql2 = @"insert into housebind(houseId,houseIp,houseMac,houseSealNo,isEnabledControl,remindTime,tmCode,isLock) ";
                        sql2 += "values(@houseId,@houseIp,@houseMac,@houseSealNo,@isEnabledControl,@remindTime,@tmCode,0)";
                        List<MySqlParameter> parameter2 = new List<MySqlParameter>();
                        parameter2.Add(new MySqlParameter("@houseId", info.houseId));
                        parameter2.Add(new MySqlParameter("@houseIp", string.Empty));
                        parameter2.Add(new MySqlParameter("@remindTime", string.Empty));
                        parameter2.Add(new MySqlParameter("@houseMac", String.Empty));
                        parameter2.Add(new MySqlParameter("@houseSealNo", String.Empty));
                        parameter2.Add(new MySqlParameter("@tmCode", String.Empty));
                        parameter2.Add(new MySqlParameter("@isEnabledControl", (int)1));

                        cmd.CommandText = sql2;
                        // Clear is needed because the command still holds the houseinfo
                        // parameters, and both sets declare @houseId.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(parameter2.ToArray());
                        cmd.ExecuteNonQuery();

                        // houses is a comma-separated list of room numbers. The two updates must
                        // run in this order: first the append, which touches only non-empty lists,
                        // then the empty lists are set to the number alone. Reversed, a list just
                        // set to "5" would then get ",5" appended. Example for room 5: "3,4"
                        // becomes "3,4,5" and "" becomes "5". A NULL houses matches neither length
                        // condition and stays NULL.
                        string sql3 = "update users set houses=concat(houses,',"+ info.houseId + "') where length(houses) > 0;update users set houses='"+ info.houseId+ "' where length(houses) = 0;";
                        cmd.CommandText = sql3;
                        cmd.ExecuteNonQuery();
                    }

                    // Commit is reached only after every insert and update has succeeded; any
                    // exception skips it.
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Rolls back all the writes; the caller only sees false, and the exception
                    // goes to the error log.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 更新包间信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool UpdateHouseInfo(HouseInfo info)
        {
            // The row is located by its primary key id, so the room number itself can be changed
            // here; leFendanorId and the housebind row are not touched.
            string sql = @"update houseinfo set houseId=@houseId,houseName=@houseName,houseType=@houseType,state=@state,deskInfo=@deskInfo,selectProduct=@selectProduct";
            sql += " where id=@id";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@houseName", info.houseName));
            parameters.Add(new MySqlParameter("@houseType", info.houseType));
            parameters.Add(new MySqlParameter("@deskInfo", info.deskInfo));
            parameters.Add(new MySqlParameter("@state", info.state));
            parameters.Add(new MySqlParameter("@houseId", info.houseId));
            parameters.Add(new MySqlParameter("@selectProduct", info.selectProduct));
            parameters.Add(new MySqlParameter("@id", info.id));

            // True when the helper reports at least one affected row.
            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 删除包间
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool DeleteHouseInfo(string ids)
        {
            // ids is a comma-separated list of room numbers, optionally single-quoted. The rooms,
            // their bindings and their entries in users.houses are removed in one transaction.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    List<MySqlParameter> idParameters = new List<MySqlParameter>();
                    // BuildInList turns the list into @id0,@id1,... placeholders and adds the
                    // values to idParameters. Both deletes reuse the same placeholders, so the
                    // parameters are added once before them. An ids with no usable value gives "in
                    // ()", which the server rejects, so the catch rolls back and returns false.
                    string inList = BuildInList(ids, "id", idParameters);
                    cmd.Parameters.AddRange(idParameters.ToArray());

                    string sql = "delete from houseinfo where houseId in (" + inList + ")";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    string sql2 = "delete from housebind where houseId in (" + inList + ")";
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    // Here the raw comma split is used, with single quotes removed. Each number is
                    // cut out of houses together with a separator: first ",n", then "n,". Example
                    // for removing 5: "3,5,7" becomes "3,7" after the first REPLACE, and "5,7"
                    // becomes "7" after the second. Parameters are cleared on each pass so only
                    // @house is bound.
                    string[] array = ids.Split(',');
                    for (int i = 0; i < array.Length; i++) {
                        string sql3 = "update users set houses = REPLACE(houses,concat(',',@house),'');update users set houses = REPLACE(houses,concat(@house,','),'');";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new MySqlParameter("@house", array[i].Replace("'", "")));
                        cmd.CommandText = sql3;
                        cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure here also undoes the houseinfo and housebind deletes that already
                    // ran.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }


        /// <summary>
        /// 获取包间列表
        /// </summary>
        /// <returns></returns>
        public List<HouseInfo> GetHouseList(string keyword, int typeId)
        {
            // Errors are logged and swallowed. A failed query returns an empty list, and a failure
            // while mapping returns the rooms mapped before it.
            List<HouseInfo> list = new List<HouseInfo>();
            try {
                DataTable dt = this.GetHouseInfo(keyword, typeId);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    HouseInfo info = new HouseInfo();
                    // Each row goes through FillHoseInfo, so every item carries its HouseType and,
                    // for an occupied room, its HouseRecord.
                    FillHoseInfo(dt.Rows[i], info);
                    list.Add(info);
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return list;
        }

        /// <summary>
        ///  通过Id获取
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public HouseInfo GetHouseInfoById(int houseId)
        {
            HouseInfo info = new HouseInfo();
            try
            {
                // Uses the same joins as GetHouseInfo(keyword, typeId), limited to one room, with
                // the open-record subquery also filtered by room. When no room matches or an error
                // occurs, the HouseInfo constructed above is returned rather than null, so callers
                // must test its fields, such as houseId, instead of the reference.
                string sql = "select a.*,b.*,c.*,ph.*,hb.tmCode as moduleCode,hb.houseIp,hb.isEnabledControl,hb.isIntelligent,hb.isLock,hb.houseSealNo,re.useTime as revTime,re.name as revName from houseInfo a" +
                            " left join houseType b on a.houseType = b.typeId" +
                            " left join (select *,id as recordId from houserecord where state = 1 and houseId='" + houseId + "' group by houseId) c" +
                            " on a.houseId = c.houseId" +
                            " left join reserve re on a.houseId = re.houseId" +
                            " left join housebind hb on a.houseId = hb.houseId" +
                            " left join playhost ph on a.houseId = ph.houseId" +
                            " where a.houseId='" + houseId + "' ";

                DataTable dt = MySqlHelper.ExecuteDataTable(sql);

                // Only the first row is mapped if the joins yield several.
                if (dt.Rows.Count > 0)
                {
                    info = new HouseInfo();
                    FillHoseInfo(dt.Rows[0], info);
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return info;
        }

        /// <summary>
        /// 填充包间信息
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="info"></param>
        private void FillHoseInfo(DataRow dr, HouseInfo info)
        {
            // Expects the columns of the wide room query. Columns read without a DBNull test (id,
            // houseId, houseType, state, typeId, the five ChargMode columns, isSofa, isVisual,
            // isClear) go straight through Convert, which throws on DBNull, so a room without a
            // matching type row fails here. Nullable columns from the left-joined tables are
            // tested first.
            info.id = Convert.ToInt32(dr["id"]);
            info.houseId = Convert.ToInt32(dr["houseId"]);
            info.houseName = dr["houseName"].ToString();
            info.houseType = Convert.ToInt32(dr["houseType"]);
            info.state = Convert.ToInt32(dr["state"]);
            info.deskInfo = dr["deskInfo"].ToString();
            info.IPAddress = dr["houseIp"]== DBNull.Value ? string.Empty : dr["houseIp"].ToString();
            info.houseSealNo = dr["houseSealNo"] == DBNull.Value ? string.Empty : dr["houseSealNo"].ToString();
            // The control and intelligent flags count as set only when the stored value prints as
            // "1". A missing binding row gives DBNull, which leaves both flags and isLock false.
            info.IsControl = dr["isEnabledControl"] != DBNull.Value && dr["isEnabledControl"].ToString()=="1";
            info.IsIntelligent = dr["IsIntelligent"] != DBNull.Value && dr["IsIntelligent"].ToString() == "1";
            info.tmCode = dr["moduleCode"] == DBNull.Value ? string.Empty : dr["moduleCode"].ToString();
            info.isLock = dr["isLock"] !=DBNull.Value && Convert.ToBoolean(dr["isLock"]);
            info.selectProduct = dr["selectProduct"].ToString();

            // The reservation fields keep their defaults when the room has no reserve row.
            if (dr["revTime"] != DBNull.Value)
                info.ReUseTime = Convert.ToDateTime(dr["revTime"]);
            if (dr["revName"] != DBNull.Value)
                info.ReCustomName = dr["revName"].ToString();
            // This is houseInfo's own external id; the room type's external id is read separately,
            // under the name leFendanorId1.
            if (dr["leFendanorId"] != DBNull.Value)
            {
                info.leFendanorId = Convert.ToInt32(dr["leFendanorId"]);
            }
            // Built from the type columns of the same row. typeName, imageFolder and
            // defaultProduct go through ToString, so a NULL there becomes an empty string.
            HouseType houseType = new HouseType();
            houseType.TypeId = Convert.ToInt32(dr["typeId"]);
            houseType.TypeName = dr["typeName"].ToString();
            houseType.ChargMode1 = Convert.ToInt32(dr["ChargMode1"]);
            houseType.ChargMode2 = Convert.ToInt32(dr["ChargMode2"]);
            houseType.ChargMode3 = Convert.ToInt32(dr["ChargMode3"]);
            houseType.ChargMode4 = Convert.ToInt32(dr["ChargMode4"]);
            houseType.ChargMode5 = Convert.ToInt32(dr["ChargMode5"]);
            houseType.ImageFolderName = dr["imageFolder"].ToString();
            houseType.isSofa = Convert.ToInt32(dr["isSofa"]);
            houseType.isVisual = Convert.ToBoolean(dr["isVisual"]);
            houseType.defaultProduct = dr["defaultProduct"].ToString();
            if (dr["leFendanorId1"] != DBNull.Value)
            {
                houseType.leFendanorId = Convert.ToInt32(dr["leFendanorId1"]);
            }

            info.HouseType = houseType;

            //人数检查，1为不检查，2为检查
            info.playHostLimit = ConfigService.PlayHostLimit;
            // isClear is the flag that ClearHouse sets to 1.
            info.isClear = Convert.ToBoolean(dr["isClear"]);

            //查询包间playHost表中的信息
            if (dr["limitNum"] != DBNull.Value)
            {
                info.playLimitNum = Convert.ToInt32(dr["limitNum"]);
                info.playNum = Convert.ToInt32(dr["num"]);
                info.playHost = Convert.ToInt32(dr["host"]);
                if (info.playHost == 1)
                {
                    info.playHostNum = Convert.ToInt32(dr["east"]);
                }
                else if (info.playHost == 2)
                {
                    info.playHostNum = Convert.ToInt32(dr["west"]);
                }
                else if (info.playHost == 3)
                {
                    info.playHostNum = Convert.ToInt32(dr["south"]);
                }
                else if (info.playHost == 4)
                {
                    info.playHostNum = Convert.ToInt32(dr["north"]);
                }
            }

            // recordId comes from the open-record subquery alias, so it is non-null only while the
            // room has a record with state 1; otherwise HouseRecord is not assigned. Optional
            // record columns (orderId, card and member fields, dates) keep their defaults when
            // NULL. hasFood is stored on the HouseInfo, not on the record.
            if (dr["recordId"] != DBNull.Value)
            {
                HouseRecord record = new HouseRecord();
                record.id = Convert.ToInt32(dr["recordId"]);
                record.insertedTime = Convert.ToDateTime(dr["insertedTime"]);
                record.deposit = Convert.ToDecimal(dr["deposit"]);
                record.houseId = Convert.ToInt32(dr["houseId"]);
                record.calState = Convert.ToInt32(dr["calState"]);
                record.state = Convert.ToInt32(dr["state"]);
                record.remark = dr["remark"].ToString();
                record.giveTime = Convert.ToInt32(dr["giveTime"]);
                record.nightMoney = Convert.ToDecimal(dr["nightMoney"]);
                record.isGroup = Convert.ToBoolean(dr["isGroup"]);
                if (dr["orderId"] != DBNull.Value) {
                    record.orderId = dr["orderId"].ToString();
                }
                if (dr["hasFood"] != DBNull.Value)
                {
                    info.hasFood = Convert.ToBoolean(dr["hasFood"]);
                }
                if (dr["cardId"] != DBNull.Value)
                {
                    record.cardId = dr["cardId"].ToString();
                }
                if (dr["membName"] != DBNull.Value)
                {
                    record.membName = dr["membName"].ToString();
                }
                if (dr["mobile"] != DBNull.Value)
                {
                    record.mobile = dr["mobile"].ToString();
                }
                if (dr["sno"] != DBNull.Value)
                {
                    record.sno = dr["sno"].ToString();
                }
                if (dr["startDate"] != DBNull.Value)
                {
                    record.startDate = Convert.ToDateTime(dr["startDate"]);
                }
                if (dr["endDate"] != DBNull.Value)
                {
                    record.endDate = Convert.ToDateTime(dr["endDate"]);
                }

                info.HouseRecord = record;
            }
        }

        /// <summary>
        /// 获取可以换的包间(空包间，并且有权限的包间)
        /// </summary>
        /// <returns></returns>
        public List<HouseInfo> GetCanChangeHouse()
        {
            List<HouseInfo> list = new List<HouseInfo>();
            // Lists candidate targets for a room change: rooms in state 0 or 2 whose type has
            // isVisual 0. Because the isVisual test sits in WHERE, rooms without a type row are
            // excluded even though the join is a left join. Only the ids, name, type id and name,
            // binding flags and module code are filled.
            string sql = @"select h.id,h.houseId,h.houseName,h.houseType,ht.typeName,hb.isEnabledControl,hb.IsIntelligent,hb.tmCode from houseinfo h ";
            sql += " left join houseType ht on h.houseType=ht.typeId left join houseBind hb on hb.houseId=h.houseId";
            sql += " where (h.state = 0 or h.state=2) and ht.isVisual = 0 ";

            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HouseInfo info = new HouseInfo();
                info.id = int.Parse(dt.Rows[i]["id"].ToString());
                info.houseId = int.Parse(dt.Rows[i]["houseId"].ToString());
                info.houseName = dt.Rows[i]["houseName"].ToString();
                info.houseType = int.Parse(dt.Rows[i]["houseType"].ToString());
                // Here the binding flags go through Convert.ToBoolean rather than FillHoseInfo's
                // "1" string test; a missing binding row gives false. A NULL tmCode becomes an
                // empty string.
                info.IsControl = dt.Rows[i]["isEnabledControl"] != DBNull.Value && Convert.ToBoolean(dt.Rows[i]["isEnabledControl"]);
                info.IsIntelligent = dt.Rows[i]["IsIntelligent"] != DBNull.Value && Convert.ToBoolean(dt.Rows[i]["IsIntelligent"]);
                info.tmCode = dt.Rows[i]["tmCode"].ToString();
                HouseType type = new HouseType();
                type.TypeId = info.houseType;
                type.TypeName = dt.Rows[i]["typeName"].ToString();
                info.HouseType = type;
                list.Add(info);
            }

            return list;
        }

        /// <summary>
        /// 获取可以合并的包间
        /// </summary>
        /// <returns></returns>
        public List<HouseInfo> GetCanUnionHouse()
        {
            List<HouseInfo> list = new List<HouseInfo>();
            // Driven by houserecord, so there is one item per record whose calState is not 3 in a
            // non-visual room type. A room with several such records appears several times.
            // HouseRecord carries only its id, which UnionHouse takes as a record id.
            string sql = @"select h.id,h.houseId,h.houseName,h.houseType,ht.typeName,hr.id as recordId,hb.isEnabledControl,hb.IsIntelligent,hb.tmCode from houserecord hr ";
            sql += " left join houseinfo h on h.houseId=hr.houseId ";
            sql += " left join housetype ht on h.houseType=ht.typeId ";
            sql += " left join houseBind hb on hb.houseId=hr.houseId ";
            // The isVisual test in WHERE also drops records whose room or type row is missing, so
            // the int.Parse calls below receive values from joined rows.
            sql += " where hr.calState!=3 and ht.isVisual = 0 ";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HouseInfo info = new HouseInfo();
                info.id = int.Parse(dt.Rows[i]["id"].ToString());
                info.houseId = int.Parse(dt.Rows[i]["houseId"].ToString());
                info.houseName = dt.Rows[i]["houseName"].ToString();
                info.houseType = int.Parse(dt.Rows[i]["houseType"].ToString());
                info.IsControl = dt.Rows[i]["isEnabledControl"] != DBNull.Value && Convert.ToBoolean(dt.Rows[i]["isEnabledControl"]);
                info.IsIntelligent = dt.Rows[i]["IsIntelligent"] != DBNull.Value && Convert.ToBoolean(dt.Rows[i]["IsIntelligent"]);
                info.tmCode = dt.Rows[i]["tmCode"].ToString();
                HouseType type = new HouseType();
                type.TypeId = info.houseType;
                type.TypeName = dt.Rows[i]["typeName"].ToString();
                info.HouseType = type;
                HouseRecord record = new HouseRecord();
                record.id = int.Parse(dt.Rows[i]["recordId"].ToString());
                info.HouseRecord = record;

                list.Add(info);
            }

            return list;
        }

        /// <summary>
        /// 包间名是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HouseNameExists(string name, int id)
        {
            // Counts rooms with this name other than the row whose key is id, so editing a room
            // doesn't collide with itself; for a new room, pass an id that no row has. A null name
            // is compared as an empty string.
            string sql = "select count(1) from houseinfo where houseName = @houseName and id <> " + id;
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@houseName", name ?? string.Empty));

            object obj = MySqlHelper.ExecuteScalar(sql, parameters.ToArray());

            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 包间ID是否存在
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public bool HouseIdExists(int houseId, int id)
        {
            // Applies the same rule to room numbers: true when some other row already uses
            // houseId.
            string sql = "select count(1) from houseinfo where houseId = " + houseId + " and id <> " + id;

            object obj = MySqlHelper.ExecuteScalar(sql);

            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 通过外部平台ID获取包间类型ID
        /// </summary>
        /// <param name="leFendanorId"></param>
        /// <returns></returns>
        public int GetHouseTypeIdByLeFendanorId(int leFendanorId)
        {
            // Returns the first matching typeId. If the helper yields null when no row matches,
            // Convert.ToInt32 gives 0; a DBNull result would throw.
            string sql = "select typeId from housetype where leFendanorId =" + leFendanorId;
            object obj = MySqlHelper.ExecuteScalar(sql);

            return Convert.ToInt32(obj);
        }
        /// <summary>
        /// 更新包间，通过主键
        /// </summary>
        /// <param name="house"></param>
        /// <returns></returns>
        public bool UpdateHouseFromLeFendanor(HouseInfo house)
        {
            // Keyed on the room number, this writes the external id and so links a local room to
            // an external one; UpdateHouseByLeFendanorId is the counterpart keyed on the external
            // id.
            string sql = "update houseinfo set houseName=@houseName,leFendanorId=@leFendanorId,houseType=@houseType ";
            sql += " where houseId=@houseId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@houseName", house.houseName));
            parameters.Add(new MySqlParameter("@houseType", house.houseType));
            parameters.Add(new MySqlParameter("@leFendanorId", house.leFendanorId));
            parameters.Add(new MySqlParameter("@houseId", house.houseId));

            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 根据外部平台ID更新包间
        /// </summary>
        /// <param name="house"></param>
        /// <returns></returns>
        public bool UpdateHouseByLeFendanorId(HouseInfo house)
        {
            // Every room carrying this external id is renamed and retyped; houseId, state and the
            // binding are left alone.
            string sql = "update houseinfo set houseName=@houseName,houseType=@houseType ";
            sql += " where leFendanorId=@leFendanorId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@houseName", house.houseName));
            parameters.Add(new MySqlParameter("@houseType", house.houseType));
            parameters.Add(new MySqlParameter("@leFendanorId", house.leFendanorId));

            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 包间是否存在，通过外部平台ID
        /// </summary>
        /// <param name="leFendanorId"></param>
        /// <returns></returns>
        public bool ExistsLeFendanorHouse(int leFendanorId)
        {
            // True when at least one room already carries the external id.
            string sql = "select count(1) from houseinfo where leFendanorId =" + leFendanorId;

            object obj = MySqlHelper.ExecuteScalar(sql);

            return Convert.ToInt32(obj) > 0;
        }
        /// <summary>
        /// 创建包间类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int InsertHouseType(HouseType type)
        {
            // The insert yields no result set, so the scalar comes from the trailing select
            // @@IDENTITY: the auto-increment value generated on this connection, returned as the
            // new typeId.
            string sql = @"insert into houseType (typeName,chargMode1,chargMode2,chargMode3,chargMode4,isSofa,isVisual,defaultProduct,imageFolder,chargMode5,leFendanorId)";
            sql += " values(@typeName,@chargMode1,@chargMode2,@chargMode3,@chargMode4,@isSofa,@isVisual,@defaultProduct,@imageFolder,@chargMode5,@leFendanorId);select @@IDENTITY;";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@typeName", type.TypeName));
            parameters.Add(new MySqlParameter("@chargMode1", type.ChargMode1));
            parameters.Add(new MySqlParameter("@chargMode2", type.ChargMode2));
            parameters.Add(new MySqlParameter("@chargMode3", type.ChargMode3));
            parameters.Add(new MySqlParameter("@chargMode4", type.ChargMode4));
            parameters.Add(new MySqlParameter("@chargMode5", type.ChargMode5));
            parameters.Add(new MySqlParameter("@isSofa", type.isSofa));
            parameters.Add(new MySqlParameter("@isVisual", type.isVisual));
            parameters.Add(new MySqlParameter("@defaultProduct", type.defaultProduct));
            parameters.Add(new MySqlParameter("@imageFolder", type.ImageFolderName));
            parameters.Add(new MySqlParameter("@leFendanorId", type.leFendanorId));

            object obj = MySqlHelper.ExecuteScalar(sql, parameters.ToArray());

            return Convert.ToInt32(obj);
        }
        public bool UpdateHouseType(HouseType type)
        {
            // Writes the charge modes and display fields by typeId. leFendanorId is not changed
            // here, only by the LeFendanor methods below.
            string sql = "update houseType set typeName=@typeName,chargMode1=@chargMode1,chargMode2=@chargMode2,chargMode3=@chargMode3,chargMode4=@chargMode4,chargMode5=@chargMode5,isSofa=@isSofa,isVisual=@isVisual,defaultProduct=@defaultProduct,imageFolder=@imageFolder ";
            sql += " where typeId=@typeId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@typeName", type.TypeName));
            parameters.Add(new MySqlParameter("@chargMode1", type.ChargMode1));
            parameters.Add(new MySqlParameter("@chargMode2", type.ChargMode2));
            parameters.Add(new MySqlParameter("@chargMode3", type.ChargMode3));
            parameters.Add(new MySqlParameter("@chargMode4", type.ChargMode4));
            parameters.Add(new MySqlParameter("@chargMode5", type.ChargMode5));
            parameters.Add(new MySqlParameter("@isSofa", type.isSofa));
            parameters.Add(new MySqlParameter("@isVisual", type.isVisual));
            parameters.Add(new MySqlParameter("@defaultProduct", type.defaultProduct));
            parameters.Add(new MySqlParameter("@imageFolder", type.ImageFolderName));
            parameters.Add(new MySqlParameter("@typeId", type.TypeId));

            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 根据主键更新包间类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool UpdateHouseTypeFromLeFendanor(HouseType type)
        {
            // Writes the name and external id onto the local type found by typeId.
            string sql = "update houseType set typeName=@typeName,leFendanorId=@leFendanorId ";
            sql += " where typeId=@typeId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@typeName", type.TypeName));
            parameters.Add(new MySqlParameter("@typeId", type.TypeId));
            parameters.Add(new MySqlParameter("@leFendanorId", type.leFendanorId));

            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 根据外部平台的主键更新包间类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool UpdateHouseTypeByLeFendanorId(HouseType type)
        {
            // Renames every type carrying this external id; nothing else changes.
            string sql = "update houseType set typeName=@typeName ";
            sql += " where leFendanorId=@leFendanorId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@typeName", type.TypeName));
            parameters.Add(new MySqlParameter("@leFendanorId", type.leFendanorId));

            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }
        /// <summary>
        /// 是否存在 根据主键
        /// </summary>
        /// <param name="leFendanorId"></param>
        /// <returns></returns>
        public bool ExistsLeFendanorHouseType(int leFendanorId)
        {
            // True when a local type already carries this external id.
            string sql = "select count(1) from housetype where leFendanorId =" + leFendanorId;

            object obj = MySqlHelper.ExecuteScalar(sql);

            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        ///  获取包间类型
        /// </summary>
        /// <returns></returns>
        public List<HouseType> GetHouseTypeList()
        {
            // Joins chargmode five times, once per ChargMode column, to get each mode's display
            // name. A mode id with no chargmode row yields NULL, which ToString turns into an
            // empty ModeName.
            string sql = "select a.*,b.modeName as modeName1,c.modeName as modeName2,d.modeName as modeName3,e.modeName as modeName4,f.modeName as modeName5 from houseType a ";
            sql += " left join chargmode b ";
            sql += " on a.chargMode1 = b.modeId";
            sql += " left join chargmode c ";
            sql += " on a.chargMode2 = c.modeId";
            sql += " left join chargmode d ";
            sql += " on a.chargMode3 = d.modeId";
            sql += " left join chargmode e ";
            sql += " on a.chargMode4 = e.modeId";
            sql += " left join chargmode f ";
            sql += " on a.chargMode5 = f.modeId";

            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<HouseType> list = new List<HouseType>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HouseType type = new HouseType();
                type.TypeId = Convert.ToInt32(dt.Rows[i]["typeId"]);
                type.TypeName = dt.Rows[i]["typeName"].ToString();
                type.ChargMode1 = Convert.ToInt32(dt.Rows[i]["ChargMode1"]);
                type.ChargMode2 = Convert.ToInt32(dt.Rows[i]["ChargMode2"]);
                type.ChargMode3 = Convert.ToInt32(dt.Rows[i]["ChargMode3"]);
                type.ChargMode4 = Convert.ToInt32(dt.Rows[i]["ChargMode4"]);
                type.ChargMode5 = Convert.ToInt32(dt.Rows[i]["ChargMode5"]);
                type.isSofa = Convert.ToInt32(dt.Rows[i]["isSofa"]);
                type.isVisual = Convert.ToBoolean(dt.Rows[i]["isVisual"]);
                type.ModeName1 = dt.Rows[i]["modeName1"].ToString();
                type.ModeName2 = dt.Rows[i]["modeName2"].ToString();
                type.ModeName3 = dt.Rows[i]["modeName3"].ToString();
                type.ModeName4 = dt.Rows[i]["modeName4"].ToString();
                type.ModeName5 = dt.Rows[i]["modeName5"].ToString();
                type.defaultProduct = dt.Rows[i]["defaultProduct"].ToString();
                type.ImageFolderName = dt.Rows[i]["imageFolder"].ToString();
                if (dt.Rows[i]["leFendanorId"] != DBNull.Value)
                {
                    type.leFendanorId = Convert.ToInt32(dt.Rows[i]["leFendanorId"]);
                }
                // A blank image folder falls back by type: isSofa 1 gives "sofa", otherwise
                // isVisual gives "visual", and otherwise it stays empty. Example: isSofa 1 with
                // isVisual true gives "sofa", because sofa is tested first.
                if (string.IsNullOrEmpty(type.ImageFolderName))
                {
                    if (type.isSofa == 1)
                    {
                        type.ImageFolderName = "sofa";
                    }
                    else if (type.isVisual)
                    {
                        type.ImageFolderName = "visual";
                    }
                }
                
                list.Add(type);
            }

            return list;
        }

        /// <summary>
        /// 通过ID获取包间类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public HouseType GetHouseTypeById(int typeId)
        {
            // An unknown typeId returns a HouseType with default values. Unlike GetHouseTypeList,
            // this leaves the mode names, image folder and external id unfilled.
            string sql = "select * from houseType where typeId=" + typeId;

            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            HouseType type = new HouseType();
            if (dt.Rows.Count > 0)
            {
                type.TypeId = Convert.ToInt32(dt.Rows[0]["typeId"]);
                type.TypeName = dt.Rows[0]["typeName"].ToString();
                type.ChargMode1 = Convert.ToInt32(dt.Rows[0]["ChargMode1"]);
                type.ChargMode2 = Convert.ToInt32(dt.Rows[0]["ChargMode2"]);
                type.ChargMode3 = Convert.ToInt32(dt.Rows[0]["ChargMode3"]);
                type.ChargMode4 = Convert.ToInt32(dt.Rows[0]["ChargMode4"]);
                type.ChargMode5 = Convert.ToInt32(dt.Rows[0]["ChargMode5"]);
                type.isSofa = Convert.ToInt32(dt.Rows[0]["isSofa"]);
                type.isVisual = Convert.ToBoolean(dt.Rows[0]["isVisual"]);
                type.defaultProduct = dt.Rows[0]["defaultProduct"].ToString();
            }

            return type;
        }

        /// <summary>
        /// 包间中是否有该包间类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool ExistsHouseInHouseType(int typeId)
        {
            // Lets a caller check whether any room still uses the type before calling
            // DeleteHouseType.
            string sql = "select count(1) from houseinfo where houseType = " + typeId;
            object obj = MySqlHelper.ExecuteScalar(sql);
            return obj != null && Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 删除包间类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool DeleteHouseType(string typeId)
        {
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            // typeId is a comma-separated list that BuildInList expands into
            // @typeId0,@typeId1,...; returns true when at least one row was deleted.
            string sql = "delete from houseType where typeId in (" + BuildInList(typeId, "typeId", parameters) + ")";

            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }

        private static string BuildInList(string ids, string prefix, List<MySqlParameter> parameters)
        {
            // Splits on commas and strips spaces and single quotes from each item, so "'3', 5"
            // yields 3 and 5. Empty items are skipped, but the index i still advances, so names
            // follow the original position: "3,,7" with prefix id gives "@id0,@id2". Values are
            // bound as strings. Returns the joined placeholder list, or an empty string when no
            // item survives, including for a null ids.
            List<string> names = new List<string>();
            string[] items = (ids ?? string.Empty).Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string value = items[i].Trim().Trim('\'').Trim();
                if (value.Length == 0)
                {
                    continue;
                }
                string name = "@" + prefix + i;
                names.Add(name);
                parameters.Add(new MySqlParameter(name, value));
            }
            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// 开房
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool OpenHouse(HouseRecord record, bool isDeleteReserve)
        {
            // Opens a room in one transaction: optionally drops its reservations, removes any
            // record still in state 1, inserts the new record and marks the room as state 1.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    if (isDeleteReserve)
                    {
                        string sql1 = "delete from reserve where houseId=" + record.houseId;
                        cmd.CommandText = sql1;
                        cmd.ExecuteNonQuery();
                    }

                    // ExecuteScalar returns only the first id, so if several state-1 records
                    // exist, only that one is removed.
                    string sql = "select id from houserecord where houseId='" + record.houseId + "' and state=1;";
                    //查询当前包间是否开过包间但记录没删除-不用判断是否结账,检查是否重复开当前包间
                    cmd.CommandText = sql;
                    object obj = cmd.ExecuteScalar();
                    if (obj != null && obj != DBNull.Value)
                    {
                        string sql2 = "delete from houserecord where id=" + obj.ToString() + ";";
                        cmd.CommandText = sql2;
                        cmd.ExecuteNonQuery();
                    }

                    string sql3 = @"insert into houserecord (sno,houseId,cardId,membName,mobile,startDate,endDate,state,calState,totalMoney,deposit,preferen,pay0,pay1,pay2,pay3,pay4,pay5,isList,userId,orderId,minimumMoneyCha,remark,insertedTime,tmCode,peopleNum,giveTime,nightMoney,isGroup)";
                    // sno is generated on the server by f_nextsn() rather than taken from record.
                    // Missing start or end dates are stored as NULL through DBNull.
                    sql3 += " values(f_nextsn(),@houseId,@cardId,@membName,@mobile,@startDate,@endDate,@state,@calState,@totalMoney,@deposit,@preferen,@pay0,@pay1,@pay2,@pay3,@pay4,@pay5,@isList,@userId,@orderId,@minimumMoneyCha,@remark,@insertedTime,@tmCode,@peopleNum,@giveTime,@nightMoney,@isGroup);";
                    List<MySqlParameter> parameter = new List<MySqlParameter>();
                    parameter.Add(new MySqlParameter("@houseId", record.houseId));
                    parameter.Add(new MySqlParameter("@cardId", record.cardId));
                    parameter.Add(new MySqlParameter("@membName", record.membName));
                    parameter.Add(new MySqlParameter("@mobile", record.mobile));
                    if (record.startDate.HasValue)
                    {
                        parameter.Add(new MySqlParameter("@startDate", record.startDate.Value));
                    }
                    else
                    {
                        parameter.Add(new MySqlParameter("@startDate", DBNull.Value));
                    }
                    if (record.endDate.HasValue)
                    {
                        parameter.Add(new MySqlParameter("@endDate", record.endDate.Value));
                    }
                    else
                    {
                        parameter.Add(new MySqlParameter("@endDate", DBNull.Value));
                    }
                    parameter.Add(new MySqlParameter("@state", record.state));
                    parameter.Add(new MySqlParameter("@calState", record.calState));
                    parameter.Add(new MySqlParameter("@deposit", record.deposit));
                    parameter.Add(new MySqlParameter("@totalMoney", record.totalMoney));
                    parameter.Add(new MySqlParameter("@preferen", record.preferen));
                    parameter.Add(new MySqlParameter("@pay0", record.pay0));
                    parameter.Add(new MySqlParameter("@pay1", record.pay1));
                    parameter.Add(new MySqlParameter("@pay2", record.pay2));
                    parameter.Add(new MySqlParameter("@pay3", record.pay3));
                    parameter.Add(new MySqlParameter("@pay4", record.pay4));
                    parameter.Add(new MySqlParameter("@pay5", record.pay5));
                    parameter.Add(new MySqlParameter("@isList", record.isList));
                    parameter.Add(new MySqlParameter("@userId", record.userId));
                    parameter.Add(new MySqlParameter("@orderId", record.orderId));
                    parameter.Add(new MySqlParameter("@minimumMoneyCha", record.minimumMoneyCha));
                    parameter.Add(new MySqlParameter("@remark", record.remark));
                    parameter.Add(new MySqlParameter("@insertedTime", record.insertedTime));
                    parameter.Add(new MySqlParameter("@tmCode", record.tmCode));
                    parameter.Add(new MySqlParameter("@peopleNum", record.peopleNum));
                    parameter.Add(new MySqlParameter("@giveTime", record.giveTime));
                    parameter.Add(new MySqlParameter("@nightMoney", record.nightMoney));
                    parameter.Add(new MySqlParameter("@isGroup", record.isGroup));

                    cmd.CommandText = sql3;
                    cmd.Parameters.AddRange(parameter.ToArray());
                    cmd.ExecuteNonQuery();

                    // The insert's parameters are cleared before this update, which binds none.
                    string sql4 = "update houseinfo set state=1 where houseId=" + record.houseId;
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql4;
                    cmd.ExecuteNonQuery();

                    // The reservation delete, record replacement, insert and room state change
                    // become visible together.
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 开启计时
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="houseId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool StartCalTime(int recordId, int houseId, DateTime time, int remindTime, int typeId)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // Timing starts only when the record has no open slice (isEnd = 0) for this
                    // room. The count goes through MySqlHelper rather than cmd, so it runs outside
                    // this transaction.
                    string sql = "select count(1) from timeslice where recordId=@recordId and houseId=@houseId and isEnd = 0 ";
                    List<MySqlParameter> parameter=new List<MySqlParameter>();
                    parameter.Add(new MySqlParameter("@recordId", recordId));
                    parameter.Add(new MySqlParameter("@houseId", houseId));
                    object obj = MySqlHelper.ExecuteScalar(sql, parameter.ToArray());
                    // When the count is not 0, nothing is written and nothing is committed, yet
                    // true is returned, so repeated calls keep the first start time. Setting
                    // calState 1 with the start date and inserting the first slice are committed
                    // together.
                    if (obj != null && obj != DBNull.Value && Convert.ToInt32(obj) == 0)
                    {
                        string sql2 = "update houseRecord set startDate=@startDate,calState=1 where id=@recordId";
                        List<MySqlParameter> parameter2 = new List<MySqlParameter>();
                        parameter2.Add(new MySqlParameter("@startDate", time));
                        parameter2.Add(new MySqlParameter("@recordId", recordId));
                        cmd.CommandText = sql2;
                        cmd.Parameters.AddRange(parameter2.ToArray());
                        cmd.ExecuteNonQuery();
                        string sql3 = "insert into timeslice(recordId,houseId,beginTime,isEnd,typeId) values(@recordId,@houseId,@beginTime,@isEnd,@typeId)";
                        List<MySqlParameter> parameter3 = new List<MySqlParameter>();
                        parameter3.Add(new MySqlParameter("@recordId", recordId));
                        parameter3.Add(new MySqlParameter("@houseId", houseId));
                        parameter3.Add(new MySqlParameter("@beginTime", time));
                        parameter3.Add(new MySqlParameter("@isEnd",false));
                        parameter3.Add(new MySqlParameter("@typeId", typeId));
                        cmd.CommandText = sql3;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(parameter3.ToArray());
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 修改上机时间
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool UpdateStartTime(int recordId, DateTime time)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    //修改时段的上机时间
                    string sql = "update timeslice set beginTime = '" + time.ToString("yyyy-MM-dd HH:mm:ss") + "' where recordId = " + recordId + " order by id asc limit 1";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    //修改记录的上机时间
                    string sql2 = "update houserecord set startDate='" + time.ToString("yyyy-MM-dd HH:mm:ss") + "' where id =" + recordId;
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 更新计费模式
        /// </summary>
        /// <param name="modeId"></param>
        /// <returns></returns>
        public bool UpdateCalMode(int recordId, int modeId) {

            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // Sets modeId on every slice of the record, open or closed.
                    string sql2 = "update timeslice set modeId=" + modeId + " where recordId=" + recordId;
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 添加押金
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        public bool AddDeposit(Deposit dep)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // The running total is raised on the room's state-1 record, found by houseId,
                    // while the deposit log row uses dep.recordId, so both are expected to name
                    // the same record. Example: a deposit of 100 plus money 50 gives 150 and one
                    // log row of 50.
                    string sql = "update houseRecord set deposit=deposit+@deposit where houseId=@houseId and state=1";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@deposit", dep.money));
                    parameters.Add(new MySqlParameter("@houseId", dep.houseId));
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    string sqlDeposit = @"insert into deposit(recordId,`money`,`time`,userId,remark) values(@recordId,@money,@time,@userId,@remark);";
                    parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@recordId", dep.recordId));
                    parameters.Add(new MySqlParameter("@money", dep.money));
                    parameters.Add(new MySqlParameter("@time", dep.time));
                    parameters.Add(new MySqlParameter("@userId", dep.userId));
                    parameters.Add(new MySqlParameter("@remark", dep.remark));
                    // Clear drops @deposit and @houseId before the log insert binds its own set.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.CommandText = sqlDeposit;
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 修改包间状态，只修改包间状态
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool UpdateHouseState(int houseId, int state)
        {
            // Only houseinfo.state changes; records and slices are untouched.
            string sql = @"update houseinfo set state=@state where houseId=@houseId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@state", state));
            parameters.Add(new MySqlParameter("@houseId", houseId));
            return MySqlHelper.ExecuteNonQuery(sql, parameters.ToArray()) > 0;
        }

        /// <summary>
        /// 修改记录状态
        /// </summary>
        /// <param name="id">记录ID</param>
        /// <param name="state">状态</param>
        /// <returns></returns>
        public bool UpdateRecordState(int id, int state)
        {
            // True when the helper reports at least one affected row.
            string sql = "update houseRecord set state=" + state + " where id=" + id;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 获取reserve对应的包间的状态
        /// </summary>
        /// <param name="houseId">包间ID</param>
        /// <returns></returns>
        public int GetHouseStateOnResolve(string houseId)
        {
            // Returns the state of the first record for the room whose state is not 0, or 0 when
            // there is none or the value is NULL.
            int state = 0;
            string sql = "select state from houserecord where state <> 0 and houseId = @houseId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@houseId", houseId ?? string.Empty));
            object obj = MySqlHelper.ExecuteScalar(sql, parameters.ToArray());
            if (obj != null && obj != DBNull.Value)
            {
                state = Convert.ToInt32(obj);
            }
            return state;
        }

        /// <summary>
        /// 换包间
        /// </summary>
        /// <param name="recordId">记录ID</param>
        /// <param name="newHouseId">新包间</param>
        /// <param name="oldHouseId">旧包间</param>
        /// <param name="calState">是否换到了计费方式：1计费，2未计费，3空闲，4检修</param>
        /// <param name="typeId">计费方式</param>
        /// <param name="isFullNewMode">是否统一更新为新计费方式</param>
        /// <returns></returns>
        public bool ChangeHouse(int recordId, int newHouseId, int oldHouseId, int calState, int typeId, bool isFullNewMode)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // Frees the old room (state 0), occupies the new one (state 1) and moves the
                    // record to the new room number; these three steps run for every calState.
                    string sql2 = "update houseinfo set state=0 where houseId=" + oldHouseId;
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    string sql3 = "update houseInfo set state=1 where houseId=" + newHouseId;
                    cmd.CommandText = sql3;
                    cmd.ExecuteNonQuery();

                    string sql = "update houserecord set houseId=" + newHouseId + " where id=" + recordId;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    // Only a record in calState 1 has its timing split: its open slices (NULL
                    // endTime) are closed at the server's NOW(), and a new slice for the new room
                    // starts at NOW() with typeId. Any other calState moves the room without
                    // touching slices.
                    if (calState == 1)
                    {
                        string sql4 = "update timeslice set endTime=NOW() where endTime is null && recordId=" + recordId;
                        cmd.CommandText = sql4;
                        cmd.ExecuteNonQuery();

                        // With isFullNewMode, every slice of the record, including the ones just
                        // closed, is retagged with the new typeId; otherwise earlier slices keep
                        // their own type.
                        if (isFullNewMode)
                        {
                            string sql5 = "update timeslice set typeId='" + typeId + "' where recordId=" + recordId;
                            cmd.CommandText = sql5;
                            cmd.ExecuteNonQuery();
                        }

                        //开始新的计时
                        string sql6 = "insert into timeslice(recordId,houseId,beginTime,isEnd,typeId) values(@recordId,@houseId,now(),0,@typeId)";
                        List<MySqlParameter> parameter = new List<MySqlParameter>();
                        parameter.Add(new MySqlParameter("@recordId", recordId));
                        parameter.Add(new MySqlParameter("@houseId", newHouseId));
                        parameter.Add(new MySqlParameter("@typeId", typeId));
                        cmd.CommandText = sql6;
                        cmd.Parameters.AddRange(parameter.ToArray());
                        cmd.ExecuteNonQuery();
                    }
                    // The room moves and, for calState 1, the slice changes are committed
                    // together.
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 合并包间
        /// </summary>
        /// <param name="recordId">记录ID</param>
        /// <param name="newRecordId">新包间</param>
        /// <param name="remark">备注</param>
        /// <returns></returns>
        public bool UnionHouse(int recordId, int newRecordId, string remark)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // Merges record recordId into newRecordId as a pending link (ischeck 0).
                    // Pending links that already point at recordId are first redirected to
                    // newRecordId, so chains collapse to one target. Example: with 7→5 pending,
                    // merging 5 into 9 leaves 7→9 and 5→9. The count runs through MySqlHelper,
                    // outside this transaction.
                    string sql = "select count(1) from houseunion where ischeck = 0 and `to` = " + recordId;
                    object obj = MySqlHelper.ExecuteScalar(sql);
                    if (obj != DBNull.Value && Convert.ToInt32(obj) > 0)
                    {
                        sql = "update houseunion set `to` = '" + newRecordId + "' where ischeck=0 and `to` = " + recordId;
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }

                    // The two record ids are embedded as integers; only remark is bound, with null
                    // stored as an empty string.
                    string sql2 = "insert into houseunion(`from`,`to`,`time`,ischeck,remark) values(" + recordId + "," + newRecordId + ",now(),0,@remark)";
                    cmd.CommandText = sql2;
                    cmd.Parameters.Add(new MySqlParameter("@remark", remark ?? string.Empty));
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除合并包间
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public bool DeleteUnion(int from, int to)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // Removes only the pending link with exactly this from and to; links that
                    // UnionHouse redirected earlier keep their new target.
                    string sql = "delete from houseunion where ischeck = 0 and `to` = " + to + " and `from`=" + from;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// 关闭包间（结帐时调用）
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="houseId"></param>
        /// <param name="orderId">当前包间的orderId</param>
        /// <returns></returns>
        public bool CloseHouse(int recordId, int houseId, int orderId)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    //删除房间记录
                    string sql = "delete from houserecord where id=" + recordId;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    //将包间恢复到空状态
                    string sql2 = "update houseInfo set state=0 where houseId=" + houseId.ToString();
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    //删除计时时段
                    string sql4 = "delete from timeslice where recordId=" + recordId;
                    cmd.CommandText = sql4;
                    cmd.ExecuteNonQuery();

                    //删除总订单
                    string sql5 = "delete from `order` where recordId=" + recordId;
                    cmd.CommandText = sql5;
                    cmd.ExecuteNonQuery();

                    //删除订单详细
                    string sql6 = "delete from `orderdetail` where orderId=" + orderId;
                    cmd.CommandText = sql6;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 打检修
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public bool ClearHouse(int houseId)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // Only sets isClear to 1, which FillHoseInfo exposes as info.isClear; nothing
                    // in this class sets it back.
                    string sql2 = "update houseInfo set isClear=1 where houseId=" + houseId.ToString();
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 开房时买包间指定的商品
        /// </summary>
        /// <param name="houseInfo"></param>
        public void BuyDefaultProduct(HouseInfo houseInfo, string userId, string userName)
        {
            // selectProduct is a '|'-separated list of "productId,count" pairs; "12,2|15,1" orders
            // two of product 12 and one of product 15. The record id comes from a fresh
            // GetHouseInfoById, so this must run after OpenHouse has committed the room's state-1
            // record.
            if (!String.IsNullOrEmpty(houseInfo.selectProduct))
            {
                OrderService orderService = new OrderService();
                ProductService productService = new ProductService();
                string productList = houseInfo.selectProduct;

                string[] objArray = productList.Split(new char[1] { '|' });

                Order order = new Order();
                order.recordId = GetHouseInfoById(houseInfo.houseId).HouseRecord.id;

                foreach (string item in objArray)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        string[] itemArray = item.Split(new char[1] { ',' });
                        // Pairs with fewer than two fields are skipped, as are products whose
                        // prodName is empty. A count that isn't an integer makes Convert.ToInt32
                        // throw, and this method doesn't catch it. Price and sale price both start
                        // at the product's outPrice, and the print flags are copied from its
                        // product type.
                        if (itemArray.Length > 1)
                        {
                            Product product = productService.GetProductById(itemArray[0]);
                            if (!string.IsNullOrEmpty(product.prodName))
                            {
                                OrderDetail detail = new OrderDetail();
                                detail.count = Convert.ToInt32(itemArray[1]);
                                detail.modifyTime = DateTime.Now;
                                detail.price = product.outPrice;
                                detail.salePrice = product.outPrice;
                                detail.Product = product;
                                detail.userId = userId;
                                detail.userName = userName;
                                detail.isPrintInChu = product.prodType.isPrintInChu;
                                detail.isPrintInBar = product.prodType.isPrintInBar;
                                detail.isPrintMater = product.prodType.isPrintMater;
                                detail.isPrintOnBuy = product.prodType.isPrintOnBuy;
                                detail.productId = product.productId;
                                order.DetailList.Add(detail);
                            }
                        }
                    }
                }
                // An order is added only when at least one line was built.
                if (order.DetailList.Count > 0)
                {
                    orderService.AddOrder(ref order, false);
                }
            }
        }

        /// <summary>
        /// 接电话
        /// </summary>
        /// <param name="cr"></param>
        /// <returns></returns>
        public bool AddCallRecord(CallRecord cr)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // A single insert, run with the same transaction pattern as the other writers.
                    string sql = "insert into callRecord(houseId,tmCode,time,userId) values(@houseId,@tmCode,@time,@userId)";
                    List<MySqlParameter> parameters = new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@houseId", cr.houseId));
                    parameters.Add(new MySqlParameter("@tmCode", cr.tmCode));
                    parameters.Add(new MySqlParameter("@time", cr.Time));
                    parameters.Add(new MySqlParameter("@userId", cr.userId));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取接电话记录
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public List<CallRecord> GetCallRecordList(string houseId, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            // The {fields} placeholder lets one filtered statement serve twice: once with count(1)
            // for totalCount, and once with * for the page rows.
            string countFields = " count(1) ";
            string fields = "*";
            string sql = "select {fields} from callRecord where 1=1 ";
            if (!string.IsNullOrEmpty(houseId))
            {
                // houseId is escaped with the connector's EscapeString; the time bounds are
                // inclusive and written to the second.
                sql += " and houseId='" + global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(houseId) + "'";
            }
            if (startTime.HasValue)
            {
                sql += " and time>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime.HasValue)
            {
                sql += " and time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            sql += " order by time desc ";
            object countObj = MySqlHelper.ExecuteScalar(sql.Replace("{fields}", countFields));
            totalCount = Convert.ToInt32(countObj);
            // Pages are numbered from 1, and 0 is treated as 1. Example: pageIndex 3 with pageSize
            // 20 gives limit 40,20, which is rows 41 to 60.
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            sql += " limit " + ((pageIndex - 1) * pageSize) + "," + pageSize;

            DataTable dt = MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields));

            List<CallRecord> list = new List<CallRecord>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                CallRecord cr = new CallRecord();
                // id, time and userId are converted without DBNull tests.
                cr.id = Convert.ToInt32(dt.Rows[i]["id"]);
                cr.houseId = dt.Rows[i]["houseId"].ToString();
                cr.tmCode = dt.Rows[i]["tmCode"].ToString();
                cr.Time = Convert.ToDateTime(dt.Rows[i]["time"]);
                cr.userId = Convert.ToInt32(dt.Rows[i]["userId"]);
                list.Add(cr);
            }

            return list;
        }

        /// <summary>
        /// 获取需要提醒的预约记录
        /// </summary>
        /// <returns></returns>
        public List<Reserve> GetCheckReserveList()
        {
            List<Reserve> list = new List<Reserve>();
            // A negative ReserveTipMinute disables the check and returns an empty list. Otherwise
            // every reservation due within that many minutes is returned, including past ones: at
            // 14:00 with 30, every useTime up to 14:30.
            if (ConfigService.ReserveTipMinute >= 0)
            {
                string sql = "select id,name,mobile,useTime,houseId from reserve where useTime <='" + DateTime.Now.AddMinutes(ConfigService.ReserveTipMinute).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                DataTable dt = MySqlHelper.ExecuteDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Reserve re = new Reserve();
                    re.id = Convert.ToInt32(dt.Rows[i]["id"]);
                    re.name = dt.Rows[i]["name"].ToString();
                    re.mobile = dt.Rows[i]["mobile"].ToString();
                    re.useTime = Convert.ToDateTime(dt.Rows[i]["useTime"]);
                    re.houseId = Convert.ToInt32(dt.Rows[i]["houseId"]);
                    list.Add(re);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取包间状态
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public int GetHouseState(string houseId)
        {
            // If the helper returns null for an unknown room, Convert.ToInt32 gives 0; a DBNull
            // state would throw.
            string sql = "select state from houseinfo where houseId=@houseId";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            parameters.Add(new MySqlParameter("@houseId", houseId ?? string.Empty));
            return Convert.ToInt32(MySqlHelper.ExecuteScalar(sql, parameters.ToArray()));
        }
    }
}
