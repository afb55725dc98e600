/*
 * Reads and writes user accounts, login and terminal records, rights, shift handovers with their
 * money records, and region rows in a MySQL database, mostly one statement per method through
 * MySqlHelper. The user readers run a users-to-roles left join and pass the first row, or every
 * row, through FillUser to build UserInfo objects. QueryScalar and ToIdList are the shared
 * helpers: the first gives the first cell of a result or null, and the second reduces a
 * comma-separated id string to integers for in-lists. Only ShiftWork opens its own connection, so
 * its two inserts commit or roll back together. The other methods send their statements through
 * MySqlHelper with no shared transaction, and the class keeps no fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using Fendanor.Model;
using Fendanor.Utility;

namespace Fendanor.Data
{
    /// <summary>
    /// UserService
    /// </summary>
    public class UserService
    {
        /// <summary>
        /// 获取用户信息实例
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="pwd">密码</param>
        public UserInfo GetUserInfo(string userId, string pwd)
        {
            // Matches on the exact userId and on the lowercased stored password equal to pwd as
            // passed, so pwd must already be lowercase: a stored "AbC1" matches only when pwd is
            // "abc1". A null result means no such row. The state column is not checked here,
            // unlike in CheckGetUserName.
            string sql = "select a.*,b.name as roleName from users a left join roles b on a.roleId=b.id where a.userId = @userId && lower(a.pwd) = @pwd";
            MySqlParameter[] parameter = new MySqlParameter[2];
            parameter[0] = new MySqlParameter("?userId", userId);
            parameter[1] = new MySqlParameter("?pwd", pwd);

            DataTable dt = MySqlHelper.ExecuteDataTable(sql, parameter);
            UserInfo userInfo = null;
            // Only the first row is mapped; any further rows for the same userId are ignored.
            if (dt.Rows.Count > 0)
            {
                userInfo = new UserInfo();
                FillUser(dt.Rows[0], userInfo);
            }
            return userInfo;
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userId">用户编号</param>
        public UserInfo GetUserInfo(string userId)
        {
            // Uses the same join and mapping as the two-argument overload but skips the password
            // check, so it returns the user whatever the stored password or state.
            string sql = "select a.*,b.name as roleName from users a left join roles b on a.roleId=b.id where a.userId = @userId";
            MySqlParameter[] parameter = new MySqlParameter[1];
            parameter[0] = new MySqlParameter("?userId", userId);

            DataTable dt = MySqlHelper.ExecuteDataTable(sql, parameter);
            UserInfo userInfo = null;
            if (dt.Rows.Count > 0)
            {
                userInfo = new UserInfo();
                FillUser(dt.Rows[0], userInfo);
            }
            return userInfo;
        }

        /// <summary>
        /// 更新用户最后登陆时间
        /// </summary>
        public bool UpdateLoginTime(int id,string mac)
        {
            // The login log row gets the server time and the numeric id, and mac goes in as a
            // parameter.
            string sql = "insert into loginlog(time,userId,mac) values(now()," + id + ",@mac)";
            MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { new MySqlParameter("@mac", mac) });
            // The return value reflects only this update: true when it touched a users row. The
            // log insert above runs first as its own statement, so it is written even when no user
            // row matches.
            sql = "update users set loginTime=now() where id="+id;
            return MySqlHelper.ExecuteNonQuery(sql)>0;
        }

        /// <summary>
        /// 检查用户名和密码是否正确，以及用户是否可以登陆
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <param name="pwd">密码</param>
        public string CheckGetUserName(string userId,string pwd,string tmCode)
        {
            string sql;
            // A row counts only when userId matches, the lowercased stored password equals pwd,
            // and state is 1; otherwise the method returns an empty string.
            sql = "select userName from users where userId=@userId and lower(pwd)=@pwd and state = 1;";

            object o = QueryScalar(sql, new MySqlParameter[] { new MySqlParameter("@userId", userId), new MySqlParameter("@pwd", pwd) });
            // QueryScalar gives null for no row and DBNull for a NULL userName, and both end as an
            // empty string, so callers cannot tell a NULL name from a failed check.
            if (o != null && o != DBNull.Value)
            {
                // Only an empty tmCode skips the terminal update; a null tmCode still runs it with
                // a null code. The terminal row is stamped with this userId, the server time and
                // the command 'DL'. The user name is returned whether or not any terminal row
                // matched.
                if (tmCode != string.Empty)
                {
                    sql = "update terminal set userId = @userId,lastCmdTime=now(),lastCmd='DL' where code=@code;";
                    if (MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { new MySqlParameter("@userId", userId), new MySqlParameter("@code", tmCode) }) > 0)
                    {
                        return o.ToString();
                    }
                }
                return o.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据用户编号得到用户信息
        /// </summary>
        public UserInfo GetUserInfoById(int id)
        {
            // Looks up by the numeric primary key rather than by the userId login string; an
            // unknown id gives null.
            string sql = "select a.*,b.name as roleName from users a left join roles b on a.roleId=b.id where a.id=" + id;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            UserInfo userInfo = null;
            if (dt.Rows.Count > 0)
            {
                userInfo = new UserInfo();
                FillUser(dt.Rows[0], userInfo);
            }
            return userInfo;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public bool ChangePassword(string id, string pwd)
        {
            // id is passed as a string parameter. The method returns true when at least one row is
            // reported as affected.
            string sql = "update users set pwd = @pwd where id = @id";
            MySqlParameter[] parameter = new MySqlParameter[2];
            parameter[0] = new MySqlParameter("?pwd", pwd);
            parameter[1] = new MySqlParameter("?id", id);
            int result = MySqlHelper.ExecuteNonQuery(sql, parameter);

            return result >= 1;
        }

        /// <summary>
        /// 根据用户编号更改密码
        /// </summary>
        public bool ChangePasswordByUserId(string userId,string pwd)
        {
            // Works like ChangePassword but is keyed on the userId login string instead of the
            // numeric id.
            string sql = "update users set pwd=@pwd where userId=@userId";
            return MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { new MySqlParameter("@pwd", pwd), new MySqlParameter("@userId", userId) }) > 0;
        }

        /// <summary>
        /// 获取用户列表
        /// </summary>
        public List<UserInfo> GetUserList(string name, int roleId)
        {
            // The where 1=1 lets each optional filter below be appended with a leading and.
            string sql = "select a.*,b.name as roleName from users a left join roles b on a.roleId=b.id where 1=1";
            List<MySqlParameter> para = new List<MySqlParameter>();
            // name is compared for equality with the userId column, not with userName. A null or
            // empty name skips the filter.
            if (!string.IsNullOrEmpty(name))
            {
                sql += " and a.userId = @name";
                para.Add(new MySqlParameter("@name", name));
            }
            // A zero or negative roleId means no role filter; a positive value is appended as an
            // integer literal.
            if (roleId > 0)
            {
                sql += " and a.roleId = " + roleId;
            }
            DataTable dt = MySqlHelper.ExecuteDataTable(sql, para.ToArray());
            List<UserInfo> list = new List<UserInfo>();
            // An empty table yields an empty list, never null.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                FillUser(dt.Rows[i], user);
                list.Add(user);
            }
            return list;
        }

        /// <summary>
        /// 取得第一个管理员
        /// </summary>
        public UserInfo GetFirstAdminUser()
        {
            UserInfo ret = null;
            // Picks the row with roleId 3 that has the earliest regTime. There is no roles join
            // here, so FillUser takes its branch without roleName and Role.name stays unset.
            string sql = "select * from users where roleId=3 ORDER BY regTime limit 1";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                ret = new UserInfo();
                FillUser(dt.Rows[0], ret);
            }
            return ret;
        }

        /// <summary>
        /// 根据UserIds得到用户密码
        /// </summary>
        public string GetPwdsByUserIds(string userIds)
        {
            string ret=string.Empty;
            // userIds must not be null, because Split is called on it directly. Each piece, spaces
            // included, is looked up with its own query.
            string[] ids = userIds.Split(',');
            string sql = "select pwd from users where userId=";
            for (int i = 0; i < ids.Length; i++)
            {
                object o = QueryScalar(sql + "@userId", new MySqlParameter[] { new MySqlParameter("@userId", ids[i]) });
                // userIds with no row or a NULL pwd are dropped, so the output loses its
                // positions: for "a,b,c" with b missing, the result holds only the passwords of a
                // and c.
                if (o != null && o != DBNull.Value)
                {
                    ret += o.ToString()+",";
                }
            }
            // Every appended password ends with a comma, and removing the last character drops the
            // trailing one, so "p1,p2," becomes "p1,p2". When nothing matched, the result stays an
            // empty string.
            if (ret != string.Empty)
            {
                ret = ret.Substring(0, ret.Length - 1);
            }
            return ret;

        }

        /// <summary>
        /// 通过审核
        /// </summary>
        public bool AcceptUser(int id)
        {
            // Marks the account accepted by numeric id and returns false when no row was affected.
            string sql = "update users set isAccept=1 where id=" + id;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// Works like AcceptUser(int) but is keyed on the userId login string, which is passed as a
        /// parameter.
        /// </summary>
        public bool AcceptUser(string userId)
        {
            string sql = "update users set isAccept=1 where userId=@userId ";
            return MySqlHelper.ExecuteNonQuery(sql, new MySqlParameter[] { new MySqlParameter("@userId", userId) }) > 0;
        }

        /// <summary>
        /// 填充用户
        /// </summary>
        private void FillUser(DataRow dr, UserInfo userInfo)
        {
            // Expects the columns id, mobile, pwd, rights, houses, roleId, state, userId,
            // userName, limitMoney, regTime, isAccept and loginTime in the row, and a missing
            // column throws. Convert.ToInt32, ToDecimal, ToDateTime and ToBoolean throw on DBNull,
            // so those columns must not be NULL. The string columns turn NULL into an empty
            // string.
            userInfo.id = Convert.ToInt32(dr["id"]);
            userInfo.mobile = dr["mobile"].ToString();
            userInfo.pwd = dr["pwd"].ToString();
            userInfo.rights = dr["rights"].ToString();
            userInfo.houses = dr["houses"].ToString();
            // roleName exists only when the query joined roles. GetFirstAdminUser selects from
            // users alone, so the Role it gets carries just the id.
            if (dr.Table.Columns.Contains("roleName"))
            {
                userInfo.Role = new Role() { id = Convert.ToInt32(dr["roleId"]), name = dr["roleName"].ToString() };
            }
            else
            {
                userInfo.Role = new Role() { id = Convert.ToInt32(dr["roleId"]) };
            }
            userInfo.state = Convert.ToInt32(dr["state"]);
            userInfo.userId = dr["userId"].ToString();
            userInfo.userName = dr["userName"].ToString();
            userInfo.limitMoney = Convert.ToDecimal(dr["limitMoney"]);
            userInfo.regTime = Convert.ToDateTime(dr["regTime"]);
            userInfo.isAccept = Convert.ToBoolean(dr["isAccept"]);
            // loginTime is the only nullable column handled here; a NULL leaves the field at its
            // UserInfo default.
            if (dr["loginTime"] != DBNull.Value)
            {
                userInfo.loginTime = Convert.ToDateTime(dr["loginTime"]);
            }
        }

        /// <summary>
        /// 执行查询并返回第一行第一列
        /// </summary>
        private static object QueryScalar(string sql, MySqlParameter[] parameters)
        {
            DataTable dt = MySqlHelper.ExecuteDataTable(sql, parameters);
            // Returns null for no rows and the cell value otherwise, which may be DBNull, so
            // callers check both. Convert.ToInt32(null) is 0, so count callers treat no row as
            // zero.
            if (dt.Rows.Count > 0 && dt.Columns.Count > 0)
            {
                return dt.Rows[0][0];
            }
            return null;
        }

        /// <summary>
        /// 只保留以","分隔的整数编号，一个也没有时为 NULL（in 列表不匹配任何行）
        /// </summary>
        private static string ToIdList(string ids)
        {
            // A null ids is treated as empty. int.TryParse drops any piece that is not an integer
            // and accepts surrounding spaces, so " 5,x,7" gives "5,7". Each value is rewritten
            // from the parsed int, so only digits and a sign reach the SQL text.
            List<string> list = new List<string>();
            foreach (string s in (ids ?? string.Empty).Split(','))
            {
                int value;
                if (int.TryParse(s, out value))
                {
                    list.Add(value.ToString());
                }
            }
            return list.Count > 0 ? string.Join(",", list.ToArray()) : "NULL";
        }

        #region 增加、删除、修改
        /// <summary>
        /// 增加
        /// </summary>
        public bool AddUserInfo(UserInfo userInfo)
        {
            // regTime is set by the server with now(), and no id is supplied. userInfo.Role must
            // not be null because its id is read directly. The method returns true when the insert
            // reports a row.
            string sql = "insert into users(userId,pwd,userName,mobile,roleId,rights,state,limitMoney,regTime,isAccept,houses) values(@userId,@pwd,@userName,@mobile,@roleId,@rights,@state,@limitMoney,now(),@isAccept,@houses)";
            List<MySqlParameter> para = new List<MySqlParameter>();
            para.Add(new MySqlParameter("@userId", userInfo.userId));
            para.Add(new MySqlParameter("@pwd", userInfo.pwd));
            para.Add(new MySqlParameter("@userName", userInfo.userName));
            para.Add(new MySqlParameter("@mobile", userInfo.mobile));
            para.Add(new MySqlParameter("@roleId", userInfo.Role.id));
            para.Add(new MySqlParameter("@rights", userInfo.rights));
            para.Add(new MySqlParameter("@state", userInfo.state));
            para.Add(new MySqlParameter("@limitMoney", userInfo.limitMoney));
            para.Add(new MySqlParameter("@isAccept", userInfo.isAccept));
            para.Add(new MySqlParameter("@houses", userInfo.houses));
            return MySqlHelper.ExecuteNonQuery(sql, para.ToArray()) > 0;
        }

        /// <summary>
        /// 更改
        /// </summary>
        public bool UpdateUserInfo(UserInfo userInfo)
        {
            // Overwrites every listed column for the row with userInfo.id, pwd included, so a
            // caller must pass the current password to keep it. regTime, isAccept and loginTime
            // are not touched.
            string sql = "update users set userId=@userId,pwd=@pwd,userName=@userName,mobile=@mobile,roleId=@roleId,rights=@rights,state=@state,limitMoney=@limitMoney,houses=@houses where id=@id";
            List<MySqlParameter> para = new List<MySqlParameter>();
            para.Add(new MySqlParameter("@userId", userInfo.userId));
            para.Add(new MySqlParameter("@pwd", userInfo.pwd));
            para.Add(new MySqlParameter("@userName", userInfo.userName));
            para.Add(new MySqlParameter("@mobile", userInfo.mobile));
            para.Add(new MySqlParameter("@roleId", userInfo.Role.id));
            para.Add(new MySqlParameter("@rights", userInfo.rights));
            para.Add(new MySqlParameter("@state", userInfo.state));
            para.Add(new MySqlParameter("@limitMoney", userInfo.limitMoney));
            para.Add(new MySqlParameter("@houses", userInfo.houses));
            para.Add(new MySqlParameter("@id", userInfo.id));

            return MySqlHelper.ExecuteNonQuery(sql, para.ToArray()) > 0;
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool DeleteUser(string ids)
        {
            // ToIdList turns the comma string into an integer list, so "4,9" deletes rows 4 and 9.
            // A string with no integer gives in(NULL), deletes nothing and returns false.
            string sql = "delete from users where id in(" + ToIdList(ids) + ")";
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 用户是否存在
        /// </summary>
        public bool UserExists(string userId, int id)
        {
            // The row whose id equals id is left out, so an edited user is not counted against its
            // own userId.
            string sql = "select count(1) from users where userId=@userId and id <> " + id;
            object o = QueryScalar(sql, new MySqlParameter[] { new MySqlParameter("@userId", userId) });
            return Convert.ToInt32(o) > 0;
        }

        /// <summary>
        /// 用户是否可以删除
        /// </summary>
        public bool UserCanDelete(int id)
        {
            // Gives true when the user appears as fromUser or toUser in any shiftwork row, or in
            // any houserecord row, so true here means references exist. Both queries always run,
            // and the final conditional is the same as first || twoth.
            string sql = "select COUNT(1) from shiftwork s where s.fromUser = " + id + " or s.toUser = " + id+";";
            object o = MySqlHelper.ExecuteScalar(sql);
            bool first = Convert.ToInt32(o) > 0;
            sql = "select COUNT(1) from houserecord where userId = " + id + ";";
            o = MySqlHelper.ExecuteScalar(sql);
            bool twoth = Convert.ToInt32(o) > 0;

            return first ? true : twoth;
        }

        /// <summary>
        /// 查看某个角色是否有用户
        /// </summary>
        public bool HasUserInRole(int roleId)
        {
            // Gives true when at least one user has the role. roleId is an int appended as a
            // literal.
            string sql = "select count(1) from users where roleId=" + roleId;
            object o = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(o) > 0;
        }

        #endregion

        /// <summary>
        /// 获得所有的权限
        /// </summary>
        public List<Right> GetRightList(string ids)
        {
            // A null or empty ids returns every right. A non-empty ids string with no integer in
            // it yields rightId in (NULL) and so an empty list.
            string sql = "select * from rights";
            if (!string.IsNullOrEmpty(ids))
            {
                sql += " where rightId in (" + ToIdList(ids) + ")";
            }
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<Right> list = new List<Right>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Right right = new Right();
                right.id = Convert.ToInt32(dt.Rows[i]["id"]);
                right.rightId = Convert.ToInt32(dt.Rows[i]["rightId"]);
                right.rightName = dt.Rows[i]["rightName"].ToString();
                // isBack is read as a boolean, so the column must not be NULL.
                right.isBack = Convert.ToBoolean(dt.Rows[i]["isBack"]);
                list.Add(right);
            }
            return list;
        }

        /// <summary>
        /// 得到权限列表
        /// </summary>
        public DataTable GetRights(bool? isBefore)
        {
            // isBefore true keeps rows with isBack=0, false keeps rows with isBack=1, and null
            // adds no filter and returns all rights.
            string sql = "select * from rights where 1=1 ";
            if (isBefore.HasValue)
            {
                if (isBefore.Value)
                {
                    sql += " and isBack=0 ";
                }
                else
                {
                    sql += " and isBack=1";
                }
            }
            return MySqlHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 获得所有权限Id以","分隔
        /// </summary>
        public string GetRightIds()
        {
            string ret=string.Empty;
            // GROUP_CONCAT gives one comma-joined string of all rightId values, or NULL when the
            // table is empty; a NULL becomes an empty string below.
            string sql = "select GROUP_CONCAT(cast(rights.rightId as char)) as ids from rights";
            object o =MySqlHelper.ExecuteScalar(sql);
            if (o != null && o != DBNull.Value)
            {
                ret = o.ToString();
            }
            return ret;
        }

        /// <summary>
        /// 得到交接班
        /// </summary>
        public ShiftWork GetShiftWork(string mac)
        {
            ShiftWork sw = new ShiftWork();
            // mac must not be null. Each comma-separated piece becomes its own numbered parameter,
            // so "A,B" builds "in (@mac0,@mac1)" with the values A and B.
            string[] macs=mac.Split(',');
            StringBuilder sb = new StringBuilder();
            List<MySqlParameter> para = new List<MySqlParameter>();
            for (int i = 0; i < macs.Length; i++)
            {
                sb.Append("@mac").Append(i);
                para.Add(new MySqlParameter("@mac" + i, macs[i]));
                // Puts a comma between placeholders and none after the last one.
                if (i != macs.Length - 1)
                {
                    sb.Append(",");
                }
            }
            // Takes the newest row by time among the listed macs.
            string sql = "select * from shiftwork where mac in (" + sb.ToString() + ") order by time desc limit 1";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql, para.ToArray());
            // When no row matches, the freshly built ShiftWork is returned with default values
            // instead of null.
            if (dt.Rows.Count > 0)
            {
                sw.id = Convert.ToInt32(dt.Rows[0]["id"]);
                sw.time = Convert.ToDateTime(dt.Rows[0]["time"]);
                sw.fromUser = Convert.ToInt32(dt.Rows[0]["fromUser"]);
                sw.toUser = Convert.ToInt32(dt.Rows[0]["toUser"]);
                sw.money = Convert.ToDecimal(dt.Rows[0]["money"]);
                sw.totalMoney = Convert.ToDecimal(dt.Rows[0]["totalMoney"]);
                sw.uploadMoney = Convert.ToDecimal(dt.Rows[0]["uploadMoney"]);
                sw.downloadMoney = Convert.ToDecimal(dt.Rows[0]["downloadMoney"]);
                sw.payment = Convert.ToDecimal(dt.Rows[0]["payment"]);
                sw.revenue = Convert.ToDecimal(dt.Rows[0]["revenue"]);
                sw.mac = dt.Rows[0]["mac"].ToString();
            }
            return sw;

        }

        /// <summary>
        /// 得到交接班列表
        /// </summary>
        public List<ShiftWork> GetShiftWorkList(DateTime? startTime, DateTime? endTime, string fromUser, string toUser,string mac, int pageIndex, int pageSize,out int totalCount)
        {
            // Runs the paged query below and copies its rows into ShiftWork objects; totalCount is
            // passed through unchanged.
            DataTable dt = GetShiftWork(startTime, endTime, fromUser, toUser, mac, pageIndex, pageSize, out totalCount);
            List<ShiftWork> list = new List<ShiftWork>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ShiftWork sw = new ShiftWork();
                sw.id = Convert.ToInt32(dt.Rows[i]["id"]);
                sw.time = Convert.ToDateTime(dt.Rows[i]["time"]);
                sw.fromUser = Convert.ToInt32(dt.Rows[i]["fromUser"]);
                // fromUserName and toUserName come from the left joins, so a shift whose user row
                // is missing gets an empty string. The id and money fields still need non-NULL
                // values.
                sw.fromUserName = dt.Rows[i]["fromUserName"].ToString();
                sw.toUser = Convert.ToInt32(dt.Rows[i]["toUser"]);
                sw.toUserName = dt.Rows[i]["toUserName"].ToString();
                sw.money = Convert.ToDecimal(dt.Rows[i]["money"]);
                sw.totalMoney = Convert.ToDecimal(dt.Rows[i]["totalMoney"]);
                sw.uploadMoney = Convert.ToDecimal(dt.Rows[i]["uploadMoney"]);
                sw.downloadMoney = Convert.ToDecimal(dt.Rows[i]["downloadMoney"]);
                sw.payment = Convert.ToDecimal(dt.Rows[i]["payment"]);
                sw.revenue = Convert.ToDecimal(dt.Rows[i]["revenue"]);
                sw.mac = dt.Rows[i]["mac"].ToString();
                list.Add(sw);
            }


            return list;

        }

        /// <summary>
        /// Returns one page of shift rows joined with both user names, newest first, and sets
        /// totalCount to the number of rows that match the filters before paging. The {fields}
        /// placeholder lets one SQL string serve both the count query and the page query.
        /// </summary>
        public DataTable GetShiftWork(DateTime? startTime, DateTime? endTime, string fromUser, string toUser, string mac, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            string fields = "s.*,u.userName as fromUserName,u2.userName as toUserName";
            string sql = "select {fields} from shiftwork s left join users u on s.fromUser = u.id left join users u2 on s.toUser = u2.id where 1=1 ";
            List<MySqlParameter> para = new List<MySqlParameter>();

            // Dates are written into the SQL as "yyyy-MM-dd HH:mm:ss" literals, and both bounds
            // are inclusive. Either bound may be null for an open end.
            if (startTime != null)
            {
                sql += " and s.time>='" + startTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                sql += " and s.time<='" + endTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            // Only string.Empty skips a filter; null is not skipped. fromUser and toUser match
            // user names by substring, so "li" becomes the pattern "%li%" and a null becomes "%%".
            // mac, in contrast, is compared with =.
            if (fromUser != string.Empty)
            {
                sql += " and u.userName like @fromUser";
                para.Add(new MySqlParameter("@fromUser", "%" + fromUser + "%"));
            }
            if (toUser != string.Empty)
            {
                sql += " and u2.userName like @toUser";
                para.Add(new MySqlParameter("@toUser", "%" + toUser + "%"));
            }
            if (mac != string.Empty)
            {
                sql += " and s.mac=@mac";
                para.Add(new MySqlParameter("@mac", mac));
            }
            sql += " order by s.time desc ";

            // The count runs first, on the filtered SQL before limit is appended, so totalCount
            // covers all pages.
            object o = QueryScalar(sql.Replace("{fields}", " count(1) "), para.ToArray());
            totalCount =Convert.ToInt32(o);

            // A pageIndex of 0 is read as the first page.
            if (pageIndex == 0)
            { pageIndex = 1; }

            // The offset is (pageIndex - 1) * pageSize, so pageIndex 3 with pageSize 20 gives
            // "limit 40,20", which is rows 41 to 60.
            sql += " limit " + (pageIndex - 1) * pageSize + "," + pageSize;

            // New parameter objects with the same names and values are built for this second
            // query, so the page query does not reuse the objects already handed to the count
            // query.
            DataTable dt = MySqlHelper.ExecuteDataTable(sql.Replace("{fields}", fields), para.ConvertAll(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray());
            return dt;

        }

        /// <summary>
        /// 交接班
        /// </summary>
        public bool ShiftWork(ShiftWork sw, ShiftModel sm)
        {
            // Opens its own connection so the shiftwork insert and the shiftworkrecord insert
            // share one transaction and commit or roll back together.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    // The select @@identity is part of the same command text, so it runs on this
                    // connection right after the insert.
                    string sql = "insert into shiftwork(time,fromUser,toUser,money,totalMoney,"+
                        "uploadMoney,downloadMoney,mac,payment,revenue) values"+
                        "(@time,@fromUser,@toUser,@money,@totalMoney,@uploadMoney,"+
                        "@downloadMoney,@mac,@payment,@revenue);select @@identity;";
                    List<MySqlParameter> parameters=new List<MySqlParameter>();
                    parameters.Add(new MySqlParameter("@time",sw.time));
                    parameters.Add(new MySqlParameter("@fromUser",sw.fromUser));
                    parameters.Add(new MySqlParameter("@toUser",sw.toUser));
                    parameters.Add(new MySqlParameter("@money",sw.money));
                    parameters.Add(new MySqlParameter("@totalMoney",sw.totalMoney));
                    parameters.Add(new MySqlParameter("@uploadMoney",sw.uploadMoney));
                    parameters.Add(new MySqlParameter("@downloadMoney",sw.downloadMoney));
                    parameters.Add(new MySqlParameter("@mac",sw.mac));
                    parameters.Add(new MySqlParameter("@payment",sw.payment));
                    parameters.Add(new MySqlParameter("@revenue",sw.revenue));

                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.CommandText = sql;

                    //通过select @@identity返回新建的数据Id，这样可以减少一次select查询操作
                    int id = Convert.ToInt32(cmd.ExecuteScalar());

                    // The record row is tied to the new shift through shId, which is the id just
                    // read.
                    sql = "insert into shiftworkrecord(shId,moneyPrev,moneyCash,moneyBank,"+
                        "moneyWX,moneyAli,moneyMember,moneyCoupon,moneyRecharge,moneyRevenue,"+
                        "moneyPayment,fromUserName,toUserName,totalMoney,uploadMoney,downloadMoney,"+
                        "beginTime,endTime) values(@shId,@moneyPrev,@moneyCash,@moneyBank,"+
                        "@moneyWX,@moneyAli,@moneyMember,@moneyCoupon,@moneyRecharge,@moneyRevenue,"+
                        "@moneyPayment,@fromUserName,@toUserName,@totalMoney,@uploadMoney,"+
                        "@downloadMoney,@beginTime,@endTime);";
                    parameters.Clear();
                    parameters.Add(new MySqlParameter("@shId",id));
                    parameters.Add(new MySqlParameter("@moneyPrev",sm.moneyPrev));
                    parameters.Add(new MySqlParameter("@moneyCash",sm.moneyCash));
                    parameters.Add(new MySqlParameter("@moneyBank",sm.moneyBank));
                    parameters.Add(new MySqlParameter("@moneyWX",sm.moneyWX));
                    parameters.Add(new MySqlParameter("@moneyAli",sm.moneyAli));
                    parameters.Add(new MySqlParameter("@moneyMember",sm.moneyMember));
                    parameters.Add(new MySqlParameter("@moneyCoupon",sm.moneyCoupon));
                    parameters.Add(new MySqlParameter("@moneyRecharge",sm.moneyRecharge));
                    parameters.Add(new MySqlParameter("@moneyRevenue",sm.moneyRevenue));
                    parameters.Add(new MySqlParameter("@moneyPayment",sm.moneyPayment));
                    parameters.Add(new MySqlParameter("@fromUserName",sm.fromUserName));
                    parameters.Add(new MySqlParameter("@toUserName",sm.toUserName));
                    parameters.Add(new MySqlParameter("@totalMoney",sm.totalMoney));
                    parameters.Add(new MySqlParameter("@uploadMoney",sm.uploadMoney));
                    parameters.Add(new MySqlParameter("@downloadMoney",sm.downloadMoney));
                    parameters.Add(new MySqlParameter("@beginTime",sm.beginTime));
                    parameters.Add(new MySqlParameter("@endTime",sm.endTime));

                    // The same command is reused, so the first insert's parameters are cleared
                    // before the second set is added.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure in either insert rolls back both, logs the exception and returns
                    // false instead of throwing.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }

            }

        }

        public ShiftModel GetShiftModel(int shId)
        {
            // Reads the record for one shift by shId; only the first row is mapped.
            string sql = "select * from shiftworkrecord where shId = " + shId;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            ShiftModel sm = new ShiftModel();
            // When there is no matching record, a default ShiftModel is returned, not null.
            if (dt.Rows.Count > 0)
            {
                sm.id = Convert.ToInt32(dt.Rows[0]["id"]);
                sm.moneyPrev = Convert.ToDecimal(dt.Rows[0]["moneyPrev"]);
                sm.moneyCash = Convert.ToDecimal(dt.Rows[0]["moneyCash"]);
                sm.moneyBank = Convert.ToDecimal(dt.Rows[0]["moneyBank"]);
                sm.moneyMember = Convert.ToDecimal(dt.Rows[0]["moneyMember"]);
                sm.moneyCoupon = Convert.ToDecimal(dt.Rows[0]["moneyCoupon"]);
                sm.moneyWX = Convert.ToDecimal(dt.Rows[0]["moneyWX"]);
                sm.moneyAli = Convert.ToDecimal(dt.Rows[0]["moneyAli"]);
                sm.moneyRecharge = Convert.ToDecimal(dt.Rows[0]["moneyRecharge"]);
                sm.moneyRevenue = Convert.ToDecimal(dt.Rows[0]["moneyRevenue"]);
                sm.moneyPayment = Convert.ToDecimal(dt.Rows[0]["moneyPayment"]);
                sm.fromUserName = dt.Rows[0]["fromUserName"].ToString();
                sm.toUserName = dt.Rows[0]["toUserName"].ToString();
                sm.totalMoney = Convert.ToDecimal(dt.Rows[0]["totalMoney"]);
                sm.uploadMoney = Convert.ToDecimal(dt.Rows[0]["uploadMoney"]);
                sm.downloadMoney = Convert.ToDecimal(dt.Rows[0]["downloadMoney"]);
                sm.beginTime = Convert.ToDateTime(dt.Rows[0]["beginTime"]);
                sm.endTime = Convert.ToDateTime(dt.Rows[0]["endTime"]);
            }
            return sm;
        }
        
        /// <summary>
        /// 得到地区列表
        /// </summary>
        public List<AddressModel> GetAddressList(int topno)
        {
            // A topno of -1 or less returns every row, and 0 or more keeps only rows whose topno
            // equals it.
            string sql = "select * from prov_city_area where 1=1 ";
            if (topno > -1)
            {
                sql += " and topno = " + topno;
            }

            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<AddressModel> list = new List<AddressModel>();
            // Every row is mapped, and the id, no, topno and arealevel columns go through
            // Convert.ToInt32, so none of them may be NULL.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                AddressModel ad = new AddressModel();
                ad.id = Convert.ToInt32(dt.Rows[i]["id"]);
                ad.no = Convert.ToInt32(dt.Rows[i]["no"]);
                ad.topno = Convert.ToInt32(dt.Rows[i]["topno"]);
                ad.typename = dt.Rows[i]["typename"].ToString();
                ad.areaname = dt.Rows[i]["areaname"].ToString();
                ad.areacode = dt.Rows[i]["areacode"].ToString();
                ad.arealevel = Convert.ToInt32(dt.Rows[i]["arealevel"]);
                list.Add(ad);
            }
            return list;

        }

    }
}
