// 替身（stand-in）：代替麻将机厂家的指令集 TableCommands（厂家的库不在本代码库中，也无处可得）。
// 每条指令是一行 ASCII 十六进制文本：帧头 AA、指令号、参数，与 TerminalCommands.MessageHandle 解析的回复同一格式；
// 指令号取与麻将机回复相同的编号，固定不变、两两不同，不含回车换行。
using System.Text;

namespace Fendanor.Data
{
    /// <summary>
    /// 麻将机指令（替身）
    /// </summary>
    public static class TableCommands
    {
        #region 帧
        /// <summary>
        /// 帧头
        /// </summary>
        private const int Header = 0xAA;

        /// <summary>
        /// 组帧：帧头、指令号、参数，每字节两位十六进制
        /// </summary>
        private static byte[] Frame(int id, params int[] data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Header.ToString("X2"));
            sb.Append(id.ToString("X2"));
            foreach (int b in data)
            {
                sb.Append((b & 0xFF).ToString("X2"));
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// 分钟数按两个十进制字节：百位以上、个十位
        /// </summary>
        private static byte[] TimeFrame(int id, int minutes)
        {
            return Frame(id, minutes / 100, minutes % 100);
        }
        #endregion

        #region 锁机与授时
        public static byte[] dolock() { return Frame(0x01); }
        public static byte[] admin_settime(int minutes) { return TimeFrame(0x02, minutes); }
        public static byte[] remind_settime(int minutes) { return TimeFrame(0x03, minutes); }
        public static byte[] unIntelligentLock() { return Frame(0x04); }
        public static byte[] unIntelligentUnlock() { return Frame(0x05); }
        public static byte[] unlock() { return Frame(0x06); }
        #endregion

        #region 查询
        public static byte[] query() { return Frame(0x08); }
        public static byte[] historical_info() { return Frame(0x0D); }
        public static byte[] historical_clear() { return Frame(0x0E); }
        public static byte[] historical_fault() { return Frame(0x0F); }
        #endregion

        #region 应答
        public static byte[] fault_handle() { return Frame(0x0A); }
        public static byte[] unlock_receive() { return Frame(0x14); }
        public static byte[] lock_receive() { return Frame(0x15); }
        public static byte[] call_receive() { return Frame(0x16); }
        public static byte[] host_handle() { return Frame(0x17); }
        #endregion

        #region 其他
        public static byte[] set_password(int password)
        {
            return Frame(0x09, password >> 24, password >> 16, password >> 8, password);
        }

        /// <summary>
        /// 写封签号：21 字节
        /// </summary>
        public static byte[] verify(int[] seal21)
        {
            return Frame(0x0B, seal21);
        }

        public static byte[] anti_cheating() { return Frame(0x0C); }
        public static byte[] call() { return Frame(0x10); }
        public static byte[] clear_host() { return Frame(0x18); }
        #endregion
    }
}
