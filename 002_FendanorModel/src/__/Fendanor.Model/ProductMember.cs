/*
 * Stores one member price for a product: the productId and prodName, the mtId and mtName, the
 * member price, the oldPrice and a remark. Both prices are kept side by side as plain decimals.
 * The class neither compares them nor derives one from the other.
 */
namespace Fendanor.Model
{
    /// <summary>
    /// 产品会员价
    /// </summary>
    public class ProductMember
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _productid;
        /// <summary>
        /// 产品ID
        /// </summary>
        public string productId
        {
            get { return _productid; }
            set { _productid = value; }
        }
        private string _prodname;
        /// <summary>
        /// 产品名称
        /// </summary>
        public string prodName
        {
            get { return _prodname; }
            set { _prodname = value; }
        }
        private int _mtid;
        /// <summary>
        /// 会员类型ID
        /// </summary>
        public int mtId
        {
            get { return _mtid; }
            set { _mtid = value; }
        }

        private string _mtname;
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string mtName
        {
            get { return _mtname; }
            set { _mtname = value; }
        }
        /// <summary>
        /// No rule ties price to oldPrice: a member price of 12 against an oldPrice of 10 is stored
        /// exactly as given.
        /// </summary>
        private decimal _price;
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal price
        {
            get { return _price; }
            set { _price = value; }
        }
        private decimal _oldprice;
        /// <summary>
        /// 原价
        /// </summary>
        public decimal oldPrice
        {
            get { return _oldprice; }
            set { _oldprice = value; }
        }
        /// <summary>
        /// Null unless assigned, like every string property in this class.
        /// </summary>
        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
