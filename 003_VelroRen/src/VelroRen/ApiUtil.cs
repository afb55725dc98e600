/*
 * Turns a caller's parameter dictionary into a signed request for the configured API host and
 * sends it in one of four ways: an auto-submitting HTML form, a url-encoded POST, a GET query
 * string, or a multipart upload carrying one file. Every path first goes through BuildRequestPara,
 * which drops blank values, signs the remaining pairs with the configured key and adds the result
 * as a "sign" entry. Host, key, charset, user agent and timeout are read from ApiConfig's static
 * fields at call time. The three network methods catch every exception, log it through
 * AppUtility.LogError and return an empty string, so an empty result can mean either failure or an
 * empty body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using System.Security.Cryptography;

namespace Fendanor.Utility
{
    public class ApiUtil
    {
        #region 字段

        private static object syncObject = new object();
        #endregion

        #region 私有方法

        /// <summary>
        /// generate Sign
        /// </summary>
        /// <param name="prestr">待签名字符串</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>签名结果</returns>
        public static string Sign(string prestr,string _input_charset)
        {
            // Hashes the text's bytes in the given charset with MD5 and writes each of the 16 hash
            // bytes as two lowercase hex digits, giving 32 characters. A byte of 10 formats as
            // "a", and PadLeft turns it into "0a".
            StringBuilder sb = new StringBuilder(32);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }

            return sb.ToString();
        }

        /// <summary>
        /// 除去数组中的空值
        /// </summary>
        /// <param name="dicArrayPre">过滤前的参数组</param>
        /// <returns>过滤后的参数组</returns>
        public static Dictionary<string, string> FilterPara(Dictionary<string, string> dicArrayPre)
        {
            // Copies into a new dictionary, so the caller's dictionary is left untouched. A value
            // that is empty or only whitespace, such as " ", is dropped, but a kept value keeps
            // its surrounding spaces, so the text that is signed matches the text that is sent. A
            // null value makes Trim throw NullReferenceException.
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> temp in dicArrayPre)
            {
                if (temp.Value.Trim() != "" )
                {

                    dicArray.Add(temp.Key, temp.Value);
                }
            }
            return dicArray;
        }

        /// <summary>
        /// 把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串
        /// </summary>
        /// <param name="dicArray">需要拼接的数组</param>
        /// <returns>拼接完成以后的字符串</returns>
        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            // Joins the pairs in the dictionary's enumeration order, with no sorting or encoding.
            // For {a:1, b:2} this gives "a=1&b=2&", and removing the trailing & leaves "a=1&b=2".
            // An empty dictionary would make Remove(-1, 1) throw; BuildRequestMysign never passes
            // one, because the key entry is present by then.
            StringBuilder prestr = new StringBuilder();
            foreach (KeyValuePair<string, string> temp in dicArray)
            {
                prestr.Append(temp.Key + "=" + temp.Value + "&");
            }

            int nLen = prestr.Length;
            prestr.Remove(nLen - 1, 1);

            return prestr.ToString();
        }

        /// <summary>
        /// 生成要请求的参数数组
        /// </summary>
        /// <param name="sPara">请求前的参数数组</param>
        /// <returns>要请求的参数数组</returns>
        private static Dictionary<string, string> BuildRequestPara(Dictionary<string, string> sPara)
        {
            
            // Signs only when a key is configured and the caller passed at least one parameter;
            // otherwise the caller's own dictionary is returned unfiltered and without a sign.
            // Worked through with key K and {amount:"10", memo:" "}: memo is dropped, the signed
            // text is "amount=10&key=K", and the result is {amount:"10", sign:32 hex chars}. A
            // caller entry named "key" or "sign" with a non-blank value makes Add throw
            // ArgumentException.
            if (!String.IsNullOrEmpty(ApiConfig.Key)&&sPara.Count>0)
            {
                //去掉空值后签名，签名覆盖的就是发送的参数
                sPara = FilterPara(sPara);

                //加入key
                sPara.Add("key", ApiConfig.Key);

                //生成签名
                string mysign = BuildRequestMysign(sPara);

                //key只参与签名，不随请求发送
                sPara.Remove("key");

                //签名结果加入请求提交参数组中
                sPara.Add("sign", mysign);
            }

            return sPara;
        }

        /// <summary>
        /// 生成签名结果
        /// </summary>
        /// <param name="sPara">要签名的数组</param>
        /// <returns>签名结果字符串</returns>
        private static string BuildRequestMysign(Dictionary<string, string> sPara)
        {
            //把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串
            string prestr = CreateLinkString(sPara);

            //把最终的字符串签名，获得签名结果
            string mysign = "";

            //根据配置文件判断签名类型
            switch (ApiConfig.Sign_type)
            {
                // Only this case produces a signature; any other sign type leaves the sign empty.
                // Sign_type has no setter and ApiConfig sets it to MD5, so this case is the one
                // taken.
                case "MD5":
                    //用MD5进行签名
                    mysign = Sign(prestr
                                   , ApiConfig.Input_charset);
                    break;
                default: break;
            }

            return mysign;
        }

        /// <summary>
        /// 生成要请求的参数数组字符串
        /// </summary>
        /// <param name="sParaTemp">请求前的参数数组</param>
        /// <param name="code">字符编码</param>
        /// <returns>要请求的参数数组字符串</returns>
        private static string BuildRequestParaToString(Dictionary<string, string> sParaTemp, Encoding code)
        {
            //生成要请求的参数数组
            Dictionary<string, string> sPara = BuildRequestPara(sParaTemp);

            //把参数组中所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串，并对参数值做urlencode
            string strRequestData = CreateLinkStringUrlencode(sPara, code);

            return strRequestData;
        }

        /// <summary>
        /// 把数组所有元素，按照“参数=参数值”的模式用“&”字符拼接成字符串，并对字符串做urlencode编码
        /// </summary>
        /// <param name="dicArray">需要拼接的数组</param>
        /// <param name="code">字符编码</param>
        /// <returns>拼接完成以后的字符串</returns>
        public static string CreateLinkStringUrlencode(Dictionary<string, string> dicArray, Encoding code)
        {
            // Works like CreateLinkString, but each value goes through UrlEncode while keys are
            // written unchanged: {q:"a b"} in utf-8 gives "q=%61%20%62". Because the length is
            // checked first, an empty dictionary, which BuildRequestPara passes through unsigned,
            // yields an empty string.
            StringBuilder str = new StringBuilder();
             
            foreach (KeyValuePair<string, string> temp in dicArray)
            {
                str.Append(temp.Key + "=" + UrlEncode(temp.Value, code) + "&");
            }

            //去掉最後一個&字符
            int nLen = str.Length;
            if (nLen > 0)
            {
                str.Remove(nLen - 1, 1);
            }

            return str.ToString();
        }

        #endregion

        #region 公用方法

        /// <summary>
        /// 字符串URL编码
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="code">编码</param>
        /// <returns>结果</returns>
        public static string UrlEncode(string str, Encoding code)
        {
            // Percent-encodes every byte, letters and digits included, in lowercase hex, so each
            // byte becomes three characters. For example, byte 5 gives "5" and is padded to "05",
            // and "é" in utf-8 becomes "%c3%a9".
            StringBuilder result = new StringBuilder();

            byte[] bytes = code.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                result.Append("%" + Convert.ToString(bytes[i], 16).PadLeft(2, '0'));
            }
          

            return result.ToString();
        }

        #endregion

        #region 请求发送
      
        /// <summary>
        /// 建立请求，以表单HTML形式构造（默认）
        /// </summary>
        /// <param name="sParaTemp">请求参数数组</param>
        /// <param name="strMethod">提交方式。两个值可选：post、get</param>
        /// <param name="actionName">接口名称</param>
        /// <returns>提交表单HTML文本</returns>
        public static string BuildRequest(Dictionary<string, string> sParaTemp, string strMethod,string actionName)
        {
            //待请求参数数组
            Dictionary<string, string> dicPara = new Dictionary<string, string>();
            dicPara = BuildRequestPara(sParaTemp);

            StringBuilder sbHtml = new StringBuilder();

            // The action URL is ApiHost and actionName joined directly, so one of them must supply
            // the slash between them. The form id must stay equal to the name the script below
            // looks up.
            sbHtml.Append("<form id='easysubmit' name='easysubmit' action='" +ApiConfig.ApiHost+actionName+ "' method='" + strMethod.ToLower().Trim() + "'>");

            foreach (KeyValuePair<string, string> temp in dicPara)
            {
                // Values are HTML-encoded for the attribute; keys are written unchanged.
                sbHtml.Append("<input type='hidden' name='" + temp.Key + "' value='" + WebUtility.HtmlEncode(temp.Value) + "'/>");
            }

            //submit按钮控件请不要含有name属性
            sbHtml.Append("<input type='submit' value='submit' style='display:none;'></form>");

            // The returned markup submits itself as soon as a browser renders it, so it is meant
            // to be written into a page response.
            sbHtml.Append("<script>document.forms['easysubmit'].submit();</script>");

            return sbHtml.ToString();
        }



        /// <summary>
        /// 建立请求，以模拟远程HTTP的POST请求方式构造并获取处理结果
        /// </summary>
        /// <param name="sParaTemp"></param>
        /// <returns></returns>
        public static string BuildPostRequest(Dictionary<string, string> sParaTemp, string actionName)
        {
            string responseString = string.Empty;
            string postUrl = ApiConfig.ApiHost + actionName;

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string strPath = string.Empty;
            try
            {
                // One encoding from ApiConfig is used both to turn the url-encoded body into bytes
                // and to decode the response text.
                Encoding code = Encoding.GetEncoding(ApiConfig.Input_charset);
                strPath = BuildRequestParaToString(sParaTemp, code);
                byte[] data = code.GetBytes(strPath);
                GC.Collect();
                request = (HttpWebRequest)WebRequest.Create(postUrl);
                request.Method = "post";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = ApiConfig.UserAgent;
                // TimeOut is in seconds, so 100 becomes 100,000 milliseconds.
                request.Timeout = ApiConfig.TimeOut * 1000;
                request.KeepAlive = false;
                request.Proxy = null;

                // ContentLength must equal the number of bytes written to the request stream
                // below.
                request.ContentLength = data.Length;
                Stream sw = request.GetRequestStream();
                sw.Write(data, 0, data.Length);
                sw.Close();
                response = (HttpWebResponse)request.GetResponse();
                Stream resStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(resStream, code);
                StringBuilder sbString = new StringBuilder();
                // ReadLine strips line breaks, so the response's lines are joined without them: a
                // body of "a", a line break and "b" comes back as "ab".
                string txtLine = sr.ReadLine();
                while (txtLine != null)
                {
                    sbString.Append(txtLine);
                    txtLine = sr.ReadLine();
                }
                resStream.Close();
                responseString = sbString.ToString();
               
            }
            catch (Exception ex)
            {
                // Any failure, including the WebException that GetResponse throws for an HTTP
                // error status, is logged, and the method then returns the empty string.
                AppUtility.LogError("BuildPostRequest", ex);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }

            }
            return responseString;
        }

        /// <summary>
        /// GET请求
        /// </summary>
        /// <param name="sParaTemp"></param>
        /// <returns></returns>
        public static string BuildGetRequest(Dictionary<string, string> sParaTemp,string actionName)
        {
            string responseString = string.Empty;
            string getUrl = string.Empty;
            string strPath = string.Empty;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                Encoding code = Encoding.GetEncoding(ApiConfig.Input_charset);
                strPath = BuildRequestParaToString(sParaTemp, code);
                // The signed, url-encoded parameters go after a '?', so actionName must not
                // already carry a query string. With no parameters, the URL ends in a bare '?'.
                getUrl = ApiConfig.ApiHost + actionName + "?" + strPath;
                request = (HttpWebRequest)WebRequest.Create(getUrl);
                request.Method = "get";
                request.UserAgent = ApiConfig.UserAgent;
                request.Timeout = ApiConfig.TimeOut * 1000;
                request.KeepAlive = false;
                request.Proxy = null;
                response = (HttpWebResponse)request.GetResponse();
                Stream resStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(resStream, code);
                StringBuilder sbString = new StringBuilder();
                string txtLine;
                while ((txtLine = sr.ReadLine()) != null)
                {
                    sbString.Append(txtLine);
                }
                resStream.Close();
                responseString = sbString.ToString();
            }
            catch (Exception ex)
            {
                AppUtility.LogError("BuildGetRequest", ex);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }

            }
            return responseString;
        }
        

        /// <summary>
        /// 建立请求，以模拟远程HTTP的文件上传请求方式构造并获取处理结果
        /// </summary>
        /// <param name="sParaTemp">请求参数数组</param>
        /// <returns>处理结果</returns>
        public static string BuildRequest(Dictionary<string, string> sParaTemp, string strMethod, string actionName, string fileName, byte[] data, string contentType, int lengthFile)
        {
            string responseString = string.Empty;
            string getUrl = string.Empty;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                // Parameters are signed the same way as in the other paths, but each value goes
                // into its own multipart part without url-encoding.
                Dictionary<string, string> dicPara = BuildRequestPara(sParaTemp);

                getUrl = ApiConfig.ApiHost + actionName;
                request = (HttpWebRequest)WebRequest.Create(getUrl);
                //设置Header的内容
                request.Method = strMethod;
                // The boundary is the current tick count in hex, so it changes from call to call;
                // separater is the delimiter line that opens each part.
                string boundary = DateTime.Now.Ticks.ToString("x");
                string separater = "--" + boundary;
                //重要的是间隔符号separater的正确构建
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Unlike the POST and GET paths, this one sets no Timeout, so HttpWebRequest's
                // default applies, and keep-alive stays on.
                request.KeepAlive = true;
                request.Proxy = null;
                //创建表单第一部分，即字段信息
                StringBuilder fieldBuilder = new StringBuilder();
                foreach (KeyValuePair<string, string> temp in dicPara)
                {
                      fieldBuilder.Append(separater + "\r\nContent-Disposition: form-data; name=\"" + temp.Key + "\"\r\n\r\n" + temp.Value + "\r\n");
                }

                // The file always goes under the form field withhold_file, followed by the
                // caller's file name and content type.
                fieldBuilder.Append(separater + "\r\nContent-Disposition: form-data; name=\"withhold_file\"; filename=\"");
                fieldBuilder.Append(fileName);
                fieldBuilder.Append("\"\r\nContent-Type: " + contentType + "\r\n\r\n");
                string fieldString = fieldBuilder.ToString();

                //把字段信息转化成字节码准备作为流的第一个部分
                Encoding code = Encoding.GetEncoding(ApiConfig.Input_charset);
                byte[] postFieldBytes = code.GetBytes(fieldString);
                byte[] endBoundaryBytes = Encoding.ASCII.GetBytes("\r\n" + separater + "--\r\n");
                //获取Request流的长度
                long length = postFieldBytes.Length + lengthFile + endBoundaryBytes.Length;
                // Only the first lengthFile bytes of data are written, so lengthFile must not
                // exceed data.Length, and the declared length must match what is written. For
                // example, a 200-byte field header, a 1000-byte file and a 15-character boundary
                // (end block 2+2+15+2+2 = 23 bytes) give 1223.
                request.ContentLength = length;

                //创建Request的字节码流
                Stream requestStream = request.GetRequestStream();
                Stream postStream = null;

                //传输表单第一个部分：字段信息
                requestStream.Write(postFieldBytes, 0, postFieldBytes.Length);

                //传输表单第二部分文件流
                requestStream.Write(data, 0, lengthFile);

                //传输表单末尾信息。
                requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);

                //返回处理信息
                response = (HttpWebResponse)request.GetResponse();
                postStream = response.GetResponseStream();
                if (requestStream != null)
                {
                    requestStream.Close();
                }

                StreamReader sr = new StreamReader(postStream, code);
                StringBuilder sbString = new StringBuilder();
                string txtLine;
                while ((txtLine = sr.ReadLine()) != null)
                {
                    sbString.Append(txtLine);
                }

                postStream.Close();
                responseString = sbString.ToString();
            }
            catch (Exception ex)
            {
                AppUtility.LogError("BuildRequest", ex);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }

            }
            return responseString;
        }
        #endregion
    }
}
