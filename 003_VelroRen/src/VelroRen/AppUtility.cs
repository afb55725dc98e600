/*
 * Gathers static helpers used across the program. They cover SHA1 hex hashing; DES encryption of
 * strings and files; log4net wrappers that ApiUtil calls; key/value items in config.xml in the
 * application base folder, under its app and update elements; byte-length padding and cutting
 * under the default code page; a mobile-number pattern; MAC address listings; running one cmd.exe
 * command; numeric-type checks; and color parsing. The string and file cipher methods all build
 * their key and IV from the same two fields through Encoding.Default, so their output decrypts
 * only with those fields and a matching code page. StartCmd reports errors through a static flag
 * that its stderr handler sets.
 */
using System;

using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Data;

using System.Xml;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using log4net;

namespace Fendanor.Utility
{
    public static class AppUtility
    {

        #region 数据加解密类
        /// <summary>
        /// DES needs an 8-byte key and an 8-byte IV, so each of these strings must encode to
        /// exactly 8 bytes under Encoding.Default, or CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private static string key = "test1234";
        private static string iv = "1234test";


        //对一般字符串进行编码
        public static string SHA1Hash(string str)
        {
            SHA1CryptoServiceProvider cryptHandler;
            cryptHandler = new SHA1CryptoServiceProvider();
           
            // BitConverter.ToString gives uppercase byte pairs joined by dashes; removing the
            // dashes leaves 40 uppercase hex characters. The input bytes come from
            // Encoding.Default, so non-ASCII text can hash differently on machines with different
            // code pages.
            string result = BitConverter.ToString(cryptHandler.ComputeHash(Encoding.Default.GetBytes(str)));
            return result.Replace("-", "");
        }

        /// <summary>
        /// 加密数据
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>结果</returns>
        public static string Encrypt(string str)
        {
            // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the output is a
            // whole number of 8-byte blocks. A 5-byte input gives 8 bytes, which is 12 Base64
            // characters; an 8-byte input gains a full padding block, giving 16 bytes and 24
            // characters.
            byte[] bKey = Encoding.Default.GetBytes(key);
            byte[] bIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            using (System.IO.MemoryStream mStream = new System.IO.MemoryStream())
            {
                byte[] byt = Encoding.Default.GetBytes(str);
                try
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write))
                    {
                        cStream.Write(byt, 0, byt.Length);
                        cStream.FlushFinalBlock();
                    }
                    return Convert.ToBase64String(mStream.ToArray());
                }
                catch
                {
                    // Encryption failures give an empty string instead of an exception; a null str
                    // throws in GetBytes before the try is reached.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>结果</returns>
        public static string Decrypt(string str)
        {
            byte[] bKey = Encoding.Default.GetBytes(key);
            byte[] bIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

            using (System.IO.MemoryStream mStream = new MemoryStream())
            {
                // FromBase64String runs outside the try, so malformed Base64 throws
                // FormatException to the caller, while a wrong key or bad padding fails inside the
                // try and returns an empty string.
                byte[] byt = Convert.FromBase64String(str);
                try
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(bKey, bIV), CryptoStreamMode.Write))
                    {
                        cStream.Write(byt, 0, byt.Length);
                        cStream.FlushFinalBlock();
                    }

                    return Encoding.Default.GetString(mStream.ToArray());
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="sourceFile">源文件地址</param>
        /// <param name="destFile">目的文件地址</param>
        public static void EncryptFile(string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile))
            {
                return;
            }

            byte[] bKey = Encoding.Default.GetBytes(key);
            byte[] bIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

            // The whole source is read into memory before the destination is opened with
            // FileMode.Create, which is what lets the one-argument overload overwrite the source
            // with its own ciphertext.
            byte[] byt = File.ReadAllBytes(sourceFile);

