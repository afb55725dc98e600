/*
 * Builds control frames for the terminal units and sends them, and turns their replies into
 * application events. The instance methods get a byte frame from TableCommands, convert it to an
 * ASCII string and pass it to TerminalHelper.SendMsg with the fixed "001" argument and the
 * terminal code. SendCmd is a separate path that writes raw bytes to an IP address over TCP. On
 * the receiving side, MessageHandle reads a hex message id from each reply and dispatches to a
 * private handler. Depending on the id, the handler updates lock, fault or host records through
 * the data services, sends an acknowledgement frame back, and raises one of the shared static
 * delegates with a TableInfo payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Fendanor.Model;
using Fendanor.Utility;
using System.Threading;

namespace Fendanor.Data
{
    /// <summary>
    /// Instance members send commands. Static members parse replies and publish events, and because
    /// the events are static, every subscriber sees replies from every terminal.
    /// </summary>
    public class TerminalCommands
    {
        /// <summary>
        /// Only PublishMessage reads this service, to list all terminals. It is created once per
        /// instance, so each reply handler that news up a TerminalCommands also builds a fresh
        /// TerminalService.
        /// </summary>
        private TerminalService termialService;

        public TerminalCommands()
        {
            this.termialService = new TerminalService();
        }

        /// <summary>
        /// 发送指令
        /// </summary>
        /// <returns></returns>
        public bool SendCmd(string ip,byte[] data)
        {
            try
            {
                // IPAddress.Parse throws on a malformed string. That exception lands in the catch
                // below, so bad input shows up as a false return plus a log entry, not as a thrown
                // error.
                IPAddress addr = IPAddress.Parse(ip);
                // The destination port is fixed, so only the address varies per call.
                IPEndPoint ipe = new IPEndPoint(addr, 32731);
                // The socket is IPv4 stream/TCP, so an IPv6 address string fails at Connect and
                // returns false. The using block disposes the socket even if Send throws.
                using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Connect and Send are both blocking calls, so this method waits until the
                    // bytes are handed to the network stack. It reads no reply.
                    client.Connect(ipe);
                    client.Send(data);
                    client.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is collapsed to false: parse, connect, send or close. The caller
                // cannot tell which step failed without reading the log.
                AppUtility.LogError(this.GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// 上锁
        /// </summary>
        /// <param name="msg"></param>
        public void Lock(string code)
        {
            // Every command method here follows this pattern. TableCommands builds the byte frame,
            // and Encoding.ASCII.GetString turns it into a string for SendMsg. ASCII decoding
            // keeps bytes 0x00–0x7F unchanged and replaces any higher byte with '?'.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.dolock()));
        }

        /// <summary>
        /// 解锁
        /// </summary>
        /// <param name="msg"></param>
        public void UnLock(string code)
        {
            // Same pattern as Lock, with the unlock frame. The terminal's reply comes back through
            // MessageHandle as id 0x06 and is handled by UnlockHandle.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.unlock()));
        }

        /// <summary>
        /// 设置封签
        /// </summary>
        /// <param name="terminalHelper"></param>
        /// <param name="code"></param>
        /// <param name="seaNO"></param>
        public void SetSealNO(string code,string seaNO)
        {
            // Each character of the seal number becomes one byte, which is then widened to int for
            // the frame builder.
            byte[] bytes = Encoding.ASCII.GetBytes(seaNO);
            // The builder always receives exactly 21 slots. Slots past the seal's length stay 0,
            // so "AB12" gives 65, 66, 49, 50 followed by seventeen zeros.
            int[] iBytes = new int[21];
            for (int i = 0; i < bytes.Length; i++)
            {
                iBytes[i] = bytes[i];
            }
            StringBuilder sb = new StringBuilder();
            // The padded array goes to TableCommands.verify. The result is sent like any other
            // command frame.
            var data = TableCommands.verify(iBytes);
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(data));
        }

        /// <summary>
        /// 管理员授时
        /// </summary>
        /// <param name="msg"></param>
        public void AdminSetTime(string code,int minute)
        {
            // The minute count goes to admin_settime as is, with no range check here. DelayLock
            // also reaches this method, passing the configured lock delay.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.admin_settime(minute)));
        }
        
        /// <summary>
        /// 同台服务员授时
        /// </summary>
        /// <param name="msg"></param>
        public void WaiterSetTime(string code, int minute)
        {
            // Same as AdminSetTime, but the minute count is passed to remind_settime instead.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.remind_settime(minute)));
        }


        /// <summary>
        /// 查询麻将机状态
        /// </summary>
        /// <param name="msg"></param>
        public void QueryState(string code)
        {
            // The terminal answers with message id 0x08, which QueryHandle parses into a status
            // text and a lock-state update.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.query()));
        }


        /// <summary>
        /// 查询包厢历史故障
        /// </summary>
        /// <param name="msg"></param>
        public void QueryFault(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.historical_fault()));
        }


        /// <summary>
        /// 查询包厢累计洗牌次数
        /// </summary>
        /// <param name="msg"></param>
        public void QueryHistory(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.historical_info()));
        }


        /// <summary>
        /// 历史记录（上机时间、理牌次数）清零
        /// </summary>
        /// <param name="msg"></param>
        public void ClearHistory(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.historical_clear()));
        }

        /// <summary>
        /// 清楚庄家
        /// </summary>
        /// <param name="code"></param>
        public void ClearHost(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.clear_host()));
        }

        /// <summary>
        /// 故障反馈
        /// </summary>
        /// <param name="msg"></param>
        public void FaultFeedback(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.fault_handle()));
        }


        /// <summary>
        /// 坐庄
        /// </summary>
        /// <param name="msg"></param>
        public void HostFeedback(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.host_handle()));
        }

        /// <summary>
        /// 解锁反馈
        /// </summary>
        /// <param name="code"></param>
        public void UnlockFeedback(string code)
        {
            // This method and LockFeedback, CallFeedback, FaultFeedback and HostFeedback are
            // acknowledgements. MessageHandle and its handlers call them after receiving the
            // matching request from a terminal.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.unlock_receive()));
        }

        /// <summary>
        /// 上锁反馈
        /// </summary>
        /// <param name="code"></param>
        public void LockFeedback(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.lock_receive()));
        }

        /// <summary>
        /// 包厢有呼叫反馈
        /// </summary>
        /// <param name="code"></param>
        public void CallFeedback(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.call_receive()));
        }

        /// <summary>
        /// 包厢呼叫
        /// </summary>
        /// <param name="code"></param>
        public void Call(string code)
        {
            // Sends the call frame to the terminal. Call requests coming the other way arrive as
            // message id 0x16 and are answered with CallFeedback.
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.call()));
        }

        /// <summary>
        /// 包厢防作弊
        /// </summary>
        /// <param name="code"></param>
        public void AntiCheating(string code)
        {
            TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.anti_cheating()));
        }


        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="code"></param>
        public void SetPassword(string code,string pwd)
        {
            // Passwords shorter than three characters are silently dropped, and nothing is sent. A
            // longer one must be all digits, because int.Parse throws on anything else and this
            // method does not catch it.
            if (pwd.Length >= 3)
            {
                // Leading zeros are lost by int.Parse: "0123" is sent as 123.
                TerminalHelper.SendMsg("001", code, Encoding.ASCII.GetString(TableCommands.set_password(int.Parse(pwd))));
            }
        }

        /// <summary>
        /// 点击上锁
        /// </summary>
        /// <param name="ip"></param>
        public void DelayLock(string code)
        {
            // A positive configured delay turns the lock request into a timed session of that many
            // minutes through AdminSetTime. Zero or a negative value locks at once.
            if (ConfigService.LockDelayTime > 0)
            {
                AdminSetTime(code, ConfigService.LockDelayTime);
            }
            else
            {
                Lock(code);
            }
        }


        /// <summary>
        /// 发送其他消息
        /// </summary>
        /// <param name="ip"></param>
        public void SendMessage(string code, string message)
        {
            TerminalHelper.SendMsg("001", code, message);
        }

        /// <summary>
        /// 发送内容到广播场地机
        /// </summary>
        /// <param name="message"></param>
        public void PublishMessage(string message)
        {
            // Runs on a background thread so the caller returns immediately. As a background
            // thread it does not keep the process alive, and there is no completion signal or
            // error reporting back to the caller.
            new Thread(() =>
            {
                // The terminal list is read once at the start. Terminals added while the broadcast
                // is running are not included.
                List<Terminal> terminals = this.termialService.GetTerminalList();
                foreach (Terminal tm in terminals)
                {
                    // Terminals flagged isModule are skipped. Only the others receive the message.
                    if (!tm.isModule)
                    {
                        TerminalHelper.SendMsg("001", tm.code, message);
                        // There is a 1.5 s pause after each send. With 10 eligible terminals the
                        // broadcast takes about 15 s to finish.
                        Thread.Sleep(1500);
                    }
                }
            })
            { IsBackground = true }.Start();
        }
        #region 静态方法

        /// <summary>
        /// 委派
        /// </summary>
        /// <param name="e"></param>
        public delegate void TableEventHandler(TableInfo e);
        /// <summary>
        /// This is the payload passed to every static event. Handlers fill only the fields they
        /// need, so for example tip messages carry only msg, and unused fields keep their defaults
        /// (null, false, 0).
        /// </summary>
        public class TableInfo
        {
            /// <summary>
            /// 反馈来源房间
            /// </summary>
            public string houseId { get; set; }
            /// <summary>
            /// 麻将机编码
            /// </summary>
            public string tmCode { get; set; }
            /// <summary>
            /// 包厢锁状态
            /// </summary>
            public bool isLock { get; set; }
            /// <summary>
            /// 反馈消息
            /// </summary>
            public string msg { get; set; }
            /// <summary>
            /// 附加参数
            /// </summary>
            public object tag { get; set; }
            /// <summary>
            /// 错误码0错误1成功
            /// </summary>
            public int errorCode { get; set; }
        }
        /// <summary>
        /// 麻将机反馈事件
        /// </summary>
        public static TableEventHandler OnTableFeedback;
        /// <summary>
        /// 故障消息事件
        /// </summary>
        public static TableEventHandler OnTableTipMessage;
        /// <summary>
        /// 命令处理成功事件
        /// </summary>
        public static TableEventHandler OnTableCommandSuccess;
        /// <summary>
        /// 智能麻将桌命令成功反馈事件
        /// </summary>
        public static TableEventHandler OnTableIntelligentSuccess;
        /// <summary>
        /// 包厢呼叫服务事件
        /// </summary>
        public static TableEventHandler OnTableCallService;
        /// <summary>
        /// 包厢防作弊事件
        /// </summary>
        public static TableEventHandler OnTableAnti;

        /// <summary>
        /// 智能麻将桌反馈消息处理
        /// </summary>
        /// <param name="msg"></param>
        public static void IntelligentMessageHandle()
        {
            // The event is raised with a TableInfo whose fields are all defaults. Subscribers get
            // a bare notification with no terminal or house data.
            if (OnTableIntelligentSuccess != null)
            {
                TableInfo entity = new TableInfo();
                OnTableIntelligentSuccess(entity);
            }
        }

        /// <summary>
        /// 反馈消息处理
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="tmCode"></param>
        public static void MessageHandle(string msg,string tmCode, ref string houseId)
        {
            // The message id is the hex pair at characters 2–3. If those characters are "0a",
            // msgId is 10 and the message goes to TableFaultHandle. A message shorter than 4
            // characters throws here, before houseId is assigned.
            int msgId = Convert.ToInt32(msg.Substring(2, 2),16);
            TerminalCommands cmd = new TerminalCommands();
            HouseBindService hbds = new HouseBindService();
            // houseId is written back through the ref parameter before dispatch, so the caller
            // receives it even for unknown ids. It may be null or empty when the terminal code is
            // not bound to a house.
            houseId = hbds.GetHouseIdByTmCode(tmCode);
            switch (msgId)
            {
                //麻将机上锁反馈
                case 0x01:
                // Ids 0x01 and 0x04 share the lock handler, so both mark the terminal locked and
                // raise the same events.
                case 0x04:
                    LockHandle(tmCode, houseId);
                    break;
                //麻将机授时反馈
                case 0x02:
                    SetTimeHandle(tmCode, houseId);
                    break;
                //麻将机解锁反馈
                case 0x06:
                    UnlockHandle(tmCode, houseId);
                    break;
                //麻将机查询反馈
                case 0x08:
                    QueryHandle(tmCode, houseId, msg);
                    break;
                //麻将机故障反馈
                case 0x0a:
                    TableFaultHandle(tmCode, houseId, msg);
                    break;
                //麻将机防作弊
                case 0x0c:
                    AntiCheatingHandle(tmCode, houseId, msg);
                    break;
                //麻将机同台机发理牌时间
                case 0x0d:
                    HistoryInfoHandle(tmCode, houseId, msg);
                    break;
                ////麻将机发送故障故障消息队列
                case 0x0f:
                    HistoryFaultHandle(tmCode, houseId);
                    break;
                //麻将机解锁请求反馈
                case 0x14:
                    // Ids 0x14 and 0x15 are requests that start at the terminal. The stored lock
                    // state is updated and an acknowledgement is sent back, but no event is
                    // raised.
                    hbds.UpdateLockState(tmCode, false);
                    cmd.UnlockFeedback(tmCode);
                    break;
                //麻将机上锁请求反馈
                case 0x15:
                    hbds.UpdateLockState(tmCode, true);
                    cmd.LockFeedback(tmCode);
                    break;
                //呼叫服务
                case 0x16:
                    // The call event is raised first, and then the acknowledgement frame goes back
                    // to the same terminal.
                    CallServiceHandle(tmCode, houseId);
                    cmd.CallFeedback(tmCode);
                    break;

                //麻将机坐庄消息
                case 0x17:
                    HostInfoHandle(tmCode,houseId,msg);
                    break;

                //麻将机清除庄家
                case 0x18:
                    ClearHostHandle(tmCode, houseId);
                    break;
                // Any id not listed here, including ids with no handler, is reported through
                // OnTableFeedback with the raw message text.
                default:
                    UnknownHandle(msg, houseId);
                    break;
            }
        }

        /// <summary>
        /// 呼叫器服务处理
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        public static void CallMessageHandle(string flag, string button, string tmCode, ref string houseId)
        {
            // All of the work is skipped when nobody subscribes. In that case houseId is not
            // looked up, and the caller's ref value is left unchanged.
            if (OnTableCallService != null)
            {
                HouseBindService hbds = new HouseBindService();
                // Unlike MessageHandle, the house is looked up by the call-device code, not by a
                // table terminal code.
                houseId = hbds.GetHouseIdByCallCode(tmCode);
                if (!string.IsNullOrEmpty(houseId))
                {
                    StringBuilder sb = new StringBuilder();
                    // A space is placed after every character of the house id, so "12" becomes "1
                    // 2 " and then "1 2 号".
                    for (int i = 0; i < houseId.Length; i++)
                    {
                        sb.Append(houseId[i]).Append(' ');
                    }
                    string buttonTip = "需要服务";
                    // Buttons "3", "1" and "4" pick specific texts, "8" means cancel, and any
                    // other value keeps the default "需要服务". The "8" check is a separate if, but it
                    // cannot clash with the chain above because button holds a single value.
                    if (button == "3")
                    {
                        buttonTip = "需要点单";
                    }
                    else if (button == "1")
                    {
                        buttonTip = "需要加水";
                    }
                    else if (button == "4")
                    {
                        buttonTip = "需要结账";
                    }
                    if (button == "8")
                    {
                        buttonTip = "取消服务";
                    }
                    string house = sb.ToString() + "号";
                    // When house names are enabled and a non-empty name is found, the name
                    // replaces the spaced-out id. An empty name falls back to the id form.
                    if (ConfigService.IsPublishHouseName)
                    {
                        string houseName = hbds.GetHouseNameByHouseId(houseId);
                        if (!string.IsNullOrEmpty(houseName))
                        {
                            house = houseName;
                        }
                    }
                    // isLock is always false for call events, and the message is the house text
                    // followed by the button text.
                    TableInfo cmd = new TableInfo();
                    cmd.houseId = houseId;
                    cmd.isLock = false;
                    cmd.tmCode = tmCode;
                    cmd.msg = house + buttonTip;
                    OnTableCallService(cmd);
                }
            }
        }

        /// <summary>
        /// 未知解析处理
        /// </summary>
        /// <param name="msg"></param>
        private static void UnknownHandle(string msg, string houseId)
        {
            // houseId may be null or empty here when the terminal is unbound. Subscribers should
            // not rely on it.
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.msg = "未解析数据：" + msg;
                OnTableFeedback(e);
            }
        }

        /// <summary>
        /// 包厢呼叫服务
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void CallServiceHandle(string tmCode, string houseId)
        {
            // Calls from terminals that are not bound to a house are dropped, even though
            // MessageHandle still acknowledges them.
            if (OnTableCallService != null && !string.IsNullOrEmpty(houseId))
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < houseId.Length; i++)
                {
                    sb.Append(houseId[i]).Append(' ');
                }
                string house = sb.ToString() + "号";
                if (ConfigService.IsPublishHouseName)
                {
                    HouseBindService hbds = new HouseBindService();
                    string houseName = hbds.GetHouseNameByHouseId(houseId);
                    if (!string.IsNullOrEmpty(houseName))
                    {
                        house = houseName;
                    }
                }
                TableInfo cmd = new TableInfo();
                cmd.houseId = houseId;
                cmd.isLock = false;
                cmd.tmCode = tmCode;
                cmd.msg = house + "呼叫服务";
                OnTableCallService(cmd);
            }
        }

        /// <summary>
        /// 上锁反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void LockHandle(string tmCode, string houseId)
        {
            
            // The lock state is saved before any event is raised and regardless of subscribers, so
            // the stored state changes even when no UI is listening.
            HouseBindService hbds = new HouseBindService();
            hbds.UpdateLockState(tmCode, true);
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.isLock = true;
                e.tmCode = tmCode;
                e.msg = string.Format("包厢{0}上锁成功", houseId);
                OnTableFeedback(e);
            }
            if (OnTableCommandSuccess != null)
            {
                TableInfo entity = new TableInfo();
                entity.houseId = houseId;
                entity.isLock = true;
                entity.tmCode = tmCode;
                // OnTableCommandSuccess tells handlers apart only by msg. Lock sends "0", unlock
                // "1", time setting "2", query "3" and host clearing "4".
                entity.msg = "0";
                OnTableCommandSuccess(entity);
            }
        }

        /// <summary>
        /// 解锁反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void UnlockHandle(string tmCode, string houseId)
        {
           
            // Mirrors LockHandle. The stored state is set to unlocked, and the success event
            // carries "1".
            HouseBindService hbds = new HouseBindService();
            hbds.UpdateLockState(tmCode, false);
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.isLock = false;
                e.tmCode = tmCode;
                e.msg = string.Format("包厢{0}解锁成功", houseId);
                OnTableFeedback(e);
            }
            if (OnTableCommandSuccess != null)
            {
                TableInfo entity = new TableInfo();
                entity.houseId = houseId;
                entity.isLock = false;
                entity.tmCode = tmCode;
                entity.msg = "1";
                OnTableCommandSuccess(entity);
            }
        }

        /// <summary>
        /// 查询反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        /// <param name="msg"></param>
        private static void QueryHandle(string tmCode, string houseId, string msg)
        {
            // The status byte is the hex pair at characters 4–5. Only values 0–3 get a status
            // text. Any other value leaves the text empty but still continues below.
            var bitstatus = Convert.ToInt32(msg.Substring(4, 2),16);
            string statusMessage = string.Empty;
            //0x00为上锁状态，0x01为授时状态，0x02为解锁状态，0x03为故障状态
            if (bitstatus == 0)
            {
                statusMessage = "上锁状态";
            }
            else if (bitstatus == 1)
            {
                statusMessage = "授时状态";
                // The two remaining-time bytes are converted to decimal separately and their texts
                // joined, not added together. For example, "012D" gives "1" and "45", which is
                // shown as "145分钟".
                string minute = Convert.ToInt32(msg.Substring(6,2),16).ToString();
                string minute2 = Convert.ToInt32(msg.Substring(8, 2),16).ToString();
                statusMessage += "，剩余时间：" + minute + minute2+"分钟";
            }
            else if (bitstatus == 3)
            {
                statusMessage = "故障状态";
            }
            else if (bitstatus == 2)
            {
                statusMessage = "解锁状态";
            }
            // A fault status (3) leaves the stored lock state as it was. Statuses 0 and 1 store
            // locked, and every other value stores unlocked.
            if (bitstatus != 3)
            {
                bool b = bitstatus <= 1 ? true : false;
                HouseBindService hbds = new HouseBindService();
                hbds.UpdateLockState(tmCode, b);
            }
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                // isLock is false in both events whatever the reported status. The actual state is
                // only in the saved record and in the message text.
                e.isLock = false;
                e.tmCode = tmCode;
                e.msg = string.Format("包厢处于{0}", statusMessage);
                OnTableFeedback(e);
            }
            if (OnTableCommandSuccess != null)
            {
                TableInfo entity = new TableInfo();
                entity.houseId = houseId;
                entity.isLock = false;
                entity.tmCode = tmCode;
                entity.msg = "3";
                OnTableCommandSuccess(entity);
            }
        }

        /// <summary>
        /// 授时反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void SetTimeHandle(string tmCode, string houseId)
        {
            
            HouseBindService hbds = new HouseBindService();
            // Setting a timer counts as locked in the stored state. The events also report isLock
            // true and success code "2".
            hbds.UpdateLockState(tmCode, true);
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.isLock = true;
                e.tmCode = tmCode;
                e.msg = string.Format("包厢{0}授时成功", houseId);
                OnTableFeedback(e);
            }
            if (OnTableCommandSuccess != null)
            {
                TableInfo entity = new TableInfo();
                entity.houseId = houseId;
                entity.isLock = true;
                entity.tmCode = tmCode;
                entity.msg = "2";
                OnTableCommandSuccess(entity);
            }
        }

        /// <summary>
        /// 坐庄反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void HostInfoHandle(string tmCode, string houseId, string msg)
        {
            try
            {
                // Unbound terminals return here before HostFeedback is sent, so their host
                // messages are never acknowledged.
                if (string.IsNullOrEmpty(houseId)) return;
                // Four hex characters from position 4: the first byte is the seat, and the second
                // is the consecutive-host count reported by the terminal.
                string siteAndNum = msg.Substring(4, 4);
                int site = Convert.ToInt32(siteAndNum.Substring(0, 2), 16); //坐庄方位
                int num = Convert.ToInt32(siteAndNum.Substring(2, 2), 16);  //连庄次数
                TerminalCommands cmd = new TerminalCommands();
                // The acknowledgement goes out before the record is read or written, so a later
                // database failure does not stop the terminal from getting its reply.
                cmd.HostFeedback(tmCode);
                PlayHostService phds = new PlayHostService();
                var playHost = phds.GetPlayHost(houseId);

                // An empty houseId on the returned record marks a house with no record yet. A new
                // one is created starting at num 1, and the four seat counters are not set.
                if (string.IsNullOrEmpty(playHost.houseId)) //第一次坐庄
                {
                    playHost.houseId = houseId;
                    playHost.num = 1;
                    playHost.host = site;
                    playHost.limitNum = ConfigService.PlayNumLimit;
                    phds.AddPlayHost(playHost);
                }
                else
                {
                    // For an existing record, num counts host messages received, and all four seat
                    // counters are cleared. Only the counter for the reported seat (1 to 4) then
                    // gets the terminal's count, and any other seat value leaves all four at 0.
                    playHost.num += 1;
                    playHost.host = site;
                    playHost.east = 0;
                    playHost.west = 0;
                    playHost.south = 0;
                    playHost.north = 0;
                    
                    if (playHost.host == 0x01) //坐在东方
                    {
                        playHost.east = num;
                    }
                    else if (playHost.host == 0x02) //西方
                    {
                        playHost.west = num;
                    }
                    else if (playHost.host == 0x03) //南方
                    {
                        playHost.south = num;
                    }
                    else if(playHost.host == 0x04)//北方
                    {
                        playHost.north = num;
                    }
                    
                    phds.UpdatePlayHost(playHost);
                }

                // The host-streak tip uses the terminal's count, not the stored num. With
                // PlayHostLimit 3 and a reported count of 3, the tip is raised. A limit of 0 or
                // less turns this check off.
                if (ConfigService.PlayHostLimit > 0)
                {
                    if (num >= ConfigService.PlayHostLimit)
                    {
                        string hosttip = "包厢：" + houseId + " 已" + num.ToString() + "连庄！";
                        if (OnTableTipMessage != null)
                        {
                            TableInfo tip = new TableInfo();
                            tip.msg = hosttip;
                            OnTableTipMessage(tip);
                        }
                    }
                }
                if (ConfigService.PlayNumLimit > 0)
                {
                    // This tip uses the stored num after the increment. With PlayNumLimit 8 and a
                    // record at 7, this message makes it 8 and the tip fires, and it fires again
                    // for every later message.
                    if (playHost.num >= ConfigService.PlayNumLimit)
                    {
                        string hosttip = "包厢：" + houseId + " 已胡牌" + playHost.num + "把！";
                        if (OnTableTipMessage != null)
                        {
                            TableInfo tip = new TableInfo();
                            tip.msg = hosttip;
                            OnTableTipMessage(tip);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from parsing, database calls or subscribers are logged and swallowed, so
                // MessageHandle never sees them.
                AppUtility.LogError("HostInfoHandle", ex);
            }
        }

        /// <summary>
        /// 故障发生处理
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void TableFaultHandle(string tmCode, string houseId, string msg)
        {
            try
            {
                // Six bytes, 12 hex characters, follow the id. The message must be at least 16
                // characters long, or Substring throws and the error is only logged.
                string strData = msg.Substring(4, 12);
                int faultId = Convert.ToInt32(strData.Substring(0, 2), 16);    //故障状态
                int site = Convert.ToInt32(strData.Substring(2, 2), 16);       //坐庄方位
                int playnum = Convert.ToInt32(strData.Substring(4, 2), 16);    //打牌局数
                int gear = Convert.ToInt32(strData.Substring(6, 2), 16);       //当前方位
                int today = Convert.ToInt32(strData.Substring(8, 2), 16);      //今天方位
                int tomorrow = Convert.ToInt32(strData.Substring(10, 2), 16);  //明天方位
                TerminalCommands cmd = new TerminalCommands();
                // The fault is acknowledged before any filtering, so even ignored fault types
                // receive a reply.
                cmd.FaultFeedback(tmCode);
                // Fault type 1 (shown by GetFaultMessage as a sorting timeout) is acknowledged but
                // not recorded, stored or announced.
                if (faultId == 1) return;
                int houseNum = 0;
                // The fault is only recorded when houseId is a whole number, because the house
                // state update needs an int key. A non-numeric house id skips the record, the
                // state change and the tip.
                if (!string.IsNullOrEmpty(houseId) && int.TryParse(houseId, out houseNum))
                {
                    HouseFaultService hfds = new HouseFaultService();
                    HouseFault fault = new HouseFault();
                    fault.faultTime = DateTime.Now;
                    fault.faultType = faultId;
                    fault.houseId = houseId;
                    hfds.AddHouseFault(fault);
                    HouseService hds = new HouseService();
                    // State 3 is written for the house. It is the same value that QueryHandle
                    // reads as the fault status from the terminal.
                    hds.UpdateHouseState(houseNum, 3);

                    // The fault type code is turned into text by GetFaultMessage. Codes not listed
                    // there appear as "未知".
                    string faultMsg = "麻将机：" + houseId + "发生故障！" + "\r\n" + "故障类型：" + GetFaultMessage(faultId);
                    if (OnTableTipMessage != null)
                    {
                        TableInfo e = new TableInfo();
                        e.msg = faultMsg;
                        OnTableTipMessage(e);
                    }
                }
            }
            catch (Exception ex)
            {
                AppUtility.LogError("TableFaultHandle", ex);
            }
        }

        /// <summary>
        /// 查询包厢麻将机历史故障次数
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        /// <param name="msg"></param>
        private static void HistoryFaultHandle(string tmCode, string houseId)
        {
            
        }

        /// <summary>
        /// 理牌次数反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        /// <param name="msg"></param>
        private static void HistoryInfoHandle(string tmCode, string houseId, string msg)
        {
            // Four bytes follow the id: two for time and two for count. This handler has no
            // try/catch, so a short message throws out through MessageHandle.
            string strHistory = msg.Substring(4, 8);
            string dealTime = string.Empty;
            string dealTimes = string.Empty;
            // Each byte is added to the string as decimal text, not combined numerically. For
            // example, "001E" produces "0" then "30", giving "030".
            dealTime += Convert.ToInt32(strHistory.Substring(0, 2), 16);
            dealTime += Convert.ToInt32(strHistory.Substring(2, 2), 16);
            dealTimes += Convert.ToInt32(strHistory.Substring(4, 2), 16);
            dealTimes += Convert.ToInt32(strHistory.Substring(6, 2), 16);
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.isLock = true;
                e.tmCode = tmCode;
                e.msg = string.Format("包厢号：{0}\r\n理牌时间：{1}\r\n理牌次数：{2}", houseId,dealTime,dealTimes);
                OnTableFeedback(e);
            }
        }

        /// <summary>
        /// 防作弊反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        /// <param name="msg"></param>
        private static void AntiCheatingHandle(string tmCode, string houseId, string msg)
        {
            // 42 hex characters are read as 21 bytes, the same width that SetSealNO pads seal
            // numbers to. A message shorter than 46 characters throws here.
            string strTail = msg.Substring(4, 42);
            StringBuilder tailNo = new StringBuilder();
            for (int i = 0; i < strTail.Length; i += 2)
            {
                string strNo = strTail.Substring(i, 2);
                // A "00" byte ends the number. Characters after the first zero byte are ignored
                // even if they are non-zero.
                if (strNo == "00") break;
                // Each byte is turned straight into a char, so the result is the seal text the
                // terminal reported.
                tailNo.Append((char)Convert.ToInt32(strNo,16));
            }
            if (OnTableAnti != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.isLock = true;
                e.tmCode = tmCode;
                e.msg = tailNo.ToString();
                OnTableAnti(e);
            }
        }

        /// <summary>
        /// 清除庄家反馈
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="houseId"></param>
        private static void ClearHostHandle(string tmCode, string houseId)
        {
            // No stored state changes here. The handler only raises events, with success code "4".
            if (OnTableFeedback != null)
            {
                TableInfo e = new TableInfo();
                e.houseId = houseId;
                e.isLock = true;
                e.tmCode = tmCode;
                e.msg = string.Format("包厢{0}清除成功", houseId);
                OnTableFeedback(e);
            }
            if (OnTableCommandSuccess != null)
            {
                TableInfo entity = new TableInfo();
                entity.houseId = houseId;
                entity.isLock = true;
                entity.tmCode = tmCode;
                entity.msg = "4";
                OnTableCommandSuccess(entity);
            }
        }

        /// <summary>
        /// 获取麻将机故障消息
        /// </summary>
        /// <param name="msgId"></param>
        /// <returns></returns>
        public static string GetFaultMessage(int msgId)
        {
            // The codes cover 0x01–0x23 except 0x06 and 0x08. Those two and every value outside
            // the range return "未知", and no input ever returns null.
            string faultMessage = string.Empty;
            switch (msgId)
            {
                case 0x01:
                    faultMessage = "理牌超时";
                    break;
                case 0x02:
                    faultMessage = "第一方推升";
                    break;
                case 0x03:
                    faultMessage = "第二方推升";
                    break;
                case 0x04:
                    faultMessage = "第三方推升";
                    break;
                case 0x05:
                    faultMessage = "第四方推升";
                    break;
                case 0x07:
                    faultMessage = "中心升降";
                    break;
                case 0x09:
                    faultMessage = "档位";
                    break;
                case 0x0A:
                    faultMessage = "第一方叠推";
                    break;
                case 0x0B:
                    faultMessage = "第二方叠推";
                    break;
                case 0x0C:
                    faultMessage = "第三方叠推";
                    break;
                case 0x0D:
                    faultMessage = "第四方叠推";
                    break;
                case 0x0E:
                    faultMessage = "第一、二方推升";
                    break;
                case 0x0F:
                    faultMessage = "第一、三方推升";
                    break;
                case 0x10:
                    faultMessage = "第一、四方推升";
                    break;
                case 0x11:
                    faultMessage = "第二、三方推升";
                    break;
                case 0x12:
                    faultMessage = "第二、四方推升";
                    break;
                case 0x13:
                    faultMessage = "第三、四方推升";
                    break;
                case 0x14:
                    faultMessage = "第一、二、三方推升";
                    break;
                case 0x15:
                    faultMessage = "第一、二、四方推升";
                    break;
                case 0x16:
                    faultMessage = "第一、三、四方推升";
                    break;
                case 0x17:
                    faultMessage = "第二、三、四方推升";
                    break;
                case 0x18:
                    faultMessage = "第一、二、三、四方推升";
                    break;
                case 0x19:
                    faultMessage = "第一、二方叠推";
                    break;
                case 0x1A:
                    faultMessage = "第一、三方叠推";
                    break;
                case 0x1B:
                    faultMessage = "第一、四方叠推";
                    break;
                case 0x1C:
                    faultMessage = "第二、三方叠推";
                    break;
                case 0x1D:
                    faultMessage = "第二、四方叠推";
                    break;
                case 0x1E:
                    faultMessage = "第三、四方叠推";
                    break;
                case 0x1F:
                    faultMessage = "第一、二、三方叠推";
                    break;
                case 0x20:
                    faultMessage = "第一、二、四方叠推";
                    break;
                case 0x21:
                    faultMessage = "第一、三、四方叠推";
                    break;
                case 0x22:
                    faultMessage = "第二、三、四方叠推";
                    break;
                case 0x23:
                    faultMessage = "第一、二、三、四方叠推";
                    break;
                default:
                    faultMessage = "未知";
                    break;
            }
            return faultMessage;
        }

        /// <summary>
        /// 是否智能自动上锁解锁
        /// </summary>
        /// <param name="tmCode"></param>
        /// <param name="lockStatus"></param>
        /// <returns></returns>
        public int GetIsIntelligentCmdType(string tmCode, string lockStatus)
        {
            // Returns a numeric command type for a lock action. It is 0 when lockStatus matches
            // none of the three cases.
            int isIntelligentCmdType = 0;
            HouseBindService hbds = new HouseBindService();
            // The intelligent-table flag outweighs the configuration. An intelligent table gets 6
            // for UnLock and 5 for both lock variants, whatever LockDelayTime is.
            var isIntel = hbds.GetIsIntelligentByTmCode(tmCode);
            switch (lockStatus)
            {
                case "UnLock":
                    // A non-intelligent table gets 1 for UnLock.
                    isIntelligentCmdType = isIntel ? 6 : 1;
                    break;
                case "DelayLock":
                    // A non-intelligent table gets 2 only when a positive lock delay is
                    // configured, and otherwise 0. This matches DelayLock choosing AdminSetTime or
                    // Lock on the same condition.
                    isIntelligentCmdType = isIntel ? 5 : ConfigService.LockDelayTime > 0 ? 2 : 0;
                    break;
                case "Lock":
                    isIntelligentCmdType = isIntel ? 5 : 0;
                    break;
                // An unrecognised status keeps 0, so the caller cannot tell it apart from a plain
                // Lock on a non-intelligent table.
                default:
                    break;
            }
            return isIntelligentCmdType;
        }
        #endregion
    }
}
