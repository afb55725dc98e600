/*
 * Reads and writes payment records, and the payment types they refer to, in a MySQL database. Each
 * method builds SQL text and passes it to MySqlHelper. The sign of money splits the records: with
 * isPayment true only negative amounts are kept, otherwise only positive ones, so zero amounts
 * never appear in totals or lists. GetPaymentList runs two queries over the same filtered text,
 * first a count and then one page of rows. ExistsPaymentType looks in the payment table for uses
 * of a type id, and a caller can check it before DeletePaymentType.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fendanor.Model;

namespace Fendanor.Data
{
    public class PaymentService
    {
        public bool InsertPayment(Payment payment)
        {
            // The name column is always written as an empty string, and the other five values go
            // in as parameters. Returns true when at least one row was inserted.
            string safeSql = "insert into payment(payTime,typeId,money,userId,remark,name) values(@payTime,@typeId,@money,@userId,@remark,'') ";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@payTime", payment.payTime));
            list.Add(new MySqlParameter("@typeId", payment.typeId));
            list.Add(new MySqlParameter("@money", payment.money));
            list.Add(new MySqlParameter("@userId", payment.userId));
            list.Add(new MySqlParameter("@remark", payment.remark));
            return MySqlHelper.ExecuteNonQuery(safeSql, list.ToArray()) > 0;
        }

        public decimal GetPaymentTotal(int userId, DateTime startTime, DateTime endTime, bool isPayment)
        {
            decimal total = 0;
            // Both time bounds are inclusive and formatted to the second, so an endTime at
            // midnight leaves out the rest of that day. ifnull turns an empty match into 0 rather
            // than NULL.
            string safeSql = "select ifnull(sum(money),0) as total from payment where payTime <= '" + endTime.ToString("yyyy-MM-dd HH:mm:ss") + "' and payTime >= '" + startTime.ToString("yyyy-MM-dd HH:mm:ss") + "' and userId= " + userId;
            // Payments are stored as negative amounts, so the total for isPayment true is zero or
            // negative, and the income total is zero or positive.
            if (isPayment)
            {
                safeSql += " and money < 0 ";
            }
            else
            {
                safeSql += " and money > 0";
            }
            object result = MySqlHelper.ExecuteScalar(safeSql);
            // A null or DBNull result leaves total at 0.
            if (result != null && result != DBNull.Value)
            {
                total = Convert.ToDecimal(result);
            }
            return total;
        }

        /// <summary>
        /// A null time bound, an empty keyword and a typeId of 0 or less each drop that filter.
        /// totalCount receives the number of matching rows before paging.
        /// </summary>
        public List<Payment> GetPaymentList(DateTime? startTime, DateTime? endTime, int typeId, string keyword, bool isPayment, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            string fields = "a.*,b.userName,pt.name as typeName  ";
            // The {fields} placeholder lets one filtered statement serve both the count query and
            // the page query.
            string safeSql = "select {fields}" +
                " from payment a left join users b on a.userId = b.id left join paymenttype pt on a.typeId = pt.id where 1=1 ";
            if (startTime != null)
            {
                safeSql += " and a.payTime>='" + ((DateTime)startTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (endTime != null)
            {
                safeSql += " and a.payTime<='" + ((DateTime)endTime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // keyword must equal the user name exactly. It does not match part of a name.
                safeSql += " and b.userName='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(keyword) + "'";
            }
            if (isPayment)
            {
                safeSql += " and a.money<0 ";
            }
            else
            {
                safeSql += " and a.money>0 ";
            }

            if (typeId > 0)
            {
                safeSql += " and a.typeId=" + typeId;
            }
            // The ordering is appended before the count is taken, so the count query carries it
            // too. The limit is added only afterwards, so totalCount spans all pages.
            safeSql += " order by payTime desc ";
            object result = MySqlHelper.ExecuteScalar(safeSql.Replace("{fields}", " count(1) "));
            totalCount = Convert.ToInt32(result);
            // A pageIndex of 0 is read as the first page. For example, pageIndex 3 with pageSize
            // 20 gives limit 40,20, which returns rows 41 to 60.
            if (pageIndex == 0)
            {
                pageIndex = 1;
            }
            safeSql += " limit " + ((pageIndex - 1) * pageSize) + "," + pageSize;
            DataTable dt = MySqlHelper.ExecuteDataTable(safeSql.Replace("{fields}", fields));
            List<Payment> list = new List<Payment>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Payment model = new Payment();
                model.id = Convert.ToInt32(dt.Rows[i]["id"]);
                model.money = Convert.ToDecimal(dt.Rows[i]["money"]);
                // Because of the left joins, typeName and userName can be DBNull, and ToString
                // turns that into an empty string.
                model.typeName = dt.Rows[i]["typeName"].ToString();
                model.payTime = Convert.ToDateTime(dt.Rows[i]["payTime"]);
                model.userId = Convert.ToInt32(dt.Rows[i]["userId"]);
                model.userName = dt.Rows[i]["userName"].ToString();
                model.remark = dt.Rows[i]["remark"].ToString();
                list.Add(model);
            }
            return list;
        }

        public bool AddPaymentType(string name, int ptype)
        {
            string safeSql = "insert into paymenttype(name,ptype) values(@name,@ptype) ";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@name", name));
            list.Add(new MySqlParameter("@ptype", ptype));
            return MySqlHelper.ExecuteNonQuery(safeSql, list.ToArray()) > 0;
        }
        public bool EditPaymentType(int id, string name, int ptype)
        {
            string safeSql = "update paymenttype set name=@name,ptype=@ptype where id=@id ";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@name", name));
            list.Add(new MySqlParameter("@ptype", ptype));
            list.Add(new MySqlParameter("@id", id));
            return MySqlHelper.ExecuteNonQuery(safeSql, list.ToArray()) > 0;
        }
        public bool DeletePaymentType(int id)
        {
            // Deletes only the type row. Payments that still carry this typeId are not touched
            // here, and ExistsPaymentType reports whether any remain.
            string safeSql = "delete from paymenttype where id=" + id;
            return MySqlHelper.ExecuteNonQuery(safeSql) > 0;
        }

        public bool ExistsPaymentType(int id)
        {
            // Counts rows in payment, not paymenttype, so the result is true only when some
            // payment uses this type id.
            string safeSql = "select count(1) from payment where typeId = " + id;
            object result = MySqlHelper.ExecuteScalar(safeSql);
            return Convert.ToInt32(result) > 0;
        }

        public DataTable GetPaymentType(string name, int ptype)
        {
            string safeSql = "select * from paymenttype where 1=1 ";
            if (!string.IsNullOrEmpty(name))
            {
                safeSql += " and name = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(name) + "'";
            }
            // A ptype of -1 or below returns types of every ptype. An empty name likewise skips
            // the name filter.
            if (ptype > -1)
            {
                safeSql += " and ptype=" + ptype;
            }
            DataTable dt = MySqlHelper.ExecuteDataTable(safeSql);
            return dt;
        }
    }
}
