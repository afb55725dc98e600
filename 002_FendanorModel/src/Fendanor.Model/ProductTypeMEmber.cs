/*
 * Holds one pairing of a mtId with a ptId and a decimal discount, plus the two display names
 * ptName and mtName. Every property only stores and returns its backing field, with no validation
 * and no derived value, so whatever is assigned comes back unchanged.
 */
namespace Fendanor.Model
{
    /// <summary>
    /// 会员类型菜式对应关系
    /// </summary>
    public class ProductTypeMember
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _mtid;
        /// <summary>
        /// 会员类型ID
        /// </summary>
        public int mtId
        {
            get { return _mtid; }
            set { _mtid = value; }
        }

        private int _ptid;
        /// <summary>
        /// 菜式类型ID
        /// </summary>
        public int ptId
        {
            get { return _ptid; }
            set { _ptid = value; }
        }

        /// <summary>
        /// Stored as given with no range check, and the class never applies it to any price itself.
        /// </summary>
        private decimal _discount;
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal discount
        {
            get { return _discount; }
            set { _discount = value; }
        }

        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        /// <summary>
        /// ptName and mtName sit beside the ids, and this class does not keep them in step, so a
        /// name can disagree with its id if only one is updated.
        /// </summary>
        private string _ptname;
        public string ptName
        {
            get { return _ptname; }
            set { _ptname = value; }
        }
        private string _mtname;
        /// <summary>
        /// 会员类型
        /// </summary>
        public string mtName
        {
            get { return _mtname; }
            set { _mtname = value; }
        }
    }
}
