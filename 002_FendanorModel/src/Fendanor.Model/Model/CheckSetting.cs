namespace Fendanor.Model
{
    //结账设置
    public class CheckSetting
    {

        /// <summary>
        /// //id
        /// </summary>
        public int id
        { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public string  isUse
        { get; set; }

        /// <summary>
        /// 超过多少秒进房算额外消费
        /// </summary>
        public string overMinute
        { get; set; }

    }
}
