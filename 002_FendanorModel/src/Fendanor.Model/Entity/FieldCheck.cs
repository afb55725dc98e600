/*
 * Describes how one data column is shown: the source field it binds to, its heading, whether it
 * appears, its position, width, alignment code, value kind, and whether it is summed or printed.
 * Each property only reads and writes its private backing field, with no validation or change
 * notification. A new instance therefore has null strings, zero integers and false flags until a
 * caller fills it.
 */
namespace Fendanor.Model
{
   public class FieldCheck
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        private string _field;
        public string field
        {
            get { return _field; }
            set { _field = value; }
        }

        /// <summary>
        /// 编写列名
        /// </summary>
        private string _title;
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        private bool _isShow;
        public bool isShow
        {
            get { return _isShow; }
            set { _isShow = value; }
        }
         /// <summary>
         /// 顺序
         /// </summary>
        private int _index;
        /// <summary>
        /// Position is a plain integer. Nothing here rejects negatives or stops two columns from
        /// sharing a value, so the code that sorts these objects must settle any ordering.
        /// </summary>
        public int index
        {
            get { return _index; }
            set { _index = value; }
        }

         /// <summary>
         /// 列宽
         /// </summary>
        private int _width;
        public int width
        {
            get { return _width; }
            set { _width = value; }
        }

         /// <summary>
         /// 字段样式
         /// </summary>
        private int _align;
        /// <summary>
        /// Stored as a raw integer code with no mapping defined in this class. Any value is
        /// accepted, and it is zero when unset.
        /// </summary>
        public int align
        {
            get { return _align; }
            set { _align = value; }
        }

         /// <summary>
         /// 字段类型
         /// </summary>
        private int   _proType;
        public int proType
        {
            get { return _proType; }
            set { _proType = value; }
        }

         /// <summary>
         /// 是否合计
         /// </summary>
        private bool _isTotal;
        public bool isTotal
        {
            get { return _isTotal; }
            set { _isTotal = value; }
        }

         /// <summary>
         /// 是否打印
         /// </summary>
        private bool _isPrint;
        public bool isPrint
        {
            get { return _isPrint; }
            set { _isPrint = value; }
        }
    }
}
