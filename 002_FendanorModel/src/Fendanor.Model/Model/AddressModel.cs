namespace Fendanor.Model
{
    //地区类
     public class AddressModel
    {
        public int  no
        { get; set; }

        /// <summary>
        ///　地区名
        /// </summary>
        public string areaname
        { get; set; }

        public int topno {  get; set; }

        /// <summary>
        /// 地区编码  全国　省　　市　　区
        /// </summary>
        public string areacode
        {
            get;
            set;
        }

        /// <summary>
        /// 地区级别  0 全国　１ 省　　２　市　　３ 区
        /// </summary>
        public int arealevel {  get; set; }

        /// <summary>
        /// 星级
        /// </summary>
        public string typename {  get; set; }

        /// <summary>
        /// id
        /// </summary>
        public int id {  get; set; }


    }
}
