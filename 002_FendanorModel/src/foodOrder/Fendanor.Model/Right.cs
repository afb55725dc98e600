/*
 * Holds one permission entry: a row id, a permission number, its name and a flag marking whether
 * it has been assigned. Each property just stores and returns its field.
 */
using System;

namespace Fendanor.Model
{
    /// <summary>
    /// 权限
    /// </summary>
    public class Right
    {
        private int _id;
        /// <summary>
        /// id and rightId are separate ints, and nothing here ties one to the other.
        /// </summary>
        private int _rightId;
        private String _rightName;
        private bool _isBack;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 权限编号
        /// </summary>
        public int rightId
        {
            get { return _rightId; }
            set { _rightId = value; }
        }
        /// <summary>
        /// 权限名
        /// </summary>
        public String rightName
        {
            get { return _rightName; }
            set { _rightName = value; }
        }
        /// <summary>
        /// 是否已分配
        /// </summary>
        public bool isBack
        {
            get { return _isBack; }
            set { _isBack = value; }
        }
    }
}
