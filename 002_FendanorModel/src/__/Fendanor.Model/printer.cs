/*
 * Describes one printer entry: an id, a display title, the pname, an int ptype for the connection
 * kind, a state, a width, a copy count num and a mac string. All properties are plain storage,
 * defaulting to 0 or null.
 */
namespace Fendanor.Model
{
    /// <summary>
    /// 打印机
    /// </summary>
    public class Printer
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _title;
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }
        private string _pname;
        /// <summary>
        /// 系统中打印机名称
        /// </summary>
        public string pname
        {
            get { return _pname; }
            set { _pname = value; }
        }
        /// <summary>
        /// Any int is stored, and a value outside 0 to 4 is not rejected here.
        /// </summary>
        private int _ptype;
        /// <summary>
        /// 打印机类型(连接类型)打印机(串口打印机0；并口打印机1；网络打印机2；共享打印机3；平板打印机4)
        /// </summary>
        public int ptype
        {
            get { return _ptype; }
            set { _ptype = value; }
        }
        private int _state;
        /// <summary>
        /// 状态
        /// </summary>
        public int state
        {
            get { return _state; }
            set { _state = value; }
        }
        private int _width;
        /// <summary>
        /// 打印机宽度
        /// </summary>
        public int width
        {
            get { return _width; }
            set { _width = value; }
        }
        /// <summary>
        /// Defaults to 0 when unset, and this class applies no minimum of 1.
        /// </summary>
        private int _num;
        /// <summary>
        /// 打印的份数
        /// </summary>
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        private string _mac;
        public string mac
        {
            get { return _mac; }
            set { _mac = value; }
        }
    }
}
