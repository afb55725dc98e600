/*
 * Carries one shift's figures: begin and end times, the user names handing over and taking over,
 * decimal amounts split by payment channel, and debt, upload and download amounts. Each property
 * only stores its field. totalMoney is not computed from the other amounts here, so keeping it
 * consistent with them is up to whoever fills the object. Unset DateTime fields hold
 * DateTime.MinValue, unset strings are null and unset decimals are 0.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
   /// 交班信息
   /// </summary>
    public class ShiftModel
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// beginTime and endTime are independent, and nothing here requires endTime to be later
        /// than beginTime.
        /// </summary>
        private DateTime _begintime;

        public DateTime beginTime
        {
            get { return _begintime; }
            set { _begintime = value; }
        }
        private DateTime _endtime;

        public DateTime endTime
        {
            get { return _endtime; }
            set { _endtime = value; }
        }
        private decimal _moneyprev;
        /// <summary>
        /// 开班备用金
        /// </summary>
        public decimal moneyPrev
        {
            get { return _moneyprev; }
            set { _moneyprev = value; }
        }
        /// <summary>
        /// Each channel amount is its own field with no cross-check, so any sum built over them is
        /// only as correct as the values assigned.
        /// </summary>
        private decimal _moneycash;
        /// <summary>
        /// 现金
        /// </summary>
        public decimal moneyCash
        {
            get { return _moneycash; }
            set { _moneycash = value; }
        }
        private decimal _moneybank;
        /// <summary>
        /// 移动支付
        /// </summary>
        public decimal moneyBank
        {
            get { return _moneybank; }
            set { _moneybank = value; }
        }
        private decimal _moneymember;
        public decimal moneyMember
        {
            get { return _moneymember; }
            set { _moneymember = value; }
        }
        private decimal _moneycoupon;
        public decimal moneyCoupon
        {
            get { return _moneycoupon; }
            set { _moneycoupon = value; }
        }
        private decimal _moneywx;
        /// <summary>
        /// 微信
        /// </summary>
        public decimal moneyWX
        {
            get { return _moneywx; }
            set { _moneywx = value; }
        }
        private decimal _moneyali;
        /// <summary>
        /// 支付宝
        /// </summary>
        public decimal moneyAli
        {
            get { return _moneyali; }
            set { _moneyali = value; }
        }
        /// <summary>
        /// Defaults to 0 and takes any decimal, including negatives, because the setter does not
        /// clamp.
        /// </summary>
        private decimal _moneyrecharge;
        public decimal moneyRecharge
        {
            get { return _moneyrecharge; }
            set { _moneyrecharge = value; }
        }
        private decimal _moneyrevenue;
        /// <summary>
        /// 直接收入
        /// </summary>
        public decimal moneyRevenue
        {
            get { return _moneyrevenue; }
            set { _moneyrevenue = value; }
        }
        private decimal _moneypayment;
        /// <summary>
        /// 直接支出
        /// </summary>
        public decimal moneyPayment
        {
            get { return _moneypayment; }
            set { _moneypayment = value; }
        }
        /// <summary>
        /// Only names are kept for the two users, unlike ShiftWork, which holds both ids and names.
        /// </summary>
        private string _fromusername;

        public string fromUserName
        {
            get { return _fromusername; }
            set { _fromusername = value; }
        }
        private string _tousername;

        public string toUserName
        {
            get { return _tousername; }
            set { _tousername = value; }
        }

        /// <summary>
        /// Stored, not derived: for example, with moneyPrev 100 and moneyCash 250 this property
        /// stays 0 until something assigns it.
        /// </summary>
        private decimal _totalmoney;
        /// <summary>
        /// 理论余额
        /// </summary>
        public decimal totalMoney
        {
            get { return _totalmoney; }
            set { _totalmoney = value; }
        }
        /// <summary>
        /// uploadMoney and downloadMoney are independent of totalMoney here, and the class does not
        /// split totalMoney between them.
        /// </summary>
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
        /// <summary>
        /// debtMoney and clearDebtMoney are separate amounts, so one shift can carry both, and this
        /// class does not net one against the other.
        /// </summary>
        private decimal _debtmoney;
        /// <summary>
        /// 收账
        /// </summary>
        public decimal debtMoney
        {
            get { return _debtmoney; }
            set { _debtmoney = value; }
        }
        /// <summary>
        /// 清账
        /// </summary>
        private decimal _cleardebtmoney;
        /// <summary>
        /// 清账
        /// </summary>
        public decimal clearDebtMoney
        {
            get { return _cleardebtmoney; }
            set { _cleardebtmoney = value; }
        }
    }
}
