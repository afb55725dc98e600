/*
 * Holds one stay in a room from check-in to checkout. It records who stayed, the operator, the
 * start and planned end, room and product charges, deposit, discount, the split across six payment
 * slots, minimum-charge values, and several status flags and counters. Every property just stores
 * and returns its backing field, so totals, payment splits and states are whatever the caller
 * sets. Nothing here adds up charges or checks that payments match the total. Optional dates use
 * nullable types while checkoutTime and insertedTime do not, and the class never creates
 * exchangeList itself.
 */
using System;
using System.Collections.Generic;

namespace Fendanor.Model
{
    public class HouseRecord
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 房内地址
        /// </summary>
        private string _sno;
        public string sno
        {
            get { return _sno; }
            set { _sno = value; }
        }

        /// <summary>
        /// 房间id
        /// </summary>
        private int _houseId;
        public int houseId
        {
            get { return _houseId; }
            set { _houseId = value; }
        }
        /// <summary>
        /// 客户id
        /// </summary>
        private string _cardId;
        /// <summary>
        /// Unlike the integer houseId, the customer identifier is a string, so leading zeros or
        /// letters in it are kept.
        /// </summary>
        public string cardId
        {
            get { return _cardId; }
            set { _cardId = value; }
        }
        private string _membName;
        /// <summary>
        /// 客户姓名
        /// </summary>
        public string membName
        {
            get { return _membName; }
            set { _membName = value; }
        }
        /// <summary>
        /// 客户电话
        /// </summary>
        private string _mobile;
        public string mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        /// <summary>
        /// (入住时间)
        /// </summary>
        private DateTime? _startDate;
        /// <summary>
        /// Nullable, so a record can exist before a start time is known. Compare checkoutTime,
        /// which cannot be null.
        /// </summary>
        public DateTime? startDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        /// <summary>
        /// (预离时间)
        /// </summary>
        private DateTime? _endDate;
        public DateTime? endDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }
        /// <summary>
        /// 可使用时间（用于计算续住可用时间）
        /// </summary>
        private string _useTime;
        /// <summary>
        /// Kept as a string, so the caller must parse any duration it carries. Nothing here
        /// converts or validates it.
        /// </summary>
        public string useTime
        {
            get { return _useTime; }
            set { _useTime = value; }
        }
        /// <summary>
        /// 归属状态
        /// </summary>
        private int _state;
        /// <summary>
        /// Bare integer code with no range check. A new instance starts at 0.
        /// </summary>
        public int state
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// 房费
        /// </summary>
        private decimal _houseMoney;
        /// <summary>
        /// All money fields are decimal, which keeps base-10 amounts such as 0.1 exact when added.
        /// </summary>
        public decimal houseMoney
        {
            get { return _houseMoney; }
            set { _houseMoney = value; }
        }

        /// <summary>
        /// 原始房费
        /// </summary>
        private decimal _originalHouseMoney;
        public decimal originalHouseMoney
        {
            get { return _originalHouseMoney; }
            set { _originalHouseMoney = value; }
        }
        /// <summary>
        /// ///商品消费
        /// </summary>
        private decimal _productMoney;
        /// <summary>
        /// Kept separately from houseMoney and totalMoney. Updating it changes neither.
        /// </summary>
        public decimal productMoney
        {
            get { return _productMoney; }
            set { _productMoney = value; }
        }
        /// <summary>
        /// ///总消费
        /// </summary>
        private decimal _totalMoney;
        /// <summary>
        /// Stored, not computed. With houseMoney 100 and productMoney 30, totalMoney stays 0 until
        /// a caller assigns 130 or another figure.
        /// </summary>
        public decimal totalMoney
        {
            get { return _totalMoney; }
            set { _totalMoney = value; }
        }
        /// <summary>
        /// ///押金
        /// </summary>
        private decimal _deposit;
        /// <summary>
        /// Stored as its own value. Nothing here subtracts it from or adds it to totalMoney.
        /// </summary>
        public decimal deposit
        {
            get { return _deposit; }
            set { _deposit = value; }
        }
        /// <summary>
        /// ///优惠
        /// </summary>
        private decimal _preferen;
        public decimal preferen
        {
            get { return _preferen; }
            set { _preferen = value; }
        }
        /// <summary>
        /// til-钱（人民币）
        /// </summary>
        private decimal _pay0;
        /// <summary>
        /// The six pay fields are independent. For a total of 130 paid as 100 in pay0 and 30 in
        /// pay3, nothing checks that the slots sum to totalMoney or that deposit and preferen are
        /// counted.
        /// </summary>
        public decimal pay0
        {
            get { return _pay0; }
            set { _pay0 = value; }
        }
        /// <summary>
        /// visa-银行卡消费
        /// </summary>
        private decimal _pay1;

        public decimal pay1
        {
            get { return _pay1; }
            set { _pay1 = value; }
        }
        /// <summary>
        /// master支付宝
        /// </summary>
        private decimal _pay2;

        public decimal pay2
        {
            get { return _pay2; }
            set { _pay2 = value; }
        }
        /// <summary>
        /// amex-微信
        /// </summary>
        private decimal _pay3;

        public decimal pay3
        {
            get { return _pay3; }
            set { _pay3 = value; }
        }
        private decimal _pay4;
        /// <summary>
        /// (门店消费)
        /// </summary>
        public decimal pay4
        {
            get { return _pay4; }
            set { _pay4 = value; }
        }
        /// <summary>
        /// 会员支付
        /// </summary>
        private decimal _pay5;
        public decimal pay5
        {
            get { return _pay5; }
            set { _pay5 = value; }
        }
        /// <summary>
        /// 是否包号
        /// </summary>
        private int _isList;
        /// <summary>
        /// This integer and the isGroup boolean below are separate fields. Changing one leaves the
        /// other as it was.
        /// </summary>
        public int isList
        {
            get { return _isList; }
            set { _isList = value; }
        }
        /// <summary>
        /// 操作员id
        /// </summary>
        private string _userId;
        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        /// <summary>
        /// 操作员名称
        /// </summary>
        private string _userName;
        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// 订单id
        /// </summary>
        private string _orderId;
        public string orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }
        /// <summary>
        /// 最低消费
        /// </summary>
        private decimal _minimumMoneyCha;
        /// <summary>
        /// Held apart from minimumMoney further down, and neither is derived from the other here.
        /// </summary>
        public decimal minimumMoneyCha
        {
            get { return _minimumMoneyCha; }
            set { _minimumMoneyCha = value; }
        }
        /// <summary>
        /// 是否包号
        /// </summary>
        private bool _isGroup;
        public bool isGroup
        {
            get { return _isGroup; }
            set { _isGroup = value; }
        }
        /// <summary>
        /// 赠送时长
        /// </summary>
        private int _giveTime;
        public int giveTime
        {
            get { return _giveTime; }
            set { _giveTime = value; }
        }
        /// <summary>
        /// 赠送积分
        /// </summary>
        private int _getScore;
        public int getScore
        {
            get { return _getScore; }
            set { _getScore = value; }
        }
        /// <summary>
        /// //结账日期
        /// </summary>
        private DateTime _checkoutTime;
        /// <summary>
        /// Non-nullable, so a record that has not been checked out still reports DateTime.MinValue
        /// here.
        /// </summary>
        public DateTime checkoutTime
        {
            get { return _checkoutTime; }
            set { _checkoutTime = value; }
        }
        /// <summary>
        /// //结账备注
        /// </summary>
        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        /// <summary>
        /// 业绩统计时间
        /// </summary>
        private DateTime _insertedTime;
        /// <summary>
        /// Separate from checkoutTime. Both are non-nullable and default to DateTime.MinValue, and
        /// nothing copies one into the other.
        /// </summary>
        public DateTime insertedTime
        {
            get { return _insertedTime; }
            set { _insertedTime = value; }
        }
        /// <summary>
        /// 追房时间集合
        /// </summary>
        private List<DateTime> _exchangeList;
        /// <summary>
        /// Starts as null because no constructor creates the list. Callers must assign a list
        /// before adding to it, or they get a NullReferenceException.
        /// </summary>
        public List<DateTime> exchangeList
        {
            get { return _exchangeList; }
            set { _exchangeList = value; }
        }
        /// <summary>
        /// 是否计算过时间
        /// </summary>
        private int _calState;
        /// <summary>
        /// Integer flag with no values defined in this class. It starts at 0.
        /// </summary>
        public int calState
        {
            get { return _calState; }
            set { _calState = value; }
        }
        /// <summary>
        /// 房内地址
        /// </summary>
        private string _tmCode;
        /// <summary>
        /// Another in-room code next to sno. The two strings are independent and not kept in sync
        /// here.
        /// </summary>
        public string tmCode
        {
            get { return _tmCode; }
            set { _tmCode = value; }
        }
        /// <summary>
        /// 人数
        /// </summary>
        private int _peopleNum;
        /// <summary>
        /// No check rejects zero or negative counts.
        /// </summary>
        public int peopleNum
        {
            get { return _peopleNum; }
            set { _peopleNum = value; }
        }

        /// <summary>
        /// 房间最低消费
        /// </summary>
        private decimal _minimumMoney;
        public decimal minimumMoney
        {
            get { return _minimumMoney; }
            set { _minimumMoney = value; }
        }
        /// <summary>
        /// 房间夜间最低消费
        /// </summary>
        private decimal _nightMoney;
        public decimal nightMoney
        {
            get { return _nightMoney; }
            set { _nightMoney = value; }
        }
        /// <summary>
        /// 呼叫服务记录消费商品编号  
        /// </summary>
        private string _shopNum;
        public string shopNum
        {
            get { return _shopNum; }
            set { _shopNum = value; }
        }
        /// <summary>
        /// 房间是否强制结束（1代表强制）
        /// </summary>
        private int _killNum;
        /// <summary>
        /// Stored as an integer, so values other than the one described are accepted as well.
        /// </summary>
        public int killNum
        {
            get { return _killNum; }
            set { _killNum = value; }
        }

        /// <summary>
        /// 是否补偿
        /// </summary>
        private bool _isBu;
        /// <summary>
        /// Both flags default to false and are independent of killNum and state.
        /// </summary>
        public bool isBu
        {
            get { return _isBu; }
            set { _isBu = value; }
        }

        /// <summary>
        /// 是否挂账
        /// </summary>
        private bool _isGua;
        public bool isGua
        {
            get { return _isGua; }
            set { _isGua = value; }
        }
    }
}
