/*
 * Describes one terminal device: its code, station, factory number, whether it is a module, the
 * last command sent and its time, a user id, a channel and a text range. Every property returns or
 * overwrites its own field without checks or side effects.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 终端机
    /// </summary>
    public class Terminal
    {
        private String _code;
        private String _station;
        private String _factoryNo;
        private bool _isModule;
        /// <summary>
        /// _lastCmd and _lastCmdTime are set separately, so nothing here guarantees that a stored
        /// command has a matching time.
        /// </summary>
        private String _lastCmd;
        /// <summary>
        /// _lastCmdTime is nullable and starts as null, so code reading it must handle the case
        /// where no time was ever set.
        /// </summary>
        private DateTime? _lastCmdTime;
        /// <summary>
        /// _userId is a String here, while Product, RechargeRecord and ProductCheckRecord keep user
        /// ids as int.
        /// </summary>
        private String _userId;
        private String _channel;
        /// <summary>
        /// _range is a plain int with no bounds check; zero or negative values are stored as given.
        /// </summary>
        private int _range;
        /// <summary>
        /// 编号
        /// </summary>
        public string code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }
        /// <summary>
        /// 站点
        /// </summary>
        public string station
        {
            get
            {
                return _station;
            }
            set
            {
                _station = value;
            }
        }
        /// <summary>
        /// 出厂编号
        /// </summary>
        public string factoryNo
        {
            get
            {
                return _factoryNo;
            }
            set
            {
                _factoryNo = value;
            }
        }
        /// <summary>
        /// 是否为模块
        /// </summary>
        public bool isModule
        {
            get
            {
                return _isModule;
            }
            set
            {
                _isModule = value;
            }
        }
        /// <summary>
        /// 最后命令
        /// </summary>
        public string lastCmd
        {
            get
            {
                return _lastCmd;
            }
            set
            {
                _lastCmd = value;
            }
        }
        /// <summary>
        /// 最后命令时间
        /// </summary>
        public DateTime? lastCmdTime
        {
            get
            {
                return _lastCmdTime;
            }
            set
            {
                _lastCmdTime = value;
            }
        }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string userId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }
        /// <summary>
        /// 通道
        /// </summary>
        public string channel
        {
            get
            {
                return _channel;
            }
            set
            {
                _channel = value;
            }
        }
        /// <summary>
        /// 文字范围
        /// </summary>
        public int range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
            }
        }
    }
}
