namespace Fendanor.Data
{
    /// <summary>
    /// 程序用到的枚举
    /// </summary>
    public class AppEnum
    {
        #region 商品类型
        /// <summary>
        /// 商品出品的打印类型：吧台、厨房
        /// </summary>
        public enum ProductType
        {
            /// <summary>
            /// 吧台
            /// </summary>
            Bar = 1,
            /// <summary>
            /// 厨房
            /// </summary>
            Kitchen = 2
        }
        #endregion
    }

    /// <summary>
    /// 包厢状态（houseinfo.state）：0 空闲，3 故障
    /// </summary>
    public enum HouseState
    {
        /// <summary>
        /// 开房
        /// </summary>
        开房 = 1,
        /// <summary>
        /// 预定
        /// </summary>
        预定 = 2
    }
}
