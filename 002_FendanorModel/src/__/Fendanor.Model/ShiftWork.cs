/*
 * Records one handover between two users, keeping both the id and the name of each side, along
 * with the time, several decimal amounts and a mac string. money and totalMoney are explicitly set
 * to 0, which matches the decimal default, so every amount starts at 0. The properties only store
 * values, and this class does not combine uploadMoney, downloadMoney, payment and revenue into
 * totalMoney.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 移交班
    /// </summary>
    public class ShiftWork
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// The field is named _shifttime, but its property is named time, so a search for shiftTime
        /// will not find the accessor.
        /// </summary>
        private DateTime _shifttime;

        public DateTime time
        {
            get { return _shifttime; }
            set { _shifttime = value; }
        }
        /// <summary>
        /// fromUser and fromUserName are set separately, so the id and the name can disagree if
        /// only one is updated. The same holds for toUser and toUserName.
        /// </summary>
        private int _fromuser;

        public int fromUser
        {
            get { return _fromuser; }
            set { _fromuser = value; }
        }
        private string _fromusername;

        public string fromUserName
        {
            get { return _fromusername; }
            set { _fromusername = value; }
        }

        private int _touser;

        public int toUser
        {
            get { return _touser; }
            set { _touser = value; }
        }
        private string _tousername;

        public string toUserName
        {
            get { return _tousername; }
            set { _tousername = value; }
        }
        private decimal _money = 0;
        /// <summary>
        /// 备用金
        /// </summary>
        public decimal money
        {
            get { return _money; }
            set { _money = value; }
        }
        private decimal _totalmoney = 0;
        /// <summary>
        /// 理论余额
        /// </summary>
        public decimal totalMoney
        {
            get { return _totalmoney; }
            set { _totalmoney = value; }
        }
        private decimal _uploadmoney;
        /// <summary>
        /// 次日缴款
        /// </summary>
        public decimal uploadMoney
        {
            get { return _uploadmoney; }
            set { _uploadmoney = value; }
        }
        private decimal _downloadmoney;
        /// <summary>
        /// 次日备用
        /// </summary>
        public decimal downloadMoney
        {
            get { return _downloadmoney; }
            set { _downloadmoney = value; }
        }
        private decimal _payment;
        /// <summary>
        /// 直接支出
        /// </summary>
        public decimal payment
        {
            get { return _payment; }
            set { _payment = value; }
        }
        private decimal _revenue;
        /// <summary>
        /// 直接收入
        /// </summary>
        public decimal revenue
        {
            get { return _revenue; }
            set { _revenue = value; }
        }
        /// <summary>
        /// Stored as an unchecked string, and null until set.
        /// </summary>
        private string _mac;
        public string mac
        {
            get { return _mac; }
            set { _mac = value; }
        }
    }
}