            using (FileStream fStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cStream = new CryptoStream(fStream, dCSP.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write))
                    {
                        cStream.Write(byt, 0, byt.Length);
                        cStream.FlushFinalBlock();
                    }
                }
                catch
                {
                    // Errors are swallowed here; by then the destination has already been created
                    // or truncated, so it may be left empty or partial.
                    return;
                }
                finally
                {
                    fStream.Close();
                }
            }
        }

        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="sourceFile">源文件地址</param>
        public static void EncryptFile(string sourceFile)
        {
            EncryptFile(sourceFile, sourceFile);
        }

        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="sourceFile">源文件地址</param>
        /// <param name="destFile">目的文件地址</param>
        public static void DecryptFile(string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile))
            {
                return;
            }

            byte[] bKey = Encoding.Default.GetBytes(key);
            byte[] bIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

            byte[] byt = File.ReadAllBytes(sourceFile);

            //先解密到内存，成功后才写目的文件，解密失败时源文件（原地解密时即目的文件）保持不变
            using (MemoryStream mStream = new MemoryStream())
            {
                try
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(bKey, bIV), CryptoStreamMode.Write))
                    {
                        cStream.Write(byt, 0, byt.Length);
                        cStream.FlushFinalBlock();
                        // The file is written only after FlushFinalBlock has removed the padding.
                        // A wrong key or corrupt input throws at that point, and since there is no
                        // catch, the exception reaches the caller.
                        File.WriteAllBytes(destFile, mStream.ToArray());
                    }
                }
                finally
                {
                    mStream.Close();
                }
            }
        }

        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="sourceFile">源文件地址</param>
        public static void DecryptFile(string sourceFile)
        {
            DecryptFile(sourceFile, sourceFile);
        }
        #endregion

        #region 通用方法
        public static string TrimAll(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return str;
            }

            // \s matches spaces, tabs and line breaks anywhere in the string, so " a b\t" becomes
            // "ab"; null and empty input are returned unchanged.
            return System.Text.RegularExpressions.Regex.Replace(str, @"\s", string.Empty);
        }

        /// <summary>
        /// The logger is looked up by type or by name, and the entry holds only the message and
        /// stack trace joined by a line break; inner exceptions are not written.
        /// </summary>
        public static void LogError(Type t, Exception e)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Error(String.Format("{0}\r\n{1}", e.Message, e.StackTrace));
        }

        public static void LogError(String t, Exception e)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Error(String.Format("{0}\r\n{1}", e.Message, e.StackTrace));
        }

        public static void LogInfo(String t, string m)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Info(m);
        }

        public static void LogInfo(Type t, string m)
        {
            ILog logger = LogManager.GetLogger(t);
            logger.Info(m);
        }

        public static string ReadAppConfig(string key)
        {
            String value = String.Empty;

            try
            {
                string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"config.xml";
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external references in the document, such as DTDs or
                // external entities, are not fetched.
                doc.XmlResolver = null;
                doc.Load(path);
                XmlElement root = doc.DocumentElement;
                XmlNodeList nodeList = root.GetElementsByTagName("app");
                // Searches only the children of the first app element, comparing keys
                // case-insensitively and stopping at the first match: an item with key Port and
                // value 80 is found by ReadAppConfig("port"). A missing file, no app element, or a
                // child without key or value attributes (a comment node's Attributes is null)
                // throws inside the try, is logged, and gives an empty string.
                foreach (XmlNode node in nodeList[0].ChildNodes)
                {
                    if (node.Attributes["key"].Value.ToLower() == key.ToLower())
                    {
                        value = node.Attributes["value"].Value;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ReadAppConfig", ex);
                return String.Empty;
            }

            return value;
        }

        public static void WriteAppConfig(string key, string value)
        {
            try
            {
                string configPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"config.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(configPath);
                XmlElement root = doc.DocumentElement;
                XmlNodeList nodeList = root.GetElementsByTagName("app");
                bool isExit = false;
                // Updates the first matching item under the first app element, or appends a new
                // item element with key and value as passed. The file is saved only when an app
                // element exists, and failures are logged under the name AppUtility without
                // reaching the caller.
                if (nodeList != null && nodeList.Count > 0)
                {
                    foreach (XmlNode node in nodeList[0].ChildNodes)
                    {
                        if (node.Attributes["key"].Value.ToLower() == key.ToLower())
                        {
                            node.Attributes["value"].Value = value;
                            isExit = true;
                            break;
                        }
                    }

                    if (!isExit)
                    {
                        XmlNode newNode = doc.CreateNode(XmlNodeType.Element, "item", null);
                        XmlAttribute keyAttr = doc.CreateAttribute("key");
                        keyAttr.Value = key;
                        XmlAttribute valueAttr = doc.CreateAttribute("value");
                        valueAttr.Value = value;
                        newNode.Attributes.Append(keyAttr);
                        newNode.Attributes.Append(valueAttr);
                        nodeList[0].AppendChild(newNode);
                    }

                    doc.Save(configPath);
                }
            }
            catch (Exception ex)
            {
                LogError("AppUtility", ex);
            }

        }

        /// <summary>
        /// read program version information
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string ReadUpdateConfig(string key)
        {
            // Uses the same lookup as ReadAppConfig, but under the first update element and with
            // no try: a missing file or malformed XML throws to the caller, while a missing update
            // element or an unknown key gives an empty string.
            string configPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configPath);
            XmlElement root = doc.DocumentElement;
            XmlNodeList nodeList = root.GetElementsByTagName("update");
            string value = string.Empty;
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList[0].ChildNodes)
                {
                    if (node.Attributes["key"].Value.ToLower() == key.ToLower())
                    {
                        value = node.Attributes["value"].Value;
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// write program version information
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void WriteUpdateConfig(string key, string value)
        {
            string configPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"config.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configPath);
            XmlElement root = doc.DocumentElement;
            XmlNodeList nodeList = root.GetElementsByTagName("update");
            // Only changes an item that already exists. An unknown key adds nothing, though the
            // file is still saved, and errors are not caught.
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList[0].ChildNodes)
                {
                    if (node.Attributes["key"].Value.ToLower() == key.ToLower())
                    {
                        node.Attributes["value"].Value = value;
                        break;
                    }
                }
                doc.Save(configPath);
            }
        }

        /// <summary>
        /// 字符串补齐空格
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="length">长度</param>
        /// <param name="direction">补齐方式：0：向右补，1：向左补</param>
        /// <param name="paddingStr">补齐的字符</param>
        /// <returns>结果</returns>
        public static string Align(string str, int length, int direction = 0, char paddingStr = ' ')
        {
            // Lengths are counted in Encoding.Default bytes, not characters. A string that is too
            // long loses one character at a time from the end until it fits: if character c takes
            // two bytes, Align(c, 1) removes c and then pads one space.
            int strLen = System.Text.Encoding.Default.GetByteCount(str);
            while (strLen > length)
            {
                str = str.Substring(0, str.Length - 1);
                strLen = System.Text.Encoding.Default.GetByteCount(str);
            }

            if (strLen < length)
            {
                if (direction == 0)
                {
                    // A whitespace padding character is replaced by the default space, so a tab
                    // requested as padding still pads with spaces. direction 0 pads on the right;
                    // any other value pads on the left.
                    if (paddingStr.ToString().Trim() == string.Empty)
                    {
                        str = str + string.Empty.PadRight(length - strLen);
                    }
                    else
                    {
                        str = str + string.Empty.PadRight(length - strLen, paddingStr);
                    }
                }
                else
                {
                    if (paddingStr.ToString().Trim() == string.Empty)
                    {
                        str = string.Empty.PadLeft(length - strLen) + str;
                    }
                    else
                    {
                        str = string.Empty.PadLeft(length - strLen, paddingStr) + str;
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// 字符串截取指定位数
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="length">长度</param>
        /// <returns>结果</returns>
        public static string Cut(string str, int length)
        {
            // Uses the same byte-based trimming as Align, without padding. A negative length keeps
            // trimming past the empty string, at which point Substring throws
            // ArgumentOutOfRangeException.
            int strLen = System.Text.Encoding.Default.GetByteCount(str);
            while (strLen > length)
            {
                str = str.Substring(0, str.Length - 1);
                strLen = System.Text.Encoding.Default.GetByteCount(str);
            }

            return str;
        }

        /// <summary>
        /// 是否有效的手机号码
        /// </summary>
        /// <param name="str">匹配字符</param>
        /// <returns>是否</returns>
        public static bool ValidMobile(string str)
        {
            // Accepts exactly 11 digits that start with 1 followed by 3, 5 or 8: 13812345678
            // passes, while 14712345678 and 1381234567 fail. A null str makes Regex.IsMatch throw.
            return Regex.IsMatch(str, @"^[1][358]\d{9}$");
        }
        #endregion

        #region cmd通用方法
        /// <summary>
        /// 获取设备的MAC地址
        /// </summary>
        /// <returns></returns>
        public static String GetMACAddress()
        {
            String macAddress = String.Empty;
            NetworkInterface[] net = NetworkInterface.GetAllNetworkInterfaces();

            // Takes the first interface, in GetAllNetworkInterfaces order, whose physical address
            // is not empty; PhysicalAddress.ToString gives hex digits with no separators. If no
            // interface has an address, it returns an empty string.
            foreach (NetworkInterface network in net)
            {
                String tempAdress = network.GetPhysicalAddress().ToString();
                if (tempAdress != String.Empty)
                {
                    macAddress = tempAdress;
                    break;
                }
            }
            return macAddress;
        }

        /// <summary>
        /// 获取所有网卡的MAC地址，仅适用于XP及其以上的操作系统
        /// </summary>
        /// <returns></returns>
        public static String GetMACAddressList()
        {
            StringBuilder macAddress = new StringBuilder();
            NetworkInterface[] net = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface network in net)
            {
                String tempAdress = network.GetPhysicalAddress().ToString();
                if (tempAdress != String.Empty)
                {
                    macAddress.Append(tempAdress).Append(",");
                }
            }

            // Addresses were each followed by a comma, so the last comma is cut off: two adapters
            // give "A,B", and none gives an empty string.
            String addressStr = macAddress.ToString();
            if (addressStr.Length > 0)
            {
                addressStr = addressStr.Substring(0, addressStr.Length - 1);
            }
            return addressStr;
        }

        /// <summary>
        /// 获取所有网卡的加密MAC地址，仅适用于XP及其以上的操作系统
        /// </summary>
        /// <returns></returns>
        public static String GetSHA1MACAddressList()
        {
            StringBuilder macAddress = new StringBuilder();
            NetworkInterface[] net = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface network in net)
            {
                String tempAdress = network.GetPhysicalAddress().ToString();
                if (tempAdress != String.Empty)
                {
                    // Each address is hashed separately, so every entry is a 40-character SHA1Hash
                    // result.
                    macAddress.Append(SHA1Hash(tempAdress)).Append(",");
                }
            }

            String addressStr = macAddress.ToString();
            if (addressStr.Length > 0)
            {
                addressStr = addressStr.Substring(0, addressStr.Length - 1);
            }
            return addressStr;
        }

        /// <summary>
        /// 获取系统的MAC列表,兼容 Vista/Win7/Win8 使用XP及其以下操作系统不要使用此方法
        /// </summary>
        /// <returns></returns>
        public static List<string> GetMacByNetworkInterface()
        {
            List<string> list = new List<string>();
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in nis)
            {
                // Unlike the methods above, interfaces with no physical address are kept, as empty
                // strings.
                list.Add(ni.GetPhysicalAddress().ToString());
            }

            return list;
        }

        public static bool StartCmd(string path, string cmd, bool isWait)
        {
            try
            {
                // Resets the static flag that p_ErrorDataReceived sets; the flag is shared by
                // every call, including calls that overlap.
                _isCmdErrored = false;
                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = "cmd.exe";
                start.UseShellExecute = false;
                start.RedirectStandardInput = true;
                start.RedirectStandardError = true;
                start.RedirectStandardOutput = true;
                start.CreateNoWindow = true;
                start.WindowStyle = ProcessWindowStyle.Hidden;

                if (!String.IsNullOrEmpty(path))
                {
                    start.WorkingDirectory = path;
                }

                Process p = Process.Start(start);
                // The command is typed into the shell's standard input and followed by exit, so
                // cmd.exe ends after running it instead of waiting for more input.
                p.StandardInput.WriteLine(cmd);
                p.StandardInput.WriteLine("exit");
                // Standard error is read asynchronously, and any line containing ERROR
                // (case-sensitive) sets the flag.
                p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
                p.BeginErrorReadLine();
                // With isWait false, the method returns true at once without knowing the outcome.
                // With isWait true, it waits for the shell to exit and returns false if any stderr
                // line contained ERROR.
                if (isWait)
                {
                    p.WaitForExit();
                    p.Close();
                }
                else
                {
                    return true;
                }

                return _isCmdErrored == false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static bool _isCmdErrored = false;
        static void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                if (e.Data.IndexOf("ERROR") > -1)
                {
                    _isCmdErrored = true;
                }
            }
        }

        static void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
            }

        }

        /// <summary>  
        /// 判断一个类型是否为数字类型  
        /// </summary>  
        /// <param name="dataType"></param>  
        /// <returns></returns>  
        public static bool IsNumeric(Type dataType)
        {
            // Decided by TypeCode. Char and Boolean are excluded, and Nullable types report Object
            // and give false. An enum reports its underlying integer code, so enum types count as
            // numeric here, unlike in IsNumericType.
            switch (Type.GetTypeCode(dataType))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 检查一个类型是否是数值类型
        /// </summary>
        /// <param name="t">要检查的类型</param>
        /// <returns></returns>
        public static bool IsNumericType(Type t)
        {
            // Counts decimal plus primitive value types that are not enums. IsPrimitive is also
            // true for bool, char, IntPtr and UIntPtr, so those pass here although IsNumeric
            // rejects them.
            return (Type.GetTypeCode(t) == TypeCode.Decimal) || (t.IsPrimitive && t.IsValueType && !t.IsEnum);
        }

        /// <summary>
        /// 检查一个类型是否是可空的数值类型
        /// </summary>
        /// <param name="t">要检查的类型</param>
        /// <returns></returns>
        public static bool IsNullableNumericType(Type t)
        {
            // int? and decimal? give true, while plain int gives false, since only a constructed
            // Nullable<> is unwrapped and its argument checked.
            return t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)) ? IsNumericType(t.GetGenericArguments()[0]) : false;
        }

        /// <summary>
        /// 颜色转换
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static System.Drawing.Color GetColor(string color)
        {
            int red;
            int green;
            int blue = 0;

            // After a leading # and the letters g to z are removed, three hex digits are each
            // doubled and six are read in pairs. So f80 becomes ff, 88, 00 (red 255, green 136,
            // blue 0), and 1e90ff gives 30, 144, 255. Any other length is passed to Color.FromName
            // with the filtered string.
            color = color.TrimStart('#');
            color = Regex.Replace(color.ToLower(), "[g-zG-Z]", "");
            switch (color.Length)
            {
                case 3:
                    char[] cc = color.ToCharArray();
                    red = Convert.ToInt32(cc[0].ToString() + cc[0].ToString(), 16);
                    green = Convert.ToInt32(cc[1].ToString() + cc[1].ToString(), 16);
                    blue = Convert.ToInt32(cc[2].ToString() + cc[2].ToString(), 16);
                    return System.Drawing.Color.FromArgb(red, green, blue);
                case 6:
                    char[] c = color.ToCharArray();
                    red = Convert.ToInt32(c[0].ToString() + c[1].ToString(), 16);
                    green = Convert.ToInt32(c[2].ToString() + c[3].ToString(), 16);
                    blue = Convert.ToInt32(c[4].ToString() + c[5].ToString(), 16);
                    return System.Drawing.Color.FromArgb(red, green, blue);
                default:
                    break;
            }

            return System.Drawing.Color.FromName(color);
        }
        #endregion
    }
}
