/*
 * Records one stock count for a product: its number, name and unit, two stock figures, the counted
 * number, a reason, the user's id and name, and the time. Fields are plain storage filled in by
 * callers. The product name and unit here are separate strings, so they do not follow later
 * changes to a Product. No figure is derived from another.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 盘点记录
    /// </summary>
    public class ProductCheckRecord
    {
        private int _id;
        private String _productId;
        /// <summary>
        /// _storb, _stora and _num are independent ints; the class never computes the counted
        /// difference from the two stock figures or checks their signs.
        /// </summary>
        private int _storb;
        private int _stora;
        private int _num;
        private String _reson;
        /// <summary>
        /// _userId and _userName are stored separately and are never checked against each other.
        /// </summary>
        private int _userId;
        private string _userName;
        private string _productName;
        /// <summary>
        /// _time is a non-nullable DateTime, so an unset record reads DateTime.MinValue rather than
        /// null.
        /// </summary>
        private DateTime _time;
        private string _unit;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 商品编号
        /// </summary>
        public String productId
        {
            get { return _productId; }
            set { _productId= value; }
        }
        /// <summary>
        /// 库存数进
        /// </summary>
        public int storb
        {
            get { return _storb; }
            set { _storb = value; }
        }
        /// <summary>
        /// 库存数出
        /// </summary>
        public int stora
        {
            get { return _stora; }
            set { _stora = value; }
        }
        /// <summary>
        /// 盘点数
        /// </summary>
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        /// <summary>
        /// 原因
        /// </summary>
        public String reson
        {
            get { return _reson; }
            set { _reson = value; }
        }
        /// <summary>
        /// 用户
        /// </summary>
        public int userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        public String userName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public String productName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        /// <summary>
        /// 盘点时间
        /// </summary>
        public DateTime time
        {
            get { return _time; }
            set { _time = value; }
        }
        /// <summary>
        /// 单位
        /// </summary>
        public String unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
    }
}
