/*
 * Holds the API client's settings in static fields shared by the whole process. The static
 * constructor runs once before first use: it reads the host and key from appSettings through
 * ConfigurationManager, and it fixes the user agent, the utf-8 charset, the MD5 sign type and a
 * 100-second timeout. ApiHost, Key and UserAgent can be reassigned at run time. The rest are
 * read-only, so ApiUtil signs with MD5 on every call.
 */
using System.Configuration;

namespace Fendanor.Utility
{
    public class ApiConfig
    {
        #region Field
        private static string key = "";
        private static string input_charset = "";
        private static string sign_type = "";
        private static string api_host = "";
        private static string user_agent = "";
        private static int timeout = 100;
        #endregion

        #region Constructor
        static ApiConfig()
        {
            // AppSettings returns null for a missing entry, so a missing ApiHost or ApiKey leaves
            // these fields null rather than empty.
            api_host = ConfigurationManager.AppSettings["ApiHost"];
            key = ConfigurationManager.AppSettings["ApiKey"];
            user_agent = "Mozilla/5.0 (Windows NT 6.1; rv:21.0) Gecko/20100101 Firefox/21.0";
            input_charset = "utf-8";
            sign_type = "MD5";
            timeout = 100;

        }
        #endregion

        #region Propertys
        /// <summary>
        /// useRagent
        /// </summary>
        public static string UserAgent
        {
            set { user_agent = value; }
            get { return user_agent; }
        }

        /// <summary>
        /// basePath
        /// </summary>
        public static string ApiHost
        {
            set { api_host = value; }
            get { return api_host; }
        }

        /// <summary>
        /// Key
        /// </summary>
        public static string Key
        {
            set { key = value; }
            get { return key; }
        }

        /// <summary>
        /// Input_charset
        /// </summary>
        public static string Input_charset
        {
            get { return input_charset; }
        }

        /// <summary>
        /// Sign_type
        /// </summary>
        public static string Sign_type
        {
            get { return sign_type; }
        }

        /// <summary>
        /// TimeOut
        /// </summary>
        public static int TimeOut
        {
            get { return timeout; }
        }


        #endregion


    }
}
