/*
 * Reads and writes the roles table, each role being an id, a name and a rights string. Listing,
 * adding, updating and deleting roles go through MySqlHelper. RoleExists opens its own connection
 * to count other roles with the same name, which lets a caller check a name before AddRole or
 * UpdateRole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Fendanor.Model;

namespace Fendanor.Data
{
    public class RoleService
    {
        /// <summary>
        /// 角色列表
        /// </summary>
        /// <returns></returns>
        public List<Fendanor.Model.Role> GetRoleList()
        {
            // Each row becomes a Role with id, name and rights; rights is copied as plain text
            // with no parsing.
            string sql = "select * from roles";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<Fendanor.Model.Role> roles = new List<Role>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Role role = new Role();
                role.id = Convert.ToInt32(dt.Rows[i]["id"]);
                role.name = dt.Rows[i]["name"].ToString();
                role.rights = dt.Rows[i]["rights"].ToString();

                roles.Add(role);
            }

            return roles;
        }
        /// <summary>
        /// 添加角色
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool AddRole(Fendanor.Model.Role role)
        {
            string sql = "insert into roles(name,rights) values(@name,@rights)";

            List<MySql.Data.MySqlClient.MySqlParameter> list = new List<MySql.Data.MySqlClient.MySqlParameter>();
            list.Add(new MySql.Data.MySqlClient.MySqlParameter("@name", role.name));
            list.Add(new MySql.Data.MySqlClient.MySqlParameter("@rights", role.rights));

            // Returns true when the helper reports a count above zero for the insert; the new id
            // is not read back into role.
            return MySqlHelper.ExecuteNonQuery(sql, list.ToArray()) > 0;
        }

        public bool UpdateRole(Fendanor.Model.Role role)
        {
            string sql = "update roles set name=@name,rights=@rights where id=@id";

            List<MySql.Data.MySqlClient.MySqlParameter> list = new List<MySql.Data.MySqlClient.MySqlParameter>();
            list.Add(new MySql.Data.MySqlClient.MySqlParameter("@name", role.name));
            list.Add(new MySql.Data.MySqlClient.MySqlParameter("@rights", role.rights));
            list.Add(new MySql.Data.MySqlClient.MySqlParameter("@id", role.id));

            // Matches by role.id; a missing id leaves nothing changed and returns false.
            return MySqlHelper.ExecuteNonQuery(sql, list.ToArray()) > 0;
        }

        public bool DeleteRole(string id)
        {
            string[] items = (id ?? "").Split(',');
            List<string> names = new List<string>();
            List<MySql.Data.MySqlClient.MySqlParameter> list = new List<MySql.Data.MySqlClient.MySqlParameter>();
            for (int i = 0; i < items.Length; i++)
            {
                string paramName = "@id" + i;
                names.Add(paramName);
                list.Add(new MySql.Data.MySqlClient.MySqlParameter(paramName, items[i].Trim()));
            }
            string sql = "delete from roles where id in(" + string.Join(",", names.ToArray()) + ")";
            return MySqlHelper.ExecuteNonQuery(sql, list.ToArray()) > 0;
        }

        public bool RoleExists(string name, int id)
        {
            // The id <> @id condition excludes the role being edited, so a role keeping its own
            // name is not counted. For a new role, pass an id that matches no row.
            string sql = "select count(1) from roles where name=@name and id <> @id";
            object result;
            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(sql, conn);
                cmd.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@name", name));
                cmd.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter("@id", id));
                result = cmd.ExecuteScalar();
            }

            // ExecuteScalar returns the count as an object; it is converted to int and any value
            // above zero means the name is already taken.
            return Convert.ToInt32(result) > 0;
        }
    }
}
