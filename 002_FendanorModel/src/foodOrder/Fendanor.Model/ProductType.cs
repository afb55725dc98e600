/*
 * Describes a product category: its id and name, the printers bound to it, and switches for
 * points, return checks, bar and kitchen printing, sold-out printing, material slips and printing
 * on order. Each property simply stores and returns its field. Product creates one of these in its
 * constructor, and Product.Clone shares the same instance between copies. A change made here is
 * therefore seen by every product holding that instance.
 */
using System;

namespace Fendanor.Model
{
    public class ProductType
    {
        private int _typeId;
        private String _typeName;
        private bool _isPoint;
        private bool _isReturn;
        private bool _isPrintInBar;
        private bool _isPrintInChu;
        private bool _isStor;
        /// <summary>
        /// _printers is one String rather than a list; this class does not split or check it, so
        /// any format for naming several printers is left to the code that reads it.
        /// </summary>
        private String _printers;
        private bool _isPrintMater;
        private bool _isPrintOnBuy;

        public int typeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }
        public String typeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }
        /// <summary>
        /// 是否计算积分
        /// </summary>
        public bool isPoint
        {
            get { return _isPoint; }
            set { _isPoint = value; }
        }
        /// <summary>
        /// 退菜二次验证
        /// </summary>
        public bool isReturn
        {
            get { return _isReturn; }
            set { _isReturn = value; }
        }
        /// <summary>
        /// 打印出入单是否打印吧区
        /// </summary>
        public bool isPrintInBar
        {
            get { return _isPrintInBar; }
            set { _isPrintInBar = value; }
        }
        /// <summary>
        /// 打印出入单是否打印厨区
        /// </summary>
        public bool isPrintInChu
        {
            get { return _isPrintInChu; }
            set { _isPrintInChu = value; }
        }
        /// <summary>
        /// 打印估清
        /// </summary>
        public bool isStor
        {
            get { return _isStor; }
            set { _isStor = value; }
        }
        /// <summary>
        /// 与该类型绑定的打印机
        /// </summary>
        public String printers
        {
            get { return _printers; }
            set { _printers = value; }
        }
        /// <summary>
        /// 物料单是否打印
        /// </summary>
        public bool isPrintMater
        {
            get { return _isPrintMater; }
            set { _isPrintMater = value; }
        }
        /// <summary>
        /// 下单时打印订单
        /// </summary>
        public bool isPrintOnBuy
        {
            get { return _isPrintOnBuy; }
            set { _isPrintOnBuy = value; }
        }
    }
}
