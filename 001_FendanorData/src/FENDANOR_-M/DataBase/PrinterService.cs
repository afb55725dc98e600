/*
 * Maps rows of the printers table to Printer objects and back. The class reads every printer or
 * one printer by id, and inserts or updates one Printer field by field. It also deletes a
 * comma-separated list of ids and checks whether any id in a list has ptype 2. Each method runs
 * its own statement, through MySqlHelper or a direct MySqlConnection, so no state is kept between
 * calls.
 */
namespace Fendanor.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Fendanor.Model;
    using MySql.Data.MySqlClient;

    public class PrinterService
    {
        /// <summary>
        /// Loads the whole table in one query and copies each row into a new Printer.
        /// Convert.ToInt32 throws if an integer column holds NULL, while a NULL text column becomes
        /// an empty string through ToString.
        /// </summary>
        public List<Printer> GetPrinterList()
        {
            string sql = "select * from printers ";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<Printer> list = new List<Printer>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Printer p = new Printer();
                p.id = Convert.ToInt32(dt.Rows[i]["id"]);
                p.title = dt.Rows[i]["title"].ToString();
                p.pname = dt.Rows[i]["pname"].ToString();
                p.ptype = Convert.ToInt32(dt.Rows[i]["ptype"]);
                p.width = Convert.ToInt32(dt.Rows[i]["width"]);
                p.state = Convert.ToInt32(dt.Rows[i]["state"]);
                p.num = Convert.ToInt32(dt.Rows[i]["num"]);
                p.mac = dt.Rows[i]["mac"].ToString();
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// Writes every field except id, and returns true when the insert reports at least one
        /// affected row.
        /// </summary>
        public bool AddPrinter(Printer p)
        {
            string sql = "insert into printers(title,pname,ptype,width,state,num,mac) values(@title,@pname,@ptype,@width,@state,@num,@mac)";
            List<MySqlParameter> paras = new List<MySqlParameter>();
            paras.Add(new MySqlParameter("@title", p.title));
            paras.Add(new MySqlParameter("@pname", p.pname));
            paras.Add(new MySqlParameter("@ptype", p.ptype));
            paras.Add(new MySqlParameter("@width", p.width));
            paras.Add(new MySqlParameter("@state", p.state));
            paras.Add(new MySqlParameter("@num", p.num));
            paras.Add(new MySqlParameter("@mac", p.mac));
            return MySqlHelper.ExecuteNonQuery(sql, paras.ToArray()) > 0;
        }

        /// <summary>
        /// Overwrites all seven columns of the row matching p.id, and returns false when no row was
        /// affected, for example when no printer has that id.
        /// </summary>
        public bool EditPrinter(Printer p)
        {
            string sql = "update printers set title=@title,pname=@pname,ptype=@ptype,width=@width,state=@state,num=@num,mac=@mac where id=@id";
            List<MySqlParameter> paras = new List<MySqlParameter>();
            paras.Add(new MySqlParameter("@title", p.title));
            paras.Add(new MySqlParameter("@pname", p.pname));
            paras.Add(new MySqlParameter("@ptype", p.ptype));
            paras.Add(new MySqlParameter("@width", p.width));
            paras.Add(new MySqlParameter("@state", p.state));
            paras.Add(new MySqlParameter("@num", p.num));
            paras.Add(new MySqlParameter("@mac", p.mac));
            paras.Add(new MySqlParameter("@id", p.id));
            return MySqlHelper.ExecuteNonQuery(sql, paras.ToArray()) > 0;
        }

        public bool DeletePrinter(string id)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder("delete from printers where id in(");
            // A null id is treated as empty, and splitting that still yields one element and so
            // one placeholder.
            string[] ids = (id ?? string.Empty).Split(',');
            List<MySqlParameter> paras = new List<MySqlParameter>();
            for (int i = 0; i < ids.Length; i++)
            {
                sql.Append("@id" + i);
                paras.Add(new MySqlParameter("@id" + i, ids[i].Trim()));
                // A comma goes only between placeholders, never after the last one.
                if (i != ids.Length - 1)
                {
                    sql.Append(",");
                }
            }
            sql.Append(")");
            return MySqlHelper.ExecuteNonQuery(sql.ToString(), paras.ToArray()) > 0;
        }

        /// <summary>
        /// When no row matches, this returns a new Printer with default field values rather than
        /// null, so a miss shows up as a Printer whose fields were never filled.
        /// </summary>
        public Printer GetPrinter(int id)
        {
            // id is an int, so the concatenated text can only be a number.
            string sql = "select * from printers where id =" + id;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            Printer p = new Printer();
            if (dt.Rows.Count > 0)
            {
                p.id = Convert.ToInt32(dt.Rows[0]["id"]);
                p.title = dt.Rows[0]["title"].ToString();
                p.pname = dt.Rows[0]["pname"].ToString();
                p.ptype = Convert.ToInt32(dt.Rows[0]["ptype"]);
                p.width = Convert.ToInt32(dt.Rows[0]["width"]);
                p.state = Convert.ToInt32(dt.Rows[0]["state"]);
                p.num = Convert.ToInt32(dt.Rows[0]["num"]);
                p.mac = dt.Rows[0]["mac"].ToString();
            }
            return p;
        }
        public bool IsKitchenPrinter(string printers)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder("select count(1) from printers where ptype = 2 and id in(");
            string[] ps = printers.Split(',');
            List<MySqlParameter> paras = new List<MySqlParameter>();
            for (int i = 0; i < ps.Length; i++)
            {
                sql.Append("@p" + i);
                paras.Add(new MySqlParameter("@p" + i, ps[i]));
                if (i != ps.Length - 1)
                {
                    sql.Append(",");
                }
            }
            sql.Append(")");
            object obj;
            // Runs on its own connection, which the using block disposes of before the result is
            // read.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql.ToString(), conn);
                cmd.Parameters.AddRange(paras.ToArray());
                obj = cmd.ExecuteScalar();
            }
            // A missing or NULL scalar counts as no match.
            if (obj != null && obj != DBNull.Value)
            {
                return Convert.ToInt32(obj) > 0;
            }
            return false;
        }
    }
}
