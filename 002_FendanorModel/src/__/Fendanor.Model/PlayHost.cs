/*
 * Holds a seating layout for one houseId: four int slots named east, west, south and north, a host
 * flag, the count num and a limitNum status. Every property only stores its field, so the codes
 * described in the doc comments are conventions that this class does not check.
 */
namespace Fendanor.Model
{
    /// <summary>
    /// 玩家摆位信息
    /// </summary>
    public class PlayHost
    {
        private string _houseid;

        public string houseId
        {
            get { return _houseid; }
            set { _houseid = value; }
        }
        private int _east;

        public int east
        {
            get { return _east; }
            set { _east = value; }
        }
        private int _west;

        public int west
        {
            get { return _west; }
            set { _west = value; }
        }
        private int _south;

        public int south
        {
            get { return _south; }
            set { _south = value; }
        }
        private int _north;

        public int north
        {
            get { return _north; }
            set { _north = value; }
        }
        /// <summary>
        /// Any int is accepted, not just 0 and 1, and a fresh instance starts at 0.
        /// </summary>
        private int _host;
        /// <summary>
        /// 坐庄 0位置1为庄
        /// </summary>
        public int host
        {
            get { return _host; }
            set { _host = value; }
        }
        private int _num;
        /// <summary>
        /// 庄的次数
        /// </summary>
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        /// <summary>
        /// Starts at 0, and values outside the documented 0, 1 and 2 are stored without error.
        /// </summary>
        private int _limitnum;
        /// <summary>
        /// 上庄限制，玩家状态1有上庄权限2可坐庄为其他0不能上庄为其他
        /// </summary>
        public int limitNum
        {
            get { return _limitnum; }
            set { _limitnum = value; }
        }
    }
}
