/*
 * Binds a room to the hardware and control details used to reach it: network address, hardware
 * address, seal number, in-room code, call code and several on/off switches. Like the other entity
 * classes here, every property only stores and returns its backing field. Nothing checks formats
 * or keeps related values consistent.
 */
namespace Fendanor.Model
{
    public class HouseBind
    {
        private int _id;
        /// <summary>
        /// Key of the binding row itself, held apart from houseId. The two are independent
        /// integers, and nothing ties one to the other.
        /// </summary>
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 房间ID
        /// </summary>
        private int _houseId;
        public int houseId
        {
            get { return _houseId; }
            set { _houseId = value; }
        }
        /// <summary>
        /// 房间名称
        /// </summary>
        private string _houseName;
        public string houseName
        {
            get { return _houseName; }
            set { _houseName = value; }
        }
        /// <summary>
        /// IP地址
        /// </summary>
        private string _houseIp;
        /// <summary>
        /// Kept as free text with no parsing or format check, so an empty or malformed address is
        /// stored as given.
        /// </summary>
        public string houseIp
        {
            get { return _houseIp; }
            set { _houseIp = value; }
        }
        /// <summary>
        /// 物理地址
        /// </summary>
        private string _houseMac;
        public string houseMac
        {
            get { return _houseMac; }
            set { _houseMac = value; }
        }
        /// <summary>
        /// 封印号
        /// </summary>
        private string _houseSealNo;
        public string houseSealNo
        {
            get { return _houseSealNo; }
            set { _houseSealNo = value; }
        }
        /// <summary>
        /// 是否控制
        /// </summary>
        private bool _isEnabledControl;
        public bool isEnabledControl
        {
            get { return _isEnabledControl; }
            set { _isEnabledControl = value; }
        }
        /// <summary>
        /// 是否获取结账时间
        /// </summary>
        private string _remindTime;
        /// <summary>
        /// Declared as a string rather than a flag or a time, so what it encodes is up to the code
        /// that reads and writes it. It is null until assigned.
        /// </summary>
        public string remindTime
        {
            get { return _remindTime; }
            set { _remindTime = value; }
        }

        /// <summary>
        /// 房内地址
        /// </summary>
        private string _tmCode;
        public string tmCode
        {
            get { return _tmCode; }
            set { _tmCode = value; }
        }
        /// <summary>
        /// 是否锁定房间
        /// </summary>
        private bool _isLock;
        public bool isLock
        {
            get { return _isLock; }
            set { _isLock = value; }
        }
        /// <summary>
        /// 呼叫码
        /// </summary>
        private string _callCode;
        public string callCode
        {
            get { return _callCode; }
            set { _callCode = value; }
        }
        /// <summary>
        /// 是否支持智能窗帘
        /// </summary>
        private bool _isIntelligent;
        public bool isIntelligent
        {
            get { return _isIntelligent; }
            set { _isIntelligent = value; }
        }
    }
}
