/*
 * Links a productId to a matId with the amount matNum, plus the material name and an IsDelete
 * flag. The properties store values unchanged. productId is a string while matId is an int.
 */
namespace Fendanor.Model
{
    /// <summary>
    /// 辅料料所需的原材料列表
    /// </summary>
    public class ProductMaterial
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _productid;
        /// <summary>
        /// 产品ID
        /// </summary>
        public string productId
        {
            get { return _productid; }
            set { _productid = value; }
        }
        private int _matid;
        /// <summary>
        /// 原材料ID
        /// </summary>
        public int matId
        {
            get { return _matid; }
            set { _matid = value; }
        }
        private int _matnum;
        /// <summary>
        /// 数量
        /// </summary>
        public int matNum
        {
            get { return _matnum; }
            set { _matnum = value; }
        }
        private string _matname;
        /// <summary>
        /// 原材料名称
        /// </summary>
        public string matName
        {
            get { return _matname; }
            set { _matname = value; }
        }

        /// <summary>
        /// Defaults to false. Unlike the other properties here, its name begins with a capital
        /// letter.
        /// </summary>
        private bool _isdelete;
        /// <summary>
        /// 是否删除（扣原料辅料原材料）仅在领料出料时有效
        /// </summary>
        public bool IsDelete
        {
            get { return _isdelete; }
            set { _isdelete = value; }
        }

    }
}
