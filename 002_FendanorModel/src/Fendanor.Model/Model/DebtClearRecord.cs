using System;

namespace Fendanor.Model
{
    //自定义类
   public class DebtClearRecord
    {

        /// <summary>
        ///  Id
        /// </summary>
        public int id
        { get; set; }


        /// <summary>
        ///  现金
        /// </summary>
        public decimal pay0
        { get; set; }

        /// <summary>
        ///  银行卡
        /// </summary>
        public decimal pay1
        { get; set; }

        /// <summary>
        ///  会员卡
        /// </summary>
        public decimal pay2
        { get; set; }


        /// <summary>
        ///  余额
        /// </summary>
        public decimal pay3
        { get; set; }


        /// <summary>
        ///  团购
        /// </summary>
        public decimal pay4
        { get; set; }


        /// <summary>
        ///  积分
        /// </summary>
        public decimal pay5
        { get; set; }

        /// <summary>
        ///  结算时间
        /// </summary>
        public DateTime time
        { get; set; }


        /// <summary>
        /// 用户编号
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
        /// 收款人
        /// </summary>
        public string userName
        {get;set;}

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName
        { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string cardId
        {get;set;}

    }
}
