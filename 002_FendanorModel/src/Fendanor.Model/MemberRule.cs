/*
 * Describes one member type rule as a mutable data object: id, type name mtName, a product
 * discount, four decimal time values, a remark, an isAll flag and newId. Every property maps
 * directly to a private field with no checks or derived values.
 */
namespace Fendanor.Model
{
    public class MemberRule
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _mtName;
        public string mtName
        {
            get { return _mtName; }
            set { _mtName = value; }
        }
        private decimal _proDiscount;
        /// <summary>
        /// proDiscount is a decimal stored as given. This class does not fix its scale, for example
        /// 0.9 versus 90.
        /// </summary>
        public decimal proDiscount
        {
            get { return _proDiscount; }
            set { _proDiscount = value; }
        }
        private decimal _time1;
        /// <summary>
        /// time1 to time4 are independent decimals that default to 0, and no order among them is
        /// enforced.
        /// </summary>
        public decimal time1
        {
            get { return _time1; }
            set { _time1 = value; }
        }
        private decimal _time2;
        public decimal time2
        {
            get { return _time2; }
            set { _time2 = value; }
        }
        private decimal _time3;
        public decimal time3
        {
            get { return _time3; }
            set { _time3 = value; }
        }
        private decimal _time4;
        public decimal time4
        {
            get { return _time4; }
            set { _time4 = value; }
        }
        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        private bool _isAll;
        public bool isAll
        {
            get { return _isAll; }
            set { _isAll = value; }
        }
        private int _newId;
        /// <summary>
        /// 转为卡后对应的卡的类型
        /// </summary>
        public int newId
        {
            get { return _newId; }
            set { _newId = value; }
        }
    }
}
