/*
 * Records one material stock movement: a matId and matType, the quantity num, an inPrice and a
 * price, a rate, the stor value, the user and the time. All properties are plain storage. num is
 * an int, so fractional quantities cannot be held.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 原材料出入库记录
    /// </summary>
    public class MaterialStockRecord
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _matid;

        public int matId
        {
            get { return _matid; }
            set { _matid = value; }
        }
        private int _mattype;

        public int matType
        {
            get { return _mattype; }
            set { _mattype = value; }
        }

        private int _num;

        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        private decimal _inprice;

        public decimal inPrice
        {
            get { return _inprice; }
            set { _inprice = value; }
        }
        private decimal _price;

        public decimal price
        {
            get { return _price; }
            set { _price = value; }
        }
        /// <summary>
        /// As an int it cannot hold a multiplier such as 1.5, and it is 0 when never set.
        /// </summary>
        private int _rate;
        /// <summary>
        /// 翻倍基数
        /// </summary>
        public int rate
        {
            get { return _rate; }
            set { _rate = value; }
        }

        private int _stor;

        public int stor
        {
            get { return _stor; }
            set { _stor = value; }
        }
        private int _userid;

        public int userId
        {
            get { return _userid; }
            set { _userid = value; }
        }
        /// <summary>
        /// Holds DateTime.MinValue if never set, and its Kind is whatever the assigned value
        /// carries.
        /// </summary>
        private DateTime _time;

        public DateTime time
        {
            get { return _time; }
            set { _time = value; }
        }
    }
}
