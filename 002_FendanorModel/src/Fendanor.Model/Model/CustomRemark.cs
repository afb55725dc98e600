namespace Fendanor.Model
{
    //常用备注类
    public class CustomRemark
    {
        /// <summary>
        /// //id
        /// </summary>
        public int id
        { get; set; }

        /// <summary>
        /// 备注名
        /// </summary>

        public string remark
        { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public string pinyin
        { get; set; }


    }
}
