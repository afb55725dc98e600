/*
 * Records billing time slices for a houseRecord row and moves that record's calState along with
 * them. AddTimeSlice, PauseTime and ClosureTime each open their own connection and transaction so
 * the timeslice change and the houseRecord update commit or roll back together; they log errors
 * and return false instead of throwing. A slice counts as open while isEnd = 0 and endTime is
 * NULL: pausing sets endTime only, closing sets endTime and isEnd, so ClosureTime does not match a
 * slice that was already paused. The read methods return slices with their charge modes resolved,
 * or the begin times of the slices after the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendanor.Model;
using MySql.Data.MySqlClient;
using System.Data;
using Fendanor.Utility;

namespace Fendanor.Data
{
    public class TimeSliceService
    {
        public bool AddTimeSlice(TimeSlice ts)
        {
            // Inserts the slice and sets the record's calState to 1 in one transaction; any
            // exception rolls back both statements and returns false.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;

                try
                {
                    string sql = "insert into timeslice(recordId,houseId,beginTime,endTime,isEnd,typeId) values(@recordId,@houseId,@beginTime,@endTime,@isEnd,@typeId)";
                    List<MySqlParameter> param = new List<MySqlParameter>();
                    param.Add(new MySqlParameter("@recordId", ts.recordId));
                    param.Add(new MySqlParameter("@houseId", ts.houseId));
                    param.Add(new MySqlParameter("@beginTime", ts.beginTime));
                    param.Add(new MySqlParameter("@endTime", ts.endTime));
                    param.Add(new MySqlParameter("@isEnd", ts.isEnd));
                    param.Add(new MySqlParameter("@typeId", ts.typeId));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(param.ToArray());
                    cmd.ExecuteNonQuery();

                    string sql2 = "update houseRecord set calState=1 where id=" + ts.recordId;
                    // The insert's parameters are cleared before the command is reused, since the
                    // update text has no placeholders.
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                    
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

        public bool ClosureTime(int recordId)
        {
            // Ends the record's open slice with the application's DateTime.Now and sets isEnd=1,
            // then sets calState to 3 and endDate to the database's now(), so the two timestamps
            // come from different clocks.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;

                try
                {
                    // In MySQL, && means AND here.
                    string sql = "update timeslice set endTime=@endTime,isEnd=1 where isEnd = 0 && endTime is null && recordId=@recordId";
                    List<MySqlParameter> param = new List<MySqlParameter>();
                    param.Add(new MySqlParameter("@endTime", DateTime.Now));
                    param.Add(new MySqlParameter("@recordId", recordId));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(param.ToArray());
                    cmd.ExecuteNonQuery();
                    
                    string sql2 = "update houseRecord set calState=3,endDate=now() where id=" + recordId;
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                   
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

        public bool PauseTime(int recordId)
        {
            // Stamps endTime on the open slice but leaves isEnd at 0, then sets calState to 2.
            // Neither update requires a matching row, so true only means no exception occurred.
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;

                try
                {
                    string sql = "update timeslice set endTime=@endTime where isEnd = 0 && endTime is null && recordId=@recordId";
                    List<MySqlParameter> param = new List<MySqlParameter>();
                    param.Add(new MySqlParameter("@endTime", DateTime.Now));
                    param.Add(new MySqlParameter("@recordId", recordId));
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(param.ToArray());
                    cmd.ExecuteNonQuery();
                   
                    string sql2 = "update houseRecord set calState=2 where id=" + recordId;
                    cmd.Parameters.Clear();
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                    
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

        public List<TimeSlice> GetTimeSlice(int recordId)
        {
            List<TimeSlice> list = new List<TimeSlice>();
            try
            {
            // Each slice is joined with the housetype of its own typeId; each non-NULL chargMode1
            // to chargMode5 and each positive modeId cost one ChargModeService lookup per row.
            // Unlike the write methods, errors are logged and then rethrown.
            string sql = @"select * from timeslice ts
                            left join housetype ht 
                            on ts.typeId = ht.typeId where ts.recordId=" + recordId;
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            ChargModeService cms = new ChargModeService();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                TimeSlice ts = new TimeSlice();
                ts.id = Convert.ToInt32(dt.Rows[i]["id"]);
                ts.recordId = recordId;
                ts.houseId = Convert.ToInt32(dt.Rows[i]["houseId"]);
                ts.beginTime = Convert.ToDateTime(dt.Rows[i]["beginTime"]);
                ts.isEnd = Convert.ToBoolean(dt.Rows[i]["isEnd"]);
                if (dt.Rows[i]["endTime"] != DBNull.Value)
                {
                    ts.endTime = Convert.ToDateTime(dt.Rows[i]["endTime"]);
                }

                if (dt.Rows[i]["chargMode1"] != DBNull.Value)
                {
                    ts.Mode1 = cms.GetChargModeById(Convert.ToInt32(dt.Rows[i]["chargMode1"]));
                }

                if (dt.Rows[i]["chargMode2"] != DBNull.Value)
                {
                    ts.Mode2 = cms.GetChargModeById(Convert.ToInt32(dt.Rows[i]["chargMode2"]));
                }

                if (dt.Rows[i]["chargMode3"] != DBNull.Value)
                {
                    ts.Mode3 = cms.GetChargModeById(Convert.ToInt32(dt.Rows[i]["chargMode3"]));
                }

                if (dt.Rows[i]["chargMode4"] != DBNull.Value)
                {
                    ts.Mode4 = cms.GetChargModeById(Convert.ToInt32(dt.Rows[i]["chargMode4"]));
                }

                if (dt.Rows[i]["chargMode5"] != DBNull.Value)
                {
                    ts.Mode5 = cms.GetChargModeById(Convert.ToInt32(dt.Rows[i]["chargMode5"]));
                }

                if (dt.Rows[i]["modeId"] != DBNull.Value && Convert.ToInt32(dt.Rows[i]["modeId"]) > 0)
                {
                    ts.SpMode = cms.GetChargModeById(Convert.ToInt32(dt.Rows[i]["modeId"]));
                }

                list.Add(ts);
            }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
                throw;
            }
            return list;
        }

        /// <summary>
        /// 获取计费变化时间列表
        /// </summary>
        public List<DateTime> GetChangeTimeByRecordId(int recordId)
        {
            List<DateTime> list = new List<DateTime>();
            // Ordering by id puts the first slice first; its beginTime is where billing starts and
            // is skipped, so only later begin times are returned. Example: slices begun at 10:00,
            // 11:30 and 13:00 give [11:30, 13:00], and a single slice gives an empty list.
            string sql = @"select id,beginTime from timeslice where recordId = "+recordId +" ORDER BY id";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count >= 2)
            {
                for (int i = 1; i < dt.Rows.Count; i++)
                {
                    list.Add(Convert.ToDateTime(dt.Rows[i]["beginTime"]));
                }
            }

            return list;
        }

        public string GetLastChangeTime(int recordId)
        {
            List<DateTime> list = new List<DateTime>();
            // Returns the beginTime of the highest-id slice, formatted by DateTime.ToString in the
            // current culture, or an empty string when the record has fewer than two slices.
            string sql = @"select id,beginTime from timeslice where recordId = " + recordId + " ORDER BY id";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count >= 2)
            {
                return Convert.ToDateTime(dt.Rows[dt.Rows.Count - 1]["beginTime"]).ToString();
            }

            return string.Empty;
        }
    }
}
