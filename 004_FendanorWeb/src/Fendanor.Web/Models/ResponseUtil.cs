/*
 * Builds Web API responses whose body is a UTF-8 JSON envelope of code, msg and data, with code 0
 * for success and 1 for failure. The parameterless overloads forward null to their one-argument
 * forms. Those forms fill absent values with empty strings, so the envelope always has all three
 * fields and none of them is null.
 */
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using Fendanor.Utility;

namespace Fendanor.Web.Models {
    /// <summary>
    /// 1 标识请求有Exception
    /// 0 标识成功
    /// </summary>
    public class ResponseUtil {

        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init() {
        }

        /// <summary>
        /// 请求成功
        /// </summary>
        public static HttpResponseMessage Ok() {
            return Ok(null);
        }

        /// <summary>
        /// 请求成功
        /// </summary>
        public static HttpResponseMessage Ok(object obj) {
            var res = new HttpResponseMessage();

            // A null payload becomes an empty string, so clients get data as "" rather than JSON
            // null.
            if (obj == null) {
                res.Content = new StringContent(JsonConvert.SerializeObject(new {
                    code = 0,
                    msg = string.Empty,
                    data = string.Empty
                }), Encoding.UTF8);
            } else {
                res.Content = new StringContent(JsonConvert.SerializeObject(new {
                    code = 0,
                    msg = string.Empty,
                    data = obj
                }), Encoding.UTF8);
            }

            return res;
        }

        /// <summary>
        /// 请求失败
        /// </summary>
        public static HttpResponseMessage Error() {
            return Error(null);
        }

        /// <summary>
        /// 请求失败
        /// </summary>
        public static HttpResponseMessage Error(string msg) {
            if (string.IsNullOrEmpty(msg)) {
                msg = string.Empty;
            }

            var obj = new {
                code = 1,
                msg = msg,
                data = string.Empty
            };

            // The status stays at the HttpResponseMessage default of 200, so callers tell failure
            // apart only by code 1 in the body.
            var res = new HttpResponseMessage() {
                Content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8)
            };

            return res;
        }
    }
}
