/*
 * Names a special date with an id, a name, a date value kept as a String and an int type code;
 * each property only stores and returns its field.
 */
using System;

namespace Fendanor.Model
{
    public class SpecialDay
    {
        private int _spId;
        private String _spName;
        /// <summary>
        /// _spValue is not parsed or validated as a date here.
        /// </summary>
        private String _spValue;
        private int _spType;
        public int spId
        {
            get { return _spId; }
            set { _spId = value; }
        }
        /// <summary>
        /// 特殊日期名称
        /// </summary>
        public String spName
        {
            get { return _spName; }
            set { _spName = value; }
        }
        /// <summary>
        /// 特殊日期
        /// </summary>
        public String spValue
        {
            get { return _spValue; }
            set { _spValue = value; }
        }
        /// <summary>
        /// 特殊日期类型
        /// </summary>
        public int spType
        {
            get { return _spType; }
            set { _spType = value; }
        }
    }
}
