/*
 * Handles one HTTP POST endpoint that receives a message with a numeric command id and an untyped
 * data payload, and dispatches it to one of eighteen private handlers. The handlers cover login,
 * password change, opening, moving and timing rooms, ordering, returns, checkout, reservations and
 * listing queries. Process checks the message, maps each id to its handler, and catches any
 * exception a handler throws so that the caller gets an error reply. Each handler reads its fields
 * from the payload as a JObject, loads room state through the shared TerminalService field or
 * through service objects it creates, and answers with ResponseUtil.Ok or ResponseUtil.Error
 * carrying a text message or a list. Printing and terminal commands run on background threads;
 * some handlers wait a bounded time for them and others reply at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fendanor.Data;
using Fendanor.Model;
using Fendanor.Utility;
using Fendanor.Web.Models;

namespace Fendanor.Web.Controllers
{
    /// <summary>
    /// Holds no per-request state beyond the TerminalService field; every handler reloads house,
    /// order and user data from services on each call.
    /// </summary>
    public class PostController : ApiController
    {
        /// <summary>
        /// Used by most handlers for house lookups, user id and name conversion, product lookup and
        /// table queries; set once in the constructor for each controller instance.
        /// </summary>
        private TerminalService ts;

        public PostController()
        {
            ts = new TerminalService();
        }

        /// <summary>
        /// Single entry point: the body is bound to MessageModel, whose msgId selects the command
        /// and whose data is handed on untyped to the chosen handler.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Hub([FromBody]MessageModel mm)
        {
            return Process(mm);
        }

        /// <summary>
        /// Rejects a missing body or a msgId of 0 before dispatch. Inside the try, any handler
        /// exception (a missing JSON key whose value is null when ToString is called, or int.Parse
        /// on non-numeric text) is logged and turned into the generic internal-error reply.
        /// </summary>
        private HttpResponseMessage Process(MessageModel mm)
        {
            if (mm == null || mm.msgId == 0)
            {
                return ResponseUtil.Error(badData);
            }
            else
            {
                try
                {
                    // Ids 1 to 18 each map to exactly one handler; any other non-zero id gets the
                    // unknown-command reply.
                    switch (mm.msgId)
                    {
                        case 1:
                            return Login(mm.data);
                        case 2:
                            return UpdatePwd(mm.data);
                        case 3:
                            return OpenHouse(mm.data);
                        case 4:
                            return ChangeHouse(mm.data);
                        case 5:
                            return StartTime(mm.data);
                        case 6:
                            return DianCai(mm.data);
                        case 7:
                            return CheckOut(mm.data);
                        case 8:
                            return ClearReserve(mm.data);
                        case 9:
                            return HuaCai(mm.data);
                        case 10:
                            return TuiCai(mm.data);
                        case 11:
                            return QuerOrder(mm.data);
                        case 12:
                            return CuiCai(mm.data);
                        case 13:
                            return KongList(mm.data);
                        case 14:
                            return KongTypeList(mm.data);
                        case 15:
                            return KongHouse(mm.data);
                        case 16:
                            return ReserveList(mm.data);
                        case 17:
                            return OrderList(mm.data);
                        //批量处理
                        case 18:
                            // Id 18 takes several houses in one request and reports a result per
                            // house, unlike id 6, which takes one.
                            return DianCai2(mm.data);
                        default:
                            return ResponseUtil.Error(unknownCmd);
                    }
                }
                catch (Exception ex)
                {
                    // The log key joins "Bus-" with the id, so a failure during checkout is logged
                    // as "Bus-7".
                    AppUtility.LogError("Bus-" + mm.msgId, ex);
                    return ResponseUtil.Error(innerError);
                }
            }
        }
        /// <summary>
        /// 1 用户登录验证
        /// </summary>
        /// <returns></returns>
        private HttpResponseMessage Login(object obj)
        {
            // Reads userId and userPwd; if either key is absent, jo[...] is null and ToString
            // throws, which Process answers with the internal-error reply.
            JObject jo = JObject.FromObject(obj);
            string result = string.Empty;

            UserService us = new UserService();
            // The password is lower-cased before the lookup, so an upper-case hex string from the
            // client still matches; a null user is treated below as a wrong name or password.
            UserInfo user = us.GetUserInfo(jo["userId"].ToString(), jo["userPwd"].ToString().ToLower());
            if (user == null)
            {
                result = "用户名或密码有误";                
            }
            else if (user.state != 1)
            {
                result = "账号已被停用";
            }

            // result stays empty only when both checks passed, so this emptiness test alone
            // decides success; on success the reply carries the user's name.
            if (result != string.Empty)
            {
                return ResponseUtil.Error(result);
            }
            return ResponseUtil.Ok(user.userName);
        }
        /// <summary>
        /// 2 修改密码
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userOldPwd"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private HttpResponseMessage UpdatePwd(object obj)
        {
            JObject jo = JObject.FromObject(obj);
            UserService us = new UserService();
            // The old password is checked the same way Login checks it: lower-cased, not hashed
            // here.
            UserInfo user = us.GetUserInfo(jo["userId"].ToString(), jo["userOldPwd"].ToString().ToLower());

            // The new password is SHA1-hashed here and the hex text lower-cased before it is
            // stored. Because of && short-circuiting, ChangePasswordByUserId runs only when the
            // old password matched; both kinds of failure give the same bare error reply.
            if (user != null && us.ChangePasswordByUserId(jo["userId"].ToString(), AppUtility.SHA1Hash(jo["userPwd"].ToString()).ToLower()))
            {
                return ResponseUtil.Ok();
            }
            else
            {
                return ResponseUtil.Error();
            }
        }
        /// <summary>
        /// 3 开台
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        private HttpResponseMessage OpenHouse(object obj)
        {
            // Collects the refusal text; the success path returns early, so the text reaches the
            // final Error call only on a refusal or a failed open.
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string userId = jo["userId"].ToString();
            // customNum is the head count; see peopleNum below for how empty and non-numeric
            // values behave.
            string num = jo["customNum"].ToString();
            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);
            // State codes refused here: -1 missing, -2 reserved, 1 in use, 3 under repair. Any
            // other value, including 0 and 2, goes on to open the house.
            int state = ts.GetHouseState(houseId);
            if (state == -1) 
            {
                result = "包厢不存在";
            }
            else if (state == -2)
            {//已预定
                result = "包厢已被预订";
            }
            else if (state == 1)
            {
                result = "包厢正在使用中";
            }
            else if (state == 3)
            {
                result = "包厢处于维修状态";
            }
            else
            {
                // New usage record with zero deposit, record state 1 and calState 0; timing does
                // not start until StartTime moves calState on.
                HouseRecord htr = new HouseRecord();
                htr.deposit = 0;
                htr.houseId = int.Parse(houseId);
                htr.remark = string.Empty;
                htr.state = 1;
                htr.calState = 0;
                // The incoming userId is converted by GetIdByUserId into the id stored on the
                // record, while GetUserNameByUserId supplies the name used for the default
                // product.
                htr.userId = ts.GetIdByUserId(userId).ToString();
                htr.insertedTime = DateTime.Now;
                htr.tmCode = string.Empty;
                // Empty text gives 0 people; text that is not an integer makes int.Parse throw,
                // and Process answers with the internal-error reply.
                htr.peopleNum = string.IsNullOrEmpty(num) ? 0 : int.Parse(num);
                HouseService hsvc = new HouseService();
                // A house whose state is 2 is opened with reserve set to true; any other accepted
                // state opens with false.
                bool reserve = state == 2;
                if (hsvc.OpenHouse(htr, reserve))
                {
                    // 包厢控制
                    if ((house.IsControl || house.IsIntelligent) && !string.IsNullOrEmpty(house.tmCode))
                    {
                        TerminalCommands tableHelper = new TerminalCommands();
                        // ClearHost runs on a background thread after a one-second sleep. The
                        // thread is started after the synchronous UnLock below, so the clear is
                        // issued about a second after any unlock, and the reply does not wait for
                        // it.
                        Thread threadOpen = new Thread(new ParameterizedThreadStart(p =>
                        {
                            Thread.Sleep(1000);
                            tableHelper.ClearHost(house.tmCode);
                        }));
                        threadOpen.IsBackground = true;
                        // UnLockMode 0 unlocks when the house opens; mode 1 leaves the unlock to
                        // StartTime, and CheckOut skips its delayed lock only in mode 2.
                        if (ConfigService.UnLockMode == 0)
                        {
                            tableHelper.UnLock(house.tmCode);
                        }
                        threadOpen.Start();
                    }

                    // 开台-小票
                    if (!string.IsNullOrEmpty(house.selectProduct))
                    {
                        hsvc.BuyDefaultProduct(house, userId, ts.GetUserNameByUserId(userId));
                    }

                    return ResponseUtil.Ok();
                }
                // Reached only when HouseService.OpenHouse returned false.
                result = "开台失败";
            }
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 4 换房
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="newHouseId"></param>
        /// <returns></returns>
        private HttpResponseMessage ChangeHouse(object obj)
        {
            // Both houses are read through GetHouseInfoById, and a houseId of 0 on the returned
            // object is what marks a house as not found.
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string newHouseId = jo["newHouseId"].ToString();

            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);
            HouseInfo newHouse = ts.GetHouseInfoById(newHouseId);

            // Checks run in order and the first failure sets the message: source missing, source
            // not open (state 0), source timing already ended (calState 3), target missing, target
            // unavailable.
            if (house.houseId == 0)
            {
                result = string.Format("包厢{0}不存在", houseId);
            }
            else if (house.state == 0)
            {
                result = string.Format("包厢{0}未开台", houseId);
            }
            else if (house.HouseRecord.calState == 3)
            {
                result = string.Format("包厢{0}已经结束计时", houseId);
            }
            else if (newHouse.houseId == 0)
            {
                result = string.Format("包厢{0}不存在", newHouseId);
            }
            else if (newHouse.state == 1 || newHouse.state == -2 || newHouse.state == 3)
            {
                result = string.Format("包厢{0}暂不能使用", newHouseId);
            }
            else
            {
                HouseService hsvc = new HouseService();
                // Passes the source record id, the target and source house ids, the source's
                // current calState, the target's house type and the exchange-mode setting from
                // ConfigService.
                if (hsvc.ChangeHouse(house.HouseRecord.id, newHouse.houseId, house.houseId, house.HouseRecord.calState, newHouse.houseType, ConfigService.IsNewModeOnExchange))
                {
                    return ResponseUtil.Ok();
                }
            }
            // When the service call returns false, no message was set, so the error reply carries
            // an empty string.
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 5 开始计时
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        private HttpResponseMessage StartTime(object obj)
        {
            // The default message stays only when StartCalTime returns false; every other failure
            // overwrites it.
            string result = "开始计时失败";
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();

            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);

            if (house.houseId == 0)
            {
                result = string.Format("包厢{0}不存在", houseId);
            }
            else if (house.state == 1)
            {
                // calState 1 means timing is already running and 2 or above means it has ended;
                // only a lower value, such as the 0 set at opening, starts the clock.
                if (house.HouseRecord.calState == 1)
                {
                    result = string.Format("包厢{0}正在计时", houseId);
                }
                else if (house.HouseRecord.calState >= 2)
                {
                    result = string.Format("包厢{0}已结束计时", houseId);
                }
                else
                {
                    HouseService hsvc = new HouseService();
                    // Timing starts at the current time on this house's record, passing 0 and the
                    // house type to the service.
                    if (hsvc.StartCalTime(house.HouseRecord.id, int.Parse(houseId), DateTime.Now, 0, house.houseType))
                    {
                        // 包厢控制
                        TerminalCommands tableHelper = new TerminalCommands();
                        if ((house.IsControl || house.IsIntelligent) && !string.IsNullOrEmpty(house.tmCode))
                        {
                            // Only UnLockMode 1 unlocks here; in mode 0 the unlock was already
                            // sent when the house opened.
                            if (ConfigService.UnLockMode == 1)
                            {
                                tableHelper.UnLock(house.tmCode);
                            }
                        }
                        return ResponseUtil.Ok();
                    }
                }
            }
            else
            {
                // Any house state other than 1 is reported as not open.
                result = string.Format("包厢{0}未开台", houseId);
            }
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 6 点菜
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        private HttpResponseMessage DianCai(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string userId = jo["userId"].ToString();
            // products is read as an array of objects with productId, num and remark; if the key
            // is missing, items is null and the Children call below throws.
            JToken items = jo["products"];

            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);

            // Messages show the house name, falling back to the raw id when the name is empty.
            string showName = string.IsNullOrEmpty(house.houseName) ? houseId : house.houseName;
            // Orders are taken only for an existing house in state 1; a missing house and a closed
            // one get the same message.
            if (house.houseId > 0 && house.state == 1)
            {
                ProductService pMCls = new ProductService();
                OrderService orderBll = new OrderService();
                MemberRuleService memberBll = new MemberRuleService();
                int memberTypeId = 0;
                // A record with a card id is priced by that card's member type; otherwise the id
                // of the rule from GetMemberRuleAll is used as the type for pricing.
                bool isMember = house.HouseRecord.id > 0 && !string.IsNullOrEmpty(house.HouseRecord.cardId);
                if (isMember)
                {
                    memberTypeId = memberBll.GetMemberTypeId(house.HouseRecord.cardId);
                }
                else
                {
                    MemberRule model = memberBll.GetMemberRuleAll();
                    memberTypeId = model.id;
                }
                // New lines hang off the house's usage record. If that record already has an order
                // with an id and a code, the existing order is reused with its DetailList emptied,
                // so the list holds only this request's lines when AddOrder runs.
                Order order = new Order();
                order.recordId = house.HouseRecord.id;
                Order orderOld = orderBll.GetOrder(order.recordId);
                if (orderOld.orderId > 0 && !string.IsNullOrEmpty(orderOld.orderCode))
                {
                    order = orderOld;
                    order.DetailList.Clear();
                }
                string userName = ts.GetUserNameByUserId(userId);
                List<Product> listNum = new List<Product>();
                // i counts every entry in products, including unknown products that are skipped,
                // and supplies the counts in the success message.
                int i = 0;
                foreach (JToken item in items.Children())
                {
                    string productId = item["productId"].ToString();
                    // num must parse as an integer; otherwise int.Parse throws, and the whole
                    // request ends in the internal-error reply.
                    int productCount = int.Parse(item["num"].ToString());
                    string kitchenRemark = item["remark"].ToString();
                    //取菜品类
                    Product product = pMCls.GetProductById(productId);
                    // A product that is not found (id 0 or empty name) is skipped without a
                    // message and adds no line.
                    if (product.id != 0 && !string.IsNullOrEmpty(product.prodName))
                    {
                        // 备料数与库存对比
                        if (product.stor >= productCount || product.prodType != null && !product.prodType.isStor)
                        {
                            // CheckProductMaterial returns a value per material key; any value
                            // below the requested count marks a material shortage.
                            Dictionary<string, int> dir = pMCls.CheckProductMaterial(productId, productCount);
                            bool isMaterSmall = false;
                            foreach (string key in dir.Keys)
                            {
                                if (dir[key] < productCount)
                                {
                                    isMaterSmall = true;
                                    break;
                                }
                            }

                            // A material shortage blocks only stock-tracked products, whose stor
                            // is lowered to the smallest material value below it. With stor 10,
                            // count 3 and materials {a: 2, b: 5}, isMaterSmall becomes true and
                            // stor becomes 2.
                            if (isMaterSmall && product.prodType != null && product.prodType.isStor)
                            {
                                foreach (string key in dir.Keys)
                                {
                                    if (dir[key] < product.stor)
                                        product.stor = dir[key];
                                }
                                listNum.Add(product);
                            }
                            else
                            {
                                // Each accepted line records the list price as price and the
                                // member-type price as salePrice, along with print flags copied
                                // from the product type and the ordering user.
                                OrderDetail detail = new OrderDetail();
                                detail.count = productCount;
                                detail.isGive = false;
                                // The free-text remark is converted through GetRemarkByString
                                // before it is stored.
                                detail.kitchenRemark = ts.GetRemarkByString(kitchenRemark);
                                detail.modifyTime = DateTime.Now;
                                detail.price = product.outPrice;
                                detail.salePrice = memberBll.GetProductPriceByMemberType(product, memberTypeId);
                                detail.productId = productId;
                                detail.tmCode = string.Empty;
                                detail.isPrintInChu = product.prodType.isPrintInChu;
                                detail.isPrintInBar = product.prodType.isPrintInBar;
                                detail.isPrintOnBuy = product.prodType.isPrintOnBuy;
                                detail.sno = string.Empty;
                                detail.Product = product;
                                detail.userId = userId;
                                detail.userName = userName;
                                order.DetailList.Add(detail);
                            }
                        }
                        else
                        {
                            listNum.Add(product);
                        }
                    }
                    i++;
                }

                // All or nothing: a single product in listNum means AddOrder is never called, and
                // no line from this request is saved.
                if (listNum.Count == 0)
                {
                    // AddOrder takes the order by ref, so the printers below receive the instance
                    // as AddOrder left it.
                    if (orderBll.AddOrder(ref order, false))
                    {
                        result = string.Format("{0} 点菜成功！\r\n", showName);
                        // Both counts are i, so a request with three products reports three in
                        // total and three succeeded.
                        result += string.Format("共计：{0}个菜品！\r\n", i);
                        result += string.Format("成功：{0}个菜品！\r\n", i);
                        // 后台打印
                        bool isSuccessBar = false;
                        bool isSuccessKitchen = false;
                        PrinterManager ps = new PrinterManager();
                        // Bar, kitchen and front prints each run on their own background thread
                        // and none is joined, so the success reply goes out without waiting for
                        // any printer.
                        Thread thread = new Thread(new ThreadStart(delegate()
                        {
                            isSuccessBar = ps.PrintBarOrder(order, house);
                        }));
                        thread.IsBackground = true;
                        thread.Start();

                        Thread thread2 = new Thread(new ThreadStart(delegate()
                        {
                            isSuccessKitchen = ps.PrintKitchenOrder(order, house);
                        }));
                        thread2.IsBackground = true;
                        thread2.Start();
                        Thread thread3 = new Thread(new ThreadStart(delegate()
                        {
                            isSuccessKitchen = ps.PrintFrontOrder(order, house);
                        }));
                        thread3.IsBackground = true;
                        thread3.Start();

                        return ResponseUtil.Ok(result);
                    }
                    else
                    {
                        result = string.Format("{0} 点菜失败！请重试！", showName);
                    }
                }
                else
                {
                    // Adds one line per blocked product with its name and remaining stor; a stor
                    // lowered to 2 reports that 2 portions remain.
                    result = string.Format("{0} 点菜失败！\r\n", showName);
                    if (listNum.Count > 0)
                    {
                        for (i = 0; i < listNum.Count; i++)
                        {
                            result += string.Format("{0}已沽清，余{1}份！\r\n", listNum[i].prodName, listNum[i].stor);
                        }
                    }
                }
            }
            else
            {
                // Covers both a missing house and one that is not in state 1.
                result = string.Format("包厢{0}未开台！", showName);
            }
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 7 结账
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private HttpResponseMessage CheckOut(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string userId = jo["userId"].ToString();
                      
            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);

            // Checkout needs an existing house in state 1 and the IsWorkUser setting; each failed
            // condition gets its own message.
            if (house.houseId > 0 && house.state == 1)
            {
                if (ConfigService.IsWorkUser)
                {
                    
                    CalMoneyService calBll = new CalMoneyService();
                    MemberRuleService memBll = new MemberRuleService();
                    OrderService orderBll = new OrderService();
                    ChargMode chargmode = new ChargMode();

                    bool isMember = house.HouseRecord.id > 0 && !string.IsNullOrEmpty(house.HouseRecord.cardId);

                    //会员信息
                    int memberTypeId = 0;
                    // Members load both their type id and its rule; non-members use the rule from
                    // GetMemberRuleAll and its id as the type.
                    MemberRule model = new MemberRule();
                    if (isMember)
                    {
                        memberTypeId = memBll.GetMemberTypeId(house.HouseRecord.cardId);
                        model = memBll.GetMemberRuleByID(memberTypeId);
                    }
                    else
                    {
                        model = memBll.GetMemberRuleAll();
                        memberTypeId = model.id;
                    }

                    //计算费用
                    decimal product = orderBll.GetTotalProMoney(house.HouseRecord.id, memberTypeId, false);
                    decimal productsalemoney = orderBll.GetTotalProMoney(house.HouseRecord.id, memberTypeId, true);
                    decimal productMoney = orderBll.GetTotalProMoney(house.HouseRecord.id, 0, false);
                    // houseMoney is priced with the member rule and originalMoney with an empty
                    // MemberRule, and both are stored on the record.
                    decimal houseMoney = calBll.CalMoney(house, model);
                    decimal originalMoney = calBll.CalMoney(house, new MemberRule());
                    #region 夜场
                    // The night charge is added into houseMoney and also stored separately as
                    // nightMoney.
                    decimal nightmoney = calBll.GetNightMoney(house);//夜场费 
                    houseMoney += nightmoney;
                    #endregion
                    // Calminimum also fills chargmode by ref, which SetChargMode and GetFactMoney
                    // then read.
                    decimal minimumMoney = calBll.Calminimum(house, ref chargmode);

                    int i = 0;
                    bool include = false, exclude = false, onlyncluded=false;
                    // SetChargMode returns a mode value through i; only i == 2 changes anything in
                    // this method.
                    calBll.SetChargMode(chargmode.Modes, out i, out include, out exclude, out onlyncluded);
                    // With i == 2 the room charge becomes the minimum spend, and both room charges
                    // are zeroed: houseMoney 150 gives minimumMoney 150, houseMoney 0 and
                    // originalMoney 0.
                    if (i == 2)
                    {
                        minimumMoney = houseMoney;
                        houseMoney = 0;
                        originalMoney = 0;
                    }
                    decimal minimumMoneyCha = 0;
                    // GetFactMoney takes the goods total, room charge, minimum and charge mode,
                    // and sets minimumMoneyCha through ref; that value is stored on the record.
                    decimal factMoney = CalMoneyService.GetFactMoney(productsalemoney, houseMoney, minimumMoney, chargmode, ref minimumMoneyCha);
                    // The rest of the goods amount is added on top: with product 120,
                    // productsalemoney 80 and GetFactMoney returning 200, factMoney becomes 240.
                    factMoney += product - productsalemoney;//差额

                    decimal deposit = factMoney - house.HouseRecord.deposit;

                    TimeSliceService tssvc = new TimeSliceService();

                    // A fresh record is built from the loaded usage record plus the computed
                    // amounts; CheckOrder receives this object, not the one loaded with the house.
                    HouseRecord record = new HouseRecord();
                    record.houseId = int.Parse(houseId);
                    record.id = house.HouseRecord.id;
                    record.startDate = house.HouseRecord.startDate;
                    record.endDate = house.HouseRecord.endDate;
                    record.deposit = house.HouseRecord.deposit;
                    record.sno = house.HouseRecord.sno;
                    record.cardId = house.HouseRecord.cardId;
                    record.membName = house.HouseRecord.membName;
                    record.mobile = house.HouseRecord.mobile;
                    // Usage time comes from CalMoneyService.GetUseTime for this house, and
                    // exchangeList holds the room-change times TimeSliceService returns for this
                    // record.
                    record.useTime = CalMoneyService.GetUseTime(house);
                    record.productMoney = product;
                    record.houseMoney = houseMoney;
                    record.minimumMoneyCha = minimumMoneyCha;
                    record.orderId = house.HouseRecord.orderId;
                    record.originalHouseMoney = originalMoney;
                    record.totalMoney = factMoney;
                    record.pay0 = record.totalMoney;
                    record.remark = string.Empty;
                    record.minimumMoney = minimumMoney;
                    record.checkoutTime = DateTime.Now;
                    record.exchangeList = tssvc.GetChangeTimeByRecordId(record.id);
                    record.nightMoney = nightmoney;

                    // With money rounding on, the amount removed by rounding to whole units is
                    // stored as preferen, while totalMoney and pay0 stay unrounded: 123.40 gives
                    // 0.40, and 123.50 rounds away from zero to 124, giving -0.50.
                    if (ConfigService.IsMoneyRound)
                    {
                        decimal round_result = Math.Round(record.totalMoney, 0, MidpointRounding.AwayFromZero);
                        record.preferen = record.totalMoney - round_result;
                    }

                    string userName = ts.GetUserNameByUserId(userId);
                    record.userId = ts.GetIdByUserId(userId).ToString();
                    record.userName = userName;
                    // A missing end time becomes now, and a missing start time then takes the end
                    // time, so both dates are set before CheckOrder.
                    if (!record.endDate.HasValue)
                    {
                        record.endDate = DateTime.Now;
                    }
                    if (!record.startDate.HasValue)
                    {
                        record.startDate = record.endDate;
                    }

                    #region 计算积分
                    // Points go only to members when scoring is on and the spend per point is
                    // positive, which also prevents division by zero. The cast truncates, so a
                    // total of 250 at 100 per point gives 2.
                    if (ConfigService.RuleScoreEnabled && ConfigService.RuleScoreConsumeMoney > 0 && isMember)
                    {
                        record.getScore = (int)(record.totalMoney / ConfigService.RuleScoreConsumeMoney);
                    }
                    #endregion 
                    HouseRecordService hsrcvc = new HouseRecordService();
                    // The lock and the receipt both happen only when CheckOrder returns true.
                    if (hsrcvc.CheckOrder(record))
                    {
                        // 包厢控制
                        TerminalCommands tableHelper = new TerminalCommands();
                        // DelayLock is sent to controlled houses with a terminal code unless
                        // UnLockMode is 2.
                        if ((house.IsControl || house.IsIntelligent) && !string.IsNullOrEmpty(house.tmCode) && ConfigService.UnLockMode !=2)
                        {
                            tableHelper.DelayLock(house.tmCode);
                        }

                        // 结账小票
                        Order order = orderBll.GetOrder(house.HouseRecord.id);
                        bool isSuccess = false;
                        PrinterManager ps = new PrinterManager();
                        // The receipt thread tries up to six prints, sleeping one second after
                        // each failure. The request waits at most six seconds through Join and
                        // then reads isSuccess, so a print still retrying at that moment is
                        // reported as failed while the thread carries on.
                        Thread threadCheck = new Thread(new ThreadStart(delegate()
                        {
                            for (int n = 0; n < 6 && !isSuccess; n++)
                            {
                                isSuccess = ps.PrintCheckOrder(order, record, house);
                                if (!isSuccess) Thread.Sleep(1000);
                            }
                        }));
                        threadCheck.IsBackground = true;
                        threadCheck.Start();
                        threadCheck.Join(6000);
                        if (isSuccess)
                        {
                            result = string.Format("{0}台结账成功，账单已打印！", houseId);
                        }
                        else
                        {
                            result = string.Format("{0}台结账成功！结账单打印失败！", houseId);
                        }
                        // A completed checkout replies Ok even when the receipt did not print;
                        // only the message text differs.
                        return ResponseUtil.Ok(result);
                    }
                    else
                    {
                        result = "结账失败！";
                    }
                }
                else
                {
                    // Returned when ConfigService.IsWorkUser is false, before any amount is
                    // computed.
                    result = "收银员不在线！";
                }                      
            }
            else
            {
                result = string.Format("包厢{0}未开台！", houseId);
            }
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 8 接待预定
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        private HttpResponseMessage ClearReserve(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string userId = jo["userId"].ToString();
            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);
            // Only a house in state 2 with a reservation can be received; any other state gets the
            // not-open message.
            if (house.houseId > 0 && house.state == 2)
            {
                ReserveService reserve = new ReserveService();
                Reserve re = reserve.GetReserve(house.houseId);
                // The reservation is deleted before the house is opened. If OpenHouse then returns
                // false, the reply carries both the arrival line and the open-failure line.
                if (re != null && reserve.DeleteReserve(house.houseId.ToString(), true))
                {
                    result = string.Format("{0}台预定客户{1}已抵达！\r\n", houseId, re.name);
                    HouseService hsvc = new HouseService();
                    HouseRecord htr = new HouseRecord();
                    htr.deposit = 0;
                    htr.houseId = int.Parse(houseId);
                    htr.remark = string.Empty;
                    htr.state = 1;
                    htr.calState = 0;
                    htr.userId = ts.GetIdByUserId(userId).ToString();
                    htr.insertedTime = DateTime.Now;
                    htr.tmCode = string.Empty;
                    // The head count is fixed at 4 here; the request carries no head count.
                    htr.peopleNum = 4;
                    // Member card, name and mobile are copied only when the reservation's card
                    // number is non-blank after trimming.
                    if (!string.IsNullOrEmpty(re.cardNo) && re.cardNo.Trim() != string.Empty)
                    {
                        htr.cardId = re.cardNo;
                        htr.membName = re.name;
                        htr.mobile = re.mobile;
                    }
                    // Opens with reserve set to true, matching what OpenHouse does for a house in
                    // state 2.
                    if (hsvc.OpenHouse(htr, true))
                    {
                        // 包厢控制

                        ParameterizedThreadStart p1 = null;
                        TerminalCommands tableHelper = new TerminalCommands();
                        if ((house.IsControl || house.IsIntelligent) && !string.IsNullOrEmpty(house.tmCode))
                        {
                            if (ConfigService.UnLockMode == 0)
                            {
                                tableHelper.UnLock(house.tmCode);
                            }
                            // Same order as in OpenHouse: unlock first when UnLockMode is 0, then
                            // ClearHost one second later on a background thread.
                            if (p1 == null) p1 = new ParameterizedThreadStart(p =>
                            {
                                Thread.Sleep(1000);
                                tableHelper.ClearHost(house.tmCode);
                            });
                            Thread threadOpen = new Thread(p1);
                            threadOpen.IsBackground = true;
                            threadOpen.Start();
                        }
                        // On success, the arrival line is followed by the opened line in a single
                        // Ok message.
                        result += string.Format("{0}台已开台！", houseId);
                        return ResponseUtil.Ok(result);
                    }
                    result += string.Format("{0}台开台失败！", houseId);
                }
                else
                {
                    result = "操作失败！";
                }
            }
            else
            {
                result = string.Format("包厢{0}未开台！", houseId);
            }

            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 9 划菜
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        private HttpResponseMessage HuaCai(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string productId = jo["productId"].ToString();
            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);
            if (house.houseId > 0 && house.state == 1)
            {
                Product product = ts.GetProductById(productId);
                // UpdateOrderDetail receives the record's order id and the product id; its bool
                // result alone decides the reply.
                if (ts.UpdateOrderDetail(house.HouseRecord.orderId, productId))
                {
                    result = string.Format("{0}台{1}划菜成功！", houseId, product.prodName);
                    return ResponseUtil.Ok(result);
                }
                else
                {
                    result = "划菜失败！";
                }
            }
            else
            {
                result = string.Format("包厢{0}未开台！", houseId);
            }

            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 10 退菜
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="productId"></param>
        /// <param name="_num"></param>
        /// <returns></returns>
        private HttpResponseMessage TuiCai(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            string userId = jo["userId"].ToString();
            string productId = jo["productId"].ToString();
            string _num = jo["num"].ToString();
            int num;
            // A num that is not an integer falls back to 1 instead of failing, so "abc" returns
            // one unit; a missing num key still throws on ToString.
            if (!int.TryParse(_num, out num)) num = 1;
            //包厢信息
            Product product = ts.GetProductById(productId);
            HouseRecordService hrsvc = new HouseRecordService();
            // Unlike the other handlers, this one reads the current record through
            // HouseRecordService by house id. A null record, id 0, an empty order id or a null
            // product all give the no-record message.
            HouseRecord house = hrsvc.GetHouseRecordByHouseId(houseId);
            if (house != null && house.id > 0 && !string.IsNullOrEmpty(house.orderId) && product != null)
            {
                OrderService orderBll = new OrderService();
                // GetReturnOrderDetail selects the detail lines for this product and count; an
                // empty list is also answered as no record.
                List<OrderDetail> detail = orderBll.GetReturnOrderDetail(house.orderId, productId, num);

                if (detail.Count > 0)
                {
                    int createBy = 0;
                    // createBy is the id column of the first matching user row, or 0 when no row
                    // is found.
                    DataTable tbUser = ts.GetUserInfoByUserId(userId);
                    if (tbUser.Rows.Count > 0)
                    {
                        createBy = Convert.ToInt32(tbUser.Rows[0]["id"]);
                    }

                    if (orderBll.ReturnOrder(detail, houseId, house.id, createBy, string.Empty))
                    {
                        // The message uses the requested count, not the number of detail lines
                        // returned.
                        result = string.Format("{0}{1}{2}已退！", product.prodName, num, product.unit);
                        return ResponseUtil.Ok(result);
                    }
                    else
                    {
                        result = "退菜失败！";
                    }
                }
                else
                {
                    result = "无点菜记录！";
                }
            }
            else
            {
                result = "无点菜记录！";
            }
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 11 查账单
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        private HttpResponseMessage QuerOrder(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);

            // Preset to the no-bill text, which becomes the error reply whenever the house is
            // missing or not in state 1.
            result = string.Format("{0}台无账单！", houseId);
            if (house.houseId > 0 && house.state == 1)
            {

                CalMoneyService calBll = new CalMoneyService();
                MemberRuleService memBll = new MemberRuleService();
                OrderService orderBll = new OrderService();
                ChargMode chargmode = new ChargMode();

                bool isMember = house.HouseRecord.id > 0 && !string.IsNullOrEmpty(house.HouseRecord.cardId);
                //会员信息

                int memberTypeId = 0;
                MemberRule model = new MemberRule();
                if (isMember)
                {
                    memberTypeId = memBll.GetMemberTypeId(house.HouseRecord.cardId);
                    model = memBll.GetMemberRuleByID(memberTypeId);
                }
                else
                {
                    model = memBll.GetMemberRuleAll();
                    memberTypeId = model.id;
                }

                // The amounts follow CheckOut's steps, except that no night charge is added and
                // originalMoney is not computed; the total here can therefore differ from the
                // checkout total when a night charge applies.
                decimal product = orderBll.GetTotalProMoney(house.HouseRecord.id, memberTypeId, false);
                decimal productsalemoney = orderBll.GetTotalProMoney(house.HouseRecord.id, memberTypeId, true);

                decimal houseMoney = calBll.CalMoney(house, model);
                decimal minimumMoney = calBll.Calminimum(house, ref chargmode);

                int i = 0;
                bool include = false, exclude = false,onlyncluded=false;
                calBll.SetChargMode(chargmode.Modes, out i, out include, out exclude,out onlyncluded);
                if (i == 2)
                {
                    minimumMoney = houseMoney;
                    houseMoney = 0;
                }

                decimal minimumMoneyCha = 0;
                decimal factMoney = CalMoneyService.GetFactMoney(productsalemoney, houseMoney, minimumMoney, chargmode, ref minimumMoneyCha);
                factMoney += product - productsalemoney;//差额

                decimal deposit = factMoney - house.HouseRecord.deposit;

                // Cleared, so an open house with no order lines and a zero balance gets an Ok
                // reply with empty text.
                result = string.Empty;
                if (!string.IsNullOrEmpty(house.HouseRecord.orderId))
                {
                    // orderId is stored as text and parsed here; a non-numeric value throws into
                    // Process.
                    Order order = orderBll.GetOrderById(int.Parse(house.HouseRecord.orderId));
                    if (order != null && order.DetailList.Count > 0)
                    {
                        result = "商品清单：\r\n--------------------\r\n";
                        foreach (var detail in order.DetailList)
                        {
                            // Each line is repriced for the member type through a temporary
                            // Product carrying the line's stored price, product id, type and temp
                            // flag.
                            Product prod = new Product();
                            prod.outPrice = detail.price;
                            prod.productId = detail.productId;
                            prod.typeId = detail.Product.prodType.typeId;
                            prod.isTemp = detail.Product.isTemp;
                            decimal price = memBll.GetProductPriceByMemberType(prod, memberTypeId);
                            // Gifted lines are priced at 0 and tagged, and temporary products get
                            // a second tag; the line total is the count times that price.
                            if (detail.isGive)//赠送
                            {
                                price = 0;
                            }
                            string tempdesc = string.Empty;
                            if (detail.isGive)
                            {
                                tempdesc += "[赠]";
                            }
                            if (detail.Product.isTemp)
                            {
                                tempdesc += "[临]";
                            }
                            result += "" + detail.Product.prodName +tempdesc+ "x" + detail.count + "=" + (detail.count * price).ToString() + "\r\n";
                        }
                        result += "--------------------\r\n";
                    }
                }
                // deposit here is the total minus the deposit already paid; the money summary
                // appears only when it is non-zero, so a total of 300 with a 300 deposit shows
                // only the item list.
                if (deposit != 0)
                {
                    result += string.Format("包厢费：{0}元\r\n", houseMoney.ToString("f2"));
                    result += string.Format("商品费：{0}元\r\n", product.ToString("f2"));
                    result += string.Format("消费差额：{0}元\r\n", minimumMoneyCha.ToString("f2"));
                    if (house.HouseRecord.deposit > 0)
                    {
                        result += string.Format("押金：{0}元\r\n", house.HouseRecord.deposit.ToString("f2"));
                    }
                    result += "--------------------\r\n";
                    result += string.Format("合计：{0}元", deposit.ToString("f2"));
                }
                return ResponseUtil.Ok(result);
            }
            
            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 12 催菜
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns></returns>
        private HttpResponseMessage CuiCai(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            List<string> strList = new List<string>();
            // The message is sent for any house id, without checking that the house exists or is
            // open.
            strList.Add(string.Format("{0}台催菜！", houseId));

            // 催单
            PrinterManager ps = new PrinterManager();
            bool isSuccess = false;
            // Same retry scheme as the checkout receipt: up to six kitchen prints one second
            // apart, with the request waiting at most six seconds before reading the flag.
            Thread threadCui = new Thread(new ThreadStart(delegate()
            {
                for (int n = 0; n < 6 && !isSuccess; n++)
                {
                    isSuccess = ps.PrintStringInKitchen(strList);
                    if (!isSuccess) Thread.Sleep(1000);
                }
            }));
            threadCui.IsBackground = true;
            threadCui.Start();
            threadCui.Join(6000);
            if (isSuccess)
            {
                result = string.Format("{0}台催菜成功！", houseId);
                return ResponseUtil.Ok(result);
            }
            else
            {
                result = "催菜失败！";
            }

            return ResponseUtil.Error(result);
        }
        /// <summary>
        /// 13 空台列表
        /// </summary>
        /// <returns>格式：台号+包厢名称,台号+包厢名称....</returns>
        private HttpResponseMessage KongList(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            // GetCloseHouse rows supply houseName and houseId; the reply is Ok whether or not any
            // rows come back.
            DataTable tableHouses = ts.GetCloseHouse();
            if (tableHouses.Rows.Count > 0)
            {
                for (int i = 0; i < tableHouses.Rows.Count; i++)
                {
                    string houseName = tableHouses.Rows[i]["houseName"].ToString();
                    // The name goes through AppUtility.Align with 10, 0 and a space before the
                    // house id is appended.
                    houseName = AppUtility.Align(houseName, 10, 0, ' ');
                    result += string.Format("{0}台号{1}\r\n", houseName,tableHouses.Rows[i]["houseId"]);
                }
            }
            else
            {
                result = "无空闲餐台！";
            }

            return ResponseUtil.Ok(result);
        }
        /// <summary>
        /// 14 空台类型列表
        /// </summary>
        /// <returns>格式：台号+包厢名称+...</returns>
        private HttpResponseMessage KongTypeList(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            // Same listing as KongList, filtered by the typeId in the request.
            string typeId = jo["typeId"].ToString();
            DataTable tableHouses = ts.GetCloseHouseByType(typeId);
            if (tableHouses.Rows.Count > 0)
            {
                for (int i = 0; i < tableHouses.Rows.Count; i++)
                {
                    string houseName = tableHouses.Rows[i]["houseName"].ToString();
                    houseName = AppUtility.Align(houseName, 10, 0, ' ');
                    result += string.Format("{0}台号{1}\r\n", houseName, tableHouses.Rows[i]["houseId"]);

                }
            }
            else
            {
                result = "无空闲餐台！";
            }

            return ResponseUtil.Ok(result);
        }
        /// <summary>
        /// 15 查空台
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns>格式:包厢状态+预定客户资料</returns>
        private HttpResponseMessage KongHouse(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();

            DataTable tableHouses = ts.GetHouseTableById(houseId);
            if (tableHouses.Rows.Count > 0)
            {
                // State is compared as text from the first row: "1" in use, "2" reserved with
                // customer details, "3" faulty, anything else idle.
                string state = tableHouses.Rows[0]["state"].ToString();
                if (state == "1")
                {
                    result = string.Format("{0}台正在使用中！", houseId);
                }
                else if (state == "2")
                {
                    // A reserved house shows name, mobile and useTime from the first reservation
                    // row, with only hour and minute of arrival.
                    DataTable tbBook = ts.GetReserveByHouseId(houseId);
                    result += string.Format("{0}台已被预订！\r\n", houseId);
                    result += string.Format("姓名：{0}\r\n", tbBook.Rows[0]["name"]);
                    result += string.Format("手机：{0}\r\n", tbBook.Rows[0]["mobile"]);
                    DateTime useTime = Convert.ToDateTime(tbBook.Rows[0]["useTime"]);
                    result += string.Format("抵达时间：{0}\r\n", useTime.ToString("HH:mm"));
                }
                else if (state == "3")
                {
                    result += string.Format("{0}台处于故障状态！", houseId);
                }
                else
                {
                    result = string.Format("{0}台处于空闲状态！", houseId);
                }
            }
            else
            {
                result = "输入的台号有误！";
            }
            // Every branch, an unknown id included, replies Ok; the outcome is carried only in the
            // message text.
            return ResponseUtil.Ok(result);
        }
        /// <summary>
        /// 16 查预定
        /// </summary>
        /// <returns>格式：台号+[姓名+至少6字符]+[抵达时间]</returns>
        private HttpResponseMessage ReserveList(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            DataTable tableBooks = ts.GetReserve();
            if (tableBooks.Rows.Count > 0)
            {
                for (int i = 0; i < tableBooks.Rows.Count; i++)
                {
                    string name = tableBooks.Rows[i]["name"].ToString();
                    name = AppUtility.Align(name, 8, 0, ' ');
                    DateTime useTime = Convert.ToDateTime(tableBooks.Rows[i]["useTime"]);
                    // Each line holds the house id, two spaces, the name passed through Align with
                    // 8, then the arrival time as HH:mm.
                    result += string.Format("{0}  {1} {2}\r\n", tableBooks.Rows[i]["houseId"], name, useTime.ToString("HH:mm"));
                }
            }
            else
            {
                result = "无预订信息！";
            }

            return ResponseUtil.Ok(result);
        }
        /// <summary>
        /// 17 查看订单
        /// </summary>
        /// <param name="houseId"></param>
        /// <returns>明细格式：菜品名称+价格+数量+上菜时间,菜品名称+价格+数量+上菜时间,....
        ///总计:总计金额</returns>
        private HttpResponseMessage OrderList(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string houseId = jo["houseId"].ToString();
            //包厢信息
            HouseInfo house = ts.GetHouseInfoById(houseId);

            // Preset error text, returned for a missing or closed house, an empty order id, a
            // missing order or an order with no lines.
            result = string.Format("{0}台无账单！", houseId);
            if (house.houseId > 0 && house.state == 1)
            {

                MemberRuleService memBll = new MemberRuleService();
                OrderService orderBll = new OrderService();

                bool isMember = house.HouseRecord.id > 0 && !string.IsNullOrEmpty(house.HouseRecord.cardId);
                //会员信息

                int memberTypeId = 0;
                MemberRule model = new MemberRule();
                if (isMember)
                {
                    memberTypeId = memBll.GetMemberTypeId(house.HouseRecord.cardId);
                    model = memBll.GetMemberRuleByID(memberTypeId);
                }
                else
                {
                    model = memBll.GetMemberRuleAll();
                    memberTypeId = model.id;
                }

                decimal product = orderBll.GetTotalProMoney(house.HouseRecord.id, memberTypeId, false);                

                if (!string.IsNullOrEmpty(house.HouseRecord.orderId))
                {
                    // orderId is parsed as an integer, so a non-numeric stored value throws into
                    // Process.
                    Order order = orderBll.GetOrderById(int.Parse(house.HouseRecord.orderId));
                    List<object> tempList = new List<object>();
                    if (order != null && order.DetailList.Count > 0)
                    {
                        foreach (var detail in order.DetailList)
                        {
                            Product prod = new Product();
                            prod.outPrice = detail.price;
                            prod.productId = detail.productId;
                            prod.typeId = detail.Product.prodType.typeId;
                            prod.isTemp = detail.Product.isTemp;
                            decimal price = memBll.GetProductPriceByMemberType(prod, memberTypeId);
                            if (detail.isGive)//赠送
                            {
                                price = 0;
                            }
                            string tempdesc = string.Empty;
                            if (detail.isGive)
                            {
                                tempdesc += "[赠]";
                            }
                            if (detail.Product.isTemp)
                            {
                                tempdesc += "[临]";
                            }
                            // Each line becomes an anonymous object with the member price (0 when
                            // gifted), the line total, serve time, kitchen remark and the type's
                            // isReturn flag; the whole list is the Ok payload.
                            tempList.Add(new
                            {
                                prodId = detail.productId,
                                prodName = detail.Product.prodName,
                                count = detail.count,
                                price = price,
                                result = (price * detail.count),
                                time = detail.serveTime,
                                kitchenRemark = detail.kitchenRemark,
                                isReturn = detail.Product.prodType.isReturn
                            });
                        }
                        return ResponseUtil.Ok(tempList);
                    }
                }
            }
            return ResponseUtil.Error(result);
        }
        #region 批量处理

        /// <summary>
        /// 18 点菜-多包厢
        /// </summary>
        /// <param name="houseId"></param>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        private HttpResponseMessage DianCai2(object obj)
        {
            string result = string.Empty;
            JObject jo = JObject.FromObject(obj);
            string userId = jo["userId"].ToString();
            // infos is an array of entries with houseId and products; each entry is handled on its
            // own and adds one result object to relist.
            JToken infos = jo["infos"];
            string houseId = string.Empty;
            JToken items = null;

            List<object> relist = new List<object>();

            foreach (JToken data in infos.Children())
            {
                HouseInfo house = new HouseInfo();
                houseId = data["houseId"].ToString();
                items = data["products"];
                house = ts.GetHouseInfoById(houseId);
                string showName = string.IsNullOrEmpty(house.houseName) ? houseId : house.houseName;
                // An entry without products is answered like a house that is not open.
                if (house.houseId > 0 && house.state == 1 && items != null)
                {
                    // 加载订单
                    ProductService pMCls = new ProductService();
                    OrderService orderBll = new OrderService();
                    MemberRuleService memberBll = new MemberRuleService();
                    int memberTypeId = 0;
                    // Member pricing, order reuse and stock checks repeat the single-house DianCai
                    // logic for each entry.
                    bool isMember = house.HouseRecord.id > 0 && !string.IsNullOrEmpty(house.HouseRecord.cardId);
                    if (isMember)
                    {
                        memberTypeId = memberBll.GetMemberTypeId(house.HouseRecord.cardId);
                    }
                    else
                    {
                        MemberRule model = memberBll.GetMemberRuleAll();
                        memberTypeId = model.id;
                    }
                    Order order = new Order();
                    order.recordId = house.HouseRecord.id;
                    // Each house reuses its own existing order with an emptied DetailList, so only
                    // this request's lines for that house are sent to AddOrder.
                    Order orderOld = orderBll.GetOrder(order.recordId);
                    if (orderOld.orderId > 0 && !string.IsNullOrEmpty(orderOld.orderCode))
                    {
                        order = orderOld;
                        order.DetailList.Clear();
                    }

                    // 添加点菜详情
                    string userName = ts.GetUserNameByUserId(userId);
                    List<Product> listNum = new List<Product>();
                    int i = 0;
                    foreach (JToken item in items.Children())
                    {
                        string productId = item["productId"].ToString();
                        int productCount = int.Parse(item["num"].ToString());
                        string kitchenRemark = item["remark"].ToString();
                        //取菜品类
                        Product product = pMCls.GetProductById(productId);
                        if (product.id != 0 && !string.IsNullOrEmpty(product.prodName))
                        {
                            // 备料数与库存对比
                            if (product.stor >= productCount || product.prodType != null && !product.prodType.isStor)
                            {
                                Dictionary<string, int> dir = pMCls.CheckProductMaterial(productId, productCount);
                                bool isMaterSmall = false;
                                foreach (string key in dir.Keys)
                                {
                                    if (dir[key] < productCount)
                                    {
                                        isMaterSmall = true;
                                        break;
                                    }
                                }

                                if (isMaterSmall && product.prodType != null && product.prodType.isStor)
                                {
                                    foreach (string key in dir.Keys)
                                    {
                                        if (dir[key] < product.stor)
                                            product.stor = dir[key];
                                    }
                                    listNum.Add(product);
                                }
                                else
                                {
                                    OrderDetail detail = new OrderDetail();
                                    detail.count = productCount;
                                    detail.isGive = false;
                                    detail.kitchenRemark = ts.GetRemarkByString(kitchenRemark);
                                    detail.modifyTime = DateTime.Now;
                                    detail.price = product.outPrice;
                                    detail.salePrice = memberBll.GetProductPriceByMemberType(product, memberTypeId);
                                    detail.productId = productId;
                                    detail.tmCode = string.Empty;
                                    detail.isPrintInChu = product.prodType.isPrintInChu;
                                    detail.isPrintInBar = product.prodType.isPrintInBar;
                                    // This path also copies isPrintMater from the product type,
                                    // which the single-house DianCai does not set.
                                    detail.isPrintMater = product.prodType.isPrintMater;
                                    detail.isPrintOnBuy = product.prodType.isPrintOnBuy;
                                    detail.sno = string.Empty;
                                    detail.Product = product;
                                    detail.userId = userId;
                                    detail.userName = userName;
                                    order.DetailList.Add(detail);
                                }
                            }
                            else
                            {
                                listNum.Add(product);
                            } 
                        }
                        i++;
                    }

                    // 下单
                    if (listNum.Count == 0)
                    {
                        if (orderBll.AddOrder(ref order, false))
                        {
                            result = string.Format("{0} 点菜成功！\r\n", showName);
                            result += string.Format("共计：{0}个菜品！\r\n", i);
                            result += string.Format("成功：{0}个菜品！\r\n", i);
                            // 后台打印
                            bool isSuccessBar = false;
                            bool isSuccessKitchen = false;
                            PrinterManager ps = new PrinterManager();
                            // order and house are declared inside the loop body, so each
                            // iteration's threads capture that iteration's own order and house.
                            // Only bar and kitchen prints start here, and neither is awaited.
                            Thread thread = new Thread(new ThreadStart(delegate()
                            {
                                isSuccessBar = ps.PrintBarOrder(order, house);
                            }));
                            thread.IsBackground = true;
                            thread.Start();

                            Thread thread2 = new Thread(new ThreadStart(delegate()
                            {
                                isSuccessKitchen = ps.PrintKitchenOrder(order, house);
                            }));
                            thread2.IsBackground = true;
                            thread2.Start();
                            // resultCode 0 marks success and 1 any failure, with the message text
                            // in resultInfo.
                            relist.Add(new
                            {
                                houseId = houseId,
                                resultCode = 0,
                                resultInfo = result
                            });
                        }
                        else
                        {
                            result = string.Format("{0} 点菜失败！请重试！", showName);
                            relist.Add(new
                            {
                                houseId = houseId,
                                resultCode = 1,
                                resultInfo = result
                            });
                        }
                    }
                    else
                    {
                        result = string.Format("{0} 点菜失败！\r\n", showName);
                        if (listNum.Count > 0)
                        {
                            for (i = 0; i < listNum.Count; i++)
                            {
                                result += string.Format("{0}已沽清，余{1}份！\r\n", listNum[i].prodName, listNum[i].stor);
                            }
                        }
                        relist.Add(new
                        {
                            houseId = houseId,
                            resultCode = 1,
                            resultInfo = result
                        });
                    }
                }
                else
                {
                    result = string.Format("包厢{0}未开台！", showName);
                    relist.Add(new
                    {
                        houseId = houseId,
                        resultCode = 1,
                        resultInfo = result
                    });
                }
            }
            // The method itself always replies Ok with the per-house results. An exception for any
            // house, such as a non-numeric num, escapes to Process and replaces the whole reply
            // with the internal error, even though orders for earlier houses were already added.
            return ResponseUtil.Ok(relist);
        }

        #endregion

        /// <summary>
        /// Deserializes the text form of obj into T, returning default(T) for null input or any
        /// parsing failure instead of throwing.
        /// </summary>
        private T ConvertToModel<T>(object obj)
        {
            try
            {
                if (obj == null)
                    return default(T);
                return JsonConvert.DeserializeObject<T>(obj.ToString());
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Fixed reply texts used by Process for a malformed message, a handler exception and an
        /// unrecognised command id.
        /// </summary>
        private static string badData = "数据格式有误";
        private static string innerError = "服务器内部错误";
        private static string unknownCmd = "未识别的命令";
    }
}
