using System;

namespace Fendanor.Model
{
    //客户想拨电话类
    public class CallRecord
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public int id
        { get; set; }

        /// <summary>
        /// 拨打的房间ID string
        /// </summary>
        public string houseId
        { get; set; }

        /// <summary>
        /// 拨打的终端编号
        /// </summary>
        public string tmCode
        { get; set; }

        /// <summary>
        /// 拨叫时间
        /// </summary>
        public DateTime Time
        { get; set; }

        /// <summary>
        /// 改动的用户ID
        /// </summary>
        public int userId
        { get; set; }

        /// <summary>
        /// 拨打的房间ID  由整数变成字符串
        /// </summary>
        public string callHouseId { get; set; }

        /// <summary>
        /// 拨叫消息
        /// </summary>
        public string message
        { get; set; }


    }
}
