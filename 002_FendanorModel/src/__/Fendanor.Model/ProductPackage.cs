/*
 * Describes a package or spec set. ProductPackage has an id, a packName and a list of
 * ProductPackageDetail rows. Each row names a product by prodId, with its count, price, score,
 * stock values, a groupNo and an isChecked flag. The constructor creates an empty list, so rows
 * can be added right away, though the PackageDetail setter still accepts null.
 */
using System.Collections.Generic;

namespace Fendanor.Model
{
    /// <summary>
    /// A row carries packId as a plain int and holds no reference back to a ProductPackage object,
    /// so matching rows to a package is done by value only.
    /// </summary>
    public class ProductPackageDetail
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _prodid;

        public string prodId
        {
            get { return _prodid; }
            set { _prodid = value; }
        }
        private int _packid;

        public int packId
        {
            get { return _packid; }
            set { _packid = value; }
        }
        private int _prodNum;
        /// <summary>
        /// 产品数量
        /// </summary>
        public int prodNum
        {
            get { return _prodNum; }
            set { _prodNum = value; }
        }
        /// <summary>
        /// 是否选择该菜式，规格组中使用
        /// </summary>
        public bool isChecked { get; set; }
        /// <summary>
        /// Rows sharing a groupNo form one group, and nothing here limits how many rows in a group
        /// have isChecked set to true. isChecked starts as false.
        /// </summary>
        private int _groupno;
        /// <summary>
        /// 规格组号，区分规格类型
        /// </summary>
        public int groupNo
        {
            get { return _groupno; }
            set { _groupno = value; }
        }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string prodName { get; set; }
        private decimal _price;
        /// <summary>
        /// 产品价格
        /// </summary>
        public decimal price
        {
            get { return _price; }
            set { _price = value; }
        }
        /// <summary>
        /// The backing field is spelled _socre while the property is score, and both refer to the
        /// same int.
        /// </summary>
        private int _socre;
        /// <summary>
        /// 积分比
        /// </summary>
        public int score
        {
            get { return _socre; }
            set { _socre = value; }
        }
        private int _store;
        /// <summary>
        /// 库存
        /// </summary>
        public int store
        {
            get { return _store; }
            set { _store = value; }
        }
        private bool _isstore;
        /// <summary>
        /// 是否开启库存管理
        /// </summary>
        public bool isStore
        {
            get { return _isstore; }
            set { _isstore = value; }
        }
    }

    /// <summary>
    /// 产品套餐/产品规格关系
    /// </summary>
    public class ProductPackage
    {
        /// <summary>
        /// 实例化
        /// </summary>
        public ProductPackage()
        {
            // Without this line the list would be null, and calling PackageDetail.Add on a new
            // instance would throw NullReferenceException.
            PackageDetail = new List<ProductPackageDetail>();
        }

        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _packname;
        public string packName
        {
            get { return _packname; }
            set { _packname = value; }
        }
        private List<ProductPackageDetail> _packagedetail;
        public List<ProductPackageDetail> PackageDetail
        {
            get { return _packagedetail; }
            set { _packagedetail = value; }
        }
    }
}
