/*
 * Runs the database cleanup stored procedures, each in its own transaction on a new connection
 * built from MySqlHelper.connectionString. That string must already be set by ConfigService.Init.
 * Each public method returns true when the procedure commits and false after a rollback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using Fendanor.Utility;


namespace Fendanor.Data
{
    public class DataService
    {
        /// <summary>
        /// 清除业务数据
        /// </summary>
        public bool ClearBusinessData(DateTime? beginTime,DateTime? endTime) {

            // If only one bound is given, the other is replaced by DateTime.MinValue or MaxValue,
            // so beginTime alone clears everything from that time onward. With no bounds at all,
            // the unranged procedure runs.
            if (beginTime.HasValue || endTime.HasValue) {
                List<MySqlParameter> paras = new List<MySqlParameter>();
                paras.Add(new MySqlParameter("@beginTime", beginTime ?? DateTime.MinValue));
                paras.Add(new MySqlParameter("@endTime", endTime ?? DateTime.MaxValue));

                return ExecProcedure("clearBusDataByTime", paras.ToArray());
            }

            return ExecProcedure("clearBusData");
        }

        /// <summary>
        /// 清除所有资料
        /// </summary>
        public bool ClearAllData() {
            return ExecProcedure("clearAllData");
        }

        public bool ResetProductStor() {
            return ExecProcedure("resetProductStor");
        }


        /// <summary>
        /// Failures during the procedure call are rolled back, logged and returned as false. An
        /// exception from Open or BeginTransaction happens outside the try and propagates to the
        /// caller.
        /// </summary>
        private bool ExecProcedure(string name, params MySqlParameter[] paras) {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString)) {
                conn.Open();
                MySqlTransaction sqlTran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.CommandText = name;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = conn;
                cmd.Transaction = sqlTran;

                try {
                    if (paras != null && paras.Length > 0) {
                        cmd.Parameters.AddRange(paras);
                    }
                    cmd.ExecuteNonQuery();
                    sqlTran.Commit();
                    return true;

                } catch (Exception ex) {
                    sqlTran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
    }
}
