/*
 * Represents one order with its header values and its list of OrderDetail lines. The constructor
 * creates an empty DetailList, so a new Order can take detail lines at once without a null check.
 * Everything else is a plain get/set over a private field. totalMoney is stored separately and is
 * never computed from DetailList here, so whoever changes the lines must also update it.
 */
using System.Collections.Generic;
using System;

namespace Fendanor.Model
{
    public class Order
    {
        public Order()
        {
            DetailList = new List<OrderDetail>();
        }

        private int _orderId;
        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        private string _orderCode;
        public string orderCode
        {
            get { return _orderCode; }
            set { _orderCode = value; }
        }

        private int _recordId;
        public int recordId
        {
            get { return _recordId; }
            set { _recordId = value; }
        }

        private decimal _totalMoney;
        public decimal totalMoney
        {
            get { return _totalMoney; }
            set { _totalMoney = value; }
        }

        private bool _payState;
        public bool payState
        {
            get { return _payState; }
            set { _payState = value; }
        }

        private DateTime _modifyTime;
        public DateTime modifyTime
        {
            get { return _modifyTime; }
            set { _modifyTime = value; }
        }

        private int _state;
        public int state
        {
            get { return _state; }
            set { _state = value; }
        }

        private List<OrderDetail> _detail;
        /// <summary>
        /// The setter accepts any list, including null, and replaces the one made by the
        /// constructor. Details added to the old list are then no longer part of this order.
        /// </summary>
        public List<OrderDetail> DetailList
        {
            get { return _detail; }
            set { _detail = value; }
        }
        //注释
        private string _remark;
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        //是否修改价格
        private bool _isAlterPrint;
        public bool isAlterPrint
        {
            get { return _isAlterPrint; }
            set { _isAlterPrint = value; }
        }
        //修改价格者
        private string _alterUserId;
        /// <summary>
        /// alterUserId is a string while recordId is an int, and the class does not convert between
        /// the two.
        /// </summary>
        public string alterUserId
        {
            get { return _alterUserId; }
            set { _alterUserId = value; }
        }
    }
}
