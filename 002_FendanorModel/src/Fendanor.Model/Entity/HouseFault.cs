/*
 * Records one fault reported for a room: which room, a numeric fault kind, a message and when it
 * happened, each as a plain stored value.
 */
using System;

namespace Fendanor.Model
{
    public class HouseFault
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 房间ID
        /// </summary>
        private string _houseId;
        /// <summary>
        /// Held as a string here, unlike the integer houseId in HouseBind and HouseInfo, so
        /// matching a fault to those objects needs a conversion.
        /// </summary>
        public string houseId
        {
            get { return _houseId; }
            set { _houseId = value; }
        }
        private int _faultType;
        public int faultType
        {
            get { return _faultType; }
            set { _faultType = value; }
        }
        private string _faultMessage;
        public string faultMessage
        {
            get { return _faultMessage; }
            set { _faultMessage = value; }
        }
        private DateTime _faultTime;
        public DateTime faultTime
        {
            get { return _faultTime; }
            set { _faultTime = value; }
        }
    }
}
