/*
 * Reads and writes three kinds of member pricing rules in MySQL: a fixed member price per product
 * (productMember), a discount per product category (productTypeMember), and the member rules
 * themselves (memberRule). Each method builds its own SQL, passes it to the static MySqlHelper
 * calls and maps the returned DataTable rows onto model objects, so calls share no state and need
 * no set order. The three delete methods all expand a comma-separated id list through BuildInList.
 * GetMemberTypeId and GetProductPriceByMemberType connect the pieces: a card number yields a
 * member level, which picks a price by falling from product price to category discount to rule
 * discount.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Fendanor.Model;

namespace Fendanor.Data
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls.
    /// </summary>
    public class MemberRuleService
    {
        #region 会员商品优惠管理

        /// <summary>
        /// 插入会员商品
        /// </summary>
        public bool InsertProductMember(ProductMember pm)
        {
            // Returns true when the insert affects at least one row; it does not check for an
            // existing row with the same productId and mtId, which IsExistsProduct does
            // separately.
            string sql = @"insert into productMember(productId,mtId,price,remark) values(@productId,@mtId,@price,@remark)";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@productId", pm.productId));
            parms.Add(new MySqlParameter("@mtId", pm.mtId));
            parms.Add(new MySqlParameter("@price", pm.price));
            parms.Add(new MySqlParameter("@remark", pm.remark));
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 修改会员商品
        /// </summary>
        public bool UpdateProductMember(ProductMember pm)
        {
            // The row is found by id alone, so productId and mtId may both be moved to a different
            // pair by this update.
            string sql = @"update productMember set productId=@productId,mtId=@mtId,price=@price,remark=@remark where id=@id";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@productId", pm.productId));
            parms.Add(new MySqlParameter("@mtId", pm.mtId));
            parms.Add(new MySqlParameter("@price", pm.price));
            parms.Add(new MySqlParameter("@remark", pm.remark));
            parms.Add(new MySqlParameter("@id", pm.id));
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 删除会员商品
        /// </summary>
        public bool DeleteProductMember(string id)
        {
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // The id argument may hold several comma-separated ids; BuildInList adds one parameter
            // per id and returns their placeholders, so a single statement removes them all.
            string sql = @"delete from productMember where id in(" + BuildInList(id, parms) + ")";
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 查询会员商品
        /// </summary>
        public List<ProductMember> GetProductMember(string  proName)
        {
            // The left joins pull the product's name and outPrice and the rule's mtName onto each
            // row; a row whose memberRule is missing gets DBNull there, which ToString turns into
            // an empty mtName.
            string sql = @"select pm.*,p.prodName,p.outPrice,mt.mtName from productMember pm 
                                left join productinfo p on pm.productId = p.productId 
                                left join memberRule mt on pm.mtId = mt.id ";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            if (!string.IsNullOrEmpty(proName))
            {

                // One search term is matched four ways: as a substring of the product name, or
                // exactly as productId, barcode or pinyin. The filter sits on the joined product
                // table, so rows with no matching product are dropped once a term is given.
                sql += " where p.prodName like @likeName or p.productId = @proName or p.barcode=@proName or p.pinyin=@proName ";
                parms.Add(new MySqlParameter("@likeName", "%" + proName + "%"));
                parms.Add(new MySqlParameter("@proName", proName));
            }
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql, parms.ToArray());
            List<ProductMember> list = new List<ProductMember>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductMember pm = new ProductMember();
                pm.id = Convert.ToInt32(dt.Rows[i]["id"]);
                pm.mtId = Convert.ToInt32(dt.Rows[i]["mtId"]);
                pm.price = Convert.ToDecimal(dt.Rows[i]["price"]);
                // oldPrice is the product's normal outPrice from the join, so each row carries
                // both the member price and the regular price.
                pm.oldPrice = Convert.ToDecimal(dt.Rows[i]["outPrice"]);
                pm.productId = dt.Rows[i]["productId"].ToString();
                pm.prodName = dt.Rows[i]["prodName"].ToString();
                pm.remark = dt.Rows[i]["remark"].ToString();
                pm.mtName = dt.Rows[i]["mtName"].ToString();
                list.Add(pm);
            }
            return list;
        }

        /// <summary>
        /// 根据产品查询出会员对该产品的优惠价格
        /// </summary>
        public ProductMember GetProductMemberByID(string proId, int mtId)
        {
            string sql = @"select pm.*,p.prodName,p.outPrice,mt.mtName from productMember pm 
                                left join productinfo p on pm.productId = p.productId 
                                left join memberRule mt on pm.mtId = mt.id ";
            // Finds the row for one product and one member level; if several rows match, only the
            // first is read below.
            sql += " where pm.productId=@productId and pm.mtId=" + mtId + "";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@productId", proId));
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql, parms.ToArray());
            // When nothing matches, a freshly constructed ProductMember is returned instead of
            // null, and GetProductPriceByMemberType reads its id > 0 to tell a hit from this
            // default.
            ProductMember pm = new ProductMember();
            if (dt.Rows.Count > 0)
            {
                pm.id = Convert.ToInt32(dt.Rows[0]["id"]);
                pm.mtId = Convert.ToInt32(dt.Rows[0]["mtId"]);
                pm.price = Convert.ToDecimal(dt.Rows[0]["price"]);
                pm.oldPrice = Convert.ToDecimal(dt.Rows[0]["outPrice"]);
                pm.productId = dt.Rows[0]["productId"].ToString();
                pm.prodName = dt.Rows[0]["prodName"].ToString();
                pm.remark = dt.Rows[0]["remark"].ToString();
                pm.mtName = dt.Rows[0]["mtName"].ToString();
            }
            return pm;
        }

        /// <summary>
        /// 商品是否已经设置优惠
        /// </summary>
        public Boolean IsExistsProduct(string productId, int mtId,int id)
        {
            // Leaving out the row with the given id lets an update check for clashes without
            // counting the row being edited; an id that no row has makes the check cover every
            // row.
            string sql = @"select count(1) from productMember where productId=@productId and mtId = "+mtId+" and id<>"+id;
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@productId", productId));
            Object o = MySqlHelper.ExecuteScalar(sql, parms.ToArray());
            return Convert.ToInt32(o) > 0;
        }
        #endregion

        #region 商品类别会员优惠管理
        /// <summary>
        /// 插入会员类别优惠
        /// </summary>
        public bool InsertProductTypeMember(ProductTypeMember ptm)
        {
            // Returns true when at least one row is inserted; duplicate ptId/mtId pairs are only
            // caught if the caller first asks IsExistsProductType.
            string sql = @"insert into productTypeMember(ptId,mtId,discount,remark) values(@ptId,@mtId,@discount,@remark)";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@ptId", ptm.ptId));
            parms.Add(new MySqlParameter("@mtId", ptm.mtId));
            parms.Add(new MySqlParameter("@discount", ptm.discount));
            parms.Add(new MySqlParameter("@remark", ptm.remark));
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 修改会员类别优惠
        /// </summary>
        public bool UpdateProductTypeMember(ProductTypeMember ptm)
        {
            // Like UpdateProductMember, the row is matched by id alone, and ptId and mtId are
            // overwritten.
            string sql = @"update productTypeMember set ptId=@ptId,mtId=@mtId,discount=@discount,remark=@remark where id=@id";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@ptId", ptm.ptId));
            parms.Add(new MySqlParameter("@mtId", ptm.mtId));
            parms.Add(new MySqlParameter("@discount", ptm.discount));
            parms.Add(new MySqlParameter("@remark", ptm.remark));
            parms.Add(new MySqlParameter("@id", ptm.id));
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }


        /// <summary>
        /// 删除会员类别优惠
        /// </summary>
        public bool DeleteProductTypeMember(string id)
        {
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // Same comma-separated id expansion as DeleteProductMember, against productTypeMember.
            string sql = @"delete from productTypeMember where id in(" + BuildInList(id, parms) + ")";
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 查询会员类别优惠
        /// </summary>
        public List<ProductTypeMember> GetProductTypeMember(string typeName)
        {
            // Category names come from the productype table joined on typeId; a missing category
            // or rule leaves an empty typeName or mtName.
            string sql = @"select pm.*,pt.typeName,mt.mtName from productTypeMember pm 
                                left join productype pt on pm.ptId = pt.typeId 
                                left join memberRule mt on pm.mtId = mt.id ";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // IsNullOrEmpty lets a whitespace-only name through, so " " becomes the pattern "% %"
            // and filters on a space.
            if (!string.IsNullOrEmpty(typeName))
            {

                sql += " where pt.typeName like @typeName ";
                parms.Add(new MySqlParameter("@typeName", "%" + typeName + "%"));
            }
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql, parms.ToArray());
            List<ProductTypeMember> list = new List<ProductTypeMember>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductTypeMember ptm = new ProductTypeMember();
                ptm.id = Convert.ToInt32(dt.Rows[i]["id"]);
                ptm.mtId = Convert.ToInt32(dt.Rows[i]["mtId"]);
                ptm.ptId = Convert.ToInt32(dt.Rows[i]["ptId"]);
                ptm.discount = Convert.ToDecimal(dt.Rows[i]["discount"]);
                ptm.remark = dt.Rows[i]["remark"].ToString();
                ptm.ptName = dt.Rows[i]["typeName"].ToString();
                ptm.mtName = dt.Rows[i]["mtName"].ToString();
                list.Add(ptm);
            }
            return list;
        }

        /// <summary>
        /// 根据类别查询出会员对该类别的折扣
        /// </summary>
        public ProductTypeMember GetProductTypeMemberByID(int ptId, int mtId)
        {
            // Finds the discount for one category and one member level; only the first matching
            // row is read.
            string sql = @"select pm.*,pt.typeName,mt.mtName from productTypeMember pm 
                                left join productype pt on pm.ptId = pt.typeId 
                                left join memberRule mt on pm.mtId = mt.id where pm.ptId=" + ptId + " and pm.mtId=" + mtId + "";
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            // An empty ProductTypeMember is returned on no match, so callers test id > 0, as
            // GetProductPriceByMemberType does.
            ProductTypeMember ptm = new ProductTypeMember();
            if (dt.Rows.Count > 0)
            {
                ptm.id = Convert.ToInt32(dt.Rows[0]["id"]);
                ptm.mtId = Convert.ToInt32(dt.Rows[0]["mtId"]);
                ptm.ptId = Convert.ToInt32(dt.Rows[0]["ptId"]);
                ptm.discount = Convert.ToDecimal(dt.Rows[0]["discount"]);
                ptm.remark = dt.Rows[0]["remark"].ToString();
                ptm.ptName = dt.Rows[0]["typeName"].ToString();
                ptm.mtName = dt.Rows[0]["mtName"].ToString();
            }
            return ptm;
        }

        /// <summary>
        /// 类别是否已经设置优惠
        /// </summary>
        public Boolean IsExistsProductType(int ptId, int mtId,int id)
        {
            // Excludes the row with the given id, so editing a row does not report a clash with
            // itself.
            string sql = @"select count(1) from productTypeMember where ptId=" + ptId + " and mtId = " + mtId + " and id<>"+id;
            Object o = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(o) > 0;
        }

        #endregion

        #region 会员折扣规则

        /// <summary>
        /// 插入会员折扣规则
        /// </summary>
        public bool InsertMemberRule(MemberRule mr)
        {
            // The id column is written from the model, so the caller supplies the key;
            // IsExistsMemberRule(int) can check beforehand whether it is taken.
            string sql = @"insert into memberRule(id,mtName,time1,time2,time3,time4,proDiscount,remark,isall) values(@id,@mtName,@time1,@time2,@time3,@time4,@proDiscount,@remark,@isall)";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@id", mr.id));
            parms.Add(new MySqlParameter("@mtName", mr.mtName));
            parms.Add(new MySqlParameter("@time1", mr.time1));
            parms.Add(new MySqlParameter("@time2", mr.time2));
            parms.Add(new MySqlParameter("@time3", mr.time3));
            parms.Add(new MySqlParameter("@time4", mr.time4));
            parms.Add(new MySqlParameter("@proDiscount", mr.proDiscount));
            parms.Add(new MySqlParameter("@remark", mr.remark));
            parms.Add(new MySqlParameter("@isall", mr.isAll));
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 修改会员折扣规则
        /// </summary>
        public bool UpdateMemberRule(MemberRule mr)
        {
            // This update can change the primary key: the row is found by @oldId (mr.id) and its
            // id is set to @id (mr.newId). A caller that keeps the key must still set newId equal
            // to id, or the row's id becomes whatever newId holds.
            string sql = @"update memberRule set id=@id,mtName=@mtName,proDiscount=@proDiscount,time1=@time1,time2=@time2,time3=@time3,time4=@time4,remark=@remark,isall=@isall where id=@oldId";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@mtName", mr.mtName));
            parms.Add(new MySqlParameter("@time1", mr.time1));
            parms.Add(new MySqlParameter("@time2", mr.time2));
            parms.Add(new MySqlParameter("@time3", mr.time3));
            parms.Add(new MySqlParameter("@time4", mr.time4));
            parms.Add(new MySqlParameter("@proDiscount", mr.proDiscount));
            parms.Add(new MySqlParameter("@remark", mr.remark));
            parms.Add(new MySqlParameter("@oldId", mr.id));
            parms.Add(new MySqlParameter("@isall", mr.isAll));
            parms.Add(new MySqlParameter("@id", mr.newId));

            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 删除会员折扣规则
        /// </summary>
        public bool DeleteMemberRule(string id)
        {
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // Same comma-separated id expansion as the other deletes, against memberRule.
            string sql = @"delete from memberRule where id in(" + BuildInList(id, parms) + ")";
            return MySqlHelper.ExecuteNonQuery(sql, parms.ToArray()) > 0;
        }

        /// <summary>
        /// 查询会员折扣规则
        /// </summary>
        public List<MemberRule> GetMemberRule(string mtName)
        {
            string sql = @"select * from memberRule ";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // Unlike the other searches, this one calls Trim on the argument, so a null name
            // throws here and a whitespace-only name returns every rule unfiltered.
            if (mtName.Trim() != string.Empty)
            {
                sql += " where mtName like @mtName";
                parms.Add(new MySqlParameter("@mtName", "%" + mtName + "%"));
            }
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql, parms.ToArray());
            List<MemberRule> list = new List<MemberRule>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                MemberRule m = new MemberRule();
                FillMemberRule(dt.Rows[i], m);
                list.Add(m);
            }
            return list;
        }

        /// <summary>
        /// 根据ID查询会员折扣规则
        /// </summary>
        public MemberRule GetMemberRuleByID(int mtId)
        {
            // Returns an empty MemberRule when no row has this id; GetProductPriceByMemberType
            // tests id > 0 to detect that.
            string sql = @"select * from memberRule where id =" + mtId;
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            MemberRule m = new MemberRule();
            if (dt.Rows.Count > 0)
            {
                FillMemberRule(dt.Rows[0], m);
            }
            return m;
        }

        /// <summary>
        /// 查询适用全部会员的折扣规则
        /// </summary>
        public MemberRule GetMemberRuleAll()
        {
            // Takes only the first row flagged isall = 1; with no ORDER BY, which row that is
            // among several is left to MySQL, and IsExistsMemberRuleAll lets callers keep the flag
            // on a single rule.
            string sql = @"select * from memberRule where isall = 1 limit 0,1";
            System.Data.DataTable dt = MySqlHelper.ExecuteDataTable(sql);
            MemberRule m = new MemberRule();
            if (dt.Rows.Count > 0)
            {
                FillMemberRule(dt.Rows[0], m);
            }
            return m;
        }

        /// <summary>
        /// Shared by the three memberRule queries, so the column-to-property mapping is written
        /// once; each of these columns must be present in the select, and DBNull in a numeric or
        /// isall column would fail the conversion.
        /// </summary>
        private void FillMemberRule(System.Data.DataRow dr, MemberRule m)
        {
            m.id = Convert.ToInt32(dr["id"]);
            m.proDiscount = Convert.ToDecimal(dr["proDiscount"]);
            m.time1 = Convert.ToDecimal(dr["time1"]);
            m.time2 = Convert.ToDecimal(dr["time2"]);
            m.time3 = Convert.ToDecimal(dr["time3"]);
            m.time4 = Convert.ToDecimal(dr["time4"]);
            m.mtName = dr["mtName"].ToString();
            m.remark = dr["remark"].ToString();
            // Convert.ToBoolean accepts the stored numeric flag, so 1 becomes true and 0 false,
            // matching the isall = 1 filters above.
            m.isAll = Convert.ToBoolean(dr["isall"]);
        }

        /// <summary>
        /// 会员类型是否存在
        /// </summary>
        public Boolean IsExistsMemberRule(string mtName, int id)
        {
            // Checks for a name clash with any rule other than the one with the given id, which
            // suits both insert and rename.
            string sql = @"select count(1) from memberRule where mtName = @mtName and id<>"+id;
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@mtName", mtName));
            Object o = MySqlHelper.ExecuteScalar(sql, parms.ToArray());
            return Convert.ToInt32(o) > 0;
        }

        public Boolean IsExistsMemberRuleAll(int id)
        {
            // Counts other rules that already have the isall flag, so a caller can refuse a second
            // one.
            string sql = @"select count(1) from memberRule where isall=1 and id<>"+id;
            Object o = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(o) > 0;
        }

        /// <summary>
        /// 会员类型ID是否存在
        /// </summary>
        public Boolean IsExistsMemberRule(int id)
        {
            // Checks whether an id is taken, as InsertMemberRule writes the id given by the
            // caller.
            string sql = @"select count(1) from memberRule where id = " + id;
            Object o = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(o) > 0;
        }

        /// <summary>
        /// 会员类型是否有会员
        /// </summary>
        public Boolean MemberTypeHasMember(int id)
        {
            // Member rows point to a rule through their level column, the same column
            // GetMemberTypeId reads, so a non-zero count means members still use this rule.
            string sql = @"select count(1) from member where level=" + id;
            Object o = MySqlHelper.ExecuteScalar(sql);
            return Convert.ToInt32(o) > 0;
        }
        #endregion

        /// <summary>
        /// 将逗号分隔的编号列表转换为参数占位符
        /// </summary>
        private static string BuildInList(string ids, List<MySqlParameter> parms)
        {
            // Example: "3, 5,8" gives placeholders "@id0,@id1,@id2" with values "3", "5" and "8"
            // after trimming. A null input becomes one empty-string value, and a trailing comma
            // adds an empty-string value too.
            string[] items = (ids ?? string.Empty).Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // Names are numbered by position, so they are unique within one call; each delete
                // method builds a fresh list, so they cannot clash with other parameters.
                names[i] = "@id" + i;
                parms.Add(new MySqlParameter(names[i], items[i].Trim()));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 根据会员卡查询出会员是什么类型
        /// </summary>
        public int  GetMemberTypeId(string cardId)
        {
            // 0 is returned both for an unknown card and for a level that is NULL;
            // GetProductPriceByMemberType treats any mtId of 0 or less as no member pricing.
            int type = 0;
            string sql = @"select level from member where cardNo=@cardNo";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(new MySqlParameter("@cardNo", cardId));
            Object o = MySqlHelper.ExecuteScalar(sql, parms.ToArray());
            // ExecuteScalar gives null when no row matches and DBNull when the column is NULL, so
            // both are checked before converting.
            if (o != null && o != DBNull.Value)
            {
                type = Convert.ToInt32(o);
            }
            return type;
        }

        /// <summary>
        /// Gives the price for one product and one member level, using only the first rule that
        /// applies: a product-specific price, then a category discount, then the rule's general
        /// discount, and otherwise the product's outPrice.
        /// </summary>
        public decimal GetProductPriceByMemberType(Product prod,int mtId)
        {
            decimal price = prod.outPrice;
            // A level of 0 or less, including the 0 from an unknown card, skips every lookup and
            // keeps outPrice.
            if (mtId > 0)
            {
                ProductMember pm = GetProductMemberByID(prod.productId, mtId);
                // Any productMember row counts, so a stored member price of 0 still replaces
                // outPrice.
                if (pm.id > 0)
                {
                    price = pm.price;
                }
                else
                {
                    ProductTypeMember ptm = GetProductTypeMemberByID(prod.typeId, mtId);
                    // A category discount of 0 or less is treated as not set and falls through to
                    // the rule discount.
                    if (ptm.id > 0 && ptm.discount>0)
                    {
                        // Discounts are kept on a scale of 10: with outPrice 50 and discount 8,
                        // the price is 50 × (8 / 10) = 40.
                        price = price * (ptm.discount / 10M);
                    }
                    else
                    {
                        MemberRule mr = GetMemberRuleByID(mtId);
                        if(mr.id>0 && mr.proDiscount>0)
                        {
                            // Same scale of 10 as the category discount: with outPrice 50 and
                            // proDiscount 9.5, the price is 50 × 0.95 = 47.5. It applies only when
                            // neither a product price nor a positive category discount was found.
                            price = price * (mr.proDiscount / 10M);
                        }
                    }
                }
            }
            return price;
        }
    }
}
