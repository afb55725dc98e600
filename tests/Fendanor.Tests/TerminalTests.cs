/*
 * Drives the order-terminal commands of TerminalHelper end to end: each test writes the request
 * lines that terminal 002 would send into T2.txt, calls the matching Exec method and reads the
 * response lines from R2.txt. Database effects are checked with raw queries, and commands for the
 * table machine are read from DX.txt, with NextDx used when a second frame arrives later from a
 * background thread. The shared fixture from TerminalData.Setup gives a logged-in waiter, rooms 8
 * and 9 (8 bound to machine M08), two products and a member card. Static ConfigService switches
 * are set inside individual tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 点菜机：X 客户端写 T2.txt，TerminalHelper 执行命令并在 R2.txt 应答
    /// </summary>
    public class TerminalTests
    {
        private readonly TerminalHelper th;

        public TerminalTests()
        {
            TerminalData.Setup();
            // Created after Setup so the helper sees the rebuilt TXT directory and database.
            th = new TerminalHelper();
        }

        private string[] Run(Action<string[], int> exec, params string[] lines)
        {
            // The header line carries the command and terminal code; the parsed request is handed
            // to the Exec method together with terminal number 2.
            exec(TerminalData.Request(th, 2, lines), 2);
            return TerminalData.Reply(2);
        }

        /// <summary>
        /// 开台：台 8 有麻将机，开台后先解锁，1 秒后清庄
        /// </summary>
        private void Open(string room)
        {
            // The room field is followed by the people count "04".
            Run(th.ExecKT, "KT   002", room + " 04 00000");
            if (room == "0008")
            {
                // Room 8's unlock frame is written at once; the clear-host frame AA18 follows
                // about a second later, so it has to be awaited before the test continues.
                Assert.Equal("001 M08 AA18", TerminalData.NextDx());
            }
        }

        /// <summary>
        /// 点菜行：菜品、数量、厨房要求、赠送标志、流水号
        /// </summary>
        private static string Item(string productId, string count)
        {
            // Fixed-width order line: product id, count padded to 4, remark code "001" padded to
            // 12, the gift field "    1" and serial 00000001.
            return "01      " + productId + " " + count.PadRight(4) + " " + "001".PadRight(12) + "    1 00000001";
        }

        [Fact]
        public void LoginThenChangePassword()
        {
            // Clears the logged-in user and last command so the login is seen to write both back.
            Db.Exec("update terminal set userId=null,lastCmd=null where `code`='002'");
            // The login field is eleven zeros, then the user code and password; a good login
            // replies "1" and the user name, and a wrong password replies "0" and an error.
            Assert.Equal(new[] { "DL   002", "1 王五" }, Run(th.ExecLogin, "DL   002", "00000000000" + "0001 1234    "));
            Assert.Equal("0001", Db.Scalar("select userId from terminal where `code`='002'"));
            Assert.Equal("DL", Db.Scalar("select lastCmd from terminal where `code`='002'"));
            Assert.Equal(new[] { "DL   002", "0 密码有误" }, Run(th.ExecLogin, "DL   002", "00000000000" + "0001 9999    "));

            // Two matching new passwords reply "1" and store sha1 of the new one; a mismatch
            // replies "0" and leaves the stored password alone.
            Assert.Equal(new[] { "XGMM 002", "1 5678" }, Run(th.ExecXGMM, "XGMM 002", "5678     5678    "));
            Assert.Equal(Db.Scalar("select sha1('5678')"), Db.Scalar("select pwd from users where userId='0001'"));
            Assert.Equal(new[] { "XGMM 002", "0 1111" }, Run(th.ExecXGMM, "XGMM 002", "1111     2222    "));
        }

        [Fact]
        public void CheckLoginInfoRefusesStaleLoginAndMissingRight()
        {
            // The request is parsed once and reused for all three checks.
            string[] tc = TerminalData.Request(th, 2, "TC   002", "0008    10001       1   ");
            // A last command 61 minutes ago counts as timed out; 59 minutes is inside the limit.
            Db.Exec("update terminal set lastCmdTime=now() - interval 61 minute where `code`='002'");
            Assert.False(th.CheckLoginInfo(tc, 2));
            Assert.Equal(new[] { "TC   002", "操作超时，请重新登录！" }, TerminalData.Reply(2));

            // Taking 28 out of the user's rights makes the return-goods command (TC) refused,
            // while opening a room (KT) is still allowed with rights 1 and 4.
            Db.Exec("update terminal set lastCmdTime=now() - interval 59 minute where `code`='002'; update users set rights='1,4' where userId='0001'");
            Assert.False(th.CheckLoginInfo(tc, 2));
            Assert.Equal(new[] { "TC   002", "您无此权限！" }, TerminalData.Reply(2));
            Assert.True(th.CheckLoginInfo(TerminalData.Request(th, 2, "KT   002", "0008 04 00000"), 2));

            // UpdateLoginInfo moves lastCmdTime to now, so the minute difference becomes 0.
            th.UpdateLoginInfo(tc, 2);
            Assert.Equal("0", Db.Scalar("select timestampdiff(minute,lastCmdTime,now()) from terminal where `code`='002'"));
        }

        [Fact]
        public void LinkMemberCardToRoom()
        {
            Open("0009");
            Assert.Equal(new[] { "HYGL 002", "0009台关联成功！" }, Run(th.ExecHYGL, "HYGL 002", "0009 100000000001"));
            // Linking copies the card number and the member's name and mobile onto room 9's open
            // record.
            Assert.Equal("100000000001,赵六,13800000000", Db.Scalar("select concat(cardId,',',membName,',',mobile) from houserecord where houseId=9 and state=1"));
        }

        [Fact]
        public void LinkMemberRefusesClosedRoomsAndBadCards()
        {
            Open("0009");
            // Each refusal leaves the room record without a card, as checked at the end.
            Assert.Equal("0008台未开台！", Run(th.ExecHYGL, "HYGL 002", "0008 100000000001")[1]);
            Assert.Equal("0007台不存在！", Run(th.ExecHYGL, "HYGL 002", "0007 100000000001")[1]);
            Assert.Equal("卡号不存在！", Run(th.ExecHYGL, "HYGL 002", "0009 100000000009")[1]);
            Db.Exec("update member set state=0");
            Assert.Equal("卡号处于停用状态！", Run(th.ExecHYGL, "HYGL 002", "0009 100000000001")[1]);
            Db.Exec("update member set state=1, overTime=now() - interval 1 day");
            Assert.Equal("会员卡已过期！", Run(th.ExecHYGL, "HYGL 002", "0009 100000000001")[1]);
            // A count-limited card (isNum 1) with 0 uses left is refused.
            Db.Exec("update member set overTime=null, isNum=1, num=0");
            Assert.Equal("会员卡使用次数已完！", Run(th.ExecHYGL, "HYGL 002", "0009 100000000001")[1]);
            Assert.Equal("", Db.Scalar("select ifnull(cardId,'') from houserecord where houseId=9"));
        }

        [Fact]
        public void OpenRoomStartClockAndChangeRoom()
        {
            // selectProduct "10001,2" makes opening room 8 add an order line of 2 colas
            // automatically.
            Db.Exec("update houseinfo set selectProduct='10001,2' where houseId=8");
            Assert.Equal(new[] { "KT   002", "0008台开台成功！" }, Run(th.ExecKT, "KT   002", "0008 04 00000"));
            // The unlock frame AA06 is in DX.txt when KT returns; the clear-host frame AA18
            // arrives later.
            Assert.Equal("001 M08 AA06" + Environment.NewLine, TerminalData.Read("DX.txt"));
            Assert.Equal("001 M08 AA18", TerminalData.NextDx());
            Assert.Equal("1", Db.Scalar("select state from houseinfo where houseId=8"));
            // The record keeps people count 4 and the user's internal id rather than the code
            // "0001", and starts with calState 0.
            Assert.Equal(Db.Scalar("select concat('4,',id,',0') from users where userId='0001'"), Db.Scalar("select concat(peopleNum,',',userId,',',calState) from houserecord where houseId=8 and state=1"));
            Assert.Equal("10001,2,0001", Db.Scalar("select concat(productId,',',`count`,',',userId) from orderdetail"));
            Assert.Equal("0008台正在使用中！", Run(th.ExecKT, "KT   002", "0008 04 00000")[1]);

            Assert.Equal(new[] { "KZ   002", "开钟成功！" }, Run(th.ExecKZ, "KZ   002", "0008 04 00000"));
            // Starting the clock sets calState 1 and opens exactly one unfinished time slice.
            Assert.Equal("1,1", Db.Scalar("select concat(h.calState,',',count(t.id)) from houserecord h join timeslice t on t.recordId=h.id and t.isEnd=0 group by h.id"));
            Assert.Equal("0008台正在计时！", Run(th.ExecKZ, "KZ   002", "0008 04 00000")[1]);

            // Moving the guests frees room 8, puts the open record on room 9 and brings the time
            // slice count to 2.
            Assert.Equal(new[] { "HT   002", "0008台客人已换到0009台！" }, Run(th.ExecHT, "HT   002", "0008    0009   "));
            Assert.Equal("0,1", Db.Scalar("select group_concat(state order by houseId) from houseinfo"));
            Assert.Equal("9", Db.Scalar("select houseId from houserecord where state=1"));
            Assert.Equal("2", Db.Scalar("select count(*) from timeslice"));
        }

        [Fact]
        public void UnlockModeOneUnlocksTheTableWhenTheClockStarts()
        {
            // In unlock mode 1 the unlock is sent when the clock starts; after KZ, DX.txt holds a
            // fresh AA06.
            ConfigService.UnLockMode = 1;
            Open("0008");
            Assert.Equal("开钟成功！", Run(th.ExecKZ, "KZ   002", "0008 04 00000")[1]);
            Assert.Equal("001 M08 AA06" + Environment.NewLine, TerminalData.Read("DX.txt"));
        }

        [Fact]
        public void OpenRoomRefusesBusyReservedAndBrokenRooms()
        {
            Assert.Equal("0007台不存在！", Run(th.ExecKT, "KT   002", "0007 04 00000")[1]);
            Assert.Equal("原台0008未开台！", Run(th.ExecHT, "HT   002", "0008    0009   ")[1]);
            // Room 8 is set to state 3 (repair) and room 9 to state 2 with an occupying
            // reservation.
            Db.Exec("update houseinfo set state=3 where houseId=8; update houseinfo set state=2 where houseId=9; insert into reserve(houseId,`name`,isOccupy) values(9,'李四',1)");
            Assert.Equal("0008台正在维修中！", Run(th.ExecKT, "KT   002", "0008 04 00000")[1]);
            Assert.Equal("0009台已被预订！", Run(th.ExecKT, "KT   002", "0009 04 00000")[1]);
            Assert.Equal("请先开台！", Run(th.ExecKZ, "KZ   002", "0009 04 00000")[1]);
            // Once the reservation no longer occupies the room, opening succeeds and the
            // reservation row is removed.
            Db.Exec("update reserve set isOccupy=0");
            Assert.Equal("0009台开台成功！", Run(th.ExecKT, "KT   002", "0009 04 00000")[1]);
            Assert.Equal("0", Db.Scalar("select count(*) from reserve"));
            Assert.Equal("新台0008暂不能使用！", Run(th.ExecHT, "HT   002", "0009    0008   ")[1]);
        }

        [Fact]
        public void OrderHookAndReturnGoods()
        {
            Open("0009");
            Run(th.ExecHYGL, "HYGL 002", "0009 100000000001");
            // The first line (3 colas) goes through and brings stock from 10 to 7; the second line
            // of 20 is refused and reported with the stock figure shown in the message.
            Assert.Equal(new[] { "DC   002", "点菜成功！", "共计：2个菜品！", "成功：1个菜品！", "可乐沽清未成功，余10份！" },
                Run(th.ExecDC, "DC   002", "0009   " + "".PadRight(12) + "001".PadRight(12), Item("10001", "3"), Item("10001", "20")));
            // The gold card's proDiscount 8 turns price 5.00 into salePrice 4.00; remark code 001
            // becomes 少冰, and sno joins the terminal code, today's date and the serial.
            Assert.Equal("3,5.00,4.00,0001,少冰,002-" + DateTime.Now.ToString("yyyyMMdd") + "-00000001", Db.Scalar("select concat(`count`,',',price,',',salePrice,',',userId,',',kitchenRemark,',',sno) from orderdetail"));
            Assert.Equal("7", Db.Scalar("select stor from productinfo where productId='10001'"));
            Assert.Equal(Db.Scalar("select orderId from `order`"), Db.Scalar("select orderId from houserecord where houseId=9"));

            // A blank count returns 1 bottle, leaving 2 on the order and putting stock back to 8;
            // returnorder stores the user's internal id.
            Assert.Equal(new[] { "TC   002", "可乐1瓶已退！" }, Run(th.ExecTC, "TC   002", "0009    10001      " + "    "));
            Assert.Equal("2", Db.Scalar("select `count` from orderdetail"));
            Assert.Equal(Db.Scalar("select concat('1,',id) from users where userId='0001'"), Db.Scalar("select concat(`count`,',',userId) from returnorder"));
            Assert.Equal("8", Db.Scalar("select stor from productinfo where productId='10001'"));

            Assert.Equal(new[] { "GT   002", "0009台可乐勾挑成功！" }, Run(th.ExecGT, "GT   002", "0009    10001"));
            Assert.Equal("1", Db.Scalar("select isHook from orderdetail"));
            // A product that has been marked as served (isHook 1) can no longer be returned.
            Assert.Equal("退菜失败！", Run(th.ExecTC, "TC   002", "0009    10001      1   ")[1]);
        }

        [Fact]
        public void OrderRefusesClosedRoomAndSoldOutGoods()
        {
            Assert.Equal("0009台未开台！", Run(th.ExecDC, "DC   002", "0009".PadRight(31), Item("10001", "1"))[1]);
            Open("0009");
            // Product 10002 has stock 0, so even a blank count is refused.
            Assert.Equal(new[] { "DC   002", "点菜失败！", "花生已沽清，余0份！" }, Run(th.ExecDC, "DC   002", "0009".PadRight(31), Item("10002", "")));
            Assert.Equal("无点菜记录！", Run(th.ExecTC, "TC   002", "0009    10001      1   ")[1]);
            // A recipe of 1 lemon per cola with only 1 lemon in stock limits the order to 1, so
            // ordering 2 fails and no order line is written.
            Db.Exec("insert into materials(id,`name`,stor) values(1,'柠檬',1); insert into productmaterial(productId,matId,matNum) values('10001',1,1)");
            Assert.Equal(new[] { "DC   002", "点菜失败！", "可乐已沽清，余1份！" }, Run(th.ExecDC, "DC   002", "0009".PadRight(31), Item("10001", "2")));
            Assert.Equal("0", Db.Scalar("select count(*) from orderdetail"));
        }

        [Fact]
        public void BillPreviewPrintAndCheckOut()
        {
            Open("0008");
            Run(th.ExecHYGL, "HYGL 002", "0008 100000000001");
            Run(th.ExecDC, "DC   002", "0008".PadRight(31), Item("10001", "2"));
            Run(th.ExecKZ, "KZ   002", "0008 04 00000");
            Assert.Equal(new[] { "DXFD 002", "0008台消费账单已打印！" }, Run(th.ExecDXFD, "DXFD 002", "0008"));
            // The preview lists 2 colas at the discounted 4 each, 8.00 in all, with a room fee of
            // 0.00.
            Assert.Equal(new[] { "ZDXC 002", "商品清单：", "--------------------", "可乐x2=8.0000", "--------------------",
                "包厢费：0.00元", "商品费：8.00元", "消费差额：0.00元", "--------------------", "合计：8.00元" }, Run(th.ExecZDXC, "ZDXC 002", "0008   "));

            ConfigService.IsWorkUser = false;
            // Checkout is refused while IsWorkUser is false.
            Assert.Equal("收银员不在线！", Run(th.ExecDJZD, "DJZD 002", "0008")[1]);
            ConfigService.IsWorkUser = true;
            ConfigService.RuleScoreEnabled = true;
            Assert.Equal(new[] { "DJZD 002", "0008台结账单已打印！" }, Run(th.ExecDJZD, "DJZD 002", "0008"));
            ConfigService.IsWorkUser = false;
            // Checkout frees the room, closes the record with calState 3 and stores the member
            // data, the total 8.00 and 8 points earned.
            Assert.Equal("0,0,3,100000000001,赵六,13800000000,8.00,8", Db.Scalar("select concat(i.state,',',r.state,',',r.calState,',',r.cardId,',',r.membName,',',r.mobile,',',r.totalMoney,',',r.getScore) from houserecord r join houseinfo i on i.houseId=r.houseId"));
            // The member's spend becomes 8.00 and the score 10 + 8 = 18; table 8 is also locked
            // again with AA01.
            Assert.Equal("8.00,18", Db.Scalar("select concat(consumeMoney,',',score) from member"));
            Assert.Equal("001 M08 AA01" + Environment.NewLine, TerminalData.Read("DX.txt"));
            Assert.Equal("0008台无账单！", Run(th.ExecZDXC, "ZDXC 002", "0008   ")[1]);
        }

        [Fact]
        public void ReservedGuestArrivesAndReservationList()
        {
            // A valid reservation for today at 21:10 on room 8, which is in the reserved state.
            Db.Exec("update houseinfo set state=2 where houseId=8; insert into reserve(houseId,cardNo,`name`,mobile,useTime,modifyTime,isValid) values(8,'100000000001','李四','13900000000',concat(curdate(),' 21:10:00'),now(),1)");
            string[] list = Run(th.ExecYDHZ, "YDHZ 002", "");
            Assert.Equal(2, list.Length);
            Assert.StartsWith("8  李四 ", list[1]);
            Assert.EndsWith(" 21:10", list[1]);

            // Arrival opens the room with the reservation's name and mobile, deletes the
            // reservation and, since room 8 has a table machine, sends unlock and then clear-host.
            Assert.Equal(new[] { "YDDD 002", "0008台预定客户李四已抵达！", "0008台已开台！" }, Run(th.ExecYDDD, "YDDD 002", "  0008   "));
            Assert.Equal("0", Db.Scalar("select count(*) from reserve"));
            Assert.Equal("1,100000000001,李四,13900000000", Db.Scalar("select concat(i.state,',',r.cardId,',',r.membName,',',r.mobile) from houserecord r join houseinfo i on i.houseId=r.houseId where r.state=1"));
            Assert.Equal("001 M08 AA06" + Environment.NewLine, TerminalData.Read("DX.txt"));
            Assert.Equal("001 M08 AA18", TerminalData.NextDx());
            Assert.Equal("0008台无预约信息！", Run(th.ExecYDDD, "YDDD 002", "  0008   ")[1]);
            Assert.Equal("无预订信息！", Run(th.ExecYDHZ, "YDHZ 002", "")[1]);
        }

        [Fact]
        public void ListsSoldOutGoodsFreeRoomsAndRoomState()
        {
            // Only 花生, with stock 0, is listed as sold out.
            Assert.Equal(new[] { "GQLB 002", "花生" }, Run(th.ExecGQLB, "GQLB 002", ""));
            Open("0009");
            Assert.Equal(new[] { "KXHZ 002", "A8        台号8" }, Run(th.ExecKXHZ, "KXHZ 002", ""));
            // The argument selects a room type: type 01 has the free room A8, type 02 has no
            // rooms.
            Assert.Equal(new[] { "LBKX 002", "A8        台号8" }, Run(th.ExecLBKX, "LBKX 002", "01"));
            Assert.Equal("无空闲餐台！", Run(th.ExecLBKX, "LBKX 002", "02")[1]);
            Assert.Equal(new[] { "THKX 002", "0008台处于空闲状态！" }, Run(th.ExecTHKX, "THKX 002", "0008"));
            Assert.Equal("0009台正在使用中！", Run(th.ExecTHKX, "THKX 002", "0009")[1]);
            Db.Exec("update houseinfo set state=2 where houseId=8; insert into reserve(houseId,`name`,mobile,useTime) values(8,'李四','13900000000',concat(curdate(),' 21:10:00'))");
            // A reserved room lists the guest's name, mobile and arrival time.
            Assert.Equal(new[] { "THKX 002", "0008台已被预订！", "姓名：李四", "手机：13900000000", "抵达时间：21:10" }, Run(th.ExecTHKX, "THKX 002", "0008"));
            Db.Exec("update houseinfo set state=3 where houseId=8");
            Assert.Equal("0008台处于故障状态！", Run(th.ExecTHKX, "THKX 002", "0008")[1]);
            Assert.Equal("无空闲餐台！", Run(th.ExecKXHZ, "KXHZ 002", "")[1]);
        }

        [Fact]
        public void HurryTheKitchen()
        {
            Assert.Equal(new[] { "ZZCC 002", "0008台催菜成功！", "已通知厨房！" }, Run(th.ExecZZCC, "ZZCC 002", "0008   "));
            Assert.Equal(new[] { "CLCC 002", "0008台酒水催菜成功！", "已通知厨房！" }, Run(th.ExecCLCC, "CLCC 002", "0008    01"));
            // A blank type field is treated as hurrying the whole room, while an unknown type 05
            // fails.
            Assert.Equal("0008台催菜成功！", Run(th.ExecCLCC, "CLCC 002", "0008      ")[1]);
            Assert.Equal("催菜失败！", Run(th.ExecCLCC, "CLCC 002", "0008    05")[1]);
            Assert.Equal(new[] { "CPCC 002", "0008台可乐催菜成功！", "已通知厨房！" }, Run(th.ExecCPCC, "CPCC 002", "0008    10001"));
            // An unknown product id fails.
            Assert.Equal("催菜失败！", Run(th.ExecCPCC, "CPCC 002", "0008    10009")[1]);
        }

        [Fact]
        public void MessagesToTerminalsAndTheManager()
        {
            // A text message from 002 to 003 is written to DX.txt as sender, receiver and text;
            // the next assertion checks that the file's first byte is the "0" of "002".
            th.ExecDX(TerminalData.Request(th, 2, "DX   002", "003 请送两瓶可乐到八号台"), 2);
            Assert.Equal("002 003 请送两瓶可乐到八号台" + Environment.NewLine, TerminalData.Read("DX.txt"));
            Assert.Equal((byte)'0', File.ReadAllBytes(Path.Combine(TerminalData.Txt, "DX.txt"))[0]);
            // Code 200 sends a fixed call message to 001: 01 and 02 pick the two texts below.
            th.ExecDX(TerminalData.Request(th, 2, "DX   002", "200 01"), 2);
            Assert.Equal("002 001 请领班速来!!" + Environment.NewLine, TerminalData.Read("DX.txt"));
            th.ExecDX(TerminalData.Request(th, 2, "DX   002", "200 02"), 2);
            Assert.Equal("002 001 紧急,请老板速来!!" + Environment.NewLine, TerminalData.Read("DX.txt"));
            // Messages produce no R2.txt reply.
            Assert.False(File.Exists(Path.Combine(TerminalData.Txt, "R2.txt")));

            TerminalCommands tc = new TerminalCommands();
            // Messages from the program are sent from code 001.
            tc.SendMessage("003", "停电通知");
            Assert.Equal("001 003 停电通知" + Environment.NewLine, TerminalData.Read("DX.txt"));
            Db.Exec("insert into terminal(`code`,station,isModule) values('004','01',0)");
            // PublishMessage writes in the background, one terminal at a time: 002 first, then the
            // added 004; module 003 is not in the sequence.
            Assert.Equal("001 002 今晚十点打烊", TerminalData.NextDx(() => tc.PublishMessage("今晚十点打烊")));
            Assert.Equal("001 004 今晚十点打烊", TerminalData.NextDx());
        }

        [Fact]
        public void OperatorLoginAndCallButtons()
        {
            string dl = Path.Combine(TerminalData.Txt, "DL.txt");
            // The login line is sent as one string; a good login writes "1" back into DL.txt and a
            // bad one writes "0".
            File.WriteAllText(dl, "admin123456", Encoding.Default);
            th.ExecOperatorLogin();
            Assert.Equal("1" + Environment.NewLine, TerminalData.Read("DL.txt"));
            File.WriteAllText(dl, "admin654321", Encoding.Default);
            th.ExecOperatorLogin();
            Assert.Equal("0" + Environment.NewLine, TerminalData.Read("DL.txt"));

            List<string> calls = new List<string>();
            List<string> rooms = new List<string>();
            th.OnTableFeedback += (s, e) => rooms.Add(e.Data);
            TerminalCommands.OnTableCallService = e => calls.Add(e.houseId + ":" + e.msg);
            // Each line names a caller and a button: 00008 with 3 asks for ordering and with 8
            // cancels; 00009 has no bound caller, so it raises no call event and reports an empty
            // room.
            File.WriteAllLines(Path.Combine(TerminalData.Txt, "HJQ.txt"), new[] { "1 00008 3", "1 00008 8", "1 00009 3" }, Encoding.Default);
            th.CallMessage();
            TerminalCommands.OnTableCallService = null;
            Assert.Equal(new[] { "8:8 号需要点单", "8:8 号取消服务" }, calls);
            Assert.Equal(new[] { "8", "8", "" }, rooms);
            // The call file is emptied after processing.
            Assert.Equal("", TerminalData.Read("HJQ.txt"));
        }

        [Fact]
        public void FilesForTheXClientAndBaseStations()
        {
            Assert.True(th.InitStartData());
            Assert.Equal("雀友棋牌" + Environment.NewLine, TerminalData.Read("酒店名称.txt"));
            // Terminals are listed with their station, and module terminals get a trailing "T".
            Assert.Equal("002 01\n003 01 T\n".Replace("\n", Environment.NewLine), TerminalData.Read("点菜机.txt"));
            Assert.True(th.InitData());
            string[] products = TerminalData.Read("菜品表.txt").Split('\n');
            // Products are fixed-width records; splitting on '\n' gives two products and an empty
            // tail after the last line ending, hence 3 parts.
            Assert.Equal("1000101可乐" + "".PadRight(16) + "     5.00瓶  瓶  0" + "".PadRight(45) + "KL        ", products[0]);
            Assert.Equal(3, products.Length);
            Assert.Equal("01酒水      \n".Replace("\n", Environment.NewLine), TerminalData.Read("菜品类别表.txt"));
            Assert.Equal("0008A8        \n0009A9        \n".Replace("\n", Environment.NewLine), TerminalData.Read("包房名称表.txt"));
            Assert.Equal("001少冰            SB  \n".Replace("\n", Environment.NewLine), TerminalData.Read("客户要求表.txt"));

            Assert.True(th.AddStation(new Station { code = "01", com = "com3" }));
            // The station file lists each station with its port in upper case and ends with the
            // delay line, 5000 by default.
            Assert.Equal("01 COM3\nDXDelayTime:=5000\n".Replace("\n", Environment.NewLine), TerminalData.Read("基站.txt"));
            Assert.True(th.AddStation(new Station { code = "02", com = "com4" }));
            Assert.True(th.UpdateStation(new Station { code = "01", com = "com5" }));
            Assert.True(th.SetStationDelayTime("3000"));
            Assert.True(th.DeleteStation(new Station { code = "02" }));
            // After adding, updating, changing the delay and deleting, only station 01 on COM5 and
            // a delay of 3000 remain, and the getters read the same values back.
            Assert.Equal("01 COM5\nDXDelayTime:=3000\n".Replace("\n", Environment.NewLine), TerminalData.Read("基站.txt"));
            Assert.Equal("COM5", th.GetStation().Single().com);
            Assert.Equal("3000", th.GetStationDelayTime());
        }
    }
}
