/*
 * Asks a remote registration API for this shop's state, sending the shop number, software version
 * and a device id. It turns the JSON reply into a state code, a day count and a message. Any
 * exception gives state 0, days 0 and an empty message.
 */
using System;
using System.Collections.Generic;
using Fendanor.Utility;
using Newtonsoft.Json.Linq;

namespace Fendanor.Data
{
    public class RegisterService
    {
        private UserService userService;
        public RegisterService()
        {
            userService = new UserService();
        }
        public int GetRegState(string shopNum,out int days,out string tipMsg)
        {
            int state = 0;
            days = 0;
            tipMsg = string.Empty;
            try
            {
                Dictionary<string, string> dicSend= new Dictionary<string,string>();
                dicSend.Add("aim", "queryShop");
                dicSend.Add("shopNum", shopNum);
                dicSend.Add("softVersion", ConfigService.SoftVersion);
                dicSend.Add("deviceId", AppUtility.GetSHA1MACAddressList());
                // ApiHost is refreshed from ConfigService before each post, so the request goes to
                // the host configured at call time.
                ApiConfig.ApiHost = ConfigService.ApiHost;
                string result = ApiUtil.BuildPostRequest(dicSend, ConfigService.RegActionName);
                if (result != string.Empty)
                {
                    JObject jsonObject = JObject.Parse(result);
                    // Result "1" carries Data with shopState, and shopDay is read only when the
                    // state is 3. Result "2" only fills tipMsg and leaves state at 0. Other
                    // values, or an empty reply, leave all outputs at their defaults.
                    if (jsonObject["Result"].ToString() == "1")
                    {
                        JToken data = jsonObject["Data"];
                        state = Convert.ToInt32(data["shopState"].ToString());
                        if (state == 3)
                        {
                            days = Convert.ToInt32(data["shopDay"].ToString());
                        }
                    }
                    else if (jsonObject["Result"].ToString() == "2")
                    {
                        JToken data = jsonObject["Message"];
                        if (data != null && data.ToString() != string.Empty)
                        {
                            tipMsg = data.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Resets every output because a failure part-way through parsing could leave state
                // set while days or tipMsg are not.
                state = 0;
                days = 0;
                tipMsg = string.Empty;
                AppUtility.LogError(this.GetType(), ex);
            }
            return state;
        }
    }
}
