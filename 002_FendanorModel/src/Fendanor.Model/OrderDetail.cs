/*
 * Represents one line of an order: ids, product id, prices, user, quantity, serve time, kitchen
 * note, gift flag, print flags, a nested Product, tmCode, hook and delete flags, returned quantity
 * and sno. The constructor always creates a new Product, so Product starts non-null, but the
 * setter can replace it with null or another instance. productId is a separate string and this
 * class does not keep it in step with Product. Every other property is a plain field with no
 * checks, so counts and prices take any value.
 */
using System;

namespace Fendanor.Model
{
    public class OrderDetail
    {
        public OrderDetail()
        {
            this.Product = new Product();
        }

        private int _detailId;
        public int detailId
        {
            get { return _detailId; }
            set { _detailId = value; }
        }

        private int _orderId;
        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        private string _productId;
        public string productId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        private decimal _price;
        /// <summary>
        /// price and salePrice are independent decimals. Nothing here derives salePrice from price,
        /// count or isGive, so the caller must compute a line total, for example salePrice 12.5
        /// times count 2 gives 25.
        /// </summary>
        public decimal price
        {
            get { return _price; }
            set { _price = value; }
        }

        private decimal _salePrice;
        public decimal salePrice
        {
            get { return _salePrice; }
            set { _salePrice = value; }
        }

        private string _userId;
        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _userName;
        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private int _count;
        public int count
        {
            get { return _count; }
            set { _count = value; }
        }

        private DateTime? _serveTime;
        /// <summary>
        /// serveTime is nullable, so null can mark a line with no serve time yet. modifyTime is not
        /// nullable and defaults to DateTime.MinValue.
        /// </summary>
        public DateTime? serveTime
        {
            get { return _serveTime; }
            set { _serveTime = value; }
        }

        private string _kitchenRemark;
        public string kitchenRemark
        {
            get { return _kitchenRemark; }
            set { _kitchenRemark = value; }
        }

        private bool _isGive;
        public bool isGive
        {
            get { return _isGive; }
            set { _isGive = value; }
        }

        /// <summary>
        /// The four print flags start false and are set separately. None is changed by the others
        /// or by modifyTime.
        /// </summary>
        private bool _isPrintInChu;
        /// <summary>
        /// 是否厨房打印
        /// </summary>
        public bool isPrintInChu
        {
            get { return _isPrintInChu; }
            set { _isPrintInChu = value; }
        }

        private bool _isPrintInBar;
        /// <summary>
        /// 是否吧台打印
        /// </summary>
        public bool isPrintInBar
        {
            get { return _isPrintInBar; }
            set { _isPrintInBar = value; }
        }

        private bool _isPrintMater;
        /// <summary>
        /// 是否已打印
        /// </summary>
        public bool isPrintMater
        {
            get { return _isPrintMater; }
            set { _isPrintMater = value; }
        }
        private bool _isPrintOnBuy;
        /// <summary>
        /// 是否产生出品大票
        /// </summary>
        public bool isPrintOnBuy
        {
            get { return _isPrintOnBuy; }
            set { _isPrintOnBuy = value; }
        }

        private DateTime _modifyTime;
        public DateTime modifyTime
        {
            get { return _modifyTime; }
            set { _modifyTime = value; }
        }

        private Product _product;
        public Product Product
        {
            get { return _product; }
            set { _product = value; }
        }

        private string _tmCode;
        /// <summary>
        /// 套菜单的自身码
        /// </summary>

        public string tmCode
        {
            get { return _tmCode; }
            set { _tmCode = value; }
        }
        //是否临时勾选
        private bool _isHook;
        /// <summary>
        /// isHook and isDelete are plain flags. Setting isDelete does not remove the line from
        /// Order.DetailList.
        /// </summary>
        public bool isHook
        {
            get { return _isHook; }
            set { _isHook = value; }
        }

        private bool _isDelete;
        public bool isDelete
        {
            get { return _isDelete; }
            set { _isDelete = value; }
        }
         //已退菜数量
        private int _returnCount;
        /// <summary>
        /// returnCount and count are separate ints, and nothing here keeps returnCount at or below
        /// count.
        /// </summary>
        public int returnCount
        {
            get { return _returnCount; }
            set { _returnCount = value; }
        }
        private string _sno;
        public string sno
        {
            get { return _sno; }
            set { _sno = value; }
        }

    }
}
