/*
 * Stores one card top-up: the member name, card and in-shop numbers, and time. It also holds the
 * paid amount, the credited amount including the rebate, the rebate itself, the operator's id and
 * name, and a type code. Each property reads or writes its own field with no checks, so the record
 * is only as consistent as the values callers put into it.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 充值记录
    /// </summary>
    public class RechargeRecord
    {
        private int _id;
        private String _memberName;
        private String _cardNo;
        private DateTime _time;
        /// <summary>
        /// rechMoney, money and returnMoney are set one by one, and nothing here makes rechMoney
        /// equal money plus returnMoney. A top-up of 100 with a 20 rebate shows 120 only if a
        /// caller assigns it.
        /// </summary>
        private decimal _rechMoney;
        private decimal _money;
        private int _userId;
        private String _userName;
        private decimal _returnMoney;
        private String _shopNum;
        /// <summary>
        /// _rechType accepts any int; only the values named in its property comment carry a meaning
        /// there, and nothing rejects others.
        /// </summary>
        private int _rechType;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 会员名
        /// </summary>
        public String memberName
        {
            get { return _memberName; }
            set { _memberName = value; }
        }
        /// <summary>
        /// 卡号
        /// </summary>
        public String cardNo
        {
            get { return _cardNo; }
            set { _cardNo = value; }
        }
        /// <summary>
        /// 充值时间
        /// </summary>
        public DateTime time
        {
            get { return _time; }
            set { _time = value; }
        }
        /// <summary>
        /// 实际充值余额（含返点）
        /// </summary>
        public decimal rechMoney
        {
            get { return _rechMoney; }
            set { _rechMoney = value; }
        }
        /// <summary>
        /// 本次充值金额（不含返点）
        /// </summary>
        public decimal money
        {
            get { return _money; }
            set { _money = value; }
        }
        /// <summary>
        /// 充值人
        /// </summary>
        public int userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        /// <summary>
        /// 充值人用户名
        /// </summary>
        public String userName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// 返点
        /// </summary>
        public decimal returnMoney
        {
            get { return _returnMoney; }
            set { _returnMoney = value; }
        }
        /// <summary>
        /// 店内卡号
        /// </summary>
        public String shopNum
        {
            get { return _shopNum; }
            set { _shopNum = value; }
        }
        /// <summary>
        /// 类型 0:正常充值  1:误操作取消
        /// </summary>
        public int rechType
        {
            get { return _rechType; }
            set { _rechType = value; }
        }
    }
}
