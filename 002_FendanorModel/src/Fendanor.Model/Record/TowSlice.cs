/*
 * Carries one pricing band: integer bounds, prices, free time, minimum money, a time window, a top
 * value and a discount, and it can copy itself through ICloneable.
 */
using System;

namespace Fendanor.Model
{
    public class TowSlice:ICloneable
    {
        public int begin { get; set; }

        public int end { get; set; }

        public decimal price { get; set; }

        public decimal memberPrice { get; set; }

        public int freeTime { get; set; }

        public decimal minimumMoney { get; set; }

        public DateTime beginTime { get; set; }

        public DateTime endTime { get; set; }

        public decimal top { get; set; }

        public double discount { get; set; }

        #region ICloneable 成员

        /// <summary>
        /// Builds a new instance and copies each of the ten properties. All of them are value
        /// types, so the copy shares no state with the source, and changing one leaves the other
        /// alone.
        /// </summary>
        public object Clone()
        {
            TowSlice dd = new TowSlice();
            dd.begin = this.begin;
            dd.end = this.end;
            dd.beginTime = this.beginTime;
            dd.endTime = this.endTime;
            dd.price = this.price;
            dd.memberPrice = this.memberPrice;
            dd.minimumMoney = this.minimumMoney;
            dd.freeTime = freeTime;
            dd.top = top;
            dd.discount = discount;
            return dd;
        }

        #endregion
    }
}
