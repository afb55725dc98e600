using System;

namespace Fendanor.Model
{
    public class DebtRecord
    {

        /// <summary>
        /// 流水号
        /// </summary>
        public int id
        {get;set;}

        /// <summary>
        /// 消费订单号
        /// </summary>
        public int recordId
        {get;set;}


        /// <summary>
        /// 欠单金额
        /// </summary>
        public decimal money
        {get;set;}


        /// <summary>
        /// 欠单时间
        /// </summary>
        public DateTime time
        {get;set;}


        /// <summary>
        /// 操作人Id
        /// </summary>
        public int userId
        {get;set;}


        /// <summary>
        /// 会员Id
        /// </summary>
        public int memberId
        {get;set;}


        /// <summary>
        /// 备注
        /// </summary>
        public string remark
        {get;set;}


        /// <summary>
        /// 操作人姓名
        /// </summary>
        public string userName
        {get;set;}


        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName
        {get;set;}


        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardId
        {get;set;}


        /// <summary>
        /// 收付流水号
        /// </summary>
        public string sno
        { get; set; }


    }
}
