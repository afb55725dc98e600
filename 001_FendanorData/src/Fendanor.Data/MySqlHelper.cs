/*
 * Static ADO.NET wrappers over MySQL Connector/NET. Each call opens a fresh connection from the
 * shared static connectionString, runs one statement, and returns affected rows, a scalar, a
 * reader or a DataTable. The parameterised overloads go through PrepareCommand, which opens the
 * connection, binds the command and turns null parameter values into SQL NULL. ExecuteNoQueryTran
 * runs a batch in one transaction. getPager combines ExecuteScalar or ExecuteDataTable with the
 * range-limited ExecuteDataTable overload to return one page plus a total count.
 */
using System;
using System.Data;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace Fendanor.Data
{
    /// <summary>
    /// Every member is static and reads connectionString, which nothing here assigns; a caller such
    /// as DbUtility's static constructor must set it before the first call, and changing it affects
    /// every later call in the process.
    /// </summary>
    public class MySqlHelper
    {
        /// <summary>
        /// 連接字符串
        /// </summary>
        public static string connectionString = string.Empty;

        public MySqlHelper()
        {
        }

        /// <summary>
        /// 執行沒有返回值的SQL語句
        /// </summary>
        /// <param name="SQLString"></param>
        /// <returns>返回影響的行數</returns>
        public static int ExecuteNonQuery(string SQLString)
        {
            // The using blocks dispose the command and connection on every path, so no connection
            // is held once the method returns.
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
                {
                    try
                    {
                        connection.Open();
                        int rows = cmd.ExecuteNonQuery();
                        return rows;
                    }
                    catch (MySql.Data.MySqlClient.MySqlException E)
                    {
                        connection.Close();
                        throw E;
                    }
                }
            }
        }

        /// <summary>
        /// 執行帶有返回值的SQL語句
        /// </summary>
        /// <param name="SQLString">SQL語句</param>
        /// <param name="cmdParms">MySqlParameters集合</param>
        /// <returns>返回影響的行數</returns>
        public static int ExecuteNonQuery(string SQLString, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    try
                    {
                        // PrepareCommand opens the connection, which is why this overload never
                        // calls Open itself.
                        PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                        int rows = cmd.ExecuteNonQuery();
                        // Empties the command's parameter collection after the statement has run,
                        // so the caller's parameter objects are no longer attached to it;
                        // DbUtility.SetValue passes the same objects into a second call.
                        cmd.Parameters.Clear();
                        return rows;
                    }
                    catch (MySql.Data.MySqlClient.MySqlException E)
                    {
                        throw E;
                    }
                }
            }
        }

        /// <summary>
        /// 執行SQL返回影響行數，事務處理
        /// </summary>
        /// <param name="SQLStringList">SQL集合</param>
        /// <returns>返回影響的行數</returns>
        public static bool ExecuteNoQueryTran(List<string> SQLStringList)
        {
            // One open connection and one transaction cover the whole batch, so the statements
            // either all commit together or none do.
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                MySqlTransaction tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    // A null list fails inside the try, so the transaction is still rolled back
                    // before the exception surfaces; an empty list commits an empty transaction
                    // and returns true.
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        string strsql = SQLStringList[n];
                        // Entries whose trimmed length is 0 or 1 are skipped, e.g. an empty
                        // string, whitespace only, or a lone ";".
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            PrepareCommand(cmd, conn, tx, strsql, null);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Reached only after every non-skipped statement ran without throwing; the
                    // method never returns false, and failures arrive as exceptions after
                    // Rollback.
                    tx.Commit();
                    return true;
                }
                catch (Exception E)
                {
                    tx.Rollback();
                    throw E;
                }
            }
        }

        /// <summary>
        /// 執行查詢語句，返回SqlDataReader (破壞了三層模式，無用)
        /// </summary>
        /// <param name="strSQL">查詢語句</param>
        /// <returns>SqlDataReader</returns>
        public static MySqlDataReader ExecuteReader(string strSQL)
        {
            // The connection is not in a using block because the reader must outlive this method;
            // with CommandBehavior.CloseConnection, closing the returned reader closes the
            // connection, so the caller owns the reader and must close it.
            MySqlConnection connection = new MySqlConnection(connectionString);
            MySqlCommand cmd = new MySqlCommand(strSQL, connection);
            try
            {
                connection.Open();
                MySqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return myReader;
            }
            catch (MySql.Data.MySqlClient.MySqlException E)
            {
                // If opening or executing fails, no reader exists to close the connection, so it
                // is closed here before rethrowing.
                connection.Close();
                throw E;
            }
        }

        /// <summary>
        /// 執行查詢語句，返回SqlDataReader (破壞了三層模式，無用)
        /// </summary>
        /// <param name="SQLString">查詢語句</param>
        /// <param name="cmdParms">MySqlParameters集合</param>
        /// <returns>SqlDataReader</returns>
        public static MySqlDataReader ExecuteReader(string SQLString, params MySqlParameter[] cmdParms)
        {
            MySqlConnection conn = new MySqlConnection(connectionString);

            MySqlCommand cmd = new MySqlCommand();
            try
            {
                PrepareCommand(cmd, conn, null, SQLString, cmdParms);
                MySqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return myReader;
            }
            catch (MySql.Data.MySqlClient.MySqlException E)
            {
                conn.Close();
                throw E;
            }

        }

        /// <summary>
        /// 執行查詢語句，返回DataTable
        /// </summary>
        /// <param name="SQLString">查詢語句</param>
        /// <returns>DataTable</returns>
        public static DataTable ExecuteDataTable(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                try
                {
                    connection.Open();
                    // Fills a table named "ds" in a fresh DataSet; Tables[0] exists only when the
                    // statement produced a result set.
                    MySqlDataAdapter command = new MySqlDataAdapter(SQLString, connection);
                    command.Fill(ds, "ds");
                }
                catch (MySql.Data.MySqlClient.MySqlException ex)
                {
                    // Wrapping drops the MySqlException type and its error number, so callers can
                    // only catch a plain Exception and read its message.
                    throw new Exception(ex.Message);
                }
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// 執行查詢語句，返回DataTable
        /// </summary>
        /// <param name="SQLString">查詢語句</param>
        /// <param name="cmdParms">MySqlParameters集合</param>
        /// <returns>DataTable</returns>
        public static DataTable ExecuteDataTable(string SQLString, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand cmd = new MySqlCommand();
                // PrepareCommand opens the connection before the adapter runs; the adapter leaves
                // an already-open connection open, and the outer using closes it.
                PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                using (MySqlDataAdapter command = new MySqlDataAdapter(cmd))
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        command.Fill(ds, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (MySql.Data.MySqlClient.MySqlException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return ds.Tables[0];
                }
            }
        }

        //如果要設計成可選擇數據的範圍爲此方法
        public static DataTable ExecuteDataTable(string cmdText, int startResord, int maxRecord)
        {
            // Paging happens in the adapter, not in SQL: the whole query runs, the first
            // startResord rows are read and discarded, and at most maxRecord rows are kept. For
            // example, 40 and 20 return rows 41 to 60, and a maxRecord of 0 keeps every row after
            // the start.
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                try
                {
                    connection.Open();
                    MySqlDataAdapter command = new MySqlDataAdapter(cmdText, connection);
                    command.Fill(ds, startResord, maxRecord, "ds");
                }
                catch (MySql.Data.MySqlClient.MySqlException ex)
                {
                    throw new Exception(ex.Message);
                }
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// 分頁
        /// </summary>
        /// <param name="recordCount">总记录数</param>
        /// <param name="selectList">要显示的字段 *| column1,column2,......,columnN|top N</param>
        /// <param name="tableName">表名,</param>
        /// <param name="whereStr">查询条件</param>
        /// <param name="orderExpression">排序表达式</param>
        /// <param name="pageIdex">页码</param>
        /// <param name="pageSize">每页容量</param>
        /// <returns>DataTable</returns>
        public static DataTable getPager(out int recordCount, string selectList, string tableName, string whereStr, string orderExpression, int pageIdex, int pageSize)
        {
            int recordNum = 0;
            DataTable dt = new DataTable();
            // Looks for a "top N" token in the column list, case-insensitively and with any
            // whitespace between the parts, e.g. "top 10 id,name"; a match changes how the total
            // is counted below.
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(selectList, @"top\s+\d{1,}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            string cmdText;
            // The arguments are spliced into the SQL text unchanged, and whereStr follows "1=1",
            // so it must bring its own connector. For example, " and state=1" gives "select * from
            // t where 1=1  and state=1", and an empty whereStr selects every row.
            cmdText = cmdText = string.Format("select {0} from {1} where 1=1 {2}", selectList, tableName, whereStr);

            if (!string.IsNullOrEmpty(orderExpression))
            {
                cmdText += string.Format(" Order by {0}", orderExpression);
            }

            // With "top N", the total is the number of rows the full query actually returns, so it
            // reflects the limit; without it, a count(*) over the same table and filter is used,
            // and the ordering plays no part.
            if (matches.Count > 0)
            {
                DataTable tempDt = ExecuteDataTable(cmdText);
                recordNum = tempDt.Rows.Count;
            }

            else
            {
                string OthercmdText = string.Format("select count(*) from {0} where 1=1 {1} ", tableName, whereStr);
                // ExecuteScalar maps a missing or NULL result to null, and then recordNum stays 0.
                object countvalue = ExecuteScalar(OthercmdText);
                if (countvalue != null)
                {
                    recordNum = Convert.ToInt32(countvalue);
                }
            }

            // pageIdex is 1-based: page 3 with pageSize 20 starts at record 40 and returns up to
            // 20 rows, while page 0 gives a negative start record, which the adapter rejects.
            dt = ExecuteDataTable(cmdText, (pageIdex - 1) * pageSize, pageSize);

            recordCount = recordNum;

            return dt;
        }

        /// <summary>
        /// 執行一條計算查詢結果語句，返回查詢結果（object）。
        /// </summary>
        /// <param name="SQLString">計算查詢結果語句</param>
        /// <returns>查詢結果（object）</returns>
        public static object ExecuteScalar(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
                {
                    try
                    {
                        connection.Open();
                        object obj = cmd.ExecuteScalar();
                        // A missing result and SQL NULL both come back as null, so callers need
                        // only one check.
                        if (object.Equals(obj, null) || object.Equals(obj, System.DBNull.Value))
                        {
                            return null;
                        }
                        else
                        {
                            return obj;
                        }
                    }
                    catch (MySql.Data.MySqlClient.MySqlException E)
                    {
                        connection.Close();
                        throw E;
                    }
                }
            }
        }

        /// <summary>
        /// 執行一條計算查詢結果語句，返回查詢結果（object）。
        /// </summary>
        /// <param name="SQLString">計算查詢結果語句</param>
        /// <param name="cmdParms">MySqlParameters集合</param>
        /// <returns>查詢結果（object）</returns>
        public static object ExecuteScalar(string SQLString, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    try
                    {
                        PrepareCommand(cmd, connection, null, SQLString, cmdParms);
                        object obj = cmd.ExecuteScalar();
                        cmd.Parameters.Clear();
                        if (object.Equals(obj, null) || object.Equals(obj, System.DBNull.Value))
                        {
                            return null;
                        }
                        else
                        {
                            return obj;
                        }
                    }
                    catch (MySql.Data.MySqlClient.MySqlException E)
                    {
                        throw E;
                    }
                }
            }
        }

        /// <summary>
        /// 預處理命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        private static void PrepareCommand(MySqlCommand cmd, MySqlConnection conn, MySqlTransaction trans, string cmdText, MySqlParameter[] cmdParms)
        {
            // Opens only when not already open, so it serves both the fresh connections of the
            // single-statement overloads and the open, in-transaction connection of
            // ExecuteNoQueryTran.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = CommandType.Text;

            if (cmdParms != null)
            {
                foreach (MySqlParameter parameter in cmdParms)
                {
                    // Input and InputOutput parameters holding a C# null get DBNull.Value, which
                    // changes the caller's parameter objects in place; Output and ReturnValue
                    // parameters are left alone.
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) &&
                        (parameter.Value == null))
                    {
                        parameter.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
        }
    }
}
