/*
 * Records one operator action: when it happened, who did it, which room and in-room code it
 * touched, a numeric action type with its display name, a hardware address and a free remark. All
 * properties are plain stored values with no validation.
 */
using System;

namespace Fendanor.Model
{
    public class OpeLog
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// (操作时间)
        /// </summary>
        private DateTime _time;
        /// <summary>
        /// Non-nullable, so an entry built without a time reports DateTime.MinValue.
        /// </summary>
        public DateTime time
        {
            get { return _time; }
            set { _time = value; }
        }
        /// <summary>
        /// (操作员编号)
        /// </summary>
        private string _userId;
        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        /// <summary>
        /// (操作员姓名)
        /// </summary>
        private string _userName;
        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// (操作房间)
        /// </summary>
        private string _houseId;
        /// <summary>
        /// A string room identifier, unlike the integer houseId in HouseInfo and HouseRecord.
        /// </summary>
        public string houseId
        {
            get { return _houseId; }
            set { _houseId = value; }
        }
        /// <summary>
        /// (房内地址)
        /// </summary>
        private string _sno;
        public string sno
        {
            get { return _sno; }
            set { _sno = value; }
        }
        /// <summary>
        /// (操作类型)
        /// </summary>
        private int _logType;
        /// <summary>
        /// The numeric type and logTypeName are stored separately. Setting one does not fill in the
        /// other, so a caller can end up with a code and a name that disagree.
        /// </summary>
        public int logType
        {
            get { return _logType; }
            set { _logType = value; }
        }
        /// <summary>
        /// (操作类型名称)
        /// </summary>
        private string _logTypeName;
        public string logTypeName
        {
            get { return _logTypeName; }
            set { _logTypeName = value; }
        }
        /// <summary>
        /// mac地址
        /// </summary>
        private string _mac;
        public string mac
        {
            get { return _mac; }
            set { _mac = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }

    }
}
