/*
 * Carries one command sent to a table: when it was sent, the terminal code, the table number, a
 * command type, a command number and whether it shows at the table. The properties are plain field
 * accessors, so a command is just a bundle of values set by callers.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 桌台命令类
    /// </summary>
    public class TableCmd
    {
        private DateTime _sendTime;
        private String _tmCode;
        /// <summary>
        /// _houseId is a String here, although Reserve and ProductCart keep table ids as int.
        /// </summary>
        private String _houseId;
        /// <summary>
        /// _cmdType and _cmdNo accept any int; the codes listed in the property comments are not
        /// enforced, so an unlisted value is stored unchanged.
        /// </summary>
        private int _cmdType;
        private int _cmdNo;
        private bool _isShow;
        /// <summary>
        /// 发送命令时间
        /// </summary>
        public DateTime sendTime
        {
            get
            {
                return _sendTime;
            }
            set
            {
                _sendTime = value;
            }
        }
        /// <summary>
        /// 终端
        /// </summary>
        public String tmCode
        {
            get
            {
                return _tmCode;
            }
            set
            {
                _tmCode = value;
            }
        }
        /// <summary>
        /// 桌台编号
        /// </summary>
        public String houseId
        {
            get
            {
                return _houseId;
            }
            set
            {
                _houseId = value;
            }
        }
        /// <summary>
        /// 命令类型 0消费 1预订
        /// </summary>
        public int cmdType
        {
            get
            {
                return _cmdType;
            }
            set
            {
                _cmdType = value;
            }
        }
        /// <summary>
        /// 1开门 2开灯
        /// </summary>
        public int cmdNo
        {
            get
            {
                return _cmdNo;
            }
            set
            {
                _cmdNo = value;
            }
        }
        /// <summary>
        /// 是否显示到桌台
        /// </summary>
        public bool isShow
        {
            get
            {
                return _isShow;
            }
            set
            {
                _isShow = value;
            }
        }
    }
}
