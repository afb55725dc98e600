/*
 * Holds one member record as a mutable data object: identity and card fields, contact details and
 * birthday, level, score, several money amounts, debt, dates, an upload flag, count-card fields,
 * the member type name and usage counters. Each property reads and writes its own private field
 * with no validation or derived values, so money, score and counts can be set to any value,
 * including negative ones. birthday and regTime start at DateTime.MinValue, while lastConsumeTime
 * and overTime are DateTime?, so null can mean no value.
 */
using System;

namespace Fendanor.Model
{
    public class Member
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _header;
        public string header
        {
            get { return _header; }
            set { _header = value; }
        }
        private string _cardNo;
        public string cardNo
        {
            get { return _cardNo; }
            set { _cardNo = value; }
        }
        private string _pwd;
        /// <summary>
        /// pwd is stored as the exact string assigned, and this class does no hashing or comparison
        /// of it.
        /// </summary>
        public string pwd
        {
            get { return _pwd; }
            set { _pwd = value; }
        }
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private int _gender;
        /// <summary>
        /// gender, level and state are plain ints, so the class accepts any number and gives no
        /// meaning to particular values.
        /// </summary>
        public int gender
        {
            get { return _gender; }
            set { _gender = value; }
        }
        private DateTime _birthday;
        public DateTime birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }
        private int _level;
        public int level
        {
            get { return _level; }
            set { _level = value; }
        }
        private string _mobile;
        public string mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        private int _score;
        public int score
        {
            get { return _score; }
            set { _score = value; }
        }
        private DateTime _regTime;
        public DateTime regTime
        {
            get { return _regTime; }
            set { _regTime = value; }
        }
        private decimal _consumeMoney;
        /// <summary>
        /// consumeMoney, money, debtMoney and dmoney are separate decimals. None is computed from
        /// another here, so changing one does not update the others.
        /// </summary>
        public decimal consumeMoney
        {
            get { return _consumeMoney; }
            set { _consumeMoney = value; }
        }
        private DateTime? _lastConsumeTime;
        public DateTime? lastConsumeTime
        {
            get { return _lastConsumeTime; }
            set { _lastConsumeTime = value; }
        }
        private int _state;
        public int state
        {
            get { return _state; }
            set { _state = value; }
        }
        private decimal _money;
        public decimal money
        {
            get { return _money; }
            set { _money = value; }
        }
        private bool _isDebt;
        /// <summary>
        /// isDebt and debtMoney are not kept in step by this class: isDebt can be false while
        /// debtMoney is nonzero, so callers must set both.
        /// </summary>
        public bool isDebt
        {
            get { return _isDebt; }
            set { _isDebt = value; }
        }
        private decimal _debtMoney;
        public decimal debtMoney
        {
            get { return _debtMoney; }
            set { _debtMoney = value; }
        }
        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        private DateTime? _overTime;
        public DateTime? overTime
        {
            get { return _overTime; }
            set { _overTime = value; }
        }
        private bool _isUpload;
        public bool isUpload
        {
            get { return _isUpload; }
            set { _isUpload = value; }
        }
        /// <summary>
        /// 是否次卡
        /// </summary>
        private bool _isNum;
        /// <summary>
        /// isNum and num are independent, so nothing resets num when isNum is false.
        /// </summary>
        public bool isNum
        {
            get { return _isNum; }
            set { _isNum = value; }
        }
        /// <summary>
        /// 次卡次数
        /// </summary>
        private int _num;
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        /// <summary>
        /// 会员类型
        /// </summary>
        private string _mtName;
        /// <summary>
        /// mtName has the same name and type as MemberRule.mtName, but no MemberRule reference is
        /// held, so any link between the two is only the text.
        /// </summary>
        public string mtName
        {
            get { return _mtName; }
            set { _mtName = value; }
        }
        private int _useCount;
        /// <summary>
        /// useCount and killNum are plain int counters with no bounds enforced here.
        /// </summary>
        public int useCount
        {
            get { return _useCount; }
            set { _useCount = value; }
        }
        private int _killNum;
        public int killNum
        {
            get { return _killNum; }
            set { _killNum = value; }
        }
        private decimal _dmoney;
        public decimal dmoney
        {
            get { return _dmoney; }
            set { _dmoney = value; }
        }
    }
}
