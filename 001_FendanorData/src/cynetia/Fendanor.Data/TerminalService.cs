/*
 * Data access for terminals, stations, rooms (houseinfo), members, products and users, where each
 * method builds one MySQL statement and runs it through the MySqlHelper execute methods. Caller
 * values are either bound as MySqlParameter objects (AddTerminal, DeleteTerminal) or passed
 * through EscapeSql and placed inside quoted literals. Read methods either return the DataTable as
 * queried or map its rows into model objects such as Terminal, Station, HouseInfo and Product.
 * UpdateLoginInfo, CheckLoginInfo and CheckUserRight share a terminal row's lastCmdTime, lastCmd
 * and userId columns: the update stamps the time that the login check later measures against. The
 * class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fendanor.Model;
using MySql.Data.MySqlClient;
using System.Data;
using Fendanor.Utility;

namespace Fendanor.Data
{
    public class TerminalService
    {
        /// <summary>
        /// Returns null for null input, and string concatenation turns that null into an empty
        /// quoted literal; other values get their quote and escape characters escaped by
        /// MySql.Data's EscapeString so they can sit between single quotes.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Inserts one terminal with userId, lastCmd and lastCmdTime set to NULL; GetTerminalList
        /// reads those NULLs back as empty values, and CheckLoginInfo accepts a NULL lastCmdTime.
        /// Returns true when the helper reports at least one affected row.
        /// </summary>
        public bool AddTerminal(Terminal tm)
        {
            string sql = @"insert into terminal(`code`,station,factoryNo,channel,`range`,isModule,userId,lastCmd,lastCmdTime) values(@code,@station,@factoryNo,@channel,@range,@isModule,null,null,null)";
            List<MySqlParameter> param = new List<MySqlParameter>();
            param.Add(new MySqlParameter("@code", tm.code));
            param.Add(new MySqlParameter("@station", tm.station));
            param.Add(new MySqlParameter("@factoryNo", tm.factoryNo));
            param.Add(new MySqlParameter("@channel", tm.channel));
            param.Add(new MySqlParameter("@range", tm.range));
            // isModule is stored as 1 or 0, and GetTerminalList turns it back into a bool by
            // comparing with 1.
            param.Add(new MySqlParameter("@isModule", tm.isModule ? 1 : 0));

            return MySqlHelper.ExecuteNonQuery(sql, param.ToArray()) > 0;
        }

        /// <summary>
        /// Accepts one code or a comma-separated list and deletes all matching terminals in a
        /// single statement, binding each code as its own parameter. Returns false without querying
        /// when no non-empty code remains, as for null, "" or ",,".
        /// </summary>
        public bool DeleteTerminal(string code)
        {
            List<string> names = new List<string>();
            List<MySqlParameter> param = new List<MySqlParameter>();
            string[] parts = (code ?? string.Empty).Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                string value = parts[i].Trim();
                // Strips one pair of matching outer quotes, so 'T01' and "T01" both become T01,
                // while 'T01" keeps its quotes because the two ends differ.
                if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                {
                    value = value.Substring(1, value.Length - 2);
                }

                // Blank items, including a quoted empty pair '', are skipped, so "A,,B" binds only
                // two values.
                if (value == string.Empty)
                {
                    continue;
                }

                // Names are numbered by accepted codes, not by position: "A, ,B" gives @code0 for
                // A and @code1 for B.
                string name = "@code" + names.Count;
                names.Add(name);
                param.Add(new MySqlParameter(name, value));
            }

            if (names.Count == 0)
            {
                return false;
            }

            // Only the generated names enter the SQL text, e.g. in(@code0,@code1); the values
            // travel as parameters.
            string sql = "delete from terminal where `code` in(" + string.Join(",", names.ToArray()) + ")";
            return MySqlHelper.ExecuteNonQuery(sql, param.ToArray()) > 0;
        }

        /// <summary>
        /// Updates the terminal selected by code, so code itself cannot be changed here; true means
        /// the helper reported more than zero affected rows.
        /// </summary>
        public bool UpdateTerminal(Terminal tm)
        {
            string sql = "update terminal set station='" + EscapeSql(tm.station) + "',factoryNo='" + EscapeSql(tm.factoryNo) 
                + "',channel='" + EscapeSql(tm.channel) + "',`range`='" + tm.range + "',isModule=" + (tm.isModule?1:0) 
                + " where `code`='" + EscapeSql(tm.code) + "'";

            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// Maps every terminal row; NULL userId and lastCmd become empty strings and a NULL
        /// lastCmdTime leaves the Terminal's own default. range and isModule go through
        /// Convert.ToInt32, which throws on a NULL value.
        /// </summary>
        public List<Terminal> GetTerminalList()
        {
            string sql = "select * from terminal";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<Terminal> list = new List<Terminal>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Terminal t = new Terminal();
                t.code = dt.Rows[i]["code"].ToString();
                t.factoryNo = dt.Rows[i]["factoryNo"].ToString();
                t.userId = dt.Rows[i]["userId"] != DBNull.Value ? dt.Rows[i]["userId"].ToString() : "";
                t.station = dt.Rows[i]["station"].ToString();
                t.lastCmd = dt.Rows[i]["lastCmd"] != DBNull.Value ? dt.Rows[i]["lastCmd"].ToString() : "";
                if (dt.Rows[i]["lastCmdTime"] != DBNull.Value)
                {
                    t.lastCmdTime = Convert.ToDateTime(dt.Rows[i]["lastCmdTime"]);
                }

                t.channel = dt.Rows[i]["channel"].ToString();
                t.range = Convert.ToInt32(dt.Rows[i]["range"]);
                t.isModule = Convert.ToInt32(dt.Rows[i]["isModule"]) == 1;
                list.Add(t);
            }

            return list;
        }

        /// <summary>
        /// Maps every station row; a NULL range makes Convert.ToInt32 throw.
        /// </summary>
        public List<Station> GetStationList()
        {
            string sql = "select * from station";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<Station> list = new List<Station>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Station stat = new Station();
                stat.code = dt.Rows[i]["code"].ToString();
                stat.com = dt.Rows[i]["com"].ToString();
                stat.channel = dt.Rows[i]["channel"].ToString();
                stat.range = Convert.ToInt32(dt.Rows[i]["range"]);
                list.Add(stat);
            }

            return list;
        }

        public bool AddStation(Station stat)
        {
            // Text values are escaped; range is written inside quotes like the other columns.
            string sql = "insert into station(`code`,com,channel,`range`) values('" + EscapeSql(stat.code) + "','" + EscapeSql(stat.com) + "','" + EscapeSql(stat.channel) + "','" + stat.range + "')";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        public bool UpdateStation(Station stat)
        {
            // The row is selected by code, which is not itself updated.
            string sql = "update station set com='" + EscapeSql(stat.com) + "',channel='" + EscapeSql(stat.channel) + "',`range`='" + stat.range + "' where `code`='" + EscapeSql(stat.code) + "'";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        public bool DeleteStation(string code)
        {
            // Removes one exact code, unlike DeleteTerminal, which takes a list.
            string sql = "delete from station where `code`='" + EscapeSql(code) + "'";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 获取房态列表
        /// </summary>
        public DataTable GetHouseTable()
        {
            // Houses with state 3 are left out.
            string sql = "select houseId,houseName,houseType from houseinfo where state<>3";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetHouseState(int typeId)
        {
            // The c subquery supplies hasFood and calState from houserecord rows with state 1,
            // grouped per house; re supplies the highest reserve id per house, and ifnull turns a
            // missing match into 0. The constant '' as img adds a string column that the loop
            // below fills.
            string sql = "select a.houseId,a.houseName,a.state,a.isClear,h.imageFolder,ifnull(c.hasFood,0) as hasFood,ifnull(c.calState,0) as calState,ifnull(re.id,0) as reId,'' as img from houseInfo a \r\n" +
                            "                            left join (select hasFood,houseId,calState from houserecord where state = 1 group by houseId) c\r\n" +
                            "                            on a.houseId = c.houseId left join housetype h on a.houseType = h.typeId left join (select max(id) as id,houseId from reserve group by houseId) re on a.houseId = re.houseId where a.state<>3 ";
            // Only a positive typeId filters by type; typeId is an int, so only its digits are
            // appended.
            if (typeId > 0)
			{
                sql += " and a.houseType=" + typeId;
            }

            DataTable dt =  MySqlHelper.ExecuteDataTable(sql);
            int state =  0;
            string folder = string.Empty;
            string img = string.Empty;
            string basePath = "/api/get/houseImage/";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                state =  Convert.ToInt32(dt.Rows[i]["state"]);
                // Reset for each row so an empty imageFolder falls back to default instead of the
                // previous row's folder.
                folder = "default";
                if (dt.Rows[i]["imageFolder"].ToString() !=  string.Empty)
                {
                    folder = dt.Rows[i]["imageFolder"].ToString();
                }
                // A room in HouseState.开房 gets house_open.png, or house_open2.png when calState is
                // above 0; every other state gets house_close.png.
                if (state == (int)HouseState.开房)
                {
                    img = "house_open.png";
                    if (Convert.ToInt32(dt.Rows[i]["calState"]) > 0)
                    {
                        img = "house_open2.png";
                    }
                }
                else
                {
                    img = "house_close.png";
                }

                // Example: empty imageFolder, state 开房 and calState 1 give
                // /api/get/houseImage/default/house_open2.png.
                dt.Rows[i]["img"] = basePath + folder + "/" + img;
            }

            return dt;
        }

        public DataTable GetHouseTypeTable()
        {
            string sql = "select typeId,typeName from housetype";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 根据houseId获取相关包房的信息
        /// </summary>
        public DataTable GetHouseTableById(string houseId)
        {
            // Returns the full houseinfo row for the escaped id, or an empty table when none
            // matches.
            string sql = "select * from houseinfo where houseId='" + EscapeSql(houseId) + "'";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public HouseInfo GetHouseInfoById(string houseId)
        {
            // Joins the room with its active houserecord (state=1), houseBind entry and housetype.
            // Renaming houserecord.id to recordId lets a NULL recordId signal that no active
            // record exists. With no matching room the HouseInfo is returned with its defaults,
            // not null, and only the first joined row is read.
            string sql = "select h.*,b.houseIp,b.isEnabledControl,b.IsIntelligent,b.tmCode,hr.*,ht.* from houseinfo h "
                + "left join (select id as recordId,sno,cardId,membName,mobile,houseId,calState,startDate,endDate,deposit,giveTime,orderId from houserecord where state=1 ) hr on h.houseId=hr.houseId "
                + "left join houseBind b on h.houseId=b.houseId "
                + "left join housetype ht on h.houseType = ht.typeId "
                + "where h.houseId='" + EscapeSql(houseId) + "'";
            HouseInfo info = new HouseInfo();
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                info.houseId = Convert.ToInt32(dt.Rows[0]["houseId"]);
                info.houseName = dt.Rows[0]["houseName"].ToString();
                info.houseType = Convert.ToInt32(dt.Rows[0]["houseType"]);
                info.state = Convert.ToInt32(dt.Rows[0]["state"]);              
                info.IPAddress = dt.Rows[0]["houseIp"].ToString();
                // Without a houseBind row, tmCode stays empty and both flags stay false.
                info.tmCode = dt.Rows[0]["tmCode"] != DBNull.Value ? dt.Rows[0]["tmCode"].ToString() : "";
                info.IsControl = dt.Rows[0]["isEnabledControl"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["isEnabledControl"]) == 1 : false;
                info.IsIntelligent = dt.Rows[0]["IsIntelligent"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["IsIntelligent"]) == 1 : false;
                if (dt.Rows[0]["selectProduct"]!=DBNull.Value)
                {
                    info.selectProduct = dt.Rows[0]["selectProduct"].ToString();
                }

                // A NULL typeId means no matching housetype, so HouseType keeps its default; when
                // present, the ChargMode and isSofa columns are converted directly and throw if
                // NULL.
                if (dt.Rows[0]["typeId"] != DBNull.Value)
                {
                    HouseType type = new HouseType();
                    type.TypeId = Convert.ToInt32(dt.Rows[0]["typeId"]);
                    type.TypeName = dt.Rows[0]["typeName"].ToString();
                    type.ChargMode1 = Convert.ToInt32(dt.Rows[0]["ChargMode1"]);
                    type.ChargMode2 = Convert.ToInt32(dt.Rows[0]["ChargMode2"]);
                    type.ChargMode3 = Convert.ToInt32(dt.Rows[0]["ChargMode3"]);
                    type.ChargMode4 = Convert.ToInt32(dt.Rows[0]["ChargMode4"]);
                    type.isSofa = Convert.ToInt32(dt.Rows[0]["isSofa"]);
                    info.HouseType = type;
                }
                

                if(dt.Rows[0]["recordId"] != DBNull.Value)
                {
                    info.HouseRecord.id = Convert.ToInt32(dt.Rows[0]["recordId"]);
                    // houseId comes from the argument, so int.Parse throws if it is not numeric
                    // text.
                    info.HouseRecord.houseId = int.Parse(houseId);
                    info.HouseRecord.calState = Convert.ToInt32(dt.Rows[0]["calState"]);
                    info.HouseRecord.deposit = Convert.ToDecimal(dt.Rows[0]["deposit"]);
                    info.HouseRecord.sno = Convert.ToString(dt.Rows[0]["sno"]);
                    info.HouseRecord.giveTime = Convert.ToInt32(dt.Rows[0]["giveTime"]);
                    // Optional record columns are copied only when non-NULL, leaving HouseRecord's
                    // defaults otherwise.
                    if (dt.Rows[0]["orderId"] != DBNull.Value)
                    {
                        info.HouseRecord.orderId = dt.Rows[0]["orderId"].ToString();
                    }
                    if (dt.Rows[0]["cardId"] != DBNull.Value)
                    {
                        info.HouseRecord.cardId = Convert.ToString(dt.Rows[0]["cardId"]);
                    }
                    if (dt.Rows[0]["membName"] != DBNull.Value)
                    {
                        info.HouseRecord.membName = Convert.ToString(dt.Rows[0]["membName"]);
                    }
                    if (dt.Rows[0]["mobile"] != DBNull.Value)
                    {
                        info.HouseRecord.mobile = Convert.ToString(dt.Rows[0]["mobile"]);
                    }
                    if (dt.Rows[0]["startDate"] != DBNull.Value)
                    {
                        info.HouseRecord.startDate = Convert.ToDateTime(dt.Rows[0]["startDate"]);
                    }
                    if (dt.Rows[0]["endDate"] != DBNull.Value)
                    {
                        info.HouseRecord.endDate = Convert.ToDateTime(dt.Rows[0]["endDate"]);
                    }
                }
            }

            return info;
        }

        public Member GetMemberByCardNo(string cardNo)
        {
            // Stays null when no member has this card number; otherwise the first matching row is
            // used.
            Member m = null;
            string sql = "select * from member where cardNo = '" + EscapeSql(cardNo) + "'";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                m = new Member();
                m.id = Convert.ToInt32(dt.Rows[0]["id"]);
                m.cardNo = dt.Rows[0]["cardNo"].ToString();
                m.name = dt.Rows[0]["name"].ToString();
                m.mobile = dt.Rows[0]["mobile"].ToString();
                m.state = Convert.ToInt32(dt.Rows[0]["state"]);
            }

            return m;
        }

        /// <summary>
        /// 获取包房的预约记录
        /// </summary>
        /// <param name="houseId"></param>
        public DataTable GetReserveByHouseId(string houseId)
        {
            // Returns every reserve row for the house, or an empty table.
            string sql = "select * from reserve where houseId='" + EscapeSql(houseId) + "'";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetReserve()
        {
            string sql = "select * from reserve";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        public DataTable GetProduct()
        {
            // Keeps products that are not deleted, not temporary and flagged isTerm, and whose
            // type has isPoint = 1; because pt.isPoint is tested in WHERE, products without a
            // matching type drop out despite the left join.
            string sql = "select p.* from productinfo p left join productype pt on p.prodType = pt.typeId where p.isDelete = 0 and p.isTemp = 0 and p.isTerm = 1 and pt.isPoint = 1";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetSimpleProduct()
        {
            // Same filter as GetProduct with fewer columns, plus the type name and an empty imgs
            // column for callers to fill.
            string sql = @"select p.productId,p.prodName,p.prodType,pt.typename,p.outPrice,'' as imgs,p.details,p.pinyin
                            from productinfo p left
                            join productype pt on p.prodType = pt.typeId
                            where p.isDelete = 0 and p.isTemp = 0 and pt.isPoint = 1 and p.isTerm = 1 ";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetUsers()
        {
            // Only users with state 1 are returned.
            string sql = "select userId,pwd from users where state = 1";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetProductType()
        {
            string sql = "select * from productype where isPoint = 1";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetSimpleProductType()
        {
            string sql = "select typeId,typeName from productype where isPoint = 1";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 验证登录超时
        /// </summary>
        public bool CheckLoginInfo(string tmCode, string cmdStr)
        {
            // Returns true when the terminal exists and either has no lastCmdTime yet (NULL) or
            // its last command was less than 60 minutes ago; an unknown terminal returns false.
            string sql = "select lastCmdTime from terminal where `code` = '" + EscapeSql(tmCode) + "'";
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null)
            {
                if (obj == DBNull.Value)
                {
                    return true;
                }

                DateTime dt = Convert.ToDateTime(obj);
                DateTime dt2 = DateTime.Now;

                // Example: last command at 10:00 gives true at 10:59 (59 minutes) and false at
                // 11:00 (60 minutes). DateTime.Now is local application time, while
                // UpdateLoginInfo stores the database's now().
                if ((dt2 - dt).TotalMinutes < 60)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 判断用户权限
        /// </summary>
        public bool CheckUserRight(string tmCode, string cmdStr)
        {
            // TC, KT and DJZD each need one rights code found in the rights list of the user bound
            // to the terminal; any other command passes without a query.
            bool result = false;
            string str = string.Empty;
            switch (cmdStr)
            {
                case "TC":
                    str = "28";
                    break;
                case "KT":
                    str = "1";
                    break;
                case "DJZD":
                    str = "4";
                    break;
                default:
                    break;
            }

            if (str != string.Empty)
            {
                string sql = "select rights from users where userId = (select userId from terminal where `code` = '" + EscapeSql(tmCode) + "')";
                object obj = MySqlHelper.ExecuteScalar(sql);
                // A terminal without a user, or a user whose rights are NULL, is denied.
                if (obj != null && obj != DBNull.Value)
                {
                    // Items must match exactly after the split: rights "1,28" grant KT and TC,
                    // "14" does not grant KT, and "1, 28" does not grant TC because of the space.
                    string[] arr = obj.ToString().Split(',');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        if (str == arr[i])
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                result =  true;
            }

            return result;
        }

        /// <summary>
        /// 更新终端登录信息
        /// </summary>
        public void UpdateLoginInfo(string tmCode,string cmdStr)
        {
            // Stamps lastCmdTime with the database clock and records the command, which restarts
            // the 60-minute window used by CheckLoginInfo. The affected row count is not checked,
            // so an unknown code has no effect.
            string sql = "update terminal set lastCmdTime=now(),lastCmd='"+EscapeSql(cmdStr)+"' where `code`='" + EscapeSql(tmCode) + "'";
            MySqlHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 通过终端编码获取用户名
        /// </summary>
        public DataTable GetUserInfoByCode(string code)
        {
            // Resolves the terminal's userId first, then loads that user's id, userId and
            // userName. A terminal without a user, or any exception (which is logged), leaves an
            // empty DataTable with no columns.
            DataTable dt = new DataTable();
            try
            {
                string sql = "select userId from terminal where `code`='" + EscapeSql(code) + "'";
                object obj = MySqlHelper.ExecuteScalar(sql);
                if (obj != null && obj != DBNull.Value)
                {
                    sql = "select id,userId,userName from users where userId='" + EscapeSql(obj.ToString()) + "'";
                    dt = MySqlHelper.ExecuteDataTable(sql);
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return dt;
        }

        /// <summary>
        /// 通过userId获取Id
        /// </summary>
        public int GetIdByUserId(string userId)
        {
            // Returns 0 when the user is missing or a query error is logged.
            int result = 0;
            try
            {
                string sql = "select id from users where userId='" + EscapeSql(userId) + "'";
                object obj = MySqlHelper.ExecuteScalar(sql);
                if (obj != null && obj != DBNull.Value)
                {
                    result = int.Parse(obj.ToString());
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return result;
        }

        /// <summary>
        /// 通过用户Id获取信息
        /// </summary>
        public DataTable GetUserInfoByUserId(string userId)
        {
            // An error is logged and an empty DataTable is returned.
            DataTable dt = new DataTable();
            try
            {
                string sql = "select id,userId,userName from users where userId='" + EscapeSql(userId) + "'";
                dt = MySqlHelper.ExecuteDataTable(sql);
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return dt;
        }

        public string GetUserNameByUserId(string userId)
        {
            // Returns an empty string when the user is missing or an error is logged.
            string result = string.Empty;
            try
            {
                string sql = "select userName from users where userId='" + EscapeSql(userId) + "'";
                object obj = MySqlHelper.ExecuteScalar(sql);
                if (obj != null && obj != DBNull.Value)
                {
                    result = obj.ToString();
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
            return result;
        }

        public int GetHouseState(string houseId)
        {
            // Returns -1 when the house is missing or its state is NULL.
            int result = -1;
            string sql = "select state from houseinfo where houseId='" + EscapeSql(houseId) + "'";
            object obj = MySqlHelper.ExecuteScalar(sql);
            if (obj != null && obj != DBNull.Value)
            {
                result = Convert.ToInt32(obj);
            }

            // Only a state of HouseState.预定 is checked further: if the house has a reserve row
            // with isOccupy=1 and isExpire=0, the result becomes -2 instead of the state code.
            if (result == (int)HouseState.预定)
            {
                sql = "select id from reserve where houseId='" + EscapeSql(houseId) + "' and isOccupy=1 and isExpire=0";
                obj = MySqlHelper.ExecuteScalar(sql);
                if (obj != null && obj != DBNull.Value)
                {
                    result = -2;
                }
            }

            return result;
        }

        /// <summary>
        /// 根据商品Id获取商品信息
        /// </summary>
        public Product GetProductById(string proId)
        {
            // Stays null when no product matches; a NULL in any numeric column makes its
            // conversion throw.
            Product product = null;
            string sql = "select * from productinfo where productId='" + EscapeSql(proId) + "'";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count >= 1)
            {
                product = new Product();
                product.id = Convert.ToInt32(dt.Rows[0]["id"]);
                product.productId = dt.Rows[0]["productId"].ToString();
                product.prodName = dt.Rows[0]["prodName"].ToString();
                product.typeId = Convert.ToInt32(dt.Rows[0]["prodType"].ToString());
                product.inPrice = Convert.ToDecimal(dt.Rows[0]["inPrice"]);
                product.outPrice = Convert.ToDecimal(dt.Rows[0]["outPrice"]);
                product.stor = Convert.ToInt32(dt.Rows[0]["stor"]);
                product.unit = dt.Rows[0]["unit"].ToString();
            }

            return product;
        }

        public ProductType GetProductTypeById(string prodType)
        {
            ProductType pt = null;
            // Stays null when no product type matches.
            string sql = "select * from productype where typeId='" + EscapeSql(prodType) + "'";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count >= 1)
            {
                pt = new ProductType();
                pt.typeId = Convert.ToInt32(dt.Rows[0]["typeId"]);
                pt.typeName = dt.Rows[0]["typeName"].ToString();
            }

            return pt;
        }

        /// <summary>
        /// 缺货商品
        /// </summary>
        public List<String> GetGuQingProduct()
        {
            // Returns the names of all products whose stor is at or below zero, with no filter on
            // deleted or temporary products.
            string sql = "select prodName from productInfo where stor<=0";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<string> list = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                list.Add(dt.Rows[i]["prodName"].ToString());
            }

            return list;
        }

        public bool UpdateOrderDetail(string orderId,string proId)
        {
            // Sets isHook = 1 on the order line for this product; true when at least one row
            // changed.
            string sql = "update orderDetail set isHook = 1 where productId='"+EscapeSql(proId)+"' and orderId ='" + EscapeSql(orderId) + "'";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        public DataTable GetCloseHouse()
        {
            // Returns every house whose state is 0.
            string sql = @"select * from houseInfo where state=0";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetCloseHouseByType(string typeId)
        {
            // Same state 0 filter, limited to one house type and joined with that type's name.
            string sql = @"select ht.typeId,ht.typeName,hi.houseName,hi.houseId from houseinfo hi
                            left join housetype ht on hi.houseType = ht.typeId
                            where hi.state=0 and hi.houseType ='" + EscapeSql(typeId) + "'";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public string GetRemarkByString(string str)
        {
            // The trimmed input is read as consecutive three-digit remark ids, and each id's text
            // is looked up through RemarkService.GetRemarkById and joined with commas. Example:
            // "001012" gives ids 1 and 12 and returns their two remarks separated by a comma. If
            // the length is not a positive multiple of 3, a chunk is not an integer, or no chunk
            // is positive, the trimmed input is returned unchanged; a null str throws at Trim.
            str = str.Trim();
            if (str.Length % 3 == 0 && str.Length >= 3)
            {
                int num = 0;
                bool flag = true;
                StringBuilder sb = new StringBuilder();
                RemarkService srv = new RemarkService();
                for (int i = 0; i < str.Length; i += 3)
                {
                    string temp = str.Substring(i, 3);
                    // A chunk such as "000" parses to 0, so it adds nothing but keeps flag true.
                    flag = flag && int.TryParse(temp, out num);
                    if (num > 0)
                    {
                        sb.Append(srv.GetRemarkById(num) + ",");
                    }
                }

                if (flag && sb.Length > 0)
                {
                    // Drops the trailing comma left by the last append.
                    return sb.ToString().Substring(0, sb.Length - 1);
                }
            }

            return str;
        }
    }
}
