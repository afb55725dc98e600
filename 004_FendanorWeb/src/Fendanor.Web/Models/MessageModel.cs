using System.Web;

namespace Fendanor.Web.Models {
    /// <summary>
    /// 消息model
    /// </summary>
    public class MessageModel {
        /// <summary>
        /// 消息Id
        /// </summary>
        public int msgId { get; set; }

        /// <summary>
        /// 消息data
        /// </summary>
        public object data { get; set; }
    }
}
