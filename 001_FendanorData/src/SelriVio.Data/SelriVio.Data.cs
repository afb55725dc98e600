/*
 * Wraps a MySQL database of houses, house records, members and recharge records. The read methods
 * return DataTables through MySqlHelper, and matching update methods set isUpload or isShare to 1
 * on one row by id. The read filters (isUpload <> 1, isShare <> 1) pair with those updates: a
 * caller that reads rows, handles them and then calls the update for each id will not get those
 * rows back on the next read. Methods that use MySqlConnection directly open and dispose their own
 * connection on each call.
 */
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace Fendanor.Data
{
    public class AlraVanService
    {
        #region HouseInfo
        /// <summary>
        /// The subquery keeps rows of houserecord with state 1, grouped into one row per houseId.
        /// Because of the left joins, a house with no such record still appears, with null record,
        /// bind and type columns.
        /// </summary>
        public DataTable GetHouseInfo()
        {
			string sql = @"select a.houseId,a.houseName,a.state,c.recordId,c.startDate,c.cardId,hb.isLock,c.hasFood,ht.imageFolder from houseInfo a 
				left join (select houseId,cardId,startDate,id as recordId,hasFood from houserecord where state = 1 group by houseId) c
				on a.houseId = c.houseId left join houseBind hb on a.houseId = hb.houseId left join houseType ht on a.houseType = ht.typeId";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetHouseRecord()
        {
            // Finished rows have state 0 and calState 3. UpdateHouseRecord sets isUpload, which
            // removes a row from this result.
            string sql = "select * from houserecord where state=0 and calState=3 and isUpload <> 1";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetMemberRecord()
        {
            // Rows with an empty cardId are excluded. Member and user names come back null when no
            // match exists, and UpdateMemberRecord sets the isShare flag that this filter checks.
            string sql = @"select hr.id,hr.cardId,m.`name`,hr.checkoutTime,hr.pay0,hr.pay1,hr.pay2,hr.pay3,hr.pay4,hr.pay5,hr.userId,u.userName
                                from houserecord hr left join member m on hr.cardId = m.cardNo
                                left join users u on hr.userId = u.id
                                where hr.state=0 and hr.calState=3 and hr.isShare <> 1 and hr.cardId<>''";
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public DataTable GetRechargeRecord()
        {
            string sql = @"select r.*,m.`name`,u.userName from rechargerecord r 
                            left join member m on r.cardNo = m.cardNo
                            left join users u on r.userId = u.id
                            where r.isUpload <> 1 ";
            // UpdateRechargeRecord sets the isUpload flag that this filter checks.
            return MySqlHelper.ExecuteDataTable(sql);
        }

        public object GetReserveTime(string houseId)
        {
            string sql = "select useTime from reserve where houseId=@houseId";
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@houseId", houseId ?? string.Empty);
                // Returns useTime from the first matching row, or null when the house has no
                // reserve row. A null houseId is sent as an empty string.
                return cmd.ExecuteScalar();
            }
        }
        public DataTable GetOrderDetail(int recordId)
        {
            DataTable dt = new DataTable();
            // When recordId is zero or negative, the query is skipped and an empty DataTable with
            // no columns is returned.
            if (recordId > 0)
            {
                string sql = "select p.prodName,a.count,a.price,a.memberPrice,a.isGive from orderdetail a \r\n                                left join `order` b on a.orderId = b.orderId\r\n                                left join productinfo p on a.productId = p.productId\r\n                                where b.recordId = '" + recordId + "'";
                return MySqlHelper.ExecuteDataTable(sql);
            }
            return dt;
        }
        public void UpdateHouseRecord(string recordId)
        {
            string sql = "update houseRecord set isUpload=1 where id= @id";
            ExecuteUpdateById(sql, recordId);
        }
        public void UpdateMemberRecord(string recordId)
        {
            string sql = "update houseRecord set isShare=1 where id= @id";
            ExecuteUpdateById(sql, recordId);
        }
        public void UpdateRechargeRecord(string id)
        {
            string sql = "update rechargerecord set isUpload=1 where id= @id";
            ExecuteUpdateById(sql, id);
        }
        private void ExecuteUpdateById(string sql, string id)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 自动结算时间
        /// </summary>
        public void AutoCalTime()
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                // Runs the stored procedure with no parameters and discards any result.
                MySqlCommand cmd = new MySqlCommand("checkCalTime", conn) { CommandType = CommandType.StoredProcedure };
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 自动删除预约
        /// </summary>
        public void AutoDeleteReserve()
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                // Same pattern as AutoCalTime, running checkReserve.
                MySqlCommand cmd = new MySqlCommand("checkReserve", conn) { CommandType = CommandType.StoredProcedure };
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
