/*
 * Records one product stock movement: a string productId with its proTypeId, the quantity num,
 * inPrice and outPrice, two averages avgPriceB and avgPriceA, the stor value, the user and the
 * time. Every member is stored and returned as set. Neither average is computed here from the
 * prices or from num.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 产品进出出库记录
    /// </summary>
    public class ProductStockRecord
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _productid;

        public string productId
        {
            get { return _productid; }
            set { _productid = value; }
        }
        private int _protypeid;

        public int proTypeId
        {
            get { return _protypeid; }
            set { _protypeid = value; }
        }
        /// <summary>
        /// An int that accepts negative values, so a signed quantity can be stored. Nothing here
        /// enforces a direction of movement.
        /// </summary>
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
        private decimal _outprice;

        public decimal outPrice
        {
            get { return _outprice; }
            set { _outprice = value; }
        }
        /// <summary>
        /// Two separate averages are kept on each record, and the class does not relate them to
        /// each other or to inPrice.
        /// </summary>
        private decimal _avgpriceb;

        public decimal avgPriceB
        {
            get { return _avgpriceb; }
            set { _avgpriceb = value; }
        }
        private decimal _avgpricea;

        public decimal avgPriceA
        {
            get { return _avgpricea; }
            set { _avgpricea = value; }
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
        private DateTime _time;

        public DateTime time
        {
            get { return _time; }
            set { _time = value; }
        }
    }
}
