/*
 * Describes one material as a mutable record: id, name, pinyin, two unit strings, a type id, a
 * warning-range value and a stock count. Each is a property over a private field with no
 * validation.
 */
namespace Fendanor.Model
{
    public class Material
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _pinyin;
        public string pinyin
        {
            get { return _pinyin; }
            set { _pinyin = value; }
        }
        //单位1
        private string _unit1;
        public string unit1
        {
            get { return _unit1; }
            set { _unit1 = value; }
        }
        //单位2
        private string _unit2;
        public string unit2
        {
            get { return _unit2; }
            set { _unit2 = value; }
        }
        //材料类型
        private int _typeId;
        public int typeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }
        //预警范围
        private string _excLimit;
        /// <summary>
        /// excLimit is a string rather than a number, so its reader must parse any range it holds.
        /// The class accepts any text or null.
        /// </summary>
        public string excLimit
        {
            get { return _excLimit; }
            set { _excLimit = value; }
        }
        //库存
        private int _stor;
        /// <summary>
        /// stor is a plain int and can be set negative. Nothing here compares it with excLimit.
        /// </summary>
        public int stor
        {
            get { return _stor; }
            set { _stor = value; }
        }

    }
}
