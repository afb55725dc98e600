/*
 * Holds one printer's settings as six plain values: two strings, a flag and three integers. Each
 * value sits in a private field and is exposed through a get/set property that assigns and returns
 * it unchanged. No member validates, converts or links its values. A new instance therefore starts
 * with null strings, false and zeros until a caller sets them.
 */
using System;

namespace Fendanor.Model
{
    public class PrinterModel
    {
        private String _key;
        private String _name;
        private Boolean _enabled;
        private int _width;
        private int _num;
        private int _id;
        /// <summary>
        /// 关键字
        /// </summary>
        public String key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public String name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// 是否允许打印
        /// </summary>
        public Boolean enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        /// <summary>
        /// Any int is accepted here, including zero or negatives, and nothing checks it against the
        /// other fields.
        /// </summary>
        public int width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        public int num
        {
            get
            {
                return _num;
            }
            set
            {
                _num = value;
            }
        }
        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
    }
}
