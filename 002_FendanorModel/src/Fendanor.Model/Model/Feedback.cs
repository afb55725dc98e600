namespace Fendanor.Model
{
    //栈机反馈类
    public class Feedback
    {

        /// <summary>
        ///　终端编号
        /// </summary>
        public string tmCode
        { get; set; }


        /// <summary>
        /// 命令是否成功
        /// </summary>
        public bool isSuccess
        { get; set; }


        /// <summary>
        /// 是否锁房
        /// </summary>
        public bool isLock
        { get; set; }
    }
}
