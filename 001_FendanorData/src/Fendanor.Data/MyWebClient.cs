/*
 * Extends WebClient so every request it builds carries a timeout set in seconds; GetWebRequest
 * turns Timeout into the milliseconds WebRequest expects, and a Timeout of zero or less keeps the
 * default.
 */
using System;
using System.Net;

namespace Fendanor.Data
{
    /// <summary>
    /// 可设置超时的 WebClient
    /// </summary>
    public class MyWebClient : WebClient
    {
        #region 属性
        /// <summary>
        /// 超时时间（秒）
        /// </summary>
        public int Timeout { get; set; }
        #endregion

        #region 重写
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (Timeout > 0)
            {
                request.Timeout = Timeout * 1000;
            }
            return request;
        }
        #endregion
    }
}
