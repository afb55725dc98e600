/*
 * Holds one reservation: who booked, card number, mobile, the meal time, the table id, three
 * status flags, a modification time and a remark. All members are plain field accessors, and the
 * explicit empty constructor sets nothing beyond the defaults.
 */
using System;

namespace Fendanor.Model
{
    public class Reserve
    {
        public Reserve() { }
        private int _id;
        private String _name;
        private String _cardNo;
        private String _mobile;
        private DateTime _useTime;
        /// <summary>
        /// _houseId is an int here, while TableCmd.houseId is a String, so matching the two needs a
        /// conversion.
        /// </summary>
        private int _houseId;
        /// <summary>
        /// _isValid, _isOccupy and _isExpire are separate flags. The class does not compare
        /// _useTime with the current time or keep the flags from contradicting each other, so a
        /// reservation can read both valid and expired.
        /// </summary>
        private bool _isValid;
        private bool _isOccupy;
        private bool _isExpire;
        /// <summary>
        /// _modifyTime is not touched by any other setter here; it changes only when assigned
        /// directly.
        /// </summary>
        private DateTime _modifyTime;
        private String _remark;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 预约人
        /// </summary>
        public String name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// 卡号
        /// </summary>
        public String cardNo
        {
            get { return _cardNo; }
            set { _cardNo = value; }
        }
        public String mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        /// <summary>
        /// 用餐时间
        /// </summary>
        public DateTime useTime
        {
            get { return _useTime; }
            set { _useTime = value; }
        }
        public int houseId
        {
            get { return _houseId; }
            set { _houseId = value; }
        }
        /// <summary>
        /// 是否有效
        /// </summary>
        public bool isValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
        /// <summary>
        /// 是否已占用
        /// </summary>
        public bool isOccupy
        {
            get { return _isOccupy; }
            set { _isOccupy = value; }
        }
        /// <summary>
        /// 是否已过期
        /// </summary>
        public bool isExpire
        {
            get { return _isExpire; }
            set { _isExpire = value; }
        }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime modifyTime
        {
            get { return _modifyTime; }
            set { _modifyTime = value; }
        }
        public String remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
