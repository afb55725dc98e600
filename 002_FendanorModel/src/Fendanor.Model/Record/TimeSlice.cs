/*
 * Holds one timed span for a record and a house: a start, an optional end, an end flag, a type id
 * and six ChargMode settings.
 */
using System;

namespace Fendanor.Model
{
    public class TimeSlice
    {

        public int id { get; set; }

        public int recordId { get; set; }

        public int houseId { set; get; }

        public DateTime  beginTime { set; get; }

        /// <summary>
        /// Nullable, so a span can exist with no end time; isEnd is a separate flag that nothing
        /// here keeps in step with it.
        /// </summary>
        public DateTime? endTime { set; get; }

        public bool  isEnd { set; get; }

        public int typeId { set; get; }

        public ChargMode Mode1{ get; set; }

        public ChargMode Mode2 { get; set; }

        public ChargMode Mode3 { get; set; }

        public ChargMode Mode4 { get; set; }
        
        public ChargMode Mode5 { get; set; }

        public ChargMode SpMode { get; set; }
    }
}
