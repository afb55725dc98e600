/*
 * Collects the current view of one room. It holds identity and name, a numeric type and state,
 * network and in-room addresses, feature switches, play counters and limits, cleaning details, and
 * two nested objects for the room type and the current stay record. The constructor creates both
 * nested objects, so a fresh instance can be read through HouseType and HouseRecord without a null
 * check. Their setters accept null, however, and that guarantee is gone once null is assigned. All
 * other properties are simple stored values with no checks or derived results.
 */
using System;

namespace Fendanor.Model
{
    public class HouseInfo
    {
        /// <summary>
        /// Runs only for parameterless construction. Object initializers or deserializers that
        /// later assign HouseType or HouseRecord replace the instances made here.
        /// </summary>
        public HouseInfo()
        {
            HouseType = new HouseType();
            HouseRecord = new HouseRecord();
        }
        private int _id;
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
        /// 房间类型
        /// </summary>
        private int _houseType;
        /// <summary>
        /// This integer and the HouseType object below are stored separately. Setting one does not
        /// update the other, so callers must keep them matching.
        /// </summary>
        public int houseType
        {
            get { return _houseType; }
            set { _houseType = value; }
        }

        /// <summary>
        /// 状态(0:正常1:占用2:故障3:打扫来访4:治疗来访)
        /// </summary>
        private int _state;
        /// <summary>
        /// Stored as a bare integer with no range check, so a value outside the listed codes is
        /// accepted as is. A new instance starts at 0.
        /// </summary>
        public int state
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// 房间ip
        /// </summary>
        private string _IPAddress;
        public string IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }

        /// <summary>
        /// 房间内地址
        /// </summary>
        private string _tmCode;
        public string tmCode
        {
            get { return _tmCode; }
            set { _tmCode = value; }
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
        /// 是否支持智能窗帘
        /// </summary>
        private bool _IsControl;
        public bool IsControl
        {
            get { return _IsControl; }
            set { _IsControl = value; }
        }
        /// <summary>
        /// 是否支持智能支持智能电器
        /// </summary>
        private bool _IsIntelligent;
        public bool IsIntelligent
        {
            get { return _IsIntelligent; }
            set { _IsIntelligent = value; }
        }

        /// <summary>
        /// 房间类型
        /// </summary>
        private HouseType _houseTypeInfo;
        public HouseType HouseType
        {
            get { return _houseTypeInfo; }
            set { _houseTypeInfo = value; }
        }
        /// <summary>
        /// 入住登记信息
        /// </summary>
        private HouseRecord _houseRecord;
        public HouseRecord HouseRecord
        {
            get { return _houseRecord; }
            set { _houseRecord = value; }
        }
        /// <summary>
        /// 房间桌子信息
        /// </summary>
        private string _deskInfo;
        /// <summary>
        /// Held as free text, so its structure is decided by the code that fills it.
        /// </summary>
        public string deskInfo
        {
            get { return _deskInfo; }
            set { _deskInfo = value; }
        }
        /// <summary>
        /// 房间冰箱信息
        /// </summary>
        private bool _hasFood;
        public bool hasFood
        {
            get { return _hasFood; }
            set { _hasFood = value; }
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
        /// 房间密室播放人次
        /// </summary>
        private int _playHostNum;
        /// <summary>
        /// These counters and limits are plain integers. Nothing here compares playHostNum with
        /// playHostLimit or playNum with playLimitNum, so enforcing a limit falls to the caller.
        /// </summary>
        public int playHostNum
        {
            get { return _playHostNum; }
            set { _playHostNum = value; }
        }
        /// <summary>
        /// 密室限播人次
        /// </summary>
        private int _playHostLimit;
        public int playHostLimit
        {
            get { return _playHostLimit; }
            set { _playHostLimit = value; }
        }
        /// <summary>
        /// 密室播放次数
        /// </summary>
        private int _playHost;
        public int playHost
        {
            get { return _playHost; }
            set { _playHost = value; }
        }
        /// <summary>
        /// 房间播放人次
        /// </summary>
        private int _playNum;
        public int playNum
        {
            get { return _playNum; }
            set { _playNum = value; }
        }
        /// <summary>
        /// 房间限制播放人次
        /// </summary>
        private int _playLimitNum;
        public int playLimitNum
        {
            get { return _playLimitNum; }
            set { _playLimitNum = value; }
        }
        /// <summary>
        /// 是否清零
        /// </summary>
        private bool _isClear;

        /// <summary>
        /// Only a stored flag. Setting it does not reset any of the counters in this class.
        /// </summary>
        public bool isClear
        {
            get { return _isClear; }
            set { _isClear = value; }
        }
        /// <summary>
        /// 默认所选商品
        /// </summary>
        private string _selectProduct;
        public string selectProduct
        {
            get { return _selectProduct; }
            set { _selectProduct = value; }
        }
        /// <summary>
        /// 清洁完成时间
        /// </summary>
        private DateTime? _ReUseTime;
        /// <summary>
        /// Nullable, so it can be left null instead of holding a default date.
        /// </summary>
        public DateTime? ReUseTime
        {
            get { return _ReUseTime; }
            set { _ReUseTime = value; }
        }
        /// <summary>
        /// 清洁人
        /// </summary>
        private string _ReCustomName;
        public string ReCustomName
        {
            get { return _ReCustomName; }
            set { _ReCustomName = value; }
        }
        /// <summary>
        /// 来访登记id
        /// </summary>
        private int _leFendanorId;
        /// <summary>
        /// Plain integer that is 0 until assigned. Nothing here checks that it refers to an
        /// existing record.
        /// </summary>
        public int leFendanorId
        {
            get { return _leFendanorId; }
            set { _leFendanorId = value; }
        }
    }
}
