/*
 * Describes one sellable item: identifiers, name, category, purchase and sale prices, stock and
 * warning levels, and flags and figures for pricing, commission, points and terminal display.
 * Every property only reads or writes its own private field, so no setter checks a range or keeps
 * two values consistent. The constructor fills the category with a fresh ProductType, so prodType
 * is not null on a new object. Clone builds a new Product from all twenty-seven properties:
 * strings and values are copied, while the category object is shared between the original and the
 * copy.
 */
using System;

namespace Fendanor.Model
{
    public class Product : ICloneable
    {
        /// <summary>
        /// Starting prodType as a new ProductType lets code read prodType.typeId on a fresh product
        /// without a null check; a setter can still replace it with null later.
        /// </summary>
        public Product()
        {
            prodType = new ProductType();
        }
        private int _id;
        private String _productId;
        private String _prodName;
        private ProductType _prodType ;
        /// <summary>
        /// Kept apart from _prodType, so typeId and prodType.typeId can disagree; setting one never
        /// updates the other.
        /// </summary>
        private int _typeId;
        /// <summary>
        /// _inPrice and _outPrice are decimal, so money amounts keep exact base-ten values; no rule
        /// here forces the sale price above the purchase price.
        /// </summary>
        private decimal _inPrice;
        private decimal _outPrice;
        private int _stor;
        /// <summary>
        /// _storWaring is a plain count stored next to _stor; nothing here compares the two or
        /// reacts when stock falls to or below it.
        /// </summary>
        private int _storWaring;
        private String _prodImage;
        private String _unit;
        private int _freeTime;
        private bool _isMinimum;
        private String _details;
        private String _barcode;
        private String _pinyin;
        private bool _isTemp;
        private bool _isPanEveryDay;
        private int _userId;
        private String _package;
        /// <summary>
        /// _isDelete is only a stored flag; setting it to true does not remove or hide the object
        /// within this class.
        /// </summary>
        private bool _isDelete;
        private bool _isTempPrice;//是否时价菜
        private bool _isCommission;//是否计佣
        private int _score;//积分
        /// <summary>
        /// _viewPrice is independent of _outPrice: the class neither derives one from the other nor
        /// checks that the discounted price is the lower one.
        /// </summary>
        private decimal _viewPrice;//折扣价
        private decimal _comm;//佣金
        private bool _isTerm;//终端显示

        /// <summary>
        /// ID
        /// </summary>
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
        /// 商品名称
        /// </summary>
        public String prodName
        {
            get { return _prodName; }
            set { _prodName = value; }
        }
        /// <summary>
        /// 分类
        /// </summary>
        public ProductType prodType
        {
            get { return _prodType; }
            set { _prodType = value; }
        }
        public int typeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }
        /// <summary>
        /// 进货价格
        /// </summary>
        public decimal inPrice
        {
            get { return _inPrice; }
            set { _inPrice = value; }
        }
        /// <summary>
        /// 销售价格
        /// </summary>
        public decimal outPrice
        {
            get { return _outPrice; }
            set { _outPrice = value; }
        }
        /// <summary>
        /// 库存数
        /// </summary>
        public int stor
        {
            get { return _stor; }
            set { _stor = value; }
        }
        /// <summary>
        /// 库存预警
        /// </summary>
        public int storWaring
        {
            get { return _storWaring; }
            set { _storWaring = value; }
        }
        /// <summary>
        /// 商品图片
        /// </summary>
        public String prodImage
        {
            get { return _prodImage; }
            set { _prodImage= value; }
        }
        /// <summary>
        /// 单位
        /// </summary>
        public String unit
        {
            get { return _unit; }
            set { _unit= value; }
        }
        /// <summary>
        /// 免费时长 0不限
        /// </summary>
        public int freeTime
        {
            get { return _freeTime; }
            set { _freeTime = value; }
        }
        /// <summary>
        /// 是否称量物品
        /// </summary>
        public bool isMinimum
        {
            get { return _isMinimum; }
            set { _isMinimum = value; }
        }
        /// <summary>
        /// 商品详细说明
        /// </summary>
        public String details
        {
            get { return _details; }
            set { _details= value; }
        }
        /// <summary>
        /// 条码
        /// </summary>
        public String barcode
        {
            get { return _barcode; }
            set { _barcode = value; }
        }
        /// <summary>
        /// 汉字首字母拼音
        /// </summary>
        public String pinyin
        {
            get { return _pinyin; }
            set { _pinyin = value; }
        }
        /// <summary>
        /// 是否临时菜品
        /// </summary>
        public bool isTemp
        {
            get { return _isTemp; }
            set { _isTemp = value; }
        }
        /// <summary>
        /// 是否每日盘点
        /// </summary>
        public bool isPanEveryDay
        {
            get { return _isPanEveryDay; }
            set { _isPanEveryDay = value; }
        }
        /// <summary>
        /// 内部使用
        /// </summary>
        public int userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        /// <summary>
        /// 套餐信息
        /// </summary>
        public String package
        {
            get { return _package; }
            set { _package = value; }
        }
        public bool isDelete
        {
            get { return _isDelete; }
            set { _isDelete = value; }
        }
        /// <summary>
        /// 是否临时定价
        /// </summary>
        public bool isTempPrice
        {
            get { return _isTempPrice; }
            set { _isTempPrice = value; }
        }
        /// <summary>
        /// 是否计佣
        /// </summary>
        public bool isCommission
        {
            get { return _isCommission; }
            set { _isCommission = value; }
        }
        /// <summary>
        /// 积分
        /// </summary>
        public int score
        {
            get { return _score; }
            set { _score = value; }
        }
        /// <summary>
        /// 折扣价
        /// </summary>
        public decimal viewPrice
        {
            get { return _viewPrice; }
            set { _viewPrice = value; }
        }
        /// <summary>
        /// 佣金
        /// </summary>
        public decimal comm
        {
            get { return _comm; }
            set { _comm = value; }
        }
        /// <summary>
        /// 终端显示
        /// </summary>
        public bool isTerm
        {
            get { return _isTerm; }
            set { _isTerm = value; }
        }
        /// <summary>
        /// Returns a new Product typed as Object, so callers cast the result back. One object
        /// initializer copies every property. The ProductType made by the constructor is discarded
        /// when prodType is assigned, and the copy then points at the same ProductType instance as
        /// the original. For example, after var c = (Product)p.Clone(), setting c.outPrice leaves
        /// p.outPrice unchanged, but setting c.prodType.typeName also changes p.prodType.typeName.
        /// A property added to the class must also be added here, or the copy will carry its
        /// default.
        /// </summary>
        public Object Clone()
        {
            return new Product
            {
                id = id,
                productId = productId,
                prodName = prodName,
                prodType = prodType,
                inPrice = inPrice,
                outPrice = outPrice,
                stor = stor,
                storWaring = storWaring,
                prodImage = prodImage,
                unit = unit,
                isMinimum = isMinimum,
                freeTime = freeTime,
                details = details,
                barcode = barcode,
                isTemp = isTemp,
                pinyin = pinyin,
                isPanEveryDay = isPanEveryDay,
                userId = userId,
                package = package,
                isDelete = isDelete,
                isTempPrice = isTempPrice,
                isCommission = isCommission,
                score = score,
                viewPrice = viewPrice,
                typeId = typeId,
                comm=comm,
                isTerm=isTerm
            };
        }
    }
}
