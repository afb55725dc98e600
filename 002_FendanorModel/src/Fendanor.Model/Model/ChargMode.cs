namespace Fendanor.Model
{
    /// <summary>
    /// 计费方式类
    /// </summary>
    public class ChargMode
    {
        /// <summary>
        /// id
        /// </summary>
        public int ModeId
        { get; set; }

        /// <summary>
        /// 方式名称
        /// </summary>
        public string ModeName
        { get; set; }

        /// <summary>
        /// 开始时间1
        /// </summary>
        public int TimeStart1
        { get; set; }

        /// <summary>
        /// 结束时间1
        /// </summary>
        public int TimeEnd1
        { get; set; }

        /// <summary>
        /// 开始时间2
        /// </summary>
        public int TimeStart2
        { get; set; }

        /// <summary>
        /// 结束时间2
        /// </summary>
        public int TimeEnd2
        { get; set; }

        /// <summary>
        /// 开始时间3
        /// </summary>
        public int TimeStart3
        { get; set; }

        /// <summary>
        /// 结束时间3
        /// </summary>
        public int TimeEnd3
        { get; set; }

        /// <summary>
        /// 开始时间4
        /// </summary>
        public int TimeStart4
        { get; set; }

        /// <summary>
        /// 结束时间4
        /// </summary>
        public int TimeEnd4
        { get; set; }

        /// <summary>
        /// 价格1【1小时】
        /// </summary>
        public float Price1
        { get; set; }

        /// <summary>
        /// 价格2
        /// </summary>
        public float Price2
        { get; set; }

        /// <summary>
        /// 价格3
        /// </summary>
        public float Price3
        { get; set; }

        /// <summary>
        /// 价格4
        /// </summary>
        public float Price4
        { get; set; }

        /// <summary>
        /// 会员价1
        /// </summary>
        public float PriceMember1
        { get; set; }

        /// <summary>
        /// 会员价2
        /// </summary>
        public float PriceMember2
        { get; set; }

        /// <summary>
        /// 会员价3
        /// </summary>
        public float PriceMember3
        { get; set; }

        /// <summary>
        /// 会员价4
        /// </summary>
        public float PriceMember4
        { get; set; }

        /// <summary>
        /// 赠送时间（分）
        /// </summary>
        public float GiveTime
        { get; set; }

        /// <summary>
        /// 赠送时间2
        /// </summary>
        public float GiveTime2
        { get; set; }

        /// <summary>
        /// 包房最短开房时间1(分钟)
        /// </summary>
        public float minimum1
        { get; set; }

        /// <summary>
        /// 包房最短开房时间2
        /// </summary>
        public float minimum2
        { get; set; }

        /// <summary>
        /// 包房最短开房时间3
        /// </summary>
        public float minimum3
        { get; set; }

        /// <summary>
        /// 包房最短开房时间4
        /// </summary>
        public float minimum4
        { get; set; }

        /// <summary>
        /// 相容计费方式  时间段1
        /// </summary>
        public int IsIncludeHous
        { get; set; }

        /// <summary>
        /// 休息房最低消费
        /// </summary>
         public int IsIncludePro
        { get; set; }

        /// <summary>
        /// 按钟点计费 
        /// </summary>
        public int HoursMode
        { get; set; }


        /// <summary>
        /// 时间段1
        /// </summary>
        public int Minute1
        { get; set; }

        /// <summary>
        /// 时间段2
        /// </summary>
        public int Minute2
        { get; set; }

        /// <summary>
        /// 时间段3
        /// </summary>
        public int Minute3
        { get; set; }

        /// <summary>
        /// 免费时间1
        /// </summary>
        public int FreeTime1
        { get; set; }

        /// <summary>
        /// 免费时间2
        /// </summary>

        public int FreeTime2
        { get; set; }

        /// <summary>
        /// 免费时间3
        /// </summary>
        public int FreeTime3
        { get; set; }

        /// <summary>
        /// 免费时间4
        /// </summary>
        public int FreeTime4
        { get; set; }

        /// <summary>
        /// 夜加
        /// </summary>
        public float NightMoney
        { get; set; }

        /// <summary>
        /// 开始夜加时间
        /// </summary>
        public int NightMoneyTime1
        { get; set; }

        /// <summary>
        /// 结束夜加时间
        /// </summary>
        public int NightMoneyTime2
        { get; set; }

        /// <summary>
        /// 结束不限最小时计费
        /// </summary>


        public bool IsMinimumEndTime
         { get; set; }

        /// <summary>
        /// 金额封顶1房
        /// </summary>
        public decimal Top1
        { get; set; }

        /// <summary>
        /// 金额封顶2房
        /// </summary>
        public decimal Top2
        { get; set; }

        /// <summary>
        /// 金额封顶3房
        /// </summary>
        public decimal Top3
        { get; set; }

        /// <summary>
        /// 金额封顶4房
        /// </summary>
        public decimal Top4
        { get; set; }

    /// <summary>
    /// 开方策略
    /// </summary>
        public string Modes
        { get; set; }




    }
}
