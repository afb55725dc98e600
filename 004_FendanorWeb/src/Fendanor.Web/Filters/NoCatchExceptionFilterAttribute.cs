/*
 * Logs any exception escaping a Web API action through AppUtility, then replaces the response with
 * ResponseUtil's error envelope carrying a fixed Chinese message.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using Fendanor.Utility;
using Fendanor.Web.Models;

namespace Fendanor.Web.Filters {
    public class NoCatchExceptionFilterAttribute : ExceptionFilterAttribute {
        public override void OnException(HttpActionExecutedContext context) {
            AppUtility.LogError(GetType(), context.Exception);
            context.Response = ResponseUtil.Error("服务器内部错误");
        }
    }
}
