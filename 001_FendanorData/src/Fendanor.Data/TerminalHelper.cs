/*
 * Connects handheld ordering terminals to a separate window program by exchanging text files in
 * the TXT folder. GetRequest reads a request file T<n>.txt and returns its four-character command.
 * Each Exec method parses the fixed-width lines of that request, calls the data services, and
 * collects reply lines that SetFeedback writes to R<n>.txt before sending a window message to
 * Wx_Handle. Commands that change table or order data raise OnTerminalCmd with the affected table
 * id, and table-control replies raise OnTableFeedback. The same folder holds the shared DX.txt
 * device file, the station list with its delay trailer, and the product, type, table and remark
 * tables that InitData and InitStartData rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Threading;

using Fendanor.Model;
using Fendanor.Utility;
using log4net;

namespace Fendanor.Data
{
    /// <summary>
    /// Instance state is just the three helper objects created in the constructor; the window
    /// handle, the folder path and the file senders are static and shared by every instance.
    /// </summary>
    public class TerminalHelper
    {
        #region X客户端和MFC交互的代码
        //MFC窗口句柄
        public static int Wx_Handle = 0;

        //文本交互目录
        public static readonly string TXTPATH = AppDomain.CurrentDomain.BaseDirectory + "\\TXT\\";

        //MFC通讯消息 WM_USER=0x0400:定义比0x0400大。
        public const int WM_H = 0x0400 + 256;

        /// <summary>
        /// Win32 SendMessage from user32 waits until the target window has handled the message, so
        /// each notification in this class blocks until the receiving window returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessage")]
        public static extern int SendMessage(
            int hWnd,		// 目标窗口的句柄 
            int Msg,		// 在此消息中发送消息 
            int wParam,		// 其它参数 
            int lParam		// 其它参数 
        );
        #endregion

        #region 自动更新本地数据的逻辑

        //自动更新本地数据的逻辑
        public class TerminalEventArgs : EventArgs
        {
            private String _data;
            /// <summary>
            /// A table id for most OnTerminalCmd raises and "new|old" for a table change. For
            /// OnTableFeedback it carries the index string returned through ref by the
            /// TerminalCommands handlers.
            /// </summary>
            public String Data
            {
                get { return _data; }
                set { _data = value; }
            }
        }
        public delegate void TerminalEventHandler(object sender, TerminalEventArgs e);

        /// <summary>
        /// Raised after a command changed data for a table: card link, opening, table change, clock
        /// start, ordering, checkout, reservation arrival and returns. Listeners are expected to
        /// refresh the table named in Data.
        /// </summary>
        public event TerminalEventHandler OnTerminalCmd;
        /// <summary>
        /// Raised by CallMessage once per nonempty line, and by ExecTableInfo only when the
        /// returned index is not empty.
        /// </summary>
        public event TerminalEventHandler OnTableFeedback;
        #endregion

        //其他成员变量
        private TerminalService ts;
        private TerminalCommands tableHelper;
        private PrinterManager ps; 

        #region 公共方法

        /// <summary>
        /// The three helpers are created once per instance and reused by every command. ts handles
        /// lookups, ps handles printing, and tableHelper sends lock and clear commands to table
        /// terminals.
        /// </summary>
        public TerminalHelper()
        {
            ts = new TerminalService();
            ps = new PrinterManager();
            tableHelper = new TerminalCommands(); 
        }
       
        #region 权限验证

        /// <summary>
        /// 验证登录状态和用户的权限
        /// </summary>
        /// <returns>true表示具有权限，false表示无权</returns>
        public bool CheckLoginInfo(String[] str, int iIndex)
        {
            // The header line is fixed width, with the command in characters 0-3 and a
            // three-character terminal code in 5-7. For a header "DC   012", t is "DC" and c is
            // "012". A header shorter than 8 characters makes Substring throw.
            String t = str[0].Substring(0, 4).Trim();
            String c = str[0].Substring(5, 3);
            String[] msgArray;

            // The session check runs before the rights check. Each failure has already written its
            // reply, so a caller that receives false only needs to stop handling the command.
            if (!ts.CheckLoginInfo(c, t))
            {
                msgArray = new String[] { str[0].Trim(), "操作超时，请重新登录！" };
                SetFeedback(msgArray, iIndex);
                return false;
            }

            // This check is reached only by a terminal whose session is still valid. It uses the
            // same code and command pair.
            if (!ts.CheckUserRight(c, t))
            {
                msgArray = new String[] { str[0].Trim(), "您无此权限！" };
                SetFeedback(msgArray, iIndex);
                return false;
            }
          
            return true;
        }


        /// <summary>
        /// 更新当前统时间
        /// </summary>  
        public void UpdateLoginInfo(String[] str, int iIndex)
        {            
            // Refreshes the session time for this terminal code and command. The header positions
            // are the same as in CheckLoginInfo.
            String t = str[0].Substring(0, 4);
            String c = str[0].Substring(5, 3);
            ts.UpdateLoginInfo(c, t);
        }
        #endregion
       
        #region 执行登录命令
               
        //执行登录命令
        public void ExecLogin(String[] str,int iIndex)
        {
            // The reply defaults to the failure text starting with "0". It is replaced by "1 "
            // plus the user name only when the lookup returns a name, so an empty field or an
            // unknown user falls through to the default.
            String[] msgArray = new String[2];
            msgArray[0] = str[0].Trim();        
            msgArray[1] = "0 密码有误";
             
            String c = str[0].Substring(5, 3);
            // The part of the second line after position 11 holds a 4-character user number, a
            // separator, then an 8-character password. The line therefore needs at least 11 + 5 +
            // 8 = 24 characters.
            String _3 = str[1].ToString().Substring(11);
            String num = _3.Substring(0, 4).Trim();
            String pass = _3.Substring(5, 8).Trim();

            if (num != String.Empty && pass != String.Empty)
            {
                UserService us = new UserService();
                                        
                // Only the lowercase SHA-1 hex digest of the password is passed to the lookup,
                // scoped by terminal code c. An empty string back means no match.
                String userName= us.CheckGetUserName(num, AppUtility.SHA1Hash(pass).ToLower(), c);
                if (userName != String.Empty)
                {
                    msgArray[1] = "1 " + userName;
                }
            }
             
            SetFeedback(msgArray, iIndex);
        }
        #endregion

        #region 处理修改密码命令

        /// <summary>
        /// 处理修改密码命令
        /// </summary>
        public void ExecXGMM(string[] cmdDetail, int msg)
        {
            // The reply starts with the echoed header. Its second line is "1 " or "0 " followed by
            // the first password field.
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            string t = cmdDetail[0].Substring(0, 4);
            string c = cmdDetail[0].Substring(5, 3);

            DataTable userTable = ts.GetUserInfoByCode(c);

            UserService us = new UserService();

            // Two 8-character fields, at 0-7 and 9-16 of the second line, must match after
            // trimming. The line needs at least 17 characters.
            string p1 = cmdDetail[1].Substring(0, 8).Trim();
            string p2 = cmdDetail[1].Substring(9, 8).Trim();

            if (p1 != p2)
            {
                results.Add("0 " + p1);
            }
            else
            {
                // The password changes only when a user row exists for this terminal code and the
                // service reports success. On success the session time is refreshed, as
                // UpdateLoginInfo does.
                if (userTable.Rows.Count > 0 && us.ChangePasswordByUserId(userTable.Rows[0]["userId"].ToString(), AppUtility.SHA1Hash(p1).ToLower()))
                {
                    ts.UpdateLoginInfo(c, t);
                    results.Add("1 " + p1);
                }
                else
                {
                    results.Add("0 " + p1);
                }
            }
           
            SetFeedback(results.ToArray(), msg);
        }
        #endregion

        #region 处理会员管理命令

        //处理会员关联命令
        public void ExecHYGL(String[] cmdDetail, int msg)
        {
            List<string> results =new List<string>();
            results.Add(cmdDetail[0].Trim());

            // The second line holds the table number at 0-3 and a 12-character card code at 5-16,
            // so it needs at least 17 characters. Neither field is trimmed before the lookups.
            string house = cmdDetail[1].Substring(0, 4);
            string code = cmdDetail[1].Substring(5, 12);

            if (string.IsNullOrEmpty(house))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), msg);
                return;
            }
            HouseInfo houseInfo = ts.GetHouseInfoById(house);
            // A houseId of 0 means the table lookup found nothing. Only state 1 counts as an open
            // table that can take a card.
            if (houseInfo.houseId == 0)
            {
                results.Add(string.Format("{0}台不存在！", house));
            }
            else if (houseInfo.state != 1)
            {
                results.Add(string.Format("{0}台未开台！", house));
            }
            else
            {
                MobileService ms = new MobileService();
                // GetAndUpdateMember is called with true before any card checks. The checks then
                // run in order: card missing, disabled (state 0), overTime already passed, and a
                // counted card with num at or below zero.
                Member member = ms.GetAndUpdateMember(code, true);
                HouseRecordService hrs = new HouseRecordService();

                if (member == null || member.id == 0)
                {
                    results.Add(string.Format("卡号不存在！"));
                }
                else if (member.state == 0)
                {
                    results.Add(string.Format("卡号处于停用状态！"));
                }
                else if (member.overTime != null && member.overTime < DateTime.Now)
                {
                    results.Add(string.Format("会员卡已过期！"));
                }
                else if (member.isNum && member.num <= 0)
                {
                    results.Add(string.Format("会员卡使用次数已完！"));
                }
                else
                {
                    // The card is attached to the open table's current record id. Listeners get
                    // the numeric table id only when the update succeeds.
                    if (hrs.UpdateMemberInfo(member, houseInfo.HouseRecord.id))
                    {
                        results.Add(string.Format("{0}台关联成功！", house));

                        if (OnTerminalCmd != null)
                        {
                            TerminalEventArgs evt = new TerminalEventArgs();
                            evt.Data = houseInfo.houseId.ToString();
                            OnTerminalCmd(this, evt);
                        }
                    }
                    else
                    {
                        results.Add(string.Format("关联失败！"));
                    }
                }
            }
                  

            SetFeedback(results.ToArray(), msg);
            return;
        }
        #endregion

        #region 处理开台命令

        //处理开台命令
        public void ExecKT(string[] cmdDetail, int msg)
        {
            // The reply has two lines: the echoed header, then the table number joined to the
            // status text. cmdCode is everything after position 4 of the header, trimmed.
            string[] msgArray = new String[2];
            msgArray[0] = cmdDetail[0].Trim();

            //返回信息:开台成功！
            String returnStr = string.Empty;

            //取出命令中的操作人代码
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            //取出开台命令中的包房号、人数、卡号
            String houseId = cmdDetail[1].Substring(0, 4).Trim();

            // The second line holds the table number at 0-3, the people count at 5-6 and a card
            // field at 8-12, so it needs at least 13 characters.
            String peopleNum = cmdDetail[1].Substring(5, 2).Trim();

            String cardId = cmdDetail[1].Substring(8, 5).Trim();

            if (string.IsNullOrEmpty(houseId))
            {
                returnStr = "请输入台号！";
                msgArray[1] = returnStr;
                SetFeedback(msgArray, msg);
                return;
            }

            // 台开台
            HouseInfo house = ts.GetHouseInfoById(houseId);
            //验证房台是否存在
            int x = ts.GetHouseState(houseId);
            // GetHouseState codes are checked here: -1 missing, -2 reserved, 1 in use, 3 under
            // repair. Any other value, 2 included, goes on to open the table, and x == 2 is passed
            // to OpenHouse as its second argument.
            if (x == -1)
            {
                returnStr = "台不存在！";
            }
            else if (x == -2)
            {
                returnStr = "台已被预订！";
            }
            else if (x == 1)
            {
                returnStr = "台正在使用中！";
            }
            else if (x == 3)
            {
                returnStr = "台正在维修中！";
            }
            else
            {
                // 执行开台操作
                string optUserId = string.Empty;
                string userName = string.Empty;
                // The operator is looked up by the code from the header. With no matching row, the
                // record gets an empty userId and the default-product call below gets empty ids.
                DataTable tUser = ts.GetUserInfoByCode(cmdCode);
                if (tUser.Rows.Count > 0)
                {
                    optUserId = tUser.Rows[0]["id"].ToString();
                    userName = tUser.Rows[0]["userName"].ToString();

                }

                // The new record is open (state 1) with the clock not started (calState 0) and no
                // deposit. An empty people field becomes 0, while a non-numeric people count or
                // table number makes int.Parse throw.
                HouseRecord record = new HouseRecord();
                record.deposit = 0;
                record.houseId = int.Parse(houseId);
                record.remark = string.Empty;
                record.state = 1;
                record.calState = 0;
                record.userId = optUserId;
                record.insertedTime = DateTime.Now;
                record.tmCode = cmdCode;
                record.peopleNum = string.IsNullOrEmpty(peopleNum) ? 0 : int.Parse(peopleNum);

                HouseService service = new HouseService();

                if (service.OpenHouse(record, x == 2))
                {
                    // Lock commands apply only to controlled or intelligent tables that have a
                    // terminal code. UnLockMode 0 unlocks when the table opens; ExecKZ unlocks at
                    // clock start under mode 1 instead.
                    if ((house.IsControl || house.IsIntelligent) && !string.IsNullOrEmpty(house.tmCode))
                    {
                        if (ConfigService.UnLockMode == 0)
                        {
                            //开台成功后发送解锁
                            tableHelper.UnLock(house.tmCode);
                        }
                        //发送命令开启锁状态检查：平台命令
                        ParameterizedThreadStart first = new ParameterizedThreadStart((mobj) =>
                        {
                            // The background thread waits one second so that ClearHost goes out
                            // after the unlock above. Being a background thread, it does not keep
                            // the process alive.
                            Thread.Sleep(1000);

                            //清空房台
                            tableHelper.ClearHost(house.tmCode);
                        });
                        new Thread(first) { IsBackground = true }.Start();

                    }

                    returnStr = "台开台成功！";

                    // Handlers run synchronously here, before BuyDefaultProduct adds its items. A
                    // handler that reads the order right away therefore does not see those default
                    // items yet.
                    if (OnTerminalCmd != null)
                    {
                        TerminalEventArgs evt = new TerminalEventArgs();
                        evt.Data = houseId;
                        OnTerminalCmd(this, evt);
                    }

                    //自动添加一份菜，如柠檬、可乐等
                    service.BuyDefaultProduct(house, tUser.Rows.Count > 0 ? tUser.Rows[0]["userId"].ToString() : string.Empty, userName);
                }
                else
                {
                    returnStr = "台开台失败！";
                }
            }

            // The table number is joined directly to the text. For table 8 that opened, the second
            // reply line reads "8台开台成功！".
            msgArray[1] = houseId + returnStr;

            SetFeedback(msgArray, msg);
            return;
        }
        #endregion

        #region 处理换台命令

        //执行换台命令
        public void ExecHT(String[] cmdDetail, int msg)
        {
            string[] msgArray = new String[2];
            msgArray[0] = cmdDetail[0].Trim();

            //返回信息
            String returnStr = string.Empty;

            //原台号
            String houseNumber = cmdDetail[1].Substring(0, 7).Trim();

            //新台号
            String newHouseNumber = cmdDetail[1].Substring(8, 7).Trim();

            // Both table numbers are 7 characters wide, at 0-6 and 8-14 of the second line, so the
            // line needs 15 characters.
            if (String.IsNullOrEmpty(houseNumber) || String.IsNullOrEmpty(newHouseNumber))
            {
                returnStr = "请输入台号！";
                msgArray[1] = returnStr;
                SetFeedback(msgArray, msg);
                return;
            }

            HouseInfo oldHouse = ts.GetHouseInfoById(houseNumber);
            HouseInfo newHouse = ts.GetHouseInfoById(newHouseNumber);
            // returnStr is set at the first problem found, and each later block runs only while it
            // is still empty. The checks run in order: old table missing or not open, then new
            // table missing or in state 1, -2 or 3.
            if (oldHouse.houseId == 0)
            {
                returnStr = string.Format("原台{0}不存在！", houseNumber);
            }
            else if (oldHouse.state == 0)
            {
                returnStr = string.Format("原台{0}未开台！", houseNumber);
            }

            if (returnStr == string.Empty)
            {
                if (newHouse.houseId == 0)
                {
                    returnStr = string.Format("新台{0}不存在！", newHouseNumber);
                }
                else if (newHouse.state == 1 || newHouse.state == -2 || newHouse.state == 3)
                {
                    returnStr = string.Format("新台{0}暂不能使用！", newHouseNumber);
                }
            }

            if (returnStr == string.Empty)
            {
                // calState 3 marks a record whose timing has ended, which blocks the move.
                // ChangeHouse receives the record id, both table ids, the current timing state,
                // the new table's type and the IsNewModeOnExchange setting.
                if (oldHouse.HouseRecord.calState == 3)
                {
                    returnStr = string.Format("{0}台已经结束计时！无法换台！", houseNumber);
                }
                else
                {
                    HouseService hs = new HouseService();
                    bool ret = hs.ChangeHouse( oldHouse.HouseRecord.id, newHouse.houseId, oldHouse.houseId ,oldHouse.HouseRecord.calState,
                        newHouse.houseType,ConfigService.IsNewModeOnExchange);
                    if (ret)
                    {
                        returnStr = string.Format("{0}台客人已换到{1}台！", houseNumber, newHouseNumber);

                        if (OnTerminalCmd != null)
                        {
                            TerminalEventArgs evt = new TerminalEventArgs();
                            // Listeners get "new|old" so both tables can refresh. Moving a party
                            // from table 5 to table 12 sends "12|5".
                            evt.Data = string.Format("{0}|{1}", newHouse.houseId, oldHouse.houseId);
                            OnTerminalCmd(this, evt);
                        }
                    }
                }
            }

            // When ChangeHouse returns false, returnStr is still empty at this point, and the
            // reply falls to the generic failure text.
            if (returnStr == String.Empty)
            {
                returnStr = "换台失败！";
            }

            msgArray[1] = returnStr;

            SetFeedback(msgArray, msg);
            return;
        }
        #endregion

        #region 处理开钟命令

        //执行开钟命令
        public void ExecKZ(String[] cmdDetail, int msg)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //返回信息
            String returnStr = string.Empty;

            //取出命令中的操作人代码
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            //取出开台命令中的包房号、人数、卡号
            String houseId = cmdDetail[1].Substring(0, 4).Trim();
            // The field layout matches ExecKT: table 0-3, people 5-6, card 8-12. Only the table
            // number is used below.
            String peopleNum = cmdDetail[1].Substring(5, 2).Trim();
            String cardId = cmdDetail[1].Substring(8, 5).Trim();

            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), msg);
                return;
            }

            HouseInfo house = ts.GetHouseInfoById(houseId);
            // A missing table replies inside this branch. Every other path replies once at the end
            // of the else block.
            if (house.houseId == 0)
            {
                results.Add(string.Format("{0}台不存在！", houseId));
                SetFeedback(results.ToArray(), msg);
            }
            else
            {
                //台状态 1:使用中 2:预订 3:维修 去掉0:空闲
                if (house.state == 1)
                {
                    // Only an open table (state 1) can start the clock. calState 0 means not
                    // started, 1 means running, and 2 or more means ended.
                    if (house.HouseRecord.calState == 1)
                    {
                        results.Add(string.Format("{0}台正在计时！", houseId));
                    }
                    else if (house.HouseRecord.calState >= 2)
                    {
                        results.Add(string.Format("{0}台已结束计时！", houseId));
                    }
                    else
                    {
                        TimeSliceService timeSliceService = new TimeSliceService();
                        HouseService hs = new HouseService();
                        // Timing starts now, with 0 as the fourth argument and the table's type.
                        // The table number is parsed again as an int here, so non-numeric input
                        // throws.
                        if (hs.StartCalTime(house.HouseRecord.id, int.Parse(houseId), DateTime.Now, 0,house.houseType))
                        {
                            if ((house.IsControl || house.IsIntelligent) && !String.IsNullOrEmpty(house.tmCode))
                            {
                                // UnLockMode 1 moves the unlock from table opening to clock start.
                                // Mode 0 unlocks in ExecKT and ExecYDDD instead.
                                if (ConfigService.UnLockMode == 1)
                                {
                                    //开钟成功后发送解锁
                                    tableHelper.UnLock(house.tmCode);
                                }
                            }
                            results.Add("开钟成功！");

                            if (OnTerminalCmd != null)
                            {
                                TerminalEventArgs evt = new TerminalEventArgs();
                                evt.Data = house.houseId.ToString();
                                OnTerminalCmd(this, evt);
                            }
                        }
                        else
                        {
                            results.Add(string.Format("开钟失败！"));
                        }
                    }
                }
                else
                {
                    results.Add(string.Format("请先开台！"));
                }

                SetFeedback(results.ToArray(), msg);
            }
            return;
        }
        #endregion

        #region 处理点菜命令

        //执行点菜命令
        public void ExecDC(string[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            //返回信息
            String returnStr = "";

            //取出命令中的操作人代码
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            //取出点菜命令中第二条数据的包房号、菜品编号、数量、备注等
            String houseId = cmdDetail[1].Substring(0, 7).Trim();
            // The second line holds the table number at 0-6 and an order-wide remark at 19-30, so
            // it needs 31 characters. Every line from index 2 onward is one ordered item.
            String remark = cmdDetail[1].Substring(19, 12).Trim();

            List<Product> noGiveProducts = new List<Product>();

            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            HouseInfo houseInfo = ts.GetHouseInfoById(houseId);
            if (houseInfo.houseId == 0 || houseInfo.state != 1)
            {
                results.Add(String.Format("{0}台未开台！", houseId));
            }
            else
            {
                OrderService orderService = new OrderService();
                ProductService powerService = new ProductService();

                MemberRuleService mrService = new MemberRuleService();
                int memberId = 0;
                // A record with a card id is priced by that card's member type. Otherwise the id
                // of the rule returned by GetMemberRuleAll is used.
                bool hasCard = houseInfo.HouseRecord.id > 0 && !string.IsNullOrEmpty(houseInfo.HouseRecord.cardId);
                if (hasCard)
                {
                    memberId = mrService.GetMemberTypeId(houseInfo.HouseRecord.cardId);
                }
                else
                {
                    MemberRule mrule = mrService.GetMemberRuleAll();
                    memberId = mrule.id;
                }

                Order order = new Order();
                order.recordId = houseInfo.HouseRecord.id;


                //如果订单已存在，则从数据库中加载
                Order morder = orderService.GetOrder(order.recordId);
                // When the record already has an order with an id and a code, that order is
                // reused. Its detail list is emptied so that only this command's items are
                // submitted.
                if (morder.orderId > 0 && !String.IsNullOrEmpty(morder.orderCode))
                {
                    order = morder;
                    order.DetailList.Clear();
                }

                //订单明细要挨个添加
                DataTable userTable = ts.GetUserInfoByCode(cmdCode);

                for (int k = 2; k < cmdDetail.Length; k++)
                {
                    // Each item line holds the product number at 8-12, the count at 14-17, a
                    // kitchen remark at 19-30, a give flag at 35 and an 8-character serial at
                    // 37-44. Item lines need at least 45 characters.
                    string prodNum = cmdDetail[k].Substring(8, 5).Trim();
                    string count = cmdDetail[k].Substring(14, 4).Trim();
                    string kitchenRemark = cmdDetail[k].Substring(19, 12).Trim();
                    string giveStr = cmdDetail[k].Substring(35, 1);
                    string snoStr=cmdDetail[k].Substring(37, 8);

                    // The serial becomes the operator code, today's date as yyyyMMdd and the
                    // terminal's serial, joined by hyphens. Operator code 012 and serial 00000007
                    // give "012-yyyyMMdd-00000007" with the current date filled in.
                    snoStr = string.Format("{0}-{1}-{2}", cmdCode, DateTime.Now.ToString("yyyyMMdd"), snoStr);

                    // A blank count means one portion. A non-numeric count makes int.Parse throw.
                    int orderCount = 1;
                    if (count != String.Empty)
                    {
                        orderCount = int.Parse(count);
                    }

                    Product product = powerService.GetProductById(prodNum);

                    // Items whose product lookup returns id 0 or an empty name are not ordered,
                    // and they are not added to noGiveProducts either.
                    if (product.id != 0 && !String.IsNullOrEmpty(product.prodName))
                    {
                        // Stock is enough when stor covers the count, or when the product has a
                        // type that does not track stock. Products that fail this test are
                        // rejected as sold out with their current stor.
                        if ((product.stor >= orderCount) || (product.prodType != null && !product.prodType.isStor))
                        {
                            // CheckProductMaterial returns a figure per material for this product
                            // and count. A shortage is flagged as soon as any figure is below the
                            // ordered count.
                            Dictionary<string, int> materList = powerService.CheckProductMaterial(prodNum, orderCount);
                            bool Ischuang = false;
                            foreach (String var in materList.Keys)
                            {
                                String key = var;
                                if (materList[key] < orderCount)
                                {
                                    Ischuang = true;
                                    break;
                                }
                            }


                            // A material shortage only rejects stock-tracked products. For those,
                            // stor is lowered to the smallest material figure so the reply reports
                            // what remains. For example, stor 10 with material figures 3 and 6
                            // reports 3.
                            if (Ischuang && (product.prodType != null && product.prodType.isStor))
                            {
                                foreach (String var in materList.Keys)
                                {
                                    String key = var;
                                    if (materList[key] < product.stor)
                                    {
                                        product.stor = materList[key];
                                    }
                                }

                                noGiveProducts.Add(product);
                            }
                            else
                            {
                                OrderDetail detail = new OrderDetail();
                                detail.count = orderCount;
                                detail.isGive = false;
                                detail.kitchenRemark = ts.GetRemarkByString(kitchenRemark);
                                detail.modifyTime = DateTime.Now;

                                detail.price = product.outPrice;
                                // price keeps the list price, while salePrice is the member price
                                // for the memberId chosen above.
                                detail.salePrice = mrService.GetProductPriceByMemberType(product, memberId);
                                detail.productId = prodNum;
                                detail.tmCode = cmdCode;

                                // The four print flags are copied from the product's type, and the
                                // order's printouts later read them.
                                detail.isPrintInChu = product.prodType.isPrintInChu;
                                detail.isPrintInBar = product.prodType.isPrintInBar;
                                detail.isPrintMater = product.prodType.isPrintMater;
                                detail.isPrintOnBuy = product.prodType.isPrintOnBuy;

                                detail.sno = snoStr;

                                // Give flag "2" keeps the item off the kitchen printout. isGive
                                // itself stays false.
                                if (giveStr == "2")
                                {
                                    detail.isPrintInChu = false;
                                }


                                if (userTable.Rows.Count > 0)
                                {
                                    detail.userId = userTable.Rows[0]["userId"].ToString();
                                    detail.userName = userTable.Rows[0]["userName"].ToString();
                                }
                                detail.Product = product;

                                order.DetailList.Add(detail);
                            }
                        }
                        else
                        {
                            noGiveProducts.Add(product);
                        }
                    }
                }

                // The order is saved only when more item lines exist than rejected products. For
                // example, 5 item lines with 2 rejected gives 5 - 2 = 3 > 2. The reply counts are
                // taken from all item lines, so items skipped as unknown are counted as
                // successful.
                if (cmdDetail.Length - 2 > noGiveProducts.Count)
                {
                    //取出基站信息
                    List<Station> stationList = GetStation();
                    // More than one station in the station file turns on UniteOrder and is also
                    // passed to AddOrder.
                    bool ishasstation = stationList.Count > 1;
                    if (ishasstation)
                    {
                        orderService.UniteOrder(ref order);
                    }

                    if (orderService.AddOrder(ref order, ishasstation))
                    {
                        results.Add("点菜成功！");
                        results.Add(String.Format("共计：{0}个菜品！", cmdDetail.Length - 2));
                        results.Add(String.Format("成功：{0}个菜品！", (cmdDetail.Length - 2 - noGiveProducts.Count)));
                        if (noGiveProducts.Count > 0)
                        {
                            for (int k = 0; k < noGiveProducts.Count; k++)
                            {
                                results.Add(String.Format("{0}沽清未成功，余{1}份！", noGiveProducts[k].prodName, noGiveProducts[k].stor));
                            }
                        }

                        // The order-wide remark is set after AddOrder returns, so it is on the
                        // order object that the print threads below receive.
                        order.remark = ts.GetRemarkByString(remark);

                        bool isSuccessBar = false;
                        bool isSuccessKitchen = false;

                        //打印任务的耗时部分放入单线程
                        ThreadStart Printer1 = new ThreadStart(() =>
                        {
                            isSuccessBar = ps.PrintBarOrder(order, houseInfo);
                        });

                        ThreadStart Printer2 = new ThreadStart(() =>
                        {
                            isSuccessKitchen = ps.PrintKitchenOrder(order, houseInfo);

                        });

                        ThreadStart Printer3 = new ThreadStart(() =>
                        {
                            isSuccessKitchen = ps.PrintFrontOrder(order, houseInfo);
                        });

                        // The bar, kitchen and front printouts run on three background threads
                        // that are never joined. The reply does not wait for them or depend on
                        // their outcome.
                        new Thread(Printer1) { IsBackground = true }.Start();
                        new Thread(Printer2) { IsBackground = true }.Start();
                        new Thread(Printer3) { IsBackground = true }.Start();

                        if (OnTerminalCmd != null)
                        {
                            TerminalEventArgs evt = new TerminalEventArgs();
                            evt.Data = houseId;
                            OnTerminalCmd(this, evt);
                        }
                    }
                    else
                    {
                        results.Add("点菜失败！请重试！");

                    }
                }
                else
                {
                    results.Add(string.Format("点菜失败！"));
                    if (noGiveProducts.Count > 0)
                    {
                        for (int k = 0; k < noGiveProducts.Count; k++)
                        {
                            results.Add(String.Format("{0}已沽清，余{1}份！", noGiveProducts[k].prodName, noGiveProducts[k].stor));
                        }
                    }
                }
            }
            SetFeedback(results.ToArray(), iIndex);
            return;
        }
        #endregion

        #region 处理点心分单命令

        //执行点心分单命令
        public void ExecDXFD(string[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //返回信息
            String returnStr = string.Empty;
            //取出打印点心分单命令中的包房号
            String houseId = cmdDetail[1].Substring(0, 4).Trim();
            // The table number is at 0-3 of the second line.
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            HouseInfo houseInfo = ts.GetHouseInfoById(houseId);
            if (houseInfo.houseId == 0 || houseInfo.state != 1)
            {
                results.Add(string.Format("{0}台未开台！", houseId));
            }
            else
            {
                OrderService orderService = new OrderService();

                Order order = orderService.GetOrder(houseInfo.HouseRecord.id);

                // An order must exist for the table's current record and have at least one detail
                // line before anything is printed.
                if (order.orderId > 0 && order.DetailList.Count > 0)
                {
                    bool isSuccess = false;
                    ThreadStart Printer = new ThreadStart(() =>
                    {
                        // The printout is tried up to 6 times, one second apart. isSuccess is
                        // captured by the closure, so the waiting thread reads the value that the
                        // printing thread set.
                        for (int n = 0; n < 6 && !isSuccess; n++)
                        {
                            isSuccess = ps.PrintFrontOrder(order, houseInfo);
                            if (!isSuccess) Thread.Sleep(1000);
                        }
                    });

                    Thread t = new Thread(Printer);
                    t.IsBackground = true;
                    t.Start();
                    // The caller waits at most 6000 ms. If printing is still retrying at that
                    // point, the reply reports failure while the background thread may keep trying
                    // and succeed later.
                    t.Join(6000);

                    if (isSuccess)
                    {
                        results.Add(String.Format("{0}台消费账单已打印！", houseId));
                    }
                    else results.Add("打印失败！");
                }
                else
                {
                    results.Add(String.Format("{0}台暂无消费记录！", houseId));
                }
            }

            SetFeedback(results.ToArray(), iIndex);
        }
        #endregion

        #region 处理打印结账单命令

        //执行打印结账单命令
        public void ExecDJZD(string[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //返回信息
            String returnStr = "";

            //取出命令中的操作人代码
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            //取出结帐命令中的包房号
            String houseId = cmdDetail[1].Substring(0, 4).Trim();
            // The table number is at 0-3 of the second line. cmdCode is taken from the header
            // after position 4.
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            HouseInfo houseInfo = ts.GetHouseInfoById(houseId);
            if (houseInfo.houseId == 0 || houseInfo.state != 1)
            {
                results.Add(string.Format("{0}台未开台！", houseId));
            }
            else
            {
                // Checkout from a terminal is refused while ConfigService.IsWorkUser is false.
                if (!ConfigService.IsWorkUser)
                    results.Add("收银员不在线！");
                else
                {
                    CalMoneyService cs = new CalMoneyService();

                    //按照消费类型
                    MemberRuleService mrs = new MemberRuleService();
                    ChargMode minimumRule = new ChargMode();

                    bool hasCard = houseInfo.HouseRecord.id > 0 && !string.IsNullOrEmpty(houseInfo.HouseRecord.cardId);

                    int memberId = 0;

                    MemberRule rule = new MemberRule();
                    // A record with a card prices and charges by that card's member rule.
                    // Otherwise GetMemberRuleAll supplies both the rule and memberId.
                    if (hasCard)
                    {
                        memberId = mrs.GetMemberTypeId(houseInfo.HouseRecord.cardId);
                        rule = mrs.GetMemberRuleByID(memberId);
                    }
                    else
                    {
                        rule = mrs.GetMemberRuleAll();
                        memberId = rule.id;
                    }

                    OrderService oService = new OrderService();
                    // Three product totals are computed for the record: proMoney and allMoney for
                    // the member type, with the flag false and true, and cProMoney with member id
                    // 0.
                    decimal proMoney = oService.GetTotalProMoney(houseInfo.HouseRecord.id, memberId, false);

                    decimal allMoney = oService.GetTotalProMoney(houseInfo.HouseRecord.id, memberId, true);

                    decimal cProMoney = oService.GetTotalProMoney(houseInfo.HouseRecord.id, 0, false);

                    // houseMoney uses the member rule, while allHouseMoney uses a blank
                    // MemberRule. The night charge is added to houseMoney only.
                    decimal houseMoney = cs.CalMoney(houseInfo, rule);
                    decimal allHouseMoney = cs.CalMoney(houseInfo, new MemberRule());

                    decimal nightMoney = cs.GetNightMoney(houseInfo); //夜宵费
                    houseMoney = houseMoney + nightMoney;

                    // Calminimum fills minimumRule, and SetChargMode splits its Modes into mode
                    // and three flags. Only mode is used below.
                    decimal minMoney = cs.Calminimum(houseInfo, ref minimumRule);

                    int mode = 0;
                    bool isZero = false; //是否免底
                    bool isCom = false;//是否按组合算
                    bool isChion = false;

                    cs.SetChargMode(minimumRule.Modes, out mode, out isZero, out isCom, out isChion);

                    // Mode 2 charges the room fee as the minimum instead. minMoney takes
                    // houseMoney, and both room figures drop to 0.
                    if (mode == 2)
                    {
                        minMoney = houseMoney;
                        houseMoney = 0;
                        allHouseMoney = 0;
                    }

                    decimal difMoney = 0;

                    // GetFactMoney combines allMoney, houseMoney and minMoney under minimumRule
                    // and writes the minimum shortfall to difMoney. proMoney - allMoney is then
                    // added on top. For example, 300 from GetFactMoney with proMoney 120 and
                    // allMoney 100 gives 320.
                    decimal needMoney = CalMoneyService.GetFactMoney(allMoney, houseMoney, minMoney, minimumRule, ref difMoney);

                    needMoney = needMoney + (proMoney - allMoney);

                    decimal noPayMoney = needMoney - houseInfo.HouseRecord.deposit;

                    TimeSliceService sliceService = new TimeSliceService();

                    // The record saved at checkout is a new object filled from the open record and
                    // the figures above. houseInfo.HouseRecord itself is left as read.
                    HouseRecord record = new HouseRecord();
                    record.houseId = int.Parse(houseId);
                    record.id = houseInfo.HouseRecord.id;
                    record.startDate = houseInfo.HouseRecord.startDate;
                    record.endDate = houseInfo.HouseRecord.endDate;
                    record.deposit = houseInfo.HouseRecord.deposit;
                    record.sno = houseInfo.HouseRecord.sno;
                    record.cardId = houseInfo.HouseRecord.cardId;
                    record.membName = houseInfo.HouseRecord.membName;
                    record.mobile = houseInfo.HouseRecord.mobile;

                    record.useTime = CalMoneyService.GetUseTime(houseInfo);

                    //收银单真实总金额
                    record.productMoney = proMoney;
                    record.houseMoney = houseMoney; //已经统一加过夜宵费用了
                    record.minimumMoneyCha = difMoney;
                    record.orderId = houseInfo.HouseRecord.orderId;
                    record.originalHouseMoney = allHouseMoney;
                    record.totalMoney = needMoney;

                    record.pay0 = record.totalMoney;
                    record.remark = string.Empty;
                    record.minimumMoney = minMoney;
                    record.checkoutTime = DateTime.Now;
                    record.exchangeList = sliceService.GetChangeTimeByRecordId(record.id);

                    //保存夜宵费用
                    record.nightMoney = nightMoney;

                    // totalMoney is kept, and the gap to the nearest whole amount goes into
                    // preferen. For example, 123.45 gives 0.45, and 123.50 rounds away from zero
                    // to 124, giving -0.50.
                    if (ConfigService.IsMoneyRound)
                    {
                        decimal money = Math.Round(record.totalMoney, 0, MidpointRounding.AwayFromZero);
                        record.preferen = record.totalMoney - money;
                    }

                    DataTable tUser = ts.GetUserInfoByCode(cmdCode);
                    if (tUser.Rows.Count > 0)
                    {
                        record.userId = tUser.Rows[0]["id"].ToString();
                        record.userName = tUser.Rows[0]["userName"].ToString();
                    }
                    // endDate defaults to the checkout moment, and startDate then defaults to
                    // endDate. A record with neither date gets a zero-length span.
                    if (record.endDate == null)
                    {
                        record.endDate = DateTime.Now;
                    }
                    if (record.startDate == null)
                    {
                        record.startDate = record.endDate;
                    }

                    //规则积分
                    if(ConfigService.RuleScoreEnabled && ConfigService.RuleScoreConsumeMoney>0)
                    {
                        // Points are given only to carded records: totalMoney divided by the
                        // configured amount, truncated by the int cast. For example, 250 / 100
                        // gives 2.
                        if (hasCard)
                        {
                            record.getScore = (int)(record.totalMoney / (decimal)ConfigService.RuleScoreConsumeMoney); 
                        }
                    }

                    HouseRecordService recordService = new HouseRecordService();
                    // CheckOrder receives the filled record. The lock, print and event steps run
                    // only when it returns true.
                    if (recordService.CheckOrder(record))
                    {
                        bool isSuccess = false;

                        //已结账修改                                               
                        if ((houseInfo.IsControl || houseInfo.IsIntelligent) && !String.IsNullOrEmpty(houseInfo.tmCode))
                        {
                            //用户结账
                            if (ConfigService.UnLockMode != 2)
                            {
                                // Any UnLockMode other than 2 sends a delayed lock to a controlled
                                // or intelligent table on checkout. Mode 2 sends nothing here.
                                tableHelper.DelayLock(houseInfo.tmCode);
                            }
                        }

                        Order order = oService.GetOrder(houseInfo.HouseRecord.id);
                        PrinterManager checkPrinter = new PrinterManager();

                        //时间过长的操作采用单线程处理
                        ThreadStart Printer = new ThreadStart(() =>
                        {
                            // This uses the same six-try retry as ExecDXFD, with its own
                            // PrinterManager, and the 6000 ms join bounds the wait.
                            for (int n = 0; n < 6 && !isSuccess; n++)
                            {
                                isSuccess = checkPrinter.PrintCheckOrder(order, record, houseInfo);
                                if (!isSuccess) Thread.Sleep(1000);
                            }
                        });

                        Thread t = new Thread(Printer);
                        t.IsBackground = true;
                        t.Start();
                        t.Join(6000);

                        // A print failure still reports that checkout succeeded, since CheckOrder
                        // already returned true. Listeners are notified in both cases.
                        if (isSuccess)
                        {
                            results.Add(String.Format("{0}台结账单已打印！", houseId));
                        }
                        else
                        {
                            results.Add(String.Format("{0}台结账成功！", houseId));
                            results.Add(String.Format("结账单打印失败！"));
                        }



                        if (OnTerminalCmd != null)
                        {
                            TerminalEventArgs evt = new TerminalEventArgs();
                            evt.Data = houseInfo.houseId.ToString();
                            OnTerminalCmd(this, evt);
                        }
                    }
                    else
                    {
                        results.Add(string.Format("{0}台结账失败！", houseId));
                    }
                }
            }

            SetFeedback(results.ToArray(), iIndex);
            return;
        }
        #endregion

        #region 执行预定点菜命令

        //执行预定点菜命令
        public void ExecYDDD(string[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //返回信息
            String returnStr = "";

            //取出命令中的操作人代码
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            //取出点菜命令中第二条数据的包房号
            String houseId = cmdDetail[1].Substring(2, 7).Trim();
            // The table number here sits at 2-8 of the second line, two characters later than in
            // the other table commands.
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            HouseInfo houseInfo = ts.GetHouseInfoById(houseId);
            // Only a table in state 2 has a booking to convert. Any other state replies that there
            // is no reservation.
            if (houseInfo.houseId == 0 || houseInfo.state != 2)
            {
                results.Add(string.Format("{0}台无预约信息！", houseId));
            }
            else
            {
                ReserveService rService = new ReserveService();
                Reserve reserve = rService.GetReserve(houseInfo.houseId);

                // The reservation is read before it is deleted so that its name, card and phone
                // are still available for the reply and the new record.
                if (reserve != null && rService.DeleteReserve(houseInfo.houseId.ToString(), true))
                {
                    results.Add(string.Format("{0}台预定客户{1}已抵达！", houseId, reserve.name));
                    HouseService service = new HouseService();

                    //产生开包房记录
                    HouseRecord record = new HouseRecord();

                    // The record gets 4 people and an empty operator id. Card, name and phone are
                    // copied from the reservation only when its card number is not blank.
                    record.deposit = 0;
                    record.houseId = int.Parse(houseId);
                    record.remark = string.Empty;
                    record.state = 1;
                    record.calState = 0;
                    record.userId = string.Empty;
                    record.insertedTime = DateTime.Now;
                    record.tmCode = cmdCode;
                    record.peopleNum = 4;

                    //自动开台功能包括会员
                    if (!string.IsNullOrEmpty(reserve.cardNo) && reserve.cardNo.Trim() != string.Empty)
                    {
                        record.cardId = reserve.cardNo;
                        record.membName = reserve.name;
                        record.mobile = reserve.mobile;
                    }

                    // OpenHouse receives true as its second argument, the same value ExecKT passes
                    // for a table in state 2. The unlock and the delayed ClearHost follow the same
                    // rules as in ExecKT.
                    if (service.OpenHouse(record, true))
                    {
                        results.Add(string.Format("{0}台已开台！", houseId));

                        if ((houseInfo.IsControl || houseInfo.IsIntelligent) && !string.IsNullOrEmpty(houseInfo.tmCode))
                        {
                            if (ConfigService.UnLockMode == 0)
                            {
                                tableHelper.UnLock(houseInfo.tmCode);
                            }

                            ParameterizedThreadStart first = new ParameterizedThreadStart((mobj) =>
                            {
                                Thread.Sleep(1000);

                                //清空房台
                                tableHelper.ClearHost(houseInfo.tmCode);
                            });
                            new Thread(first) { IsBackground = true }.Start();
                        }
                    }


                    // Listeners are told once the reservation is deleted, whether or not OpenHouse
                    // succeeded. A failed opening adds no reply line.
                    if (OnTerminalCmd != null)
                    {
                        TerminalEventArgs evt = new TerminalEventArgs();
                        evt.Data = houseId;
                        OnTerminalCmd(this, evt);
                    }

                }
                else
                {
                    results.Add(string.Format("操作失败！"));
                }
            }

            SetFeedback(results.ToArray(), iIndex);
        }
        #endregion

        #region 执行勾挑命令

        public void ExecGT(string[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //返回信息
            String returnStr = "";

            //取出命令中的包房号
            String houseId = cmdDetail[1].Substring(0, 7).Trim();
            //菜品编号
            String pnum = cmdDetail[1].Substring(8, 5).Trim();

            // The table number is at 0-6 and the product number at 8-12 of the second line.
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }
            HouseInfo houseInfo = ts.GetHouseInfoById(houseId);
            // Only an open table is updated. UpdateOrderDetail receives the record's order id and
            // the product number, and the product name is used only in the reply.
            if (houseInfo.houseId > 0 && houseInfo.state == 1)
            {
                Product product = ts.GetProductById(pnum);
                if (ts.UpdateOrderDetail(houseInfo.HouseRecord.orderId, pnum))
                {
                    results.Add(string.Format("{0}台{1}勾挑成功！", houseId, product.prodName));
                }
                else
                {
                    results.Add(string.Format("勾挑失败！"));
                }
            }
            else
            {
                results.Add(string.Format("{0}台未开台！", houseId));
            }
            SetFeedback(results.ToArray(), iIndex);
            return;
        }

        #endregion

        #region 执行退菜命令

        //执行退菜命令
        public void ExecTC(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //返回信息
            String returnStr = "";

            //取出命令中的操作人代码
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            //取出点菜命令中第二条数据的包房号
            String houseId = cmdDetail[1].Substring(0, 7).Trim();
            String pnum = cmdDetail[1].Substring(8, 5).Trim();

            //退菜数量
            String count = cmdDetail[1].Substring(19, 4).Trim();

            // The table number is at 0-6, the product number at 8-12 and the return count at
            // 19-22, so the line needs 23 characters.
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            int orderCount = 1;

            // A blank count means one portion. A non-numeric count leaves orderCount at 0, because
            // TryParse writes 0 when it fails.
            if (count != String.Empty) int.TryParse(count, out orderCount);

            Product product = ts.GetProductById(pnum);
            HouseRecordService hrs = new HouseRecordService();
            HouseRecord record = hrs.GetHouseRecordByHouseId(houseId);

            // The record is found by table number through HouseRecordService, and the table's
            // state is not checked. A record without an order id replies that there are no orders.
            if (record != null && record.id > 0 && !String.IsNullOrEmpty(record.orderId) && product != null)
            {
                OrderService os = new OrderService();
                // GetReturnOrderDetail selects the detail lines to return for this product and
                // count. An empty list ends as a failed return.
                List<OrderDetail> returnList = os.GetReturnOrderDetail(record.orderId, pnum, orderCount);

                if (returnList.Count > 0)
                {
                    int userId = 0;
                    DataTable userTable = ts.GetUserInfoByCode(cmdCode);
                    if (userTable.Rows.Count > 0)
                    {
                        // The operator id stays 0 when the code matches no user. Convert.ToInt32
                        // throws if the id column cannot be converted.
                        userId = Convert.ToInt32(userTable.Rows[0]["id"]);
                    }

                    if (os.ReturnOrder(returnList, houseId, record.id, userId, string.Empty))
                    {
                        // The reply joins name, count and unit with no spaces. Two portions of a
                        // product with unit 份 read as the name followed by "2份已退！".
                        results.Add(string.Format("{0}{1}{2}已退！", product.prodName, orderCount, product.unit));
                        if (OnTerminalCmd != null)
                        {
                            TerminalEventArgs evt = new TerminalEventArgs();
                            evt.Data = houseId;
                            OnTerminalCmd(this, evt);
                        }
                    }
                    else
                    {
                        results.Add("退菜失败！");
                    }
                }
                else
                {
                    results.Add("退菜失败！");
                }
            }
            else
            {
                results.Add("无点菜记录！");
            }

            SetFeedback(results.ToArray(), iIndex);
        }
        #endregion

        #region 获取常用命令
        /// <summary>
        /// 自动账单处理
        /// </summary>
        /// <param name="cmdDetail"></param>
        /// <param name="iIndex"></param>
        public void ExecZDXC(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            //返回信息
            String returnStr = "";

            //取出结帐命令中的包房号
            String houseId = cmdDetail[1].Substring(0, 7).Trim();

            // The table number is at 0-6 of the second line.
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            HouseInfo houseInfo = ts.GetHouseInfoById(houseId);

            string noText = string.Format("{0}台无账单！", houseId);
            // Totals are computed as in ExecDJZD but without the night charge or the blank-rule
            // room fee. Nothing is saved; the method only builds a text bill for the terminal.
            if (houseInfo.houseId > 0 && houseInfo.state == 1)
            {
                CalMoneyService cs = new CalMoneyService();

                //按照消费类型
                MemberRuleService mrs = new MemberRuleService();
                ChargMode minimumRule = new ChargMode();

                bool hasCard = houseInfo.HouseRecord.id > 0 && !string.IsNullOrEmpty(houseInfo.HouseRecord.cardId);

                int memberId = 0;

                MemberRule rule = new MemberRule();
                if (hasCard)
                {
                    memberId = mrs.GetMemberTypeId(houseInfo.HouseRecord.cardId);
                    rule = mrs.GetMemberRuleByID(memberId);
                }
                else
                {
                    rule = mrs.GetMemberRuleAll();
                    memberId = rule.id;
                }

                OrderService oService = new OrderService();
                decimal proMoney = oService.GetTotalProMoney(houseInfo.HouseRecord.id, memberId, false);

                decimal allMoney = oService.GetTotalProMoney(houseInfo.HouseRecord.id, memberId, true);

                decimal houseMoney = cs.CalMoney(houseInfo, rule);

                decimal minMoney = cs.Calminimum(houseInfo, ref minimumRule);
                int mode = 0;
                bool isZero = false; //是否免底
                bool isCom = false;//是否按组合算
                bool isChion = false;

                cs.SetChargMode(minimumRule.Modes, out mode, out isZero, out isCom, out isChion);

                // As at checkout, mode 2 moves the room fee into the minimum and zeroes
                // houseMoney.
                if (mode == 2)
                {
                    minMoney = houseMoney;
                    houseMoney = 0;
                }

                decimal difMoney = 0;

                decimal needMoney = CalMoneyService.GetFactMoney(allMoney, houseMoney, minMoney, minimumRule, ref difMoney);
                needMoney = needMoney + (proMoney - allMoney);

                decimal noPayMoney = needMoney - houseInfo.HouseRecord.deposit;

                if (!string.IsNullOrEmpty(houseInfo.HouseRecord.orderId))
                {
                    // The order is loaded by the record's order id, which is stored as text. A
                    // non-numeric id makes int.Parse throw.
                    Order morder = oService.GetOrderById(int.Parse(houseInfo.HouseRecord.orderId));
                    if (morder != null && morder.DetailList.Count > 0)
                    {
                        results.Add("商品清单：");
                        results.Add("--------------------"); //打印标题;                       
                        // Each item is repriced at the member price for memberId, and given items
                        // show 0. For example, two of a 15.00 item print as the name, "x2=", then
                        // 30.00.
                        foreach (OrderDetail detail in morder.DetailList)
                        {
                            Product product = new Product();
                            product.outPrice = detail.price;
                            product.productId = detail.productId;
                            // detail.Product and its prodType must be loaded on every detail line
                            // for these reads.
                            product.typeId = detail.Product.prodType.typeId;
                            product.isTemp = detail.Product.isTemp;

                            decimal salePrice = mrs.GetProductPriceByMemberType(product, memberId);
                            if (detail.isGive) salePrice = 0;

                            string stype = string.Empty;
                            if (detail.isGive) stype += "[赠]";
                            if (detail.Product.isTemp) stype += "[临]";

                            results.Add(string.Format("{0}{1}", detail.Product.prodName, stype) + "x" + detail.count + "=" + ((decimal)detail.count * salePrice).ToString());
                        }
                        results.Add("--------------------"); //打印标题;
                    }
                }

                //账单没有任何内容时不打印
                if (noPayMoney != 0)
                {
                    // The money summary appears only when the amount left after the deposit is not
                    // zero. A bill exactly equal to the deposit shows the no-bill text instead,
                    // even after the item list has been added.
                    results.Add(string.Format("包厢费：{0}元", houseMoney.ToString("f2")));
                    results.Add(string.Format("商品费：{0}元", proMoney.ToString("f2")));
                    results.Add(string.Format("消费差额：{0}元", difMoney.ToString("f2")));
                    if (houseInfo.HouseRecord.deposit > 0)
                    {
                        results.Add(string.Format("押金：{0}元", houseInfo.HouseRecord.deposit.ToString("f2")));
                    }
                    results.Add("--------------------"); // 打印标题                       
                    // The total shown is needMoney minus the deposit, with two decimals.
                    results.Add(string.Format("合计：{0}元", noPayMoney.ToString("f2")));
                }
                else
                {
                    results.Add(noText);
                }
            }
            else
            {
                results.Add(noText);
            }
            SetFeedback(results.ToArray(), iIndex);
        }

        //执行沽清菜列表命令
        public void ExecGQLB(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            // Each string from GetGuQingProduct becomes one reply line, in the order returned.
            List<String> lStr = ts.GetGuQingProduct();
            if (lStr.Count > 0)
            {
                foreach (string s in lStr)
                {
                    results.Add(s);
                }
            }
            else
            {
                results.Add("无沽清菜品！");
            }
            SetFeedback(results.ToArray(), iIndex);
        }

        #endregion

        #region 催菜相关命令

        public void ExecZZCC(String[] cmdDetail, int iIndex)
        {
            //取出命令中的包房号
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            // The table number is at 0-6 of the second line.
            String houseId = cmdDetail[1].Substring(0, 7).Trim();

            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            List<string> strList = new List<string>();
            strList.Add(string.Format("{0}台催菜！", houseId));

            // This uses the same six-try kitchen print with a 6000 ms join as the other print
            // commands. The one-line slip names the table.
            bool isSuccess = false;
            ThreadStart Printer = new ThreadStart(() =>
            {
                for (int n = 0; n < 6 && !isSuccess; n++)
                {
                    isSuccess = ps.PrintStringInKitchen(strList);
                    if (!isSuccess) Thread.Sleep(1000);
                }
            });

            Thread t = new Thread(Printer);
            t.IsBackground = true;
            t.Start();
            t.Join(6000);

            // Success is reported only when the kitchen print finished within the 6000 ms wait.
            if (isSuccess)
            {
                results.Add(string.Format("{0}台催菜成功！", houseId));
                results.Add(String.Format("已通知厨房！"));  
            }
            else
            {
                results.Add("催菜失败！");
            }
          

                SetFeedback(results.ToArray(), iIndex);
            
        }

        public void ExecCLCC(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //取出命令中的包房号,菜分类编号
            String houseId = cmdDetail[1].Substring(0, 7).Trim();
            // A two-character product type number sits at 8-9 of the second line.
            String pnum = cmdDetail[1].Substring(8, 2).Trim();            						
		
            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            //催菜分类没有选择 则执行催单
            if (pnum == string.Empty)
            {
                // Without a type, the whole-table rush runs with the same lines and sends its own
                // reply, so nothing more happens here.
                ExecZZCC(cmdDetail, iIndex);
                return;
            }
      

            // A null type replies with failure. Otherwise the kitchen slip names both the table
            // and the type.
            ProductType pt = ts.GetProductTypeById(pnum);
            if (pt != null)
            {
                List<string> strList = new List<string>();
                strList.Add(string.Format("{0}台{1}请加紧做！", houseId, pt.typeName));

                bool isSuccess = false;
                ThreadStart Printer = new ThreadStart(() =>
                {
                    for (int n = 0; n < 6 && !isSuccess; n++)
                    {
                        isSuccess = ps.PrintStringInKitchen(strList);
                        if (!isSuccess) Thread.Sleep(1000);
                    }
                });

                Thread t = new Thread(Printer);
                t.IsBackground = true;
                t.Start();
                t.Join(6000);

                if (isSuccess)
                {
                    results.Add(string.Format("{0}台{1}催菜成功！", houseId, pt.typeName));
                    results.Add(String.Format("已通知厨房！"));                   
                }
                else
                {
                    results.Add("催菜失败！");
                }
            }
            else
            {
                results.Add("催菜失败！");
            }

            SetFeedback(results.ToArray(), iIndex);
        }

        public void ExecCPCC(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            //取出命令中的包房号,菜编号
            String houseId = cmdDetail[1].Substring(0, 7).Trim();
            // The product number is at 8-12 of the second line.
            String pnum = cmdDetail[1].Substring(8, 5).Trim();

            if (string.IsNullOrEmpty(houseId))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            Product p = ts.GetProductById(pnum);

            // A null product replies with failure. Otherwise the kitchen slip names the table and
            // the product.
            if (p != null)
            {
                List<string> strList = new List<string>();
                strList.Add(string.Format("{0}台{1}请加紧做！", houseId, p.prodName));

                bool isSuccess = false;
                ThreadStart Printer = new ThreadStart(() =>
                {
                    for (int n = 0; n < 6 && !isSuccess; n++)
                    {
                        isSuccess = ps.PrintStringInKitchen(strList);
                        if (!isSuccess) Thread.Sleep(1000);
                    }
                });

                Thread t = new Thread(Printer);
                t.IsBackground = true;
                t.Start();
                t.Join(6000);

                if (isSuccess)
                {
                    results.Add(string.Format("{0}台{1}催菜成功！", houseId, p.prodName));
                    results.Add(String.Format("已通知厨房！"));  
                    
                }
                else
                {
                    results.Add("催菜失败！");
                }
            }
            else
            {
                results.Add("催菜失败！");
            }
            SetFeedback(results.ToArray(), iIndex);
        }
        #endregion

        #region 查询空房命令 & 预定命令麻短信批量

        /// <summary> 执行查询空房命令
        /// 返回空闲房台信息集合，格式：

        /// 014 小餐厅1    014 小餐厅2    015 小餐厅3    ...

        /// 016 中餐厅1    017 中餐厅2    018 中餐厅3    ...

        /// 019 大餐厅1    020 大餐厅2    021 大餐厅3    ...
        /// </summary>
        /// 

        public void ExecKXHZ(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            // Each free table yields one line: the name aligned to 10 with spaces, then "台号" and
            // the table id.
            DataTable dt = ts.GetCloseHouse();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    String tempStr = dt.Rows[i]["houseName"].ToString();
                    tempStr = AppUtility.Align(tempStr, 10, 0, ' ');
                    results.Add(String.Format("{0}台号{1}", tempStr, dt.Rows[i]["houseId"]));
                }
            }
            else
            {
                results.Add("无空闲餐台！");


            }
            SetFeedback(results.ToArray(), iIndex);
        }

        /// <summary>
        /// 查询类别空房命令
        /// </summary>
        /// <param name="cmdDetail"></param>
        /// <param name="iIndex"></param>
        public void ExecLBKX(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            // The type is read from characters 0-1 and parsed, so "05" is passed to
            // GetCloseHouseByType as "5".
            String houseType = cmdDetail[1].Substring(0, 2);
            int iType = 0;

            if (string.IsNullOrEmpty(houseType.Trim()))
            {
                results.Add("请选择类别！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }
            // Blank and non-numeric types reply immediately with their own messages, and no query
            // is run.
            if (!int.TryParse(houseType.Trim(), out iType))
            {
                results.Add("类别编号必须为数字！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            DataTable dt = ts.GetCloseHouseByType(iType.ToString());
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    String tempStr = dt.Rows[i]["houseName"].ToString();
                    tempStr = AppUtility.Align(tempStr, 10, 0, ' ');
                    results.Add(String.Format("{0}台号{1}", tempStr, dt.Rows[i]["houseId"]));
                }
            }
            else
            {
                results.Add("无空闲餐台！");
            }
            SetFeedback(results.ToArray(), iIndex);

        }

        /// <summary>
        /// 查询台状态
        /// </summary>
        /// <param name="cmdDetail"></param>
        /// <param name="iIndex"></param>
        public void ExecTHKX(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());
            // The table number is at 0-3 and is passed untrimmed to both lookups.
            String houseNumber = cmdDetail[1].Substring(0, 4);
            if (string.IsNullOrEmpty(houseNumber))
            {
                results.Add("请输入台号！");
                SetFeedback(results.ToArray(), iIndex);
                return;
            }

            DataTable dt = ts.GetHouseTableById(houseNumber);
            if (dt.Rows.Count > 0)
            {

                // The state is compared as text: "1" is in use, "2" reserved, "3" faulty, and
                // anything else is reported as free.
                String stateStr = dt.Rows[0]["state"].ToString();

                if (stateStr == "1")
                {
                    results.Add(String.Format("{0}台正在使用中！", houseNumber));
                }
                else if (stateStr == "2")
                {
                    // The reserved branch reads row 0 of the reservation table directly, so a
                    // reserved table needs a reservation row with name, mobile and useTime.
                    DataTable dtR = ts.GetReserveByHouseId(houseNumber);
                    results.Add(String.Format("{0}台已被预订！", houseNumber));
                    results.Add(String.Format("姓名：{0}", dtR.Rows[0]["name"]));
                    results.Add(String.Format("手机：{0}", dtR.Rows[0]["mobile"]));
                    DateTime myTime = Convert.ToDateTime(dtR.Rows[0]["useTime"]);
                    results.Add(String.Format("抵达时间：{0}", myTime.ToString("HH:mm")));
                }
                else if (stateStr == "3")
                {
                    results.Add(String.Format("{0}台处于故障状态！", houseNumber));
                }
                else
                {
                    results.Add(String.Format("{0}台处于空闲状态！", houseNumber));
                }
            }
            else
            {
                results.Add("输入的台号有误！");
            }
            SetFeedback(results.ToArray(), iIndex);
        }

        /// <summary>
        /// 查询预约信息
        /// </summary>
        /// <param name="cmdDetail"></param>
        /// <param name="iIndex"></param>
        public void ExecYDHZ(String[] cmdDetail, int iIndex)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            DataTable dt = ts.GetReserve();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each reservation line shows the table id, the name aligned to 8, and the
                    // arrival time as HH:mm.
                    String tempStr = dt.Rows[i]["name"].ToString();
                    tempStr = AppUtility.Align(tempStr, 8, 0, ' ');
                    DateTime myTime = Convert.ToDateTime(dt.Rows[i]["useTime"]);
                    results.Add(String.Format("{0}  {1} {2}", dt.Rows[i]["houseId"], tempStr, myTime.ToString("HH:mm")));
                }
            }
            else
            {
                results.Add("无预订信息！");
            }
            SetFeedback(results.ToArray(), iIndex);
        }

        #endregion

        #endregion

        #region 跟wx的交互

        #region 监听请求文件
        //处理操作员登录
        public void ExecOperatorLogin()
        {
            String number = "";
            String pass = "";
            // Every exception is swallowed. A first line shorter than 5 characters throws before
            // the file is touched, so the request stays unanswered.
            try
            {

                // DL.txt carries one login request, with the user number in the first 5 characters
                // and the rest of the line as the password.
                string readPath = TXTPATH + "DL.txt";
                if (!File.Exists(readPath)) return;
                String[] str = System.IO.File.ReadAllLines(readPath.Trim(), Encoding.Default);
                if (str.Length > 0)
                {
                    number = str[0].Substring(0, 5).Trim();

                    if (str[0].Length > 5)
                        pass = str[0].Substring(5, str[0].Length - 5).Trim();
                    else
                        pass = "";
                    // The same file is truncated and reused for the answer "1" or "0", so the
                    // request text is gone once it has been answered.
                    using (FileStream stream = new FileStream(readPath, FileMode.OpenOrCreate,
                        FileAccess.Write))
                    {
                        stream.SetLength(0);
                        StreamWriter sw = new StreamWriter(stream, Encoding.Default);

                        UserService us = new UserService();

                        // An empty string is passed as the third argument, where ExecLogin passes
                        // the terminal code. No window message is sent for this answer.
                        String userName = us.CheckGetUserName(number, AppUtility.SHA1Hash(pass).ToLower(), string.Empty);
                        if (userName != String.Empty)
                        {
                            sw.WriteLine("1");
                        }
                        else
                        {
                            sw.WriteLine("0");
                        }
                        sw.Close();
                        stream.Close();
                    }
                }             
            }
            catch
            {

            }
        }

        public void CallMessage()
        {
            try
            {
                string readPath = TXTPATH + "HJQ.txt";

                if (File.Exists(readPath))
                {
                    String[] str = System.IO.File.ReadAllLines(readPath.Trim(), Encoding.Default);

                    // After every line has been handled, the file is emptied so the same lines are
                    // not handled twice. An exception inside the loop skips that reset, leaving
                    // the lines for the next call.
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (str[i] != string.Empty)
                        {
                            // Each line holds t at 0, n at 2-6 and d at 8. A nonempty line shorter
                            // than 9 characters throws and ends the whole call.
                            String t = str[i].Substring(0, 1);
                            String n = str[i].Substring(2, 5);
                            String d = str[i].Substring(8, 1);

                            string iIndex = string.Empty;

                            // CallMessageHandle returns the index through ref, and it is passed to
                            // listeners even when empty, unlike in ExecTableInfo.
                            TerminalCommands.CallMessageHandle(t, d, n, ref iIndex);

                            if (OnTableFeedback != null)
                            {
                                TerminalEventArgs evt = new TerminalEventArgs();
                                evt.Data = iIndex;
                                OnTableFeedback(this, evt);
                            }
                        }

                    }

                    //清除文件标志:复位
                    File.WriteAllText(readPath.Trim(), String.Empty, Encoding.Default);
                }
            }
            catch
            {

            }
        }


        //执行信息命令
        public void ExecDX(String[] str, int iIndex)
        {
            String path = TXTPATH + "DX.txt";
            // DX.txt is truncated and rewritten, replacing whatever the last device message or
            // status left there.
            FileStream stream = new FileStream(path, FileMode.OpenOrCreate,
               FileAccess.Write);
            stream.SetLength(0);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);

            // A second line starting with "200" is a call: sub-code "01" at positions 4-5 writes
            // the first fixed text and any other sub-code writes the second, both addressed to
            // 001. Any other text is relayed as is. Each written line begins with the terminal
            // code from header positions 5-7.
            if (str[1].Trim().Substring(0, 3) == "200")
            {
                if (str[1].Trim().Substring(4, 2) == "01")
                {
                    sw.WriteLine(str[0].Trim().Substring(5, 3) + " " + "001" + " " + "请领班速来!!");
                }
                else
                {
                    sw.WriteLine(str[0].Trim().Substring(5, 3) + " " + "001" + " " + "紧急,请老板速来!!");
                }
            }
            else
            {
                sw.WriteLine(str[0].Trim().Substring(5, 3) + " " + str[1].Trim());
            }
            sw.Close();
            stream.Close();
            // The window is notified only after the writer and stream are closed, so the file is
            // complete when it reads it.
            SendMessage(Wx_Handle, WM_H, 0, 0);
        }


        //执行终端信息
        public void ExecTableInfo(String[] cmdDetail, int msg)
        {
            List<string> results = new List<string>();
            results.Add(cmdDetail[0].Trim());

            String tStr = cmdDetail[1].Trim();
            String cmdCode = cmdDetail[0].Substring(4).Trim();

            string iIndex = string.Empty;

            // MessageHandle receives the trimmed second line and the operator code. This method
            // writes no reply file.
            TerminalCommands.MessageHandle(tStr, cmdCode, ref iIndex);

            if (OnTableFeedback != null && !String.IsNullOrEmpty(iIndex))
            {
                TerminalEventArgs evt = new TerminalEventArgs();
                evt.Data = iIndex;
                OnTableFeedback(this, evt);
            }          
        }

        public void IntelligentRemoveList()
        {
            string status = string.Empty;
            // This runs only when DX.txt holds exactly one line of one character and that
            // character is "1".
            if (GetRequestStatus(ref status))
            {
                if (status == "1")
                {
                    //处理新增请求：消息分发
                    TerminalCommands.IntelligentMessageHandle();
                }
            }
        }
        #endregion

        #region 加载文本内容
        // 初始化本地数据表        
        public bool InitData()
        {
            // The loads run in order: products, types, tables, remarks. The first exception stops
            // the rest, is logged and returns false, and files already written stay in place.
            try
            {
                LoadProduct();
                LoadProductType();
                LoadHouse();
                LoadCustomRemark();

                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
            }
            return false;
        }

        //加载开机画面数据
        public bool InitStartData()
        {
            // Same pattern as InitData for the shop name and the terminal list: the first
            // exception stops the rest, is logged and returns false.
            try
            {
                LoadShop();
                LoadTerminal();

                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
            }
            return false;
        }


        private void LoadShop()
        {
            // FileMode.Create replaces the file each time. The shop name is cut to 20 by
            // AppUtility.Cut.
            String path = TXTPATH + "酒店名称.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);
            sw.WriteLine(AppUtility.Cut(ConfigService.GetValue("shopName"), 20));
            sw.Close();
            stream.Close();
        }

        private void LoadStation()
        {
            // Writes "code com" for each station, with no DXDelayTime trailer line.
            List<Station> lSta = ts.GetStationList();
            String path = TXTPATH + "基站.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);

            foreach (Station sta in lSta)
            {
                sw.WriteLine(sta.code + " " + sta.com);
            }

            sw.Close();
            stream.Close();
        }

        /// <summary>
        /// 清空基站
        /// </summary>
        public void ClearStation()
        {
            // Creating the file empties it. GetStation then returns an empty list, and
            // GetStationDelayTime falls back to 5000.
            string path = TXTPATH + "基站.txt";

            FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);

            sw.Write(string.Empty);

            sw.Close();
            stream.Close();
        }

        /// <summary>
        /// 获取基站终端
        /// </summary>
        /// <returns></returns>
        public List<Station> GetStation()
        {
            List<Station> stationList = new List<Station>();
            try
            {
                string path = TXTPATH + "基站.txt";
                // A missing file throws when opened. The exception is logged and the empty list is
                // returned.
                FileStream stream = new FileStream(path, FileMode.Open);
                StreamReader sr = new StreamReader(stream, Encoding.Default);

                string str = sr.ReadLine();


                // Reading stops at the first empty line or at a line starting with d or D, which
                // keeps the DXDelayTime trailer out of the list. Lines with fewer than two
                // space-separated parts are skipped.
                while (!string.IsNullOrEmpty(str) && str.Substring(0, 1).ToLower() != "d")
                {
                    string[] strs = str.Split(' ');

                    if (strs.Length >= 2)
                    {
                        Station station = new Station();
                        station.code = strs[0];
                        station.com = strs[1];

                        stationList.Add(station);
                    }

                    str = sr.ReadLine();
                }

                sr.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
            }
            return stationList;
        }

        /// <summary>
        /// 增加基站
        /// </summary>
        /// <param name="sta"></param>
        /// <returns></returns>
        public bool AddStation(Station sta)
        {
            bool ret = true;

            try
            {
                // The whole file is rebuilt from the current stations plus the new one, with each
                // com uppercased and the delay trailer at the end. A code that already exists is
                // added again.
                List<Station> stationList = GetStation();
                stationList.Add(sta);
                // DXDelayTime:=5000

                string delayTime = GetStationDelayTime();

                // The delay is read before FileMode.Create truncates the file here. Reading it
                // afterwards would always give the 5000 default.
                string path = TXTPATH + "基站.txt";
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(stream, Encoding.Default);

                foreach (Station s in stationList)
                {
                    sw.WriteLine(s.code + " " + s.com.ToUpper());
                }

                sw.WriteLine(string.Format("DXDelayTime:={0}", delayTime));

                sw.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
                ret = false;
            }

            return ret;
        }

        public bool SetStationDelayTime(string t)
        {
            bool ret = true;

            try
            {
                // The stations are read before the file is recreated, then written back with t as
                // the new trailer value, exactly as given.
                List<Station> stationList = GetStation();

                string path = TXTPATH + "基站.txt";
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(stream, Encoding.Default);

                foreach (Station s in stationList)
                {
                    sw.WriteLine(s.code + " " + s.com.ToUpper());
                }

                sw.WriteLine(string.Format("DXDelayTime:={0}", t));

                sw.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 获取广播时间
        /// </summary>
        /// <returns></returns>
        public string GetStationDelayTime()
        {
            string ret = string.Empty;
            try
            {
                string path = TXTPATH + "基站.txt";
                FileStream stream = new FileStream(path, FileMode.Open);
                StreamReader sr = new StreamReader(stream, Encoding.Default);

                string str = sr.ReadLine();
                string strLast;

                // Reads one line ahead and keeps the line that is followed by an empty line or the
                // end of the file, i.e. the last line before the first blank. For lines "A1 COM3"
                // then "DXDelayTime:=3000", the kept line is the trailer.
                while (!string.IsNullOrEmpty(str))
                {
                    strLast = sr.ReadLine();
                    if (string.IsNullOrEmpty(strLast))
                    {
                        ret = str;
                        break;
                    }
                    str = strLast;
                }

                sr.Close();
                stream.Close();

                // The text after the first '=' is the value, so the example above gives "3000". A
                // kept line without '=', a missing file or any error gives the default "5000".
                if (ret != string.Empty && ret.IndexOf('=') > -1)
                {
                    ret = ret.Split('=')[1].Trim();
                }
                else
                {
                    ret = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ret = string.Empty;

                AppUtility.LogError(GetType(), ex);
            }

            if (ret == string.Empty)
            {
                ret = "5000";
            }

            return ret;
        }

        public bool UpdateStation(Station sta)
        {
            bool ret = true;

            try
            {
                List<Station> stationList = GetStation();

                // Only the first station with a matching code gets the new com. With no match, the
                // file is rewritten unchanged apart from the uppercasing.
                for (int i = 0; i < stationList.Count; i++)
                {
                    if (stationList[i].code == sta.code)
                    {
                        stationList[i].com = sta.com;
                        break;
                    }
                }

                string delayTime = GetStationDelayTime();

                string path = TXTPATH + "基站.txt";
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(stream, Encoding.Default);

                foreach (Station s in stationList)
                {
                    sw.WriteLine(s.code + " " + s.com.ToUpper());
                }

                sw.WriteLine(string.Format("DXDelayTime:={0}", delayTime));

                sw.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
                ret = false;
            }

            return ret;
        }

        public bool DeleteStation(Station sta)
        {
            bool ret = true;

            try
            {
                List<Station> stationList = GetStation();

                // Only the first matching code is removed. As in AddStation, the delay is read
                // before the file is recreated.
                for (int i = 0; i < stationList.Count; i++)
                {
                    if (stationList[i].code == sta.code)
                    {
                        stationList.RemoveAt(i);
                        break;
                    }
                }

                string delayTime = GetStationDelayTime();

                string path = TXTPATH + "基站.txt";
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(stream, Encoding.Default);

                foreach (Station s in stationList)
                {
                    sw.WriteLine(s.code + " " + s.com.ToUpper());
                }

                sw.WriteLine(string.Format("DXDelayTime:={0}", delayTime));

                sw.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                AppUtility.LogError(GetType(), ex);
                ret = false;
            }

            return ret;
        }

        private void LoadTerminal()
        {
            List<Terminal> lTer = ts.GetTerminalList();
            String path = TXTPATH + "点菜机.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);

            foreach (Terminal t in lTer)
            {
                // Module terminals get a trailing " T" after their code and station.
                if (t.isModule)
                {
                    sw.WriteLine(t.code + " " + t.station + " T");
                }
                else
                {
                    sw.WriteLine(t.code + " " + t.station);
                }
                
            }

            sw.Close();
            stream.Close();
        }

        private void LoadProduct()
        {
            DataTable dt = ts.GetProduct();
            String path = TXTPATH + "菜品表.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each product becomes one fixed-width record, 100 characters when each Align
                // returns its given width: id 5, type 2, name 20, price 9 with two decimals, unit
                // 4 written twice, a literal '0', 45 spaces and pinyin 10 in upper case.
                sb = new StringBuilder();

                sb.Append(AppUtility.Align(dt.Rows[i]["productId"].ToString(), 5, 1, '0'));
                sb.Append(AppUtility.Align(dt.Rows[i]["prodType"].ToString(), 2, 1, '0'));
                sb.Append(AppUtility.Align(dt.Rows[i]["prodName"].ToString(), 20, 0, ' '));
                sb.Append(AppUtility.Align(Convert.ToDecimal(dt.Rows[i]["outPrice"]).ToString("f2"), 9, 1, ' '));
                sb.Append(AppUtility.Align(dt.Rows[i]["unit"].ToString(), 4, 0, ' '));
                sb.Append(AppUtility.Align(dt.Rows[i]["unit"].ToString(), 4, 0, ' '));
                sb.Append('0');
                sb.Append(String.Empty.PadRight(45));
                sb.Append(AppUtility.Align(dt.Rows[i]["pinyin"].ToString().ToUpper(), 10, 0, ' '));

                sw.WriteLine(sb.ToString());
            }

            sw.Close();
            stream.Close();
        }

        private void LoadProductType()
        {
            DataTable dt = ts.GetProductType();
            String path = TXTPATH + "菜品类别表.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sb = new StringBuilder();

                // Each type record is the id at width 2 filled with '0', followed by the name at
                // width 10.
                sb.Append(AppUtility.Align(dt.Rows[i]["typeId"].ToString(), 2, 1, '0'));
                sb.Append(AppUtility.Align(dt.Rows[i]["typeName"].ToString(), 10, 0, ' '));

                sw.WriteLine(sb.ToString());
            }

            sw.Close();
            stream.Close();
        }

        private void LoadHouse()
        {
            DataTable dt = ts.GetHouseTable();
            String path = TXTPATH + "包房名称表.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);

            for (int i = 0; i < dt.Rows.Count; i++)
            {

                // Columns are read by position: column 0 as the 4-wide table number filled with
                // '0', column 1 as the 10-wide name. The column order of GetHouseTable therefore
                // matters.
                sw.WriteLine(AppUtility.Align(dt.Rows[i][0].ToString(), 4, 1, '0') +
                    AppUtility.Align(dt.Rows[i][1].ToString(), 10, 0, ' '));
            }

            sw.Close();
            stream.Close();
        }

        private void LoadCustomRemark()
        {
            RemarkService rService = new RemarkService();
            List<CustomRemark> crs = rService.GetRemarkList(string.Empty);

            String path = TXTPATH + "客户要求表.txt";
            FileStream stream = new FileStream(path, FileMode.Create,
               FileAccess.Write);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);

            foreach (CustomRemark cr in crs)
            {
                // Each record is the id at width 3 filled with '0', the remark at 16 and the
                // pinyin at 4. The empty filter passed to GetRemarkList selects the list written
                // here.
                sw.WriteLine(AppUtility.Align(cr.id.ToString(), 3, 1, '0') + AppUtility.Align(cr.remark, 16, 0, ' ')
                + AppUtility.Align(cr.pinyin, 4, 0, ' '));
            }
            sw.Close();
            stream.Close();
        }
        #endregion

        #region 操作文件
        //取得wx的请求, iIndex取值当前仅限范围T2-T30:端口号后两位成字符串格式
        public bool GetRequest(ref String[] str, ref String cmd, int iIndex)
        {
            try
            {
                // The index is written as a plain decimal, so 5 gives T5.txt and 12 gives T12.txt.
                // SetFeedback answers the same index in R<iIndex>.txt.
                String path = TXTPATH + "T" + iIndex.ToString() + ".txt";
                if (!File.Exists(path)) return false;
                str = System.IO.File.ReadAllLines(path.Trim(), Encoding.Default);
                if (str.Length > 0)
                {
                    // cmd is the first four characters, trimmed. An empty file returns false, and
                    // a first line shorter than 4 characters throws and the catch returns false.
                    cmd = str[0].Substring(0, 4).Trim();
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        //取得wx的状态
        public bool GetRequestStatus(ref string status)
        {
            try
            {
                //获取请求文本头，判断是否有效：DX文本头固定返回
                string path = TXTPATH + "DX.txt";
                if (!File.Exists(path)) return false;
                string[] str = System.IO.File.ReadAllLines(path.Trim(), Encoding.Default);

                // A valid status is exactly one line of exactly one character, which tells it
                // apart from the longer "from to msg" lines that SendMsg_Old writes to the same
                // file.
                if (str.Length == 1 && str[0].Length == 1)
                {
                    status = str[0];

                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        //返回消息给wx, iIndex取值当前仅限范围R2-R30:端口号后两位成字符串格式
        public bool SetFeedback(String[] str, int iIndex)
        {
            // Any exception during writing returns false, and then no window message is sent.
            try
            {
                int iCount = str.Length;
                // An empty array writes nothing and sends no message, yet still returns true.
                if (iCount > 0)
                {
                    String path = TXTPATH + "R" + iIndex.ToString() + ".txt";
                    // OpenOrCreate followed by SetLength(0) truncates an earlier reply before the
                    // new lines are written.
                    FileStream stream = new FileStream(path, FileMode.OpenOrCreate,
                       FileAccess.Write);
                    stream.SetLength(0);
                    StreamWriter sw = new StreamWriter(stream, Encoding.Default);
                    for (int i = 0; i < iCount; i++)
                        sw.WriteLine(str[i]);
                    sw.Close();
                    stream.Close();

                    // The message is sent only after the writer and stream are closed, so the
                    // reply file is complete when the window reads it.
                    SendMessage(Wx_Handle, WM_H, 0, 0);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        //返回p主机日志
        public static void WriteLog(String msg)
        {

            // WLOG.txt keeps only the latest message, because each call truncates it. No window
            // message follows, and exceptions reach the caller.
            String path = TXTPATH + "WLOG.txt";
            FileStream stream = new FileStream(path, FileMode.OpenOrCreate,
               FileAccess.Write);
            stream.SetLength(0);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);
            sw.WriteLine(string.Format("{0}", msg));
            sw.Close();
            stream.Close();
        }
        //返回消息给s—蓝牙通讯,windows service版
        public static void SendMsg(String from, String to, String msg)
        {
            
            string msg_S = msg;

            HouseBindService hbs = new HouseBindService();
            // For intelligent terminals, msg is compared with the ASCII text of the TableCommands
            // byte commands. Both lock and the delay-time setting become the intelligent lock
            // command, unlock becomes the intelligent unlock, and anything else passes unchanged.
            bool b1 = hbs.GetIsIntelligentByTmCode(to);
            if (b1)
            {
                if (msg == System.Text.Encoding.ASCII.GetString(TableCommands.dolock()))
                {
                    msg_S = System.Text.Encoding.ASCII.GetString(TableCommands.unIntelligentLock());
                }
                //设置延迟时间：延迟上锁在智能锁中判断
                else if (msg == System.Text.Encoding.ASCII.GetString(TableCommands.admin_settime(ConfigService.LockDelayTime)))
                {
                    msg_S = System.Text.Encoding.ASCII.GetString(TableCommands.unIntelligentLock());
                }
                else if (msg == System.Text.Encoding.ASCII.GetString(TableCommands.unlock()))
                {
                    msg_S = System.Text.Encoding.ASCII.GetString(TableCommands.unIntelligentUnlock());
                }
            }

            // Every message, translated or not, is written through SendMsg_Old.
            SendMsg_Old(from, to, msg_S);
        }

        //返回消息给s—蓝牙通讯,MFC服务版
        public static void SendMsg_Old(String from, String to, String msg)
        {
            // Writes "from to msg" to DX.txt, replacing its previous content, then notifies the
            // window. ExecDX also writes this file and GetRequestStatus reads it, so each write
            // replaces what the others left.
            String path = TXTPATH + "DX.txt";
            FileStream stream = new FileStream(path, FileMode.OpenOrCreate,
               FileAccess.Write);
            stream.SetLength(0);
            StreamWriter sw = new StreamWriter(stream, Encoding.Default);
            sw.WriteLine(string.Format("{0} {1} {2}", from, to, msg));
            sw.Close();
            stream.Close();

            SendMessage(Wx_Handle, WM_H, 0, 0);
        }

        #endregion

        #region 注音符号转换
        public string ConvertStr(string str)
        {
            string value = string.Empty;

            for (int i = 0; i < str.Length; i++)
            {
                // Each character from '5' through '>' maps to the digit whose character code is 5
                // lower, so "5:>" becomes "059". Any other character is dropped.
                switch (str[i])
                {
                    case '5':
                        value += "0";
                        break;
                    case '6':
                        value += "1";
                        break;
                    case '7':
                        value += "2";
                        break;
                    case '8':
                        value += "3";
                        break;
                    case '9':
                        value += "4";
                        break;
                    case ':':
                        value += "5";
                        break;
                    case ';':
                        value += "6";
                        break;
                    case '<':
                        value += "7";
                        break;
                    case '=':
                        value += "8";
                        break;
                    case '>':
                        value += "9";
                        break;
                    default:
                        value += string.Empty;
                        break;
                }
            }

            return value;
        }
        #endregion

        #endregion
    }
}
