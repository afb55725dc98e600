using System;

namespace Fendanor.Model
{
    public class Deposit
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public int id
        {get;set;}


        /// <summary>
        /// 开房记录ID
        /// </summary>
        public int recordId
        { get; set; }


        /// <summary>
        /// 预付金额
        /// </summary>
        public decimal  money
        {get;set;}


        /// <summary>
        /// 预付时间
        /// </summary>
        public DateTime time
        {get;set;}


        /// <summary>
        /// 操作人ID
        /// </summary>
        public int userId
        {get;set;}


        /// <summary>
        /// 备注
        /// </summary>
        public string remark
        {get;set;}


        /// <summary>
        /// 客户记录ID
        /// </summary>
        public int houseId
        {get;set;}
    }
}
