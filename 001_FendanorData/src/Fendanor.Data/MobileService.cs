/*
 * Synchronises members, house status and consumption records between the local store and two
 * remote HTTP services: the member sync server and the mobile host. Each remote call builds a
 * string dictionary and sets the shared static ApiConfig.ApiHost right before posting with
 * ApiUtil.BuildPostRequest. It then parses the JSON reply, where a "Result" of "1" means success.
 * Member calls are skipped when ConfigService.MemberSyncEnabled is off, retry up to three failed
 * attempts, and write downloaded members into the local MemberService through FillMember. House
 * status is pushed on a background thread, and the two record queries make a single paged request
 * each.
 */
using Fendanor.Model;
using Fendanor.Utility;
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fendanor.Data
{
    /// <summary>
    /// 与手机端的接口
    /// </summary>
    public class MobileService
    {
        /// <summary>
        /// Used only by DoUpdateHouse to look up a house's reservation when its state is 2.
        /// </summary>
        private ReserveService reseService;

        /// <summary>
        /// Supplies the order and its detail lines whose prices and counts DoUpdateHouse sends to
        /// the mobile host.
        /// </summary>
        private OrderService orderService;

        /// <summary>
        /// Resolves the member type id and the per-type product price used to total a house's order
        /// in DoUpdateHouse.
        /// </summary>
        private MemberRuleService memberRuleService;

        /// <summary>
        /// Local member store: gives ids by card number, records the upload state, and upserts or
        /// deletes downloaded members.
        /// </summary>
        private MemberService memberService;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MobileService()
        {
            reseService = new ReserveService();
            orderService = new OrderService();
            memberRuleService = new MemberRuleService();
            memberService = new MemberService();
        }

        /// <summary>
        /// 修改房源状态（后台线程）
        /// </summary>
        /// <param name="house">房源对象</param>
        public void UpdateHouse(HouseInfo house)
        {
            // The caller gets no result; success or failure is only visible through the error log
            // written by DoUpdateHouse. As a background thread it does not keep the process alive,
            // so an upload still running at exit can be cut off.
            Thread thread = new Thread(DoUpdateHouse);
            thread.IsBackground = true;
            thread.Start(house);
        }

        /// <summary>
        /// 信息上传
        /// </summary>
        /// <param name="member">会员信息</param>
        /// <returns>是否上传成功</returns>
        public bool UploadMember(Member member)
        {
            // Starts as true so that a disabled sync counts as success; UploadAllMember then also
            // reports true.
            bool flag = true;
            if (!ConfigService.MemberSyncEnabled)
            {
                return flag;
            }

            try
            {
                // Every required field is converted with ToString, so a null member, card number,
                // password, name or date throws here; the catch below logs it and returns false.
                // mobile and remark are passed through unchanged.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);
                dic.Add("cardNo", member.cardNo.ToString());
                dic.Add("pwd", member.pwd.ToString());
                dic.Add("name", member.name.ToString());
                dic.Add("gender", member.gender.ToString());
                dic.Add("birthday", member.birthday.ToString("yyyy-MM-dd HH:mm:ss"));
                dic.Add("level", member.level.ToString());
                dic.Add("mobile", member.mobile);
                dic.Add("score", member.score.ToString());
                dic.Add("regTime", member.regTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // Optional dates are sent as an empty string when absent; present dates use the
                // same "yyyy-MM-dd HH:mm:ss" format as the other dates.
                dic.Add("overTime", member.overTime.HasValue ? member.overTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty);
                dic.Add("consumeMoney", member.consumeMoney.ToString());
                dic.Add("lastConsumeTime", member.lastConsumeTime.HasValue ? member.lastConsumeTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty);
                dic.Add("state", member.state.ToString());
                dic.Add("money", member.money.ToString());
                dic.Add("isDebt", member.isDebt ? "1" : "0");
                dic.Add("debtMoney", member.debtMoney.ToString());
                dic.Add("remark", member.remark);

                // flag is reset to false so that using up all retries without a "1" result returns
                // false.
                int retryCount = 0;
                flag = false;
                do
                {
                    // The host is a shared static setting that other calls also change, so it is
                    // assigned again on every attempt, immediately before the post.
                    ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                    string aim = "member/add.php";
                    // A positive local id means the member is already known and goes to the modify
                    // endpoint; otherwise the add endpoint is used.
                    if (member.id > 0)
                    {
                        aim = "member/mod.php";
                    }
                    string retVal = ApiUtil.BuildPostRequest(dic, aim);
                    string retCode = string.Empty;
                    // An empty response leaves retCode empty, which counts as a failed attempt. A
                    // non-JSON body makes JObject.Parse throw instead, and the catch ends all
                    // retries.
                    if (retVal != string.Empty)
                    {
                        JObject jsonObj = JObject.Parse(retVal);
                        retCode = jsonObj["Result"].ToString();
                    }

                    // continue in a do-while jumps to the condition, so after the third failure
                    // retryCount is 3 and the loop ends: at most three posts.
                    if (retCode != "1")
                    {
                        retryCount++;
                        continue;
                    }

                    flag = true;
                    // Only after the server confirms is the local row for this card marked as
                    // uploaded (state 1).
                    memberService.UpdateMemberUploadState(1, member.cardNo);
                    break;
                } while (retryCount < 3);
            }
            catch (Exception ex)
            {
                flag = false;
                AppUtility.LogError(GetType(), ex);
            }

            return flag;
        }

        /// <summary>
        /// 查询信息
        /// </summary>
        /// <param name="cardNo">卡号</param>
        /// <returns>会员信息</returns>
        public Member GetMember(string cardNo)
        {
            // The result is null when sync is off, after three failed attempts, on any exception,
            // or when the reply has no "Data" key. It is an empty Member (cardNo null) when Data
            // is present but empty. GetAndUpdateMember relies on that difference.
            Member member = null;
            if (!ConfigService.MemberSyncEnabled)
            {
                return member;
            }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);
                dic.Add("cardNo", cardNo);

                int retryCount = 0;
                do
                {
                    ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                    string aim = "member/que.php";
                    string retVal = ApiUtil.BuildPostRequest(dic, aim);
                    string retCode = string.Empty;
                    JToken objData = null;
                    if (retVal != string.Empty)
                    {
                        JObject jsonObj = JObject.Parse(retVal);
                        retCode = jsonObj["Result"].ToString();
                        if (retCode == "1")
                        {
                            objData = jsonObj["Data"];
                        }
                    }

                    if (retCode != "1")
                    {
                        retryCount++;
                        continue;
                    }

                    //retCode为1成功
                    if (objData != null)
                    {
                        member = new Member();
                        if (objData.HasValues)
                        {
                            // Only the first element of Data is mapped; any further entries are
                            // ignored.
                            member = this.FillMember(objData[0]);
                        }
                    }
                    break;
                } while (retryCount < 3);
            }
            catch (Exception ex)
            {
                member = null;
                AppUtility.LogError(GetType(), ex);
            }

            return member;
        }

        /// <summary>
        /// 会员信息类
        /// </summary>
        /// <param name="item">会员信息</param>
        /// <returns>会员对象</returns>
        private Member FillMember(JToken item)
        {
            // Maps one server JSON object onto a Member. Each required key is read with ToString,
            // so a missing key throws; numeric and date fields go through Convert, so malformed
            // text throws FormatException. These exceptions are not caught here and end up in the
            // caller's catch.
            Member member = new Member();
            member.cardNo = item["cardNo"].ToString();
            // The id comes from the local database by card number rather than from the server, so
            // it reflects whether this card is already stored locally.
            member.id = this.memberService.GetMemberIdByCardNo(member.cardNo);
            member.pwd = item["pwd"].ToString();
            member.name = item["name"].ToString();
            member.gender = Convert.ToInt32(item["gender"].ToString());
            member.birthday = Convert.ToDateTime(item["birthday"].ToString());
            member.level = Convert.ToInt32(item["level"].ToString());
            member.mobile = item["mobile"].ToString();
            member.score = Convert.ToInt32(item["score"].ToString());
            member.regTime = Convert.ToDateTime(item["regTime"].ToString());
            member.consumeMoney = Convert.ToDecimal(item["consumeMoney"].ToString());
            // Optional date: left unset when the key is missing, blank, or the text starts with
            // "0" (for example an all-zero date), so it never reaches Convert.ToDateTime.
            if (item["lastConsumeTime"] != null
                && item["lastConsumeTime"].ToString().Trim() != string.Empty
                && !item["lastConsumeTime"].ToString().StartsWith("0"))
            {
                member.lastConsumeTime = Convert.ToDateTime(item["lastConsumeTime"].ToString());
            }

            if (item["overTime"] != null
                && item["overTime"].ToString().Trim() != string.Empty
                && !item["overTime"].ToString().StartsWith("0"))
            {
                member.overTime = Convert.ToDateTime(item["overTime"].ToString());
            }

            member.state = Convert.ToInt32(item["state"].ToString());
            member.money = Convert.ToDecimal(item["money"].ToString());
            member.isDebt = item["isDebt"].ToString() == "1";
            member.debtMoney = Convert.ToDecimal(item["debtMoney"].ToString());
            // isNum, num and header are only assigned when present and non-blank; otherwise the
            // Member keeps its default values.
            if (item["isNum"] != null
                && item["isNum"].ToString().Trim() != string.Empty)
            {
                member.isNum = item["isNum"].ToString() == "1";
            }

            if (item["num"] != null
                && item["num"].ToString().Trim() != string.Empty)
            {
                member.num = Convert.ToInt32(item["num"].ToString());
            }

            if (item["header"] != null
                && item["header"].ToString().Trim() != string.Empty)
            {
                member.header = item["header"].ToString();
            }

            member.remark = item["remark"].ToString();
            // Marked as uploaded because the data came from the server and is already in sync
            // there.
            member.isUpload = true;
            return member;
        }

        /// <summary>
        /// 批量下载会员
        /// </summary>
        /// <returns>是否下载成功</returns>
        public bool UpdateAllMember()
        {
            // Unlike the upload methods, a disabled sync returns false here.
            bool flag = false;
            if (!ConfigService.MemberSyncEnabled)
            {
                return flag;
            }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);

                // total comes from the server's "Total" and controls how many successful batches
                // are processed before the loop stops.
                int total = 0, retryCount = 0;
                do
                {
                    // Every iteration posts the same dictionary with no page or offset, so each
                    // successful call asks the server for the same request again.
                    ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                    string aim = "member/down.php";
                    string retVal = ApiUtil.BuildPostRequest(dic, aim);
                    string retCode = string.Empty;
                    JToken objData = null;
                    if (retVal != string.Empty)
                    {
                        JObject jsonObj = JObject.Parse(retVal);
                        retCode = jsonObj["Result"].ToString();
                        if (retCode == "1")
                        {
                            objData = jsonObj["Data"];
                            total = Convert.ToInt32(jsonObj["Total"].ToString());
                            // flag is set to true on every successful response, so the returned
                            // value follows the write result of the most recent batch. An earlier
                            // successful batch followed by three failed attempts still returns
                            // true.
                            flag = true;
                        }
                    }

                    if (retCode != "1")
                    {
                        retryCount++;
                        continue;
                    }

                    //retCode为1成功
                    if (objData != null)
                    {
                        // A successful batch resets retryCount, so each batch gets its own three
                        // attempts. For example, with Total "2" two successful replies are
                        // processed and total goes 2, 1, 0; with Total "0" one batch is processed,
                        // total becomes -1 and the loop breaks.
                        flag = flag && this.UpdateMember(objData);
                        retryCount = 0;
                        total--;
                    }
                    if (total <= 0)
                    {
                        break;
                    }
                } while (retryCount < 3);
            }
            catch (Exception ex)
            {
                flag = false;
                AppUtility.LogError(GetType(), ex);
            }

            return flag;
        }

        /// <summary>
        /// 更新会员入库
        /// </summary>
        /// <param name="objData">会员信息</param>
        /// <returns>是否操作成功</returns>
        private bool UpdateMember(JToken objData)
        {
            // Upserts each element of the Data array into the local store. A FillMember exception
            // aborts the remaining items and propagates to UpdateAllMember.
            bool flag = true;
            foreach (JToken item in objData.Children())
            {
                Member member = this.FillMember(item);
                // The local call is placed before "&& flag" so short-circuiting never skips the
                // remaining members after one write fails; the result is true only if all writes
                // succeed.
                flag = this.memberService.UpdateMember(member) && flag;
            }

            return flag;
        }
        
        /// <summary>
        /// 批量上传会员
        /// </summary>
        /// <returns>是否上传成功</returns>
        public bool UploadAllMember()
        {
            // Sends every local member from the list query, one by one, with each upload using its
            // own retry loop.
            bool flag = true;
            if (!ConfigService.MemberSyncEnabled)
            {
                return flag;
            }

            try
            {
                int totalCount = 0;
                // Page 1 with a page size of int.MaxValue returns all matching members in a single
                // page; totalCount is not used afterwards.
                List<Member> list = this.memberService.GetMemberList(string.Empty, string.Empty, string.Empty, null, true
                    , 0, 1, int.MaxValue, out totalCount);
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // UploadMember catches its own exceptions and returns false, so one
                        // failing member does not stop the loop. Putting the call first keeps it
                        // from being skipped once flag is false.
                        flag = this.UploadMember(list[i]) && flag;
                    }
                }
            }
            catch (Exception ex)
            {
                flag = false;
                AppUtility.LogError(GetType(), ex);
            }

            return flag;
        }
        
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="cardNo">卡号</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteMember(string cardNo)
        {
            // Deletes only on the server; the local row is left alone. A disabled sync returns
            // false.
            bool flag = false;
            if (!ConfigService.MemberSyncEnabled)
            {
                return flag;
            }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);
                dic.Add("cardNo", cardNo);

                int retryCount = 0;
                do
                {
                    ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                    string aim = "member/del.php";
                    string retVal = ApiUtil.BuildPostRequest(dic, aim);
                    string retCode = string.Empty;
                    if (retVal != string.Empty)
                    {
                        JObject jsonObj = JObject.Parse(retVal);
                        retCode = jsonObj["Result"].ToString();
                    }

                    if (retCode != "1")
                    {
                        retryCount++;
                        continue;
                    }

                    //retCode为1成功
                    flag = true;
                    break;
                } while (retryCount < 3);
            }
            catch (Exception ex)
            {
                flag = false;
                AppUtility.LogError(GetType(), ex);
            }

            return flag;
        }

        /// <summary>
        /// 查询会员，联合数据库有则取数据库，无更新入库
        /// </summary>
        /// <param name="cardNo">卡号</param>
        /// <param name="onLine">是否联网数据库</param>
        /// <returns>会员信息</returns>
        public Member GetAndUpdateMember(string cardNo, bool onLine)
        {
            // The local copy is read first and is the result unless sync is on and onLine asks for
            // the server's copy. When sync is off, onLine has no effect.
            Member member = this.memberService.GetMember(cardNo);
            if (ConfigService.MemberSyncEnabled)
            {
                Member memberOnline = this.GetMember(cardNo);
                // The server returned a populated member: it is upserted locally, and its id is
                // read back afterwards so a newly inserted row gets its local id.
                if (memberOnline != null && memberOnline.cardNo != null)
                {
                    this.memberService.UpdateMember(memberOnline);
                    memberOnline.id = this.memberService.GetMemberIdByCardNo(memberOnline.cardNo);
                }
                else if (memberOnline != null && memberOnline.id == 0)
                {
                    this.memberService.DeleteMember(member != null && member.cardNo == cardNo ? member.id : 0);
                    memberOnline = null;
                }

                // With onLine the result is the server's view: it may be null even when a local
                // copy exists, for example after a failed request. Without onLine the local object
                // read at the start is returned, holding the values from before this sync.
                if (onLine)
                {
                    member = memberOnline;
                }
            }

            return member;
        }

        /// <summary>
        /// 修改房源状态
        /// </summary>
        /// <param name="obj">修改对象</param>
        private void DoUpdateHouse(object obj)
        {
            // Any exception, including a null house from a failed cast or missing related data, is
            // logged and swallowed; it is never reported to the caller of UpdateHouse.
            try
            {
                HouseInfo house = obj as HouseInfo;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);
                dic.Add("aim", "update");
                dic.Add("houseNum", house.houseId.ToString());
                dic.Add("houseName", house.houseName.ToString());
                dic.Add("houseImage", house.HouseType.ImageFolderName.ToString());
                dic.Add("houseState", house.state.ToString());
                dic.Add("isLock", house.isLock ? "1" : "0");
                // The device id sent with the status is the machine's MAC address as returned by
                // AppUtility.
                dic.Add("deviceId", AppUtility.GetMACAddress());

                // openTime depends on the state. State 1 with a saved record and a start date
                // sends that start date; state 2 sends the stored reservation's useTime when one
                // exists; any other case sends an empty string.
                string openTime = string.Empty;
                if (house.state == 1 && house.HouseRecord.id > 0 && house.HouseRecord.startDate != null)
                {
                    openTime = Convert.ToDateTime(house.HouseRecord.startDate).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else if (house.state == 2)
                {
                    Reserve reserve = reseService.GetReserve(house.houseId);
                    if (reserve != null)
                    {
                        openTime = reserve.useTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                string productName = string.Empty;
                string productNum = string.Empty;
                StringBuilder productNameStr = new StringBuilder();
                StringBuilder productNumStr = new StringBuilder();
                // The order is looked up by the house record id even when that id is 0. Its detail
                // lines supply the product names, counts and total below.
                Order o = this.orderService.GetOrder(house.HouseRecord.id);
                // A record with a card id is priced with that card's member type; otherwise the id
                // of the rule from GetMemberRuleAll is used as the member type.
                bool isMember = house.HouseRecord.id > 0 && !string.IsNullOrEmpty(house.HouseRecord.cardId);
                int memTypeID = 0;
                if (isMember)
                {
                    memTypeID = memberRuleService.GetMemberTypeId(house.HouseRecord.cardId);
                }
                else
                {
                    MemberRule rule = memberRuleService.GetMemberRuleAll();
                    memTypeID = rule.id;
                }
                decimal totalMoney = 0;

                foreach (OrderDetail detail in o.DetailList)
                {
                    Product prod = new Product();
                    prod.outPrice = detail.price;
                    prod.productId = detail.productId;
                    prod.typeId = detail.Product.prodType.typeId;
                    prod.isTemp = detail.Product.isTemp;
                    // The line price is recalculated for the member type from a temporary Product
                    // built from the detail, instead of using detail.price directly.
                    decimal price = memberRuleService.GetProductPriceByMemberType(prod, memTypeID);
                    if (detail.isGive)
                    {
                        price = 0;
                    }
                    // Gift lines add nothing. For example, a line at 10 with count 2 plus a gift
                    // line at 5 with count 1 gives totalMoney 20.
                    totalMoney = totalMoney + price * detail.count;
                    // Names and counts are appended in the same order, so the two strings stay
                    // position-aligned, joined by ":".
                    productNameStr.Append(detail.Product.prodName).Append(":");
                    productNumStr.Append(detail.count).Append(":");
                }

                // Removes the trailing ":" from both strings, giving for example "Tea:Cake" and
                // "2:1"; with no lines both stay empty.
                if (productNameStr.Length > 0)
                {
                    productName = productNameStr.ToString();
                    productNum = productNumStr.ToString();
                    productName = productName.Substring(0, productName.Length - 1);
                    productNum = productNum.Substring(0, productNum.Length - 1);
                }

                dic.Add("openTime", openTime);
                dic.Add("productName", productName);
                dic.Add("productNum", productNum);
                dic.Add("productTotalMoney", totalMoney.ToString());
                dic.Add("hasFood", house.hasFood ? "1" : "0");
                // Only a Result of "2" triggers another attempt, up to three in total. Any other
                // value, including an empty response or "1", ends the loop after one post.
                int retryCount = 0;
                do
                {
                    ApiConfig.ApiHost = ConfigService.MobileHost;
                    string result = ApiUtil.BuildPostRequest(dic, "forPhoneUpload.php");
                    string retValue = string.Empty;
                    if (result != string.Empty)
                    {
                        JObject jsonObj = JObject.Parse(result);
                        retValue = jsonObj["Result"].ToString();
                    }

                    if (retValue == "2")
                    {
                        retryCount++;
                        continue;
                    }

                    break;
                } while (retryCount < 3);
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
            }
        }

        /// <summary>
        /// 查询会员房费消费记录
        /// </summary>
        /// <returns>房费消费记录</returns>
        public List<HouseRecord> GetHouseRecord(string keyword, DateTime? startTime, DateTime? endTime, bool isSelf, int pageIndex, int pageSize, out int totalCount)
        {
            // Not gated by MemberSyncEnabled and sends a single request with no retry. On any
            // failure it returns an empty list with totalCount 0.
            totalCount = 0;
            List<HouseRecord> list = new List<HouseRecord>();

            try
            {
                // Page indexes below 1 become 1; pageSize is sent unchanged.
                if (!(pageIndex > 0))
                {
                    pageIndex = 1;
                }

                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);
                dic.Add("page", pageIndex.ToString());
                dic.Add("size", pageSize.ToString());
                dic.Add("search", keyword);
                dic.Add("isSelf", isSelf ? "1" : "0");
                // Time bounds are only added when given, so an absent bound leaves the key out of
                // the request entirely.
                if (startTime != null)
                {
                    dic.Add("startTime", startTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                if (endTime != null)
                {
                    dic.Add("endTime", endTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                string retVal = ApiUtil.BuildPostRequest(dic, "member/queConsume.php");
                string retCode = string.Empty;
                if (retVal != string.Empty)
                {
                    JObject jsonObj = JObject.Parse(retVal);
                    retCode = jsonObj["Result"].ToString();
                    if (retCode == "1")
                    {
                        // totalCount is the server's total across all pages, while list holds only
                        // the requested page. It is assigned before the records are mapped, so a
                        // mapping exception leaves it set next to an empty list.
                        totalCount = Convert.ToInt32(jsonObj["Total"].ToString());
                        list = this.FillHouseRecord(jsonObj["Data"]);
                    }
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
            }

            return list;
        }

        /// <summary>
        /// 会员房费消费记录
        /// </summary>
        /// <param name="objData">信息</param>
        /// <returns>返回房费消费记录</returns>
        private List<HouseRecord> FillHouseRecord(JToken objData)
        {
            // Maps each element of Data to a HouseRecord. Required keys are read with ToString and
            // throw when missing; houseId and orderId are optional.
            List<HouseRecord> list = new List<HouseRecord>();
            foreach (JToken item in objData.Children())
            {
                HouseRecord record = new HouseRecord();
                record.cardId = item["cardNo"].ToString();
                record.membName = item["name"].ToString();
                // A consumption time starting with "0" is treated as no time and leaves
                // checkoutTime at its default.
                if (!item["consumeTime"].ToString().StartsWith("0"))
                {
                    record.checkoutTime = Convert.ToDateTime(item["consumeTime"].ToString());
                }
                
                record.userName = item["userName"].ToString();
                record.shopNum = item["shopNum"].ToString();
                record.pay0 = Convert.ToDecimal(item["pay0"].ToString());
                record.pay1 = Convert.ToDecimal(item["pay1"].ToString());
                record.pay2 = Convert.ToDecimal(item["pay2"].ToString());
                record.pay3 = Convert.ToDecimal(item["pay3"].ToString());
                record.pay4 = Convert.ToDecimal(item["pay4"].ToString());
                record.pay5 = Convert.ToDecimal(item["pay5"].ToString());
                if (item["houseId"] != null)
                {
                    record.houseId = Convert.ToInt32(item["houseId"]);
                }
                
                if (item["orderId"] != null)
                {
                    record.sno = item["orderId"].ToString();
                }

                list.Add(record);
            }

            return list;
        }

        /// <summary>
        /// 查询会员充值消费记录
        /// </summary>
        /// <returns>会员充值消费记录</returns>
        public List<RechargeRecord> GetRechargeRecord(string keyword, DateTime? startTime, DateTime? endTime, bool isSelf, int pageIndex, int pageSize, out int totalCount)
        {
            totalCount = 0;
            List<RechargeRecord> list = new List<RechargeRecord>();

            try
            {
                if (!(pageIndex > 0))
                {
                    pageIndex = 1;
                }

                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("shopNum", ConfigService.ShopNum);
                dic.Add("page", pageIndex.ToString());
                dic.Add("size", pageSize.ToString());
                dic.Add("search", keyword);
                dic.Add("isSelf", isSelf ? "1" : "0");
                if (startTime != null)
                {
                    dic.Add("startTime", startTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                if (endTime != null)
                {
                    dic.Add("endTime", endTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                
                ApiConfig.ApiHost = ConfigService.MemberSyncServer;
                string retVal = ApiUtil.BuildPostRequest(dic, "member/queRecharge.php");
                string retCode = string.Empty;
                if (retVal != string.Empty)
                {
                    JObject jsonObj = JObject.Parse(retVal);
                    retCode = jsonObj["Result"].ToString();
                    if (retCode == "1")
                    {
                        totalCount = Convert.ToInt32(jsonObj["Total"].ToString());
                        list = this.FillRechargeRecord(jsonObj["Data"]);
                    }
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
            }

            return list;
        }

        /// <summary>
        /// 会员充值消费记录
        /// </summary>
        /// <param name="objData">信息</param>
        /// <returns>返回会员充值消费记录</returns>
        private List<RechargeRecord> FillRechargeRecord(JToken objData)
        {
            // Maps each element of Data to a RechargeRecord. Every key except the skipped time is
            // required, so a missing key throws and the caller's catch returns an empty list.
            List<RechargeRecord> list = new List<RechargeRecord>();
            foreach (JToken item in objData.Children())
            {
                RechargeRecord record = new RechargeRecord();
                record.cardNo = item["cardNo"].ToString();
                record.memberName = item["name"].ToString();
                // A recharge time starting with "0" leaves record.time at its default instead of
                // being parsed.
                if (!item["rechargeTime"].ToString().StartsWith("0"))
                {
                    record.time = Convert.ToDateTime(item["rechargeTime"].ToString());
                }

                record.rechMoney = Convert.ToDecimal(item["rechargeMoney"].ToString());
                record.returnMoney = Convert.ToDecimal(item["rechargeReturn"].ToString());
                record.money = Convert.ToDecimal(item["money"].ToString());
                record.shopNum = item["shopNum"].ToString();
                record.userName = item["userName"].ToString();
                list.Add(record);
            }

            return list;
        }
    }
}
