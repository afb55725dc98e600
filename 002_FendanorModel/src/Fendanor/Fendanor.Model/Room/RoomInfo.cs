namespace Fendanor.Model
{
    public enum RoomState
    {
        /// <summary>
        /// 正在使用
        /// </summary>
        已开 = 1,
        /// <summary>
        /// 空闲，未开
        /// </summary>
        未开 = 0,
        /// <summary>
        /// 预约
        /// </summary>
        预约 = 2,
        /// <summary>
        /// 维修
        /// </summary>
        维修 = 3
    }

    public enum RoomType
    {
        /// <summary>
        /// 特价包厢
        /// </summary>
        特价包厢 = 0,
        /// <summary>
        /// 小包厢
        /// </summary>
        小包厢 = 1,
        /// <summary>
        /// 中包厢
        /// </summary>
        中包厢 = 2,
        /// <summary>
        /// 大包厢
        /// </summary>
        大包厢 = 3,
        /// <summary>
        /// 豪华包厢
        /// </summary>
        豪华包厢 = 4,
        
    }
}
