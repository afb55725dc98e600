using System;

namespace Fendanor.Model
{
    public class ExchangeRecord
    {

        /// <summary>
        /// 流水号
        /// </summary>
        public int id
        {get;set;}


        /// <summary>
        /// 会员编号
        /// </summary>
        public int  mid
        {get;set;}


        /// <summary>
        /// 会员姓名
        /// </summary>
        public string  memberName
        {get;set;}


        /// <summary>
        /// 增值积分
        /// </summary>
        public decimal score
        {get;set;}


         /// <summary>
         /// 积分备注
         /// </summary>
        public string remark
         {get;set;}

        /// <summary>
        /// 积分时间
        /// </summary>
        public DateTime time
         {get;set;}

        /// <summary>
        /// 兑换人编号
        /// </summary>
        public int userId
         {get;set;}


        /// <summary>
        /// 兑换人姓名
        /// </summary>
        public string userName
         {get;set;}


        /// <summary>
        /// 卡号
        /// </summary>
        public string cardNo
         {get;set;}

        /// <summary>
        /// 类别编号
        /// </summary>
        public string proId
         {get;set;}


        /// <summary>
        /// 类别名称
        /// </summary>
        public string proName
         {get;set;}


        /// <summary>
        /// 兑换数量
        /// </summary>
        public int proNum
         {get;set;}


        /// <summary>
        /// 是否进仓库
        /// </summary>
        public bool isStore
         {get;set;}
    }
}
