/*
 * Reads and writes product packages, each made of a productPackage row and its
 * productPackageDetail rows. GetProductPackage loads the packages, optionally filtered by name,
 * then fetches each package's details with product names joined from productInfo. AddPackage
 * inserts or renames the package and replaces its whole detail set, while DeletePackage removes
 * the details and then the package. Both writers run inside one transaction, so a failure is
 * rolled back, logged through AppUtility.LogError and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fendanor.Data
{
    using Fendanor.Model;
    using System.Data;
    using MySql.Data.MySqlClient;
    using Fendanor.Utility;

    public class ProductPackageService
    {
        /// <summary>
        /// A null or empty packName returns every package. Each package then costs one extra query
        /// for its details, filtered by packId.
        /// </summary>
        public List<ProductPackage> GetProductPackage(string packName)
        {
            // "where 1=1" lets each optional condition be appended with a leading "and".
            string sql = "select * from productPackage where 1=1 ";
            string detailsSql = "select ppd.*,prod.prodName from productPackageDetail ppd left join productInfo prod on ppd.prodId=prod.productId where 1=1 ";
            if (!string.IsNullOrEmpty(packName))
            {
                // The name is escaped and wrapped in % wildcards, so "tea" matches any packName
                // containing "tea".
                sql += " and packName like '%" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(packName) + "%' ";
            }
            DataTable packages = MySqlHelper.ExecuteDataTable(sql);
            DataTable details = new DataTable();
            List<ProductPackage> list = new List<ProductPackage>();
            for (int i = 0; i < packages.Rows.Count; i++)
            {
                ProductPackage pp = new ProductPackage();
                pp.id = Convert.ToInt32(packages.Rows[i]["id"]);
                pp.packName = packages.Rows[i]["packName"].ToString();
                // Each detail query is detailsSql plus " and packId=" and the package id, for
                // example "... where 1=1  and packId=7".
                details = MySqlHelper.ExecuteDataTable(detailsSql + " and packId=" + pp.id);
                for (int j = 0; j < details.Rows.Count; j++)
                {
                    ProductPackageDetail ppd = new ProductPackageDetail();
                    ppd.id = Convert.ToInt32(details.Rows[j]["id"]);
                    ppd.prodId = details.Rows[j]["prodId"].ToString();
                    ppd.prodNum = Convert.ToInt32(details.Rows[j]["prodNum"]);
                    ppd.isChecked = Convert.ToBoolean(details.Rows[j]["isChecked"]);
                    ppd.groupNo = Convert.ToInt32(details.Rows[j]["groupNo"]);
                    // The left join leaves prodName NULL when no matching productInfo row exists,
                    // and in that case ppd.prodName is left unset.
                    if (details.Rows[j]["prodName"] != DBNull.Value)
                    {
                        ppd.prodName = details.Rows[j]["prodName"].ToString();
                    }
                    ppd.packId = pp.id;
                    pp.PackageDetail.Add(ppd);
                }
                list.Add(pp);
            }
            return list;
        }

        /// <summary>
        /// Works as a save: an id of 0 means a new package, and any other id updates the existing
        /// one. Details are never merged; the old set is deleted and the given list is inserted
        /// again, so an empty PackageDetail leaves the package with no details.
        /// </summary>
        public bool AddPackage(ProductPackage package)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    string sql;
                    if (package.id == 0)
                    {
                        // "select @@identity" in the same command returns the new id, which is
                        // stored back on package so that the detail rows and the caller both get
                        // it.
                        sql = "insert into `productPackage` (packName) values(@packName);select @@identity";
                        cmd.CommandText = sql;
                        cmd.Parameters.Add(new MySqlParameter("@packName", package.packName));
                        package.id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    else
                    {
                        sql = "update `productPackage` set packName=@packName where id=" + package.id + "";
                        cmd.CommandText = sql;
                        cmd.Parameters.Add(new MySqlParameter("@packName", package.packName));
                        cmd.ExecuteNonQuery();
                    }
                    // This also runs for new packages, where it simply finds nothing to delete.
                    string sql1 = "delete from productPackageDetail where packId = " + package.id;
                    cmd.CommandText = sql1;
                    cmd.ExecuteNonQuery();


                    string sql2 = "insert into productPackageDetail(prodId,packId,prodNum,isChecked,groupNo) values(@prodId,@packId,@prodNum,@isChecked,@groupNo)";
                    foreach (var item in package.PackageDetail)
                    {
                        List<MySqlParameter> paras = new List<MySqlParameter>();
                        paras.Add(new MySqlParameter("@prodId", item.prodId));
                        paras.Add(new MySqlParameter("@packId", package.id));
                        paras.Add(new MySqlParameter("@prodNum", item.prodNum));
                        paras.Add(new MySqlParameter("@isChecked", item.isChecked));
                        paras.Add(new MySqlParameter("@groupNo", item.groupNo));
                        cmd.CommandText = sql2;
                        // Clearing drops @packName and the previous row's parameters, which the
                        // shared command would otherwise still carry.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(paras.ToArray());
                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback undoes the package write together with any detail rows already
                    // written, so a half-saved package is not left behind.
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
            // Reached only after Commit, because the catch block returns false.
            return true;
        }

        /// <summary>
        /// Deletes the details first, then the package row, in one transaction. It returns true
        /// even when no package had that id, because the affected row counts are not checked.
        /// </summary>
        public bool DeletePackage(int packId)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlHelper.connectionString))
            {
                conn.Open();
                MySqlTransaction tran = conn.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = tran;
                try
                {
                    string sql1 = "delete from productPackageDetail where packId = " + packId;
                    cmd.CommandText = sql1;
                    cmd.ExecuteNonQuery();
                    string sql2 = "delete from productPackage where id = " + packId;
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    AppUtility.LogError(this.GetType(), ex);
                    return false;
                }
            }
        }
    }
}
