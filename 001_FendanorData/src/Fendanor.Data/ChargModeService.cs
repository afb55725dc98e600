/*
 * Reads and writes pricing schemes in the chargmode table, where each row holds four time bands,
 * each with a price, member price, minimum, free time and top value, plus night-charge and hours
 * settings. House types link to schemes through five chargMode slots in the housetype table.
 * GetChargListByHouseTypeId calls GetChargModeIdList, which collects those slots through
 * CreateOnlyChangeModeList, and then loads the matching chargmode rows. Every read path turns rows
 * into objects through FillChargMode. A new column therefore has to be added to the insert SQL,
 * the update SQL, both parameter lists and FillChargMode. No state is kept between calls; each
 * method runs its own statement through the helper.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Fendanor.Model; 
using System.Data; 

namespace Fendanor.Data
{
    public partial class ChargModeService
    {

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public bool AddChargMode(ChargMode cm)
        {
            // The column list and the VALUES list must stay in the same order, because SQL pairs
            // them by position. modeId is not written here, so its value comes from the table
            // definition.
            string sql = " INSERT INTO `chargmode` (`modeName`, `timeStart1`, `timeEnd1`, `price1`, `priceMember1`, `timeStart2`, `timeEnd2`, `price2`, `priceMember2`, `timeStart3`, `timeEnd3`, `price3`, `priceMember3`, `timeStart4`, `timeEnd4`, `price4`, `priceMember4`, `giveTime`, `giveTime2`, `minimum1`,`minimum2`,`minimum3`,`minimum4`, `isIncludeHous`,`isIncludePro`, `hoursMode`, `minute1`, `minute2`, `minute3`, `freeTime1`, `freeTime2`, `freeTime3`, `freeTime4`, `nightMoney`, `nightMoneyTime1`, `nightMoneyTime2`,`isMinimumEndTime`,`top1`,`top2`,`top3`,`top4`,`modes`) ";
            sql += " values(@modeName,@timeStart1,@timeEnd1,@price1,@priceMember1,";
            sql += "@timeStart2,@timeEnd2,@price2,@priceMember2,";
            sql += "@timeStart3,@timeEnd3,@price3,@priceMember3,";
            sql += "@timeStart4,@timeEnd4,@price4,@priceMember4,";
            sql += "@giveTime,@giveTime2,@minimum1,@minimum2,@minimum3,@minimum4,@isIncludeHous,@isIncludePro,@hoursMode,@minute1,@minute2,@minute3,";
            sql += "@freeTime1,@freeTime2,@freeTime3,@freeTime4,@nightMoney,@nightMoneyTime1,@nightMoneyTime2,@isMinimumEndTime,@top1,@top2,@top3,@top4,@modes)"; 

            // Parameters bind by name, so this list need not follow the column order (the freeTime
            // and top entries come before isIncludeHous here), but every @name in the statement
            // needs a matching entry.
            List<MySqlParameter> lp = new List<MySqlParameter>();
            lp.Add(new MySqlParameter("@modeName", cm.ModeName));
            lp.Add(new MySqlParameter("@timeStart1", cm.TimeStart1));
            lp.Add(new MySqlParameter("@timeEnd1", cm.TimeEnd1));
            lp.Add(new MySqlParameter("@price1", cm.Price1));
            lp.Add(new MySqlParameter("@priceMember1", cm.PriceMember1));
            lp.Add(new MySqlParameter("@timeStart2", cm.TimeStart2));
            lp.Add(new MySqlParameter("@timeEnd2", cm.TimeEnd2));
            lp.Add(new MySqlParameter("@price2", cm.Price2));
            lp.Add(new MySqlParameter("@priceMember2", cm.PriceMember2));
            lp.Add(new MySqlParameter("@timeStart3", cm.TimeStart3));
            lp.Add(new MySqlParameter("@timeEnd3", cm.TimeEnd3));
            lp.Add(new MySqlParameter("@price3", cm.Price3));
            lp.Add(new MySqlParameter("@priceMember3", cm.PriceMember3));
            lp.Add(new MySqlParameter("@timeStart4", cm.TimeStart4));
            lp.Add(new MySqlParameter("@timeEnd4", cm.TimeEnd4));
            lp.Add(new MySqlParameter("@price4", cm.Price4));
            lp.Add(new MySqlParameter("@priceMember4", cm.PriceMember4));
            lp.Add(new MySqlParameter("@giveTime", cm.GiveTime));
            lp.Add(new MySqlParameter("@giveTime2", cm.GiveTime2));
            lp.Add(new MySqlParameter("@minimum1", cm.minimum1));
            lp.Add(new MySqlParameter("@minimum2", cm.minimum2));
            lp.Add(new MySqlParameter("@minimum3", cm.minimum3));
            lp.Add(new MySqlParameter("@minimum4", cm.minimum4));
            lp.Add(new MySqlParameter("@freeTime1", cm.FreeTime1));
            lp.Add(new MySqlParameter("@freeTime2", cm.FreeTime2));
            lp.Add(new MySqlParameter("@freeTime3", cm.FreeTime3));
            lp.Add(new MySqlParameter("@freeTime4", cm.FreeTime4));
            lp.Add(new MySqlParameter("@top1", cm.Top1));
            lp.Add(new MySqlParameter("@top2", cm.Top2));
            lp.Add(new MySqlParameter("@top3", cm.Top3));
            lp.Add(new MySqlParameter("@top4", cm.Top4));

            lp.Add(new MySqlParameter("@isIncludeHous", cm.IsIncludeHous));
            lp.Add(new MySqlParameter("@isIncludePro", cm.IsIncludePro));

            lp.Add(new MySqlParameter("@hoursMode", cm.HoursMode));
            lp.Add(new MySqlParameter("@minute1", cm.Minute1));
            lp.Add(new MySqlParameter("@minute2", cm.Minute2));
            lp.Add(new MySqlParameter("@minute3", cm.Minute3));

            lp.Add(new MySqlParameter("@nightMoney", cm.NightMoney));
            lp.Add(new MySqlParameter("@nightMoneyTime1", cm.NightMoneyTime1));
            lp.Add(new MySqlParameter("@nightMoneyTime2", cm.NightMoneyTime2));

            lp.Add(new MySqlParameter("@isMinimumEndTime", cm.IsMinimumEndTime));

            lp.Add(new MySqlParameter("@modes", cm.Modes)); 

            // True when at least one row was inserted; the new modeId is not read back, so
            // cm.ModeId is left unchanged.
            return MySqlHelper.ExecuteNonQuery(sql, lp.ToArray()) > 0;
        }

        /// <summary>
        /// 根据房型ID 获取 不重复的收费方案列表
        /// </summary>
        /// <param name="houseTypeId"></param>
        /// <returns></returns>
        public List<ChargMode> GetChargListByHouseTypeId(string houseTypeId)
        {
            List<int> chargModeList = new List<int>();
            // The ids come back without zeros or repeats, in the order the chargMode1..5 slots
            // first named them.
            chargModeList = GetChargModeIdList(houseTypeId);
            string sql = "select * from chargmode";
            if (chargModeList.Count > 0)
            {
                sql += " where ";

                // Builds one OR term per id, so [3, 7] yields "where  modeId='3' or  modeId='7'".
                // The separator is skipped after the last id, so the clause does not end in a
                // dangling or.
                for (int i = 0; i < chargModeList.Count; i++)
                {
                    sql += " modeId='" + chargModeList[i] + "'";
                    if (i != chargModeList.Count - 1) { sql += " or "; } 
                }
            }
            else
            {
                // With no linked ids, the always-false condition makes the query return no rows,
                // so the method yields an empty list rather than every scheme.
                sql += " where 1=0";
            }
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<ChargMode> list = new List<ChargMode>();
            // Rows arrive in whatever order the database returns them, not in the slot order of
            // the ids.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ChargMode cm = new ChargMode();
                FillChargMode(dt.Rows[i], cm);
                list.Add(cm);
            }
            return list;
        }

        /// <summary>
        /// 根据房型ID 获取 不重复的收费方案ID列表
        /// </summary>
        /// <param name="houseTypeId"></param>
        /// <returns></returns>
        public List<int> GetChargModeIdList(string houseTypeId)
        {
            List<int> chargModeList = new List<int>();
            // The house type id is escaped and quoted as a string literal; a null id is turned
            // into an empty string first.
            string sql = "select * from housetype where typeId='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(houseTypeId ?? "") + "'";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            // Only an exact single match is read; zero or several housetype rows give an empty
            // list.
            if (dt.Rows.Count == 1)
            {
                int index = 0;
                // Each of the five slots is skipped when NULL, and a non-null value must convert
                // to int or Convert.ToInt32 throws. Example: slots 3, 3, 0, NULL, 7 give [3, 7],
                // because CreateOnlyChangeModeList drops the repeat and the zero.
                if (dt.Rows[index]["chargMode1"] != System.DBNull.Value)
                {
                    CreateOnlyChangeModeList(Convert.ToInt32(dt.Rows[index]["chargMode1"]), ref chargModeList);
                }
                if (dt.Rows[index]["chargMode2"] != System.DBNull.Value)
                {
                    CreateOnlyChangeModeList(Convert.ToInt32(dt.Rows[index]["chargMode2"]), ref chargModeList);
                }
                if (dt.Rows[index]["chargMode3"] != System.DBNull.Value)
                {
                    CreateOnlyChangeModeList(Convert.ToInt32(dt.Rows[index]["chargMode3"]), ref chargModeList);
                }
                if (dt.Rows[index]["chargMode4"] != System.DBNull.Value)
                {
                    CreateOnlyChangeModeList(Convert.ToInt32(dt.Rows[index]["chargMode4"]), ref chargModeList);
                }
                if (dt.Rows[index]["chargMode5"] != System.DBNull.Value)
                {
                    CreateOnlyChangeModeList(Convert.ToInt32(dt.Rows[index]["chargMode5"]), ref chargModeList);
                }
            }
            return chargModeList;
        }

        /// <summary>
        /// 新增时只保存不重复的收费方案列表
        /// </summary>
        /// <param name="chargeModeId"></param>
        /// <param name="chargeModeList"></param>
        public void CreateOnlyChangeModeList(int chargeModeId, ref List<int> chargeModeList)
        {
            // Zero counts as an empty slot and is never added, and an id already present is
            // ignored, so the list keeps first-seen order without duplicates. The caller's list is
            // changed in place.
            if (!chargeModeList.Contains(chargeModeId) && chargeModeId != 0)
            {
                chargeModeList.Add(chargeModeId);
            }
        }

        /// <summary>
        /// 获取收费标准列表
        /// </summary>
        public List<ChargMode> GetChargList()
        {
            // Reads every scheme, with no filter and no ordering.
            string sql = "select * from chargmode";
            DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            List<ChargMode> list = new List<ChargMode>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ChargMode cm = new ChargMode();
                FillChargMode(dt.Rows[i], cm);
                list.Add(cm);
            }
            return list;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public bool UpdateChargMode(ChargMode cm)
        {
            // modeId appears only in the WHERE clause, so an update never changes a row's key.
            // Every other column is overwritten with whatever cm holds, including fields the
            // caller left unset.
            string sql = "UPDATE chargmode SET modeName=@modeName,timeStart1=@timeStart1,timeEnd1=@timeEnd1,";
            sql += "price1=@price1,priceMember1=@priceMember1,timeStart2=@timeStart2,timeEnd2=@timeEnd2,price2=@price2,";
            sql += "priceMember2=@priceMember2,timeStart3=@timeStart3,timeEnd3=@timeEnd3,price3=@price3,priceMember3=@priceMember3,";
            sql += "timeStart4=@timeStart4,timeEnd4=@timeEnd4,price4=@price4,priceMember4=@priceMember4,giveTime=@giveTime,giveTime2=@giveTime2,";
            sql += "freeTime1=@freeTime1,freeTime2=@freeTime2,freeTime3=@freeTime3,freeTime4=@freeTime4,";
            sql += "minimum1=@minimum1,minimum2=@minimum2,minimum3=@minimum3,minimum4=@minimum4,isIncludeHous=@isIncludeHous,isIncludePro=@isIncludePro,hoursMode=@hoursMode,minute1=@minute1,minute2=@minute2,minute3=@minute3,nightMoney=@nightMoney,nightMoneyTime1=@nightMoneyTime1,nightMoneyTime2=@nightMoneyTime2,isMinimumEndTime=@isMinimumEndTime,";
            sql += "top1=@top1,top2=@top2,top3=@top3,top4=@top4,";
            sql += "modes=@modes ";
            sql += " WHERE (modeId=@modeId)";

            List<MySqlParameter> lp = new List<MySqlParameter>();
            lp.Add(new MySqlParameter("@modeName", cm.ModeName));
            lp.Add(new MySqlParameter("@timeStart1", cm.TimeStart1));
            lp.Add(new MySqlParameter("@timeEnd1", cm.TimeEnd1));
            lp.Add(new MySqlParameter("@price1", cm.Price1));
            lp.Add(new MySqlParameter("@priceMember1", cm.PriceMember1));
            lp.Add(new MySqlParameter("@timeStart2", cm.TimeStart2));
            lp.Add(new MySqlParameter("@timeEnd2", cm.TimeEnd2));
            lp.Add(new MySqlParameter("@price2", cm.Price2));
            lp.Add(new MySqlParameter("@priceMember2", cm.PriceMember2));
            lp.Add(new MySqlParameter("@timeStart3", cm.TimeStart3));
            lp.Add(new MySqlParameter("@timeEnd3", cm.TimeEnd3));
            lp.Add(new MySqlParameter("@price3", cm.Price3));
            lp.Add(new MySqlParameter("@priceMember3", cm.PriceMember3));
            lp.Add(new MySqlParameter("@timeStart4", cm.TimeStart4));
            lp.Add(new MySqlParameter("@timeEnd4", cm.TimeEnd4));
            lp.Add(new MySqlParameter("@price4", cm.Price4));
            lp.Add(new MySqlParameter("@priceMember4", cm.PriceMember4));
            lp.Add(new MySqlParameter("@giveTime", cm.GiveTime));
            lp.Add(new MySqlParameter("@giveTime2", cm.GiveTime2));
            lp.Add(new MySqlParameter("@minimum1", cm.minimum1));
            lp.Add(new MySqlParameter("@minimum2", cm.minimum2));
            lp.Add(new MySqlParameter("@minimum3", cm.minimum3));
            lp.Add(new MySqlParameter("@minimum4", cm.minimum4));
            lp.Add(new MySqlParameter("@freeTime1", cm.FreeTime1));
            lp.Add(new MySqlParameter("@freeTime2", cm.FreeTime2));
            lp.Add(new MySqlParameter("@freeTime3", cm.FreeTime3));
            lp.Add(new MySqlParameter("@freeTime4", cm.FreeTime4));

            lp.Add(new MySqlParameter("@top1", cm.Top1));
            lp.Add(new MySqlParameter("@top2", cm.Top2));
            lp.Add(new MySqlParameter("@top3", cm.Top3));
            lp.Add(new MySqlParameter("@top4", cm.Top4));

            lp.Add(new MySqlParameter("@isIncludeHous", cm.IsIncludeHous));
            lp.Add(new MySqlParameter("@isIncludePro", cm.IsIncludePro));

            lp.Add(new MySqlParameter("@hoursMode", cm.HoursMode));
            lp.Add(new MySqlParameter("@minute1", cm.Minute1));
            lp.Add(new MySqlParameter("@minute2", cm.Minute2));
            lp.Add(new MySqlParameter("@minute3", cm.Minute3));

            lp.Add(new MySqlParameter("@nightMoney", cm.NightMoney));
            lp.Add(new MySqlParameter("@nightMoneyTime1", cm.NightMoneyTime1));
            lp.Add(new MySqlParameter("@nightMoneyTime2", cm.NightMoneyTime2));

            lp.Add(new MySqlParameter("@isMinimumEndTime", cm.IsMinimumEndTime));

            lp.Add(new MySqlParameter("@modes", cm.Modes));

            // This key picks the row; if no row has this modeId, nothing changes and the method
            // returns false.
            lp.Add(new MySqlParameter("@modeId", cm.ModeId));

            return MySqlHelper.ExecuteNonQuery(sql, lp.ToArray()) > 0;
        }

        /// <summary>
        /// 根据收费方案ID 删除 收费方案
        /// </summary>
        /// <param name="modeId"></param>
        /// <returns></returns>
        public bool DeleteChargMode(int modeId)
        {
            // modeId is an int, so the concatenated text is always a number. Returns false when no
            // row had that id. Use by house types is not checked here; IsUseChargMode answers that
            // separately.
            string sql = "delete from chargmode where modeId = " + modeId;
            return MySqlHelper.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 查询某收费方案 是否被使用
        /// </summary>
        /// <param name="modeId"></param>
        /// <returns>true:被使用 false:未被使用</returns> 
        public bool IsUseChargMode(int modeId)
        {
            // Counts housetype rows in which any of the five chargMode slots equals modeId; for
            // example, modeId 7 counts a row whose chargMode5 is 7.
            string sql = "SELECT count(1) FROM housetype ht WHERE ht.chargMode1 = " + modeId + " OR ht.chargMode2 = " + modeId + " OR ht.chargMode3 = " + modeId + " OR ht.chargMode4 = " + modeId + " OR ht.chargMode5 = " + modeId + "";

            object chargModeCount = MySqlHelper.ExecuteScalar(sql);
            // A null or DBNull scalar is read as unused; otherwise any count above zero means the
            // scheme is still referenced.
            if (chargModeCount != null && chargModeCount != System.DBNull.Value)
            {
                return Convert.ToInt32(chargModeCount) > 0 ? true : false;
            }
            return false;
        }

        /// <summary>
        /// 构造收费标准
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="cm"></param>
        private void FillChargMode(DataRow dr, ChargMode cm)
        {
            // A DataRow lookup by name falls back to a case-insensitive match, so "ModeId" reads
            // the modeId column. A DBNull in any numeric column makes its Convert call throw,
            // while the two string fields turn DBNull into an empty string.
            cm.ModeId = Convert.ToInt32(dr["ModeId"]);
            cm.ModeName = dr["ModeName"].ToString();
            cm.TimeStart1 = Convert.ToInt32(dr["TimeStart1"]);
            cm.TimeStart2 = Convert.ToInt32(dr["TimeStart2"]);
            cm.TimeStart3 = Convert.ToInt32(dr["TimeStart3"]);
            cm.TimeStart4 = Convert.ToInt32(dr["TimeStart4"]);
            cm.TimeEnd1 = Convert.ToInt32(dr["TimeEnd1"]);
            cm.TimeEnd2 = Convert.ToInt32(dr["TimeEnd2"]);
            cm.TimeEnd3 = Convert.ToInt32(dr["TimeEnd3"]);
            cm.TimeEnd4 = Convert.ToInt32(dr["TimeEnd4"]);
            cm.Price1 = Convert.ToSingle(dr["Price1"]);
            cm.Price2 = Convert.ToSingle(dr["Price2"]);
            cm.Price3 = Convert.ToSingle(dr["Price3"]);
            cm.Price4 = Convert.ToSingle(dr["Price4"]);
            cm.PriceMember1 = Convert.ToSingle(dr["PriceMember1"]);
            cm.PriceMember2 = Convert.ToSingle(dr["PriceMember2"]);
            cm.PriceMember3 = Convert.ToSingle(dr["PriceMember3"]);
            cm.PriceMember4 = Convert.ToSingle(dr["PriceMember4"]);
            cm.GiveTime = Convert.ToSingle(dr["GiveTime"]);
            cm.GiveTime2 = Convert.ToSingle(dr["GiveTime2"]);
            cm.HoursMode = Convert.ToInt32(dr["HoursMode"]);
            cm.IsIncludePro = Convert.ToInt32(dr["IsIncludePro"]);
            cm.IsIncludeHous = Convert.ToInt32(dr["IsIncludeHous"]);
            cm.minimum1 = Convert.ToSingle(dr["minimum1"]);
            cm.minimum2 = Convert.ToSingle(dr["minimum2"]);
            cm.minimum3 = Convert.ToSingle(dr["minimum3"]);
            cm.minimum4 = Convert.ToSingle(dr["minimum4"]);
            cm.FreeTime1 = Convert.ToInt32(dr["FreeTime1"]);
            cm.FreeTime2 = Convert.ToInt32(dr["FreeTime2"]);
            cm.FreeTime3 = Convert.ToInt32(dr["FreeTime3"]);
            cm.FreeTime4 = Convert.ToInt32(dr["FreeTime4"]);

            // Top values are read as decimal, unlike the float prices, minimums and give times
            // above.
            cm.Top1 = Convert.ToDecimal(dr["Top1"]);
            cm.Top2 = Convert.ToDecimal(dr["Top2"]);
            cm.Top3 = Convert.ToDecimal(dr["Top3"]);
            cm.Top4 = Convert.ToDecimal(dr["Top4"]);

            cm.Minute1 = Convert.ToInt32(dr["Minute1"]);
            cm.Minute2 = Convert.ToInt32(dr["Minute2"]);
            cm.Minute3 = Convert.ToInt32(dr["Minute3"]);

            cm.NightMoney = Convert.ToSingle(dr["nightMoney"]);
            cm.NightMoneyTime1 = Convert.ToInt32(dr["nightMoneyTime1"]);
            cm.NightMoneyTime2 = Convert.ToInt32(dr["nightMoneyTime2"]);

            // Convert.ToBoolean accepts a numeric value here, treating any nonzero value as true.
            cm.IsMinimumEndTime = Convert.ToBoolean(dr["isMinimumEndTime"]);

            cm.Modes = dr["modes"].ToString();
        }

        /// <summary>
        /// 根据收费方案ID获取收费方案对象
        /// </summary>
        /// <param name="chargModeId">收费方案ID</param>
        /// <returns></returns>
        public ChargMode GetChargModeById(int chargModeId)
        {
            ChargMode model = null;
            // An id of zero or less returns null without a query, the same result as an id with no
            // matching row.
            if (chargModeId > 0)
            {
                string sql = "select * from chargmode where modeId = " + chargModeId;

                DataTable dt = MySqlHelper.ExecuteDataTable(sql);
                // If several rows come back, only the first is used.
                if (dt.Rows.Count >= 1)
                {
                    model = new ChargMode();
                    FillChargMode(dt.Rows[0], model);
                }
            }
            return model;
        }
    }
}
