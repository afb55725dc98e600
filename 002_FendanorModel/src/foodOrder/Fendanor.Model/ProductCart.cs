/*
 * Represents one ordered line at a table: the table's id and name, the Product ordered, a count, a
 * money total, who ordered and when, an optional send time, and print, gift and remark fields.
 * Every property is a direct field read or write, so Count, TotalMoney and the product's prices
 * are never tied together here.
 */
using System;

namespace Fendanor.Model
{
    public class ProductCart
    {
        private int _houseId;
        private String _houseName;
        /// <summary>
        /// _product holds a reference, so edits made to that Product elsewhere show through this
        /// line unless a caller stores a Clone instead.
        /// </summary>
        private Product _product;
        private int _count;
        /// <summary>
        /// TotalMoney is assigned by callers, not computed from Count and Product.outPrice; for 3
        /// items at 12.50 the class keeps whatever value was set and does not produce 37.50 by
        /// itself.
        /// </summary>
        private decimal _totalMoney;
        private DateTime _buyTime;
        private String _buyUser;
        /// <summary>
        /// SendTime is nullable and starts as null, whereas BuyTime is a plain DateTime that reads
        /// DateTime.MinValue until set.
        /// </summary>
        private DateTime? _sendTime;
        private bool _isPrint;
        private bool _isGive;
        private String _remark;

        /// <summary>
        /// 桌台号
        /// </summary>
        public int HouseId
        {
            get { return _houseId; }
            set { _houseId = value; }
        }
        /// <summary>
        /// 桌台名称
        /// </summary>
        public String HouseName
        {
            get { return _houseName; }
            set { _houseName = value; }
        }
        /// <summary>
        /// 商品
        /// </summary>
        public Product Product
        {
            get { return _product; }
            set { _product = value; }
        }
        /// <summary>
        /// 数量
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        /// <summary>
        /// 总金额 单价
        /// </summary>
        public decimal TotalMoney
        {
            get { return _totalMoney; }
            set { _totalMoney = value; }
        }
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime BuyTime
        {
            get { return _buyTime; }
            set { _buyTime = value; }
        }
        /// <summary>
        /// 下单用户
        /// </summary>
        public String BuyUser
        {
            get { return _buyUser; }
            set { _buyUser = value; }
        }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime? SendTime
        {
            get { return _sendTime; }
            set { _sendTime = value; }
        }
        /// <summary>
        /// 是否打印
        /// </summary>
        public bool IsPrint
        {
            get { return _isPrint; }
            set { _isPrint = value; }
        }
        /// <summary>
        /// 是否赠送
        /// </summary>
        public bool IsGive
        {
            get { return _isGive; }
            set { _isGive = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public String Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
