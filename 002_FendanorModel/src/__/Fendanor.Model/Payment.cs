/*
 * Represents one payment entry with its time, type id and name, amount, user id and name, and a
 * remark. The fields are declared together at the top and exposed through get/set properties that
 * neither validate nor convert. typeName and userName sit beside their ids, so they can disagree
 * if only one side is updated.
 */
using System;

namespace Fendanor.Model
{
    public class Payment
    {
        private int _id;
        private DateTime _paytime;
        private int _typeid;
        private string _typename;
        private decimal _money;
        private int _userid;
        private string _remark;
        private string _userName;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        public DateTime payTime
        {
            get { return _paytime; }
            set { _paytime = value; }
        }
        public int typeId
        {
            get { return _typeid; }
            set { _typeid = value; }
        }
        public string typeName
        {
            get { return _typename; }
            set { _typename = value; }
        }
        /// <summary>
        /// Being decimal, amounts keep exact fractional cents, and the sign is not checked.
        /// </summary>
        public decimal money
        {
            get { return _money; }
            set { _money = value; }
        }
        public int userId
        {
            get { return _userid; }
            set { _userid = value; }
        }
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }
    }
}
